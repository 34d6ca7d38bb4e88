using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Bauteile;
using Xunit;
using static RALRAREX.Tests.Modell;

namespace RALRAREX.Tests
{
    /// <summary>
    /// The rows of the building-part list, loaded from the model.
    /// </summary>
    public class BauteileTests
    {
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
