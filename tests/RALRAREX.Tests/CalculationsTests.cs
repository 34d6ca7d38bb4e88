/*
 * Exercises the calculation layer with the plain model elements of Modell. It covers the line
 * intersector that finds building parts between two points and the daily dose rate of a source
 * position. It also runs VerteilungsBerechnung.Do, which fills a grid of dose rates beside and
 * behind a wall, on both its fast and adaptive paths. The expected values are rebuilt here from
 * the inverse-square law, the decay constant and the RPSF tables, so a change to any formula shows
 * as a numeric mismatch.
 */
using System;
using System.Linq;
using RALRAREX.Application.Calculations;
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using Xunit;
using static RALRAREX.Tests.Modell;

namespace RALRAREX.Tests
{
    public class CalculationsTests
    {
        /// <summary>
        /// Links both ways: the position names its source, and the source's list holds the
        /// position, so code starting from the source finds it too.
        /// </summary>
        static QuellePosition NewQuellePosition(string nuklid, double aktivitaet, double aufenthaltszeitMin, double versatzzeitMin)
        {
            var quelle = new Quelle { Name = "Q", Nuklid = NUKLIDE.GetNuklid(nuklid), Aktivitaet = aktivitaet };
            var position = new QuellePosition { Quelle = quelle, Position = new Ort { Name = "P" }, AufenthaltszeitMin = aufenthaltszeitMin, VersatzzeitMin = versatzzeitMin };
            quelle.Liste.Add(position);
            return position;
        }

        /// <summary>
        /// A wall across the x axis, 30 cm thick, from x = 1 to 1.3.
        /// </summary>
        static Wand NewWand() => new Wand { Name = "Wand", Position = new Vector(1, -5, -5), Ausdehnung = new Vector(0.3, 10, 10) };

        [Fact]
        public void LineIntersectorFindsTheWallsBetweenAndPrefersASubPart()
        {
            var wand = NewWand();
            var tuer = new Teil { Name = "Tür", Parent = wand, Position = new Vector(1, -0.5, -1), Ausdehnung = new Vector(0.3, 1, 2) };
            wand.Teile.Add(tuer);
            var zweite = new Wand { Name = "Zweite", Position = new Vector(2, -5, -5), Ausdehnung = new Vector(0.2, 10, 10) };
            var intersector = new BauteilLineIntersector(new BauteilFinder(new IBauteil[] { wand, zweite }), new BauteilPolygonProvider());
            var quelle = new Vector(0, 0, 0);

            // The line ends at x = 0.5, before the wall at x = 1, so nothing is hit.
            Assert.Empty(intersector.Intersect(quelle, new Vector(0.5, 3, 0)));
            // Along y = 0 the line crosses the door (y from -0.5 to 0.5, z from -1 to 1) rather
            // than its wall, then the second wall at x = 2; sorting by Fx gives that order.
            Assert.Equal(new IBauteilBase[] { tuer, zweite }, intersector.Intersect(quelle, new Vector(3, 0, 0)).OrderBy(h => h.Fx).Select(h => h.Bauteil));
            // At x = 1 this line is at y = 2, outside the door, so the wall itself is reported.
            Assert.Same(wand, Assert.Single(intersector.Intersect(quelle, new Vector(1.5, 3, 0))).Bauteil);
        }

        [Fact]
        public void LineIntersectorReportsWhereTheLineEntersAPart()
        {
            var decke = new Wand { Name = "Decke", Position = new Vector(-5, -5, 2), Ausdehnung = new Vector(10, 10, 0.3) };
            var intersector = new BauteilLineIntersector(new BauteilFinder(new IBauteil[] { decke }), new BauteilPolygonProvider());

            var hit = Assert.Single(intersector.Intersect(new Vector(0, 0, 5), new Vector(0, 0, 0)));

            // The ceiling spans z from 2 to 2.3; coming down from z = 5, the line enters at its
            // top face, 2.7 from the start.
            Assert.Equal(2.3, hit.Hit.Z, 9);
            Assert.Equal(2.7, hit.Fx, 9);
        }

