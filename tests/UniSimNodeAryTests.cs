/*
 * Checks UniSimNodeAry: reading a UniTmp.txt-style table file and rendering it into a simulated
 * layer and a bitmap. WriteTable writes 61 x 35 blocks under "// Table <name>" headers, where the
 * name picks colour and layer (_Blue2 lands at color[2, 2]), and Render moves the current
 * directory into the test folder so that tmpBmp.bmp is written there, then moves it back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using UniformitySimulation;
using Xunit;

namespace UniformityCompensation.Tests
{
    public class UniSimNodeAryTests
    {
        /// <summary>
        /// Writes a node table as GenerateUCData writes UniTmp.txt: one 61 x 35 block of values
        /// per header.
        /// </summary>
        static string WriteTable(string folder, params Tuple<string, Func<int, int, string>>[] tables)
        {
            StringBuilder text = new StringBuilder();
            foreach (var table in tables)
            {
                // Header, opening brace, rows of comma-tab values each ending in a separator, then
                // a closing "}," and a blank line.
                text.Append("// Table " + table.Item1 + " \n{\n");
                for (int row = 0; row < 35; row++)
                {
                    // Column is passed first and row second, so each table function reads (col,
                    // row).
                    for (int col = 0; col < 61; col++)
                        text.Append(table.Item2(col, row) + ",\t");
                    text.Append("\n");
                }
                text.Append("},\n\n");
            }
            string file = Path.Combine(folder, "UniTmp.txt");
            File.WriteAllText(file, text.ToString());
            return file;
        }

        static Tuple<string, Func<int, int, string>> Table(string header, Func<int, int, string> value)
        {
            return Tuple.Create(header, value);
        }

        /// <summary>Renders in the folder, so tmpBmp.bmp lands there, and restores the directory.</summary>
        static Bitmap Render(UniSimNodeAry sim, UniSimNodeAry.UFDistance distance, string folder)
        {
            string previous = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so it is restored in finally even if
            // rendering throws.
            Directory.SetCurrentDirectory(folder);
            try
            {
                Bitmap bmp;
                sim.SetupSimLayer(distance, out bmp);
                return bmp;
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        // Red rises by 4 per node column.
        static readonly Tuple<string, Func<int, int, string>> Ramp = Table("_Red0", (col, row) => (4 * col).ToString());

        [Fact]
        public void ReadUniNodeFile_PlacesValuesByLayerColourColumnAndRow()
        {
            string folder = Measured.TempFolder();
            UniSimNodeAry sim = new UniSimNodeAry();

            string file = WriteTable(folder,
                Table("_Red0", (col, row) => col.ToString()),
                Table("_Green0", (col, row) => row.ToString()),
                Table("_Blue2", (col, row) => "9"));
            // A descriptive comment is skipped, commas and all.
            File.WriteAllText(file, "// node gains, one row per line, 61 columns, 35 rows\n" + File.ReadAllText(file));
            sim.ReadUniNodeFile(file);
            Render(sim, UniSimNodeAry.UFDistance._64, folder);

            // At 64-unit spacing a node sits every 32 pixels.
            UniSimNodeAry.UFSimNode node = sim.SimulateLayer[32 * 5, 32 * 3];
            // color is indexed [layer, colour]: _Red0 and _Green0 fill layer 0 colours 0 and 1,
            // _Blue2 fills layer 2 colour 2, and unset entries stay 0.
            Assert.Equal(new byte[] { 5, 3, 0 }, new[] { node.color[0, 0], node.color[0, 1], node.color[0, 2] });
            Assert.Equal(9, node.color[2, 2]);
            Assert.Equal(0, node.color[2, 0]);
            // Node column 59, row 33 sits at pixel (1888, 1056), near the far edge.
            node = sim.SimulateLayer[32 * 59, 32 * 33];
            Assert.Equal(new byte[] { 59, 33 }, new[] { node.color[0, 0], node.color[0, 1] });
        }

        [Fact]
        public void SetupSimLayer64_BlendsHalfwayAndWritesTheBitmap()
        {
            string folder = Measured.TempFolder();
            UniSimNodeAry sim = new UniSimNodeAry();
            sim.ReadUniNodeFile(WriteTable(folder, Ramp));

            Bitmap bmp = Render(sim, UniSimNodeAry.UFDistance._64, folder);

            // At 64 spacing the layer is 1920 x 1080, and the bitmap file begins with "BM".
            Assert.Equal(new Size(1920, 1080), bmp.Size);
            Assert.Equal("BM", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(folder, "tmpBmp.bmp")), 0, 2));
            // Pixel 16 lies halfway between nodes at 0 and 32 (values 0 and 4), giving 2; pixel 48
            // blends 4 and 8 into a red of 6.
            Assert.Equal(2, sim.SimulateLayer[16, 40].color[0, 0]);
            Assert.Equal(6, bmp.GetPixel(48, 40).R);
        }

        [Fact]
        public void SetupSimLayer128_BlendsBetweenEveryOtherNode()
        {
            string folder = Measured.TempFolder();
            UniSimNodeAry sim = new UniSimNodeAry();
            sim.ReadUniNodeFile(WriteTable(folder, Ramp));

            Render(sim, UniSimNodeAry.UFDistance._128, folder);

            // On a linear ramp the result still falls on the ramp: pixels 0 and 32 read 0 and 4,
            // and pixels 16 and 80 read 2 and 10.
            Assert.Equal(0, sim.SimulateLayer[0, 40].color[0, 0]);
            Assert.Equal(4, sim.SimulateLayer[32, 40].color[0, 0]);
            Assert.Equal(2, sim.SimulateLayer[16, 40].color[0, 0]);
            Assert.Equal(10, sim.SimulateLayer[80, 40].color[0, 0]);
        }

        [Fact]
        public void ReadUniNodeFile_ThrowsOnANonNumericValue()
        {
            // Only column 7, row 2 of the _Green1 table is non-numeric.
            string file = WriteTable(Measured.TempFolder(), Table("_Green1", (col, row) => row == 2 && col == 7 ? "x1" : "0"));

            // The bad value surfaces as a FormatException rather than being skipped.
            Assert.Throws<FormatException>(() => new UniSimNodeAry().ReadUniNodeFile(file));
        }
    }
}
