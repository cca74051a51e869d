// The tests set Fly's static settings and caches (Settings, Users, Offers...): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
