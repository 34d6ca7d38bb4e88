using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Verteilungen;
using Xunit;

namespace RALRAREX.Tests
{
    /// <summary>
    /// The details of a distribution, loaded from the model.
    /// </summary>
    public class VerteilungenTests
    {
        class Verteilung : IVerteilung
        {
            public string Name { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
            public double Dim1 { get; set; }
            public double Dim2 { get; set; }
            public double Aufloesung { get; set; }
            public bool Raumkorrektur { get; set; }
            public int Zeit { get; set; }
            public Ebene Dimensionen { get; set; }
            public int DatenWidth { get; set; }
            public float[] Daten { get; set; }
            public VerteilungStatus Status { get; set; }
            public double Progress { get; set; }
            public bool Visible { get; set; }
            public bool Adaptiv { get; set; }
        }

        [Fact]
        public void VerteilungDetailsZeigenEckenUndSperrenDieAchseQuerZurEbene()
        {
            var verteilung = new Verteilung { X = 1, Y = 2, Z = 3, Dim1 = 4, Dim2 = 5, Aufloesung = 0.5, Dimensionen = Ebene.XZ, Zeit = 24 };
            var details = new VerteilungViewModel(verteilung, null);

            Assert.Equal((5.0, 2.0, 8.0), (details.MaxX, details.MaxY, details.MaxZ));
            Assert.Equal((false, true, false), (details.MaxXIsReadonly, details.MaxYIsReadonly, details.MaxZIsReadonly));
            Assert.True(details.Zeit24hSelected);
            Assert.Equal("8x10", details.Bildpunkte);
        }
    }
}
