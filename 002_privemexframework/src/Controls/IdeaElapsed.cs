/*
 * Times work with a Stopwatch that Start resets and restarts. Results are read as whole
 * milliseconds or fractional seconds, either while timing runs or after Stop.
 */
using System;
using System.Diagnostics;

namespace Privemex.Framework
{
    public class IdeaElapsed
    {

        Stopwatch stopWatch;
        public IdeaElapsed()
        {
            stopWatch = new Stopwatch();
        }

        public void Start()
        {
            stopWatch.Reset();
            stopWatch.Start();
        }

        public void Stop()
        {
            stopWatch.Stop();
        }
        public long ElapsedInMilliSeconds
        {
            // The fraction is dropped through a string round trip: 1234.9 ms becomes "1234", which
            // is parsed to 1234.
            get { return long.Parse(Math.Truncate(stopWatch.Elapsed.TotalMilliseconds).ToString()) ; }
        }

        public double ElapsedInSeconds
        {
            get { return stopWatch.Elapsed.TotalSeconds; }
        }

    }
}
