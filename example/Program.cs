using System;
using System.Drawing;
using System.IO;
using COLORPLATFORM;
using UniformityCompensation;
using UniformitySimulation;

namespace Example
{
    /// <summary>
    /// Drives the library's main flow with made-up measurements: a 5x5 measured grid expanded to
    /// the panel's node grid, the compensation tables written, and the corrected panel simulated.
    /// Arguments: the output folder, then the monitor model (PA32UT50 when none is given).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "out");
            Directory.CreateDirectory(folder);
            SCALARCONTROL.MonitorModelName = SCALARCONTROL.SupportMonitorModel.PA32UT50;
            if (args.Length > 1)
                SCALARCONTROL.MonitorModelName = (SCALARCONTROL.SupportMonitorModel)Enum.Parse(typeof(SCALARCONTROL.SupportMonitorModel), args[1]);

            CompactDisplay compact = new CompactDisplay(5, 5);
            compact.MonitorResolution = new Size(3840, 2160);
            for (int h = 0; h < 5; h++)
            {
                for (int v = 0; v < 5; v++)
                {
                    // 250 cd/m2 at the centre, 5% less for each area step toward the edges; the
                    // primaries are those of Rec. 709, so white is their sum.
                    double lum = 250 * (1 - 0.05 * (Math.Abs(h - 2) + Math.Abs(v - 2)));
                    Node node = compact.Area[h, v];
                    for (int g = 255; g >= 0; g--)
                    {
                        double y = lum * Math.Pow(g / 255.0, 2.2);
                        node.setPatternXYZ(g, 0.9505 * y, y, 1.089 * y);
                    }
                    node.setPatternXYZ(511, 0.4124 * lum, 0.2126 * lum, 0.0193 * lum);
                    node.setPatternXYZ(767, 0.3576 * lum, 0.7152 * lum, 0.1192 * lum);
                    node.setPatternXYZ(1023, 0.1805 * lum, 0.0722 * lum, 0.9505 * lum);
                    compact.MeasureComplete[h, v] = true;
                }
            }

            FullDisplay full = new FullDisplay(compact.MonitorResolution);
            compact.ToFullDisplay(ref full);
            full.WorkingDirectory = folder;
            full.GenerateUCData(true, false);

            UniSimNodeAry sim = new UniSimNodeAry();
            sim.ReadUniNodeFile(Path.Combine(folder, "UniTmp.txt"));
            Directory.SetCurrentDirectory(folder);
            Bitmap bmp;
            sim.SetupSimLayer(UniSimNodeAry.UFDistance._64, out bmp);

            foreach (string file in Directory.GetFiles(folder))
                Console.WriteLine("wrote " + file);
            Console.WriteLine("simulated bitmap: " + bmp.Width + " x " + bmp.Height);
            Console.WriteLine("centre pixel: " + bmp.GetPixel(bmp.Width / 2, bmp.Height / 2));
            Console.WriteLine("corner pixel: " + bmp.GetPixel(0, 0));
        }
    }
}
