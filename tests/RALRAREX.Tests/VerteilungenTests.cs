/*
 * Checks the corner, read-only flags, 24-hour flag and pixel count that the view model derives for
 * a distribution in the XZ plane.
 */
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Verteilungen;
using Xunit;
using static RALRAREX.Tests.Modell;

namespace RALRAREX.Tests
{
    /// <summary>
    /// The details of a distribution, loaded from the model.
    /// </summary>
    public class VerteilungenTests
    {
        [Fact]
        public void VerteilungDetailsZeigenEckenUndSperrenDieAchseQuerZurEbene()
        {
            var verteilung = new Verteilung { X = 1, Y = 2, Z = 3, Dim1 = 4, Dim2 = 5, Aufloesung = 0.5, Dimensionen = Ebene.XZ, Zeit = 24 };
            var details = new VerteilungViewModel(verteilung, null);

            // In the XZ plane, Dim1 extends X (1+4=5) and Dim2 extends Z (3+5=8), while Y stays at
            // 2.
            Assert.Equal((5.0, 2.0, 8.0), (details.MaxX, details.MaxY, details.MaxZ));
            Assert.Equal((false, true, false), (details.MaxXIsReadonly, details.MaxYIsReadonly, details.MaxZIsReadonly));
            Assert.True(details.Zeit24hSelected);
            // At a resolution of 0.5, 4/0.5 gives 8 points and 5/0.5 gives 10 points.
            Assert.Equal("8x10", details.Bildpunkte);
        }
    }
}
