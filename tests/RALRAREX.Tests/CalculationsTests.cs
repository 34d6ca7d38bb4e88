using System.Collections.Generic;
using System.Linq;
using RALRAREX.Application.Calculations;
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using Xunit;

namespace RALRAREX.Tests
{
    public class CalculationsTests
    {
        static readonly MaterialManager MATERIALIEN = new MaterialManager(Sysdata.DIR);

        class Koerper : IBauteilBase
        {
            public Material Material { get; set; } = MATERIALIEN.GetMaterial("Beton");
            public string Name { get; set; }
            public double X => Position.X;
            public double Y => Position.Y;
            public double Z => Position.Z;
            public Vector Position { get; set; }
            public double dX => Ausdehnung.X;
            public double dY => Ausdehnung.Y;
            public double dZ => Ausdehnung.Z;
            public Vector Ausdehnung { get; set; }
            public double? Dicke { get; set; }
            public double? Dichte { get; set; }
            public double WinkelX => 0;
            public double WinkelY => 0;
            public double WinkelZ => 0;
            public Vector Rotation => default;
        }

        class Wand : Koerper, IBauteil
        {
            public List<IUnterbauteil> Teile { get; } = new List<IUnterbauteil>();
            public IEnumerable<IUnterbauteil> Unterbauteile => Teile;
        }

        class Teil : Koerper, IUnterbauteil
        {
            public IBauteil Parent { get; set; }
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

            Assert.Empty(intersector.Intersect(quelle, new Vector(0.5, 3, 0)));
            Assert.Equal(new IBauteilBase[] { tuer, zweite }, intersector.Intersect(quelle, new Vector(3, 0, 0)).OrderBy(h => h.Fx).Select(h => h.Bauteil));
            Assert.Same(wand, Assert.Single(intersector.Intersect(quelle, new Vector(1.5, 3, 0))).Bauteil);
        }
    }
}
