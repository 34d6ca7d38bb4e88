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
            Assert.False(Color.TryParse("red", out _));
        }

        [Fact]
        public void ColorByteConstructorScalesTo0To1()
        {
            var color = new Color(218, 255, 0, 255);
            Assert.Equal(218 / 255f, color.R);
            Assert.Equal("#DAFF00FF", color.ToHexString());
        }
    }
}
