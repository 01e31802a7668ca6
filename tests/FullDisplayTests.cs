/*
 * Checks FullDisplay: how the node grid's size follows SCALARCONTROL.MonitorModelName, and what
 * GenerateUCData and GenerateUCData_TestPoint write and compute. MeasuredPanel fills every node
 * with a luminance that falls from 250 at node (30, 17) toward the corners and points the output
 * at a fresh temporary folder; ReadTables splits UniTmp.txt into tables at each "// Table" header.
 * The model is a static shared with other test classes, so the test that changes it restores it in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using COLORPLATFORM;
using Xunit;

namespace UniformityCompensation.Tests
{
    public class FullDisplayTests
    {
        static readonly Size UHD = new Size(3840, 2160);

        /// <summary>
        /// A 3840 x 2160 panel for the model, every node measured: 250 at the centre, falling to
        /// 200 at the corners.
        /// </summary>
        static FullDisplay MeasuredPanel(SCALARCONTROL.SupportMonitorModel model, bool primaries)
        {
            SCALARCONTROL.MonitorModelName = model;
            FullDisplay full = new FullDisplay(UHD);
            for (int m = 0; m < full.hNodeQty; m++)
            {
                for (int n = 0; n < full.vNodeQty; n++)
                {
                    // dm and dn reach -1 at node (0, 0), which gets 250 * (1 - 0.1 * 2) = 200,
                    // while node (30, 17) gets 250.
                    double dm = (m - 30) / 30.0, dn = (n - 17) / 17.0;
                    Measured.Fill(full.Disrict[m, n], 250 * (1 - 0.1 * (dm * dm + dn * dn)), primaries);
                }
            }
            full.WorkingDirectory = Measured.TempFolder();
            return full;
        }

        /// <summary>Each table of UniTmp.txt, as its rows of values.</summary>
        static List<List<string[]>> ReadTables(string file)
        {
            List<List<string[]>> tables = new List<List<string[]>>();
            foreach (string line in File.ReadAllLines(file))
            {
                // A header starts a new table and every other non-blank line except the braces is
                // a row of the latest table, so the file must begin with a header.
                if (line.StartsWith("// Table"))
                    tables.Add(new List<string[]>());
                else if (line.Length > 0 && line != "{" && line != "},")
                    tables.Last().Add(line.Split(new[] { ",\t" }, StringSplitOptions.RemoveEmptyEntries));
            }
            return tables;
        }

        [Fact]
        public void NodeGrid_FollowsTheMonitorModel()
        {
            try
            {
                // default() is the enum's first member, PA32UH, which takes the 61 x 35 grid.
                SCALARCONTROL.MonitorModelName = default(SCALARCONTROL.SupportMonitorModel);
                FullDisplay full = new FullDisplay(UHD);
                Assert.Equal(new[] { 61, 35 }, new[] { full.hNodeQty, full.vNodeQty });
                SCALARCONTROL.MonitorModelName = SCALARCONTROL.SupportMonitorModel.PA329_2K;
                full = new FullDisplay(UHD);
                Assert.Equal(new[] { 31, 20 }, new[] { full.hNodeQty, full.vNodeQty });
                SCALARCONTROL.MonitorModelName = SCALARCONTROL.SupportMonitorModel.MINERVA;
                full = new FullDisplay(UHD);
                Assert.Equal(new[] { 62, 35 }, new[] { full.hNodeQty, full.vNodeQty });
                // The constructor fills every slot of Disrict with a node; none is left null.
                Assert.Equal(62 * 35, full.Disrict.Cast<Node>().Count(node => node != null));
            }
            finally
            {
                // Later tests that never set the model expect PA32UH.
                SCALARCONTROL.MonitorModelName = SCALARCONTROL.SupportMonitorModel.PA32UH;
            }
        }

        [Fact]
        public void GenerateUCData_ColourPanelWritesTheTablesAndLiftsTheDimmestNodeHighest()
        {
            FullDisplay full = MeasuredPanel(SCALARCONTROL.SupportMonitorModel.PA32UT50, true);
            string dir = full.WorkingDirectory;

            full.GenerateUCData(true, false);

            foreach (string name in new[] { "Uni.txt", "UniTmp.txt", "UniBin.bin", "UniReduceBin.bin", "UniCBin.bin", "UniCGainBin.bin" })
                Assert.True(File.Exists(Path.Combine(dir, name)), name);
            List<List<string[]>> tables = ReadTables(Path.Combine(dir, "UniTmp.txt"));
            // For PA32UT50 there are 15 tables, each 41 rows of 65 values, wider and taller than
            // the 61 x 35 grid of the default model.
            Assert.Equal(15, tables.Count);
            Assert.All(tables, t => Assert.Equal(41, t.Count));
            Assert.All(tables.SelectMany(t => t), row => Assert.Equal(65, row.Length));
            byte[] gain = File.ReadAllBytes(Path.Combine(dir, "UniCGainBin.bin"));
            // UniCGainBin.bin is ten bytes: byte 8 is the XOR of the first eight and byte 9 is
            // zero.
            Assert.Equal(10, gain.Length);
            Assert.Equal(gain.Take(8).Aggregate(0, (a, b) => a ^ b), gain[8]);
            Assert.Equal(0, gain[9]);

            // Gains pull every node down to the dimmest one, so that node's smallest gain is at
            // least any node's largest.
            Node dimmest = full.Disrict.Cast<Node>().OrderBy(node => node.m_W255Pat.Y).First();
            double dimmestGain = dimmest.CT_TarCoor[0].CT_Gain.Min();
            Assert.All(full.Disrict.Cast<Node>(), node => Assert.True(node.CT_TarCoor[0].CT_Gain.Max() <= dimmestGain + 1e-9));
            // The centre (250) is brought down to the corners' 200: gamma 2.2 puts that at 229.6.
            double expected = 255 * Math.Pow(200 / 250.0, 1 / 2.2);
            Assert.All(full.Disrict[30, 17].CT_TarCoor[0].CT_Gain, g => Assert.Equal(expected, g, 0));
            // The same gain, rounded, is written to the first table at row 17, column 30.
            Assert.Equal("230", tables[0][17][30]);
        }

        [Fact]
        public void GenerateUCData_TestPoint_ForcesValidNodesToTheFixedDeviation()
        {
            SCALARCONTROL.MonitorModelName = SCALARCONTROL.SupportMonitorModel.PA32UT50;
            FullDisplay full = new FullDisplay(UHD);
            foreach (Node node in full.Disrict)
                Measured.Fill(node, 200);
            // Every node reads 200, and only node (30, 17) is flagged valid.
            full.Valid[30, 17] = true;
            string dir = full.WorkingDirectory = Measured.TempFolder();

            full.GenerateUCData_TestPoint(true, false);

            foreach (string name in new[] { "Uni.txt", "UniTmp.txt", "UniBin.bin", "UniCGainBin.bin",
                "UniReduceBin_PA32U_TestPoint.Bin.Test", "UniReduceBin_PA329_TestPoint.Bin.Test" })
                Assert.True(File.Exists(Path.Combine(dir, name)), name);
            string[] uni = File.ReadAllLines(Path.Combine(dir, "Uni.txt"));
            // The third line of Uni.txt holds 0x44 six times.
            Assert.Equal("0x44,\t0x44,\t0x44,\t0x44,\t0x44,\t0x44", uni[2]);
            List<List<string[]>> tables = ReadTables(Path.Combine(dir, "UniTmp.txt"));
            // The valid node gets 192 in the first table and 128 in the second, while its
            // unflagged neighbour at column 29 stays at 255.
            Assert.Equal("192", tables[0][17][30]);
            Assert.Equal("255", tables[0][17][29]);
            Assert.Equal("128", tables[1][17][30]);
        }

        [Fact]
        public void GenerateUCData_GreyOnlyPanelTakesTheMonoPath()
        {
            // Only grey levels are measured here, so the colour path would have no primaries to
            // invert; GenerateUCData(false, ...) takes the grey-only path instead.
            FullDisplay full = MeasuredPanel(SCALARCONTROL.SupportMonitorModel.PA32UH, false);

            full.GenerateUCData(false, false);

            double expected = 255 * Math.Pow(200 / 250.0, 1 / 2.2);
            Assert.All(full.Disrict[30, 17].CT_TarCoor[0].CT_Gain, g => Assert.Equal(expected, g, 0));
            // The corner nodes at 200 are the dimmest, so they are left near full drive.
            Assert.All(full.Disrict[0, 0].CT_TarCoor[0].CT_Gain, g => Assert.InRange(g, 254.0, 255.0));
            // A model outside the full-grid pair writes only its own 61 x 35 nodes.
            List<List<string[]>> tables = ReadTables(Path.Combine(full.WorkingDirectory, "UniTmp.txt"));
            // PA32UH writes 35 rows of 61 values rather than the 41 x 65 of PA32UT50.
            Assert.Equal(35, tables[0].Count);
            Assert.Equal(61, tables[0][0].Length);
            // The mono path gives every channel the same gain, and tables 0, 5 and 10 agree at the
            // centre node.
            Assert.Equal(tables[0][17][30], tables[5][17][30]);
            Assert.Equal(tables[0][17][30], tables[10][17][30]);
        }
    }
}
