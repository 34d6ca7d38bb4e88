using RALRAREX.Application;
using RALRAREX.Application.Model.Settings;
using RALRAREX.Application.UI.Window3D;
using Xunit;

namespace RALRAREX.Tests
{
    /// <summary>
    /// The colours a calculated distribution is drawn with in the 3D view.
    /// </summary>
    public class Window3DTests
    {
        [Theory]
        [InlineData(0.05f, 218)]   // below the first limit (0.13): first band
        [InlineData(0.5f, 255)]    // on a limit (0.5): the band above it
        [InlineData(2999f, 225)]   // below the last limit (3000)
        [InlineData(1e6f, 142)]    // above every limit: the open-ended last band
        public void DosisleistungBekommtDieFarbeIhresBandes(float dosisleistung, int rot)
        {
            App.SETTINGS = new ProgramSettings();

            var farbe = new ColorMapper().ToColor(dosisleistung);

            Assert.Equal(rot / 255f, farbe.r, 3);
            Assert.Equal(1f, farbe.a);
        }
    }
}
