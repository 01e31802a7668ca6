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
            Node node = Measured.Fill(new Node(), 200);

            node.BuildXYZGammaDB2();

            for (int c = 0; c < 3; c++)
                Assert.Equal(1.0, node.m_W255Pat.virP[c], 6);
            Assert.InRange(node.CT_TarCoor[0].CT_Gain.Max(), 254.0, 255.0);
        }

        [Fact]
        public void BuildXYZGammaDB2_WithoutPrimariesThrowsDeterminantZero()
        {
            Node node = Measured.Fill(new Node(), 200, primaries: false);

            ApplicationException ex = Assert.ThrowsAny<ApplicationException>(() => node.BuildXYZGammaDB2());

            Assert.Equal("MatrixDeterminentZero", ex.GetType().Name);
        }
    }
}
