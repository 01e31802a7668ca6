using System;
using System.IO;
using Xunit;

// SCALARCONTROL.MonitorModelName, Node.sxCof/syCof and Node.MonoPattern are statics, and the
// simulation writes into the current directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniformityCompensation.Tests
{
    /// <summary>
    /// Made-up colorimeter readings: white at every grey level with gamma 2.2 and, unless asked
    /// not to, the Rec. 709 primaries at full drive, so that white is their sum.
    /// </summary>
    static class Measured
    {
        public static Node Fill(Node node, double lum, bool primaries = true)
        {
            for (int g = 255; g >= 0; g--)
            {
                double y = lum * Math.Pow(g / 255.0, 2.2);
                node.setPatternXYZ(g, 0.9505 * y, y, 1.089 * y);
            }
            if (primaries)
            {
                node.setPatternXYZ(511, 0.4124 * lum, 0.2126 * lum, 0.0193 * lum);
                node.setPatternXYZ(767, 0.3576 * lum, 0.7152 * lum, 0.1192 * lum);
                node.setPatternXYZ(1023, 0.1805 * lum, 0.0722 * lum, 0.9505 * lum);
            }
            return node;
        }

        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
