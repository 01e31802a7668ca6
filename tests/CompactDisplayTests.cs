/*
 * Checks how CompactDisplay.ToFullDisplay turns a small measured grid into the full node grid:
 * where each area's centre lands, that only those centre nodes are flagged valid, how nodes
 * between centres are interpolated, and how nodes past the outer centres are filled with copies.
 * MeasuredGrid gives each area its own luminance so that copied and interpolated values can be
 * told apart, and AssertCopied tells a real copy from a second reference to the same node.
 */
using System.Drawing;
using System.Linq;
using COLORPLATFORM;
using Xunit;

namespace UniformityCompensation.Tests
{
    public class CompactDisplayTests
    {
        /// <summary>A measured grid at 3840 x 2160, each area a different luminance.</summary>
        static CompactDisplay MeasuredGrid(int areas)
        {
            // The node grid's size follows this static, and other tests change it, so it is fixed
            // before any display is built.
            SCALARCONTROL.MonitorModelName = SCALARCONTROL.SupportMonitorModel.PA32UH;
            CompactDisplay compact = new CompactDisplay(areas, areas);
            compact.MonitorResolution = new Size(3840, 2160);
            for (int h = 0; h < areas; h++)
                for (int v = 0; v < areas; v++)
                    Measured.Fill(compact.Area[h, v], 100 + 20 * h + 5 * v);
            return compact;
        }

        /// <summary>The node at (x, y) is a copy of the one at (fromX, fromY): same values, own object.</summary>
        static void AssertCopied(FullDisplay full, int x, int y, int fromX, int fromY)
        {
            // NotSame fails if the edge node is only a second reference to the source node.
            Assert.NotSame(full.Disrict[fromX, fromY], full.Disrict[x, y]);
            Assert.Equal(full.Disrict[fromX, fromY].m_W255Pat.Y, full.Disrict[x, y].m_W255Pat.Y);
            double rx, ry, rz;
            // Pattern 511 is red at full drive, read through the packed-pattern accessor and
            // compared with the source's m_R255Pat field.
            full.Disrict[x, y].GetPatternXYZ(511, out rx, out ry, out rz);
            Assert.Equal(full.Disrict[fromX, fromY].m_R255Pat.X, rx);
        }

        [Fact]
        public void ToFullDisplay3x3_CentresTheAreasInterpolatesAndCopiesTheRightEdge()
        {
            CompactDisplay compact = MeasuredGrid(3);
            FullDisplay full = new FullDisplay(compact.MonitorResolution);

            compact.ToFullDisplay(ref full);

            Assert.Equal(new[] { 10, 30, 50 }, Enumerable.Range(0, 3).Select(i => compact.AreaPosition[i, 0].X));
            Assert.Equal(new[] { 6, 17, 28 }, Enumerable.Range(0, 3).Select(j => compact.AreaPosition[0, j].Y));
            // Only the nine area centres are flagged valid; interpolated and copied nodes are not.
            Assert.Equal(9, full.Valid.Cast<bool>().Count(v => v));
            Assert.True(full.Valid[30, 17]);
            // Halfway between the areas at columns 10 and 30 of the middle row.
            Assert.Equal((compact.Area[0, 1].m_W255Pat.Y + compact.Area[1, 1].m_W255Pat.Y) / 2, full.Disrict[20, 17].m_W255Pat.Y, 9);
            // Column 50 holds the last centre, so column 55 on the same row is a copy of it; (60,
            // 34) is the far corner, copied from the corner centre (50, 28).
            AssertCopied(full, 55, 17, 50, 17);
            AssertCopied(full, 60, 34, 50, 28);
        }

        [Fact]
        public void ToFullDisplay5x5_CopiesTheFourEdgeBandsOutward()
        {
            CompactDisplay compact = MeasuredGrid(5);
            FullDisplay full = new FullDisplay(compact.MonitorResolution);

            compact.ToFullDisplay(ref full);

            Assert.Equal(new[] { 6, 18, 30, 42, 54 }, Enumerable.Range(0, 5).Select(i => compact.AreaPosition[i, 0].X));
            // The vertical spacing is uneven (7, 7, 7, 6), so each position is checked rather than
            // a step.
            Assert.Equal(new[] { 3, 10, 17, 24, 30 }, Enumerable.Range(0, 5).Select(j => compact.AreaPosition[0, j].Y));
            Assert.Equal(25, full.Valid.Cast<bool>().Count(v => v));
            Assert.Equal(compact.Area[2, 2].m_W255Pat.Y, full.Disrict[30, 17].m_W255Pat.Y, 9);
            // Each edge band is copied from the nearest centre in the same column or row, and
            // corner (0, 0) from corner centre (6, 3).
            AssertCopied(full, 30, 0, 30, 3);
            AssertCopied(full, 30, 34, 30, 30);
            AssertCopied(full, 0, 17, 6, 17);
            AssertCopied(full, 60, 17, 54, 17);
            AssertCopied(full, 0, 0, 6, 3);
            // The far corner (60, 34) carries the values of area (4, 4).
            Assert.Equal(compact.Area[4, 4].m_W255Pat.Y, full.Disrict[60, 34].m_W255Pat.Y, 9);
        }
    }
}
