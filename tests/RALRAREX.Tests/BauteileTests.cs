using System.Collections.Generic;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Bauteile;
using Xunit;

namespace RALRAREX.Tests
{
    /// <summary>
    /// The rows of the building-part list, loaded from the model.
    /// </summary>
    public class BauteileTests
    {
        static readonly MaterialManager MATERIALIEN = new MaterialManager(Sysdata.DIR);
        static readonly NuklidManager NUKLIDE = new NuklidManager(Sysdata.DIR);

        class Wand : IBauteil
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
            public IEnumerable<IUnterbauteil> Unterbauteile => new IUnterbauteil[0];
        }

        [Fact]
        public void BauteilZeileZeigtFnDesTestnuklidsBeiEigenerDichte()
        {
            var wand = new Wand { Ausdehnung = new Vector(0.2, 2, 3), Dichte = 4.6 };
            var zeile = new BauteilViewModel(wand, null);

            // 20 cm at 4.6 g/cm³ count as 40 cm of the table's 2.3 g/cm³
            Assert.Equal(20, zeile.ErmittelteDicke, 9);
            Assert.Equal(40, zeile.RefDicke, 9);
            Assert.Null(zeile.FN);

            zeile.UpdateTestNuklid(NUKLIDE.TryGetNuklid("Cs-137"), false);
            Assert.Equal(1 / wand.Material.RPSFs.GetNuklidRPSFs("Cs-137").GetRPSF(40), zeile.FN.Value, 9);

            // the "no nuclide" entry of the list reaches the rows as null
            zeile.UpdateTestNuklid(null, false);
            Assert.Null(zeile.FN);
        }
    }
}
