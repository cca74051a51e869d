using System.IO;

namespace Fly.Properties
{
    /// <summary>The program's sounds, embedded from the Sounds folder (call-center and caller-ID bells).</summary>
    internal static class Resources
    {
        static Stream Sound(string name) => typeof(Resources).Assembly.GetManifestResourceStream("Fly.Properties." + name + ".wav");

        internal static Stream doorbell2 => Sound("doorbell2");
        internal static Stream doorbell4 => Sound("doorbell4");
        internal static Stream deliveryfly => Sound("deliveryfly");
    }
}
