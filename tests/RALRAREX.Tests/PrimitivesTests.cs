using RALRAREX.Application.Model.Primitives;
using Xunit;

namespace RALRAREX.Tests
{
    public class PrimitivesTests
    {
        [Fact]
        public void ColorHexStringRoundTrips()
        {
            var color = new Color(0.2f, 0.4f, 1f, 0.8f);
            Assert.True(Color.TryParse(color.ToHexString(), out var parsed));
            Assert.Equal(color.ToHexString(), parsed.ToHexString());
            Assert.Equal(0.4f, parsed.G, 2);
        }

        [Theory]
        [InlineData("#FF0000", true)]
        [InlineData("red", false)]
        [InlineData("#12345", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void ColorTryParseRejectsBadTextWithoutThrowing(string text, bool ok)
        {
            Assert.Equal(ok, Color.TryParse(text, out var color));
            if (ok)
            {
                Assert.Equal(1f, color.A);
            }
        }

        [Fact]
        public void ColorByteConstructorScalesTo0To1()
        {
            var color = new Color(218, 255, 0, 255);
            Assert.Equal(218 / 255f, color.R);
            Assert.Equal(1f, color.G);
            Assert.Equal(0f, color.B);
            Assert.Equal("#DAFF00FF", color.ToHexString());
        }

        [Fact]
        public void VectorCrossProductIsRightHandedAndNormalizeKeepsReceiver()
        {
            var x = new Vector(2, 0, 0);
            Assert.Equal(new Vector(0, 0, 1), x.CrossProduct(new Vector(0, 1, 0)).Normalize());
            Assert.Equal(new Vector(1, 0, 0), x.Normalize());
            Assert.Equal(2, x.X);
        }
    }
}
