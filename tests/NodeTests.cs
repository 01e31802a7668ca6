/*
 * Checks Node: storing and reading measured XYZ by packed pattern number, the grey-only mode that
 * rebuilds X and Z, copying, reading colour targets from GP.ini or the defaults, turning targets
 * into per-channel gains with and without primaries, and the text dumps. A pattern number packs
 * colour * 256 + level: 0 to 255 white, 256 to 511 red, 512 to 767 green, 768 to 1023 blue, and
 * each colour's level 255 also fills its m_...255Pat field.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace UniformityCompensation.Tests
{
    public class NodeTests
    {
        [Fact]
        public void BuildXYZGammaDB2_MapsWhiteToFullPrimariesAndGains6500KToFullDrive()
        {
            // Fill's white at 255 is exactly the sum of its three primaries, so white maps to
            // weight 1 on each of them.
            Node node = Measured.Fill(new Node(), 200);

            node.BuildXYZGammaDB2();

            for (int c = 0; c < 3; c++)
                Assert.Equal(1.0, node.m_W255Pat.virP[c], 6);
            // The first target then needs close to full drive on its largest channel.
            Assert.InRange(node.CT_TarCoor[0].CT_Gain.Max(), 254.0, 255.0);
        }

        [Fact]
        public void BuildXYZGammaDB2_WithoutPrimariesThrowsDeterminantZero()
        {
            // With no primaries stored, the R, G and B readings are all zero, so inversion finds
            // no non-zero pivot.
            Node node = Measured.Fill(new Node(), 200, primaries: false);

            ApplicationException ex = Assert.ThrowsAny<ApplicationException>(() => node.BuildXYZGammaDB2());

            // The exception type is matched by name rather than by type.
            Assert.Equal("MatrixDeterminentZero", ex.GetType().Name);
        }

        [Fact]
        public void PatternStore_UnpacksColourAndLevelAndRejectsColoursPastBlue()
        {
            Node node = new Node();
            double x, y, z;

            Assert.True(node.setPatternXYZ(255, 95, 100, 109));
            Assert.True(node.setPatternXYZ(511, 41, 21, 2));
            Assert.True(node.setPatternXYZ(767, 36, 72, 12));
            Assert.True(node.setPatternXYZ(1023, 18, 7, 95));
            // 1300 / 256 is 5, a colour past blue, so the store refuses it.
            Assert.False(node.setPatternXYZ(1300, 1, 2, 3));

            Assert.True(node.GetPatternXYZ(767, out x, out y, out z));
            Assert.Equal(new[] { 36.0, 72, 12 }, new[] { x, y, z });
            Assert.Equal(100, node.m_W255Pat.Y);
            Assert.Equal(41, node.m_R255Pat.X);
            Assert.Equal(72, node.m_G255Pat.Y);
            Assert.Equal(95, node.m_B255Pat.Z);
            Assert.False(node.GetPatternXYZ(1300, out x, out y, out z));
            // A refused read leaves the outputs at zero, and an unset level such as 20 also reads
            // zero.
            Assert.Equal(0, x + y + z);
            node.GetPatternXYZ(20, out x, out y, out z);
            Assert.Equal(0, x + y + z);
        }

        [Fact]
        public void MonoPattern_RebuildsXAndZFromYAtGrey255Chromaticity()
        {
            Node node = new Node();
            // Grey 255 has chromaticity x = 0.3, y = 0.3, z = 0.4.
            node.setPatternXYZ(255, 30, 30, 40);
            double x, y, z;
            Node.MonoPattern = true;
            try
            {
                // In mono mode only Y is kept and X, Z are rebuilt from grey 255's chromaticity:
                // 60 * 0.3 / 0.3 = 60 and 60 * 0.4 / 0.3 = 80.
                node.setPatternXYZ(100, 1, 60, 1);
            }
            finally
            {
                // MonoPattern is shared by every node, so it is switched off even if the store
                // throws.
                Node.MonoPattern = false;
            }

            node.GetPatternXYZ(100, out x, out y, out z);
            Assert.Equal(60, x, 9);
            Assert.Equal(60, y);
            Assert.Equal(80, z, 9);
        }

        [Fact]
        public void SetRGBPattrnXYZ_StoresByColourAndKeepsFullDriveValues()
        {
            Node node = new Node();
            double x, y, z;

            Assert.True(node.setRGBPattrnXYZ(_ColorType._White, 255, 95, 100, 109));
            Assert.True(node.setRGBPattrnXYZ(_ColorType._Blue, 255, 18, 7, 95));
            Assert.True(node.setRGBPattrnXYZ(_ColorType._Red, 40, 4, 2, 1));
            // Colour and level come separately; red at 40 lands at pattern 296, and Black is
            // refused.
            Assert.False(node.setRGBPattrnXYZ(_ColorType._Black, 255, 1, 1, 1));

            Assert.Equal(100, node.m_W255Pat.Y);
            Assert.Equal(95, node.m_B255Pat.Z);
            node.GetPatternXYZ(256 + 40, out x, out y, out z);
            Assert.Equal(new[] { 4.0, 2, 1 }, new[] { x, y, z });
        }

        [Fact]
        public void CopiedNode_KeepsGrey255ItsWhiteAndEveryTarget()
        {
            string folder = Measured.TempFolder();
            // Thirteen targets named T0 to T12, all at (0.3, 0.3).
            File.WriteAllLines(Path.Combine(folder, "GP.ini"), Enumerable.Range(0, 13).Select(i => "T" + i + " 0.3 0.3"));
            Node source = new Node();
            source.ReadIniFile(folder);
            Measured.Fill(source, 200);
            double x, y, z;

            // The copy keeps grey 255, its white field and every target, names included.
            Node copy = new Node(source);

            copy.GetPatternXYZ(255, out x, out y, out z);
            Assert.Equal(200, y);
            Assert.Equal(200, copy.m_W255Pat.Y);
            Assert.Equal(source.m_W255Pat.X, copy.m_W255Pat.X);
            Assert.Equal("T12", copy.CT_TarCoor[12].name);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadIniFile_ParsesEveryTargetWithOrWithoutFinalNewline(bool finalNewline)
        {
            string folder = Measured.TempFolder();
            File.WriteAllText(Path.Combine(folder, "GP.ini"),
                "// name x y\n6500K 0.313 0.329\nMine\t0.300 0.310" + (finalNewline ? "\n" : ""));
            Node node = new Node();

            node.ReadIniFile(folder);

            Assert.Equal(2, node.TargetCTNO);
            Assert.Equal("6500K", node.CT_TarCoor[0].name);
            Assert.Equal("Mine", node.CT_TarCoor[1].name);
            Assert.Equal(0.300, node.CT_TarCoor[1].coor[0]);
            Assert.Equal(0.310, node.CT_TarCoor[1].coor[1]);
            // Two targets still leave the four slots that the grey-only gains fill.
            Measured.Fill(node, 200, primaries: false).BuildXYZGammaDB2_Mono();
        }

        [Fact]
        public void ReadIniFile_WithoutGPIniGivesTheFiveDefaultsOffsetBySxSyCof()
        {
            // The default targets' coordinates before sxCof and syCof are added.
            double[,] literal = { { 0.313, 0.329 }, { 0.326, 0.341 }, { 0.283, 0.297 }, { 0.346, 0.359 }, { 0.299, 0.315 } };
            Node node = new Node();
            // sxCof and syCof are statics added to every default target; they are reset in finally
            // so other tests see zero.
            Node.sxCof = 0.01;
            Node.syCof = -0.02;
            try
            {
                node.ReadIniFile(Measured.TempFolder());
            }
            finally
            {
                Node.sxCof = Node.syCof = 0;
            }

            // Without GP.ini the count is 12 although only five defaults carry names; slot 5
            // onward is unnamed.
            Assert.Equal(12, node.TargetCTNO);
            Assert.Equal("7500K", node.CT_TarCoor[4].name);
            Assert.Equal("", node.CT_TarCoor[5].name);
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(literal[i, 0] + 0.01, node.CT_TarCoor[i].coor[0], 9);
                Assert.Equal(literal[i, 1] - 0.02, node.CT_TarCoor[i].coor[1], 9);
            }
        }

        [Fact]
        public void BuildXYZGammaDB2_GainsUserDefinedAndPrimaryTargets()
        {
            Node node = Measured.Fill(new Node(), 200);
            // Targets 0 to 2 become the red, green and blue primaries.
            node.setRGBasCTXYZ();
            // Half of white: every channel at the level whose gamma-2.2 output is 0.5.
            node.setUserDefinedCTXYZ(5, 0.9505 * 100, 100, 1.089 * 100);

            node.BuildXYZGammaDB2();

            // 255 * 0.5^(1/2.2) is about 186.
            double halfLevel = 255 * Math.Pow(0.5, 1 / 2.2);
            for (int c = 0; c < 3; c++)
                Assert.Equal(halfLevel, node.CT_TarCoor[5].CT_Gain[c], 0);
            Assert.Equal(new[] { "R", "G", "B" }, node.CT_TarCoor.Take(3).Select(t => t.name));
            for (int q = 0; q < 3; q++)
            {
                for (int c = 0; c < 3; c++)
                {
                    // Each primary target drives its own channel near 255 and the other two near
                    // 0.
                    if (c == q)
                        Assert.InRange(node.CT_TarCoor[q].CT_Gain[c], 254.0, 255.0);
                    else
                        Assert.InRange(node.CT_TarCoor[q].CT_Gain[c], 0.0, 1.0);
                }
            }
        }

        [Fact]
        public void BuildXYZGammaDB2_Mono_GainsTheGreyLevelOfEachTargetLuminance()
        {
            Node node = Measured.Fill(new Node(), 200, primaries: false);
            // Each target is white at the Y that grey level gives: 200 * (level / 255)^2.2.
            int[] levels = { 255, 191, 127, 63 };
            for (int q = 0; q < 4; q++)
            {
                double y = 200 * Math.Pow(levels[q] / 255.0, 2.2);
                node.setUserDefinedCTXYZ(q, 0.9505 * y, y, 1.089 * y);
            }

            // The grey-only gains read the level back from the white ramp, so each target's level
            // returns on all three channels.
            node.BuildXYZGammaDB2_Mono();

            for (int q = 0; q < 4; q++)
                Assert.Equal(new double[] { levels[q], levels[q], levels[q] }, node.CT_TarCoor[q].CT_Gain.Select(g => Math.Round(g)));
        }

        [Fact]
        public void DumpXYZDBAndDumpRGBXYZDB_WriteEveryLevelAndNamedTarget()
        {
            string folder = Measured.TempFolder();
            Node node = Measured.Fill(new Node(), 200);
            node.BuildXYZGammaDB2();

            node.DumpXYZDB(Path.Combine(folder, "xyz.txt"));
            node.DumpRGBXYZDB(Path.Combine(folder, "rgb.txt"));

            string[] xyz = File.ReadAllLines(Path.Combine(folder, "xyz.txt"));
            // A header, 256 grey levels, three primaries and five default targets; Gray255 carries
            // 0.9505, 1 and 1.089 times 200, with primary weights of 1.
            Assert.Equal(1 + 256 + 3 + 5, xyz.Length);
            Assert.StartsWith("Gray255\t190.10\t200.00\t217.80\t1.000\t1.000\t1.000\t", xyz[256]);
            Assert.StartsWith("Red\t", xyz[257]);
            Assert.StartsWith("7500K\t", xyz[264]);
            string[] rgb = File.ReadAllLines(Path.Combine(folder, "rgb.txt"));
            // A header, 256 grey lines and the five targets; R255 is 0.4124, 0.2126 and 0.0193
            // times 200.
            Assert.Equal(1 + 256 + 5, rgb.Length);
            Assert.StartsWith("R255\t82.48\t42.52\t3.86\tG255\t", rgb[256]);
            Assert.StartsWith("6500K\t", rgb[257]);
        }

        [Fact]
        public void DumpWRGBXYZDB_OverwritesWithHeaderThenAppendsWithout()
        {
            string file = Path.Combine(Measured.TempFolder(), "wrgb.txt");
            Node node = Measured.Fill(new Node(), 200);

            node.DumpWRGBXYZDB(file, true);
            node.DumpWRGBXYZDB(file, true);
            node.DumpWRGBXYZDB(file, false);

            string[] lines = File.ReadAllLines(file);
            // The second overwrite discards the first, so the file holds one header and two
            // five-line blocks, each ending in a blank line.
            Assert.Equal(1 + 5 + 5, lines.Length);
            Assert.Single(lines, l => l.StartsWith(" \tX"));
            Assert.Equal(2, lines.Count(l => l.StartsWith("Gray255\t")));
            Assert.Equal(2, lines.Count(l => l == ""));
        }
    }
}