        [Fact]
        public void DailyDoseRateOfASourcePositionFollowsItsFormula()
        {
            // 2 GBq F-18, 60 min offset, 30 min stay, 4 times a day, over an 8 h day
            var position = NewQuellePosition("F-18", 2, 30, 60);
            ((Quelle)position.Quelle).AnzahlProTag = 4;
            var nuklid = position.Quelle.Nuklid;
            double tau = Math.Log(2) / 109.77;
            Assert.Equal(tau, nuklid.Tau, 12);

            // DL = A * h10 * 1000 * exp(-tau * versatz) * (1 - exp(-tau * T)) / (tau * T) * (4 * 30 min) / 480 min
            double erwartet = 2 * 0.155 * 1000 * Math.Exp(-tau * 60) * (1 - Math.Exp(-tau * 30)) / (tau * 30) * 120 / 480;
            // Four stays of 30 min are 120 of the 480 min in 8 h, a factor of 0.25.
            Assert.Equal(erwartet, position.GetDL_h_pro_Tag(8), 9);
            // without a day length the stay does not scale the rate
            Assert.Equal(erwartet * 4, position.GetDL_h_pro_Tag(null), 9);

            // a reduction factor other than 1 replaces decay and time mean
            ((Quelle)position.Quelle).RedFaktor = 0.5;
            // The stay fraction 120/480 still applies on top of the factor 0.5.
            Assert.Equal(2 * 0.155 * 1000 * 0.5 * 120 / 480, position.GetDL_h_pro_Tag(8), 9);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DistributionBesideAndBehindAWall(bool adaptiv)
        {
            // Co-60 at the origin; a 30 cm concrete wall at x = 1 covering y >= 0; the grid lies
            // behind it on z = 0, x from 2 to 4, y from -2 to 2.
            var position = NewQuellePosition("Co-60", 1, 600, 0);
            var verteilung = new Verteilung { X = 2, Y = -2, Dim1 = 2, Dim2 = 4, Aufloesung = 0.5, Dimensionen = Ebene.XY, Zeit = 8, Adaptiv = adaptiv };
            var wand = new Wand { Name = "Wand", Position = new Vector(1, 0, -5), Ausdehnung = new Vector(0.3, 10, 10) };
            var quellen = new IQuelle[] { position.Quelle };
            var bauteile = new IBauteil[] { wand };
            double rate = position.GetDL_h_pro_Tag(8);
            double rpsf = wand.Material.RPSFs.GetNuklidRPSFs("Co-60").GetRPSF(30);
            // Gives a clear attenuation, so rows behind the wall cannot pass for rows beside it.
            Assert.True(rpsf < 0.5);

            var daten = VerteilungsBerechnung.Do(verteilung, quellen, bauteile, out int width);
            VerteilungsBerechnung.GetTextureDimensions(2, 4, 0.5, out int w, out int h);
            Assert.Equal(w, width);
            Assert.Equal(w * h, daten.Length);

            // the fast path spaces its grid by count - 1, the adaptive one by count
            Func<int, int, double> r2 = adaptiv
                ? (Func<int, int, double>)((x, y) => Math.Pow(2 + x * 2.0 / w, 2) + Math.Pow(-2 + y * 4.0 / h, 2))
                : (x, y) => Math.Pow(2 + x * 2.0 / (w - 1), 2) + Math.Pow(-2 + y * 4.0 / (h - 1), 2);
            // Row 1 is taken to lie at negative y, where lines from the origin pass beside the
            // wall, and row 6 at positive y, where they cross it.
            const int NEBEN = 1, DAHINTER = 6;
            for (int x = 0; x < w; x++)
            {
                // Precision 3 compares to three decimal places; beside the wall, only the inverse
                // square of the distance lowers the rate.
                Assert.Equal(rate / r2(x, NEBEN), daten[NEBEN * w + x], 3);
                Assert.Equal(rate * rpsf / r2(x, DAHINTER), daten[DAHINTER * w + x], 3);
            }

            // with Raumkorrektur the points no wall shadows drop out
            verteilung.Raumkorrektur = true;
            daten = VerteilungsBerechnung.Do(verteilung, quellen, bauteile, out width);
            // Column 1 is sampled; beside the wall its value is now exactly 0, while behind it the
            // shielded rate stays.
            Assert.Equal(0, daten[NEBEN * w + 1]);
            Assert.Equal(rate * rpsf / r2(1, DAHINTER), daten[DAHINTER * w + 1], 3);

            verteilung.Aufloesung = 0;
            // Both zero resolution and zero extent must throw exactly ArgumentException.
            Assert.Throws<ArgumentException>(() => VerteilungsBerechnung.Do(verteilung, quellen, bauteile, out width));
            verteilung.Aufloesung = 0.5;
            verteilung.Dim2 = 0;
            Assert.Throws<ArgumentException>(() => VerteilungsBerechnung.Do(verteilung, quellen, bauteile, out width));
        }
    }
}
