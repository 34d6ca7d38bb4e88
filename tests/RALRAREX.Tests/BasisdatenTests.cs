/*
 * Checks the base-data loaders against the tables shipped in Sysdata.DIR and against a small
 * hand-written table. MaterialManager is tested with its RPSF shielding tables, density scaling
 * and reference materials. The tests also cover the log-linear RPSF interpolation and its inverse
 * TryGetDicke, a material file naming an unknown reference material, and NuklidManager with its
 * half-life units. Each test builds its own manager, so a failed load in one leaves the others
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALRAREX.Application.Model.Basics;
using Xunit;

namespace RALRAREX.Tests
{
    public class BasisdatenTests
    {
        [Fact]
        public void MaterialManagerLoadsShippedTableWithItsRpsfFiles()
        {
            // Loads the real shipped material table, so the names, order and curve values asserted
            // below depend on the data files under Sysdata.DIR.
            var manager = new MaterialManager(Sysdata.DIR);

            Assert.Contains(manager.MaterialFiles, f => Path.GetFileName(f) == MaterialManager.STANDARD_MATERIAL_DATEI && Path.IsPathRooted(f));
            Assert.Equal(new[] { "Beton", "Blei", "Eisen", "Schwerbeton" }, manager.Materials.Select(m => m.Name));
            var beton = manager.GetMaterial("Beton");
            // An unknown material name gives null rather than throwing, unlike an unknown nuclide
            // further down.
            Assert.Null(manager.GetMaterial("Holz"));

            // own tables at own density: the table itself, 1 at 0 cm, inverted by TryGetDicke
            var rpsf = Assert.IsType<RPSF>(beton.RPSFs.GetNuklidRPSFs("Cs-137"));
            Assert.Equal(1, rpsf.GetRPSF(0));
            foreach (var dicke in new[] { 7.5, 33.0, 120.0 })
            {
                Assert.True(rpsf.GetRPSF(dicke) < 1);
                // Precision 6 means six decimal places: thickness to factor and back must return
                // the same centimetres.
                Assert.Equal(dicke, rpsf.TryGetDicke(rpsf.GetRPSF(dicke)).Value, 6);
            }

            // another density scales the thickness: 25 cm at 4.6 counts as 50 cm at 2.3
            var doppelt = beton.RPSFs.GetNuklidRPSFs("Cs-137", 4.6);
            // 4.6 is twice the table density 2.3, so 25 cm are looked up as 50 cm, and the inverse
            // gives the 25 cm back.
            Assert.Equal(rpsf.GetRPSF(50), doppelt.GetRPSF(25), 12);
            Assert.Equal(25, doppelt.TryGetDicke(rpsf.GetRPSF(50)).Value, 6);

            // a reference material uses the other material's tables at its own density
            var schwerbeton = manager.GetMaterial("Schwerbeton");
            Assert.Equal("Beton", schwerbeton.RefMaterialName);
            Assert.Equal(2.3, schwerbeton.RPSFs.RPSFDichte);
            // With the scaling checked above, 23 cm counting as 32 cm of the Beton table means
            // Schwerbeton's own density is 3.2 g/cm³, since 23 × 3.2 / 2.3 = 32.
            Assert.Equal(rpsf.GetRPSF(32), schwerbeton.RPSFs.GetNuklidRPSFs("Cs-137").GetRPSF(23), 12);
        }

        [Fact]
        public void RpsfInterpolatesLogLinearAndHasNoThicknessBeyondItsTable()
        {
            var rpsf = new RPSF(new[] { 0.0, 10, 20 }, new[] { 1, 0.1, 0.001 });

            // The logarithm is interpolated linearly between 10^0 at 0 cm and 10^-1 at 10 cm, so 5
            // cm give 10^-0.5 = √0.1.
            Assert.Equal(Math.Sqrt(0.1), rpsf.GetRPSF(5), 12);
            Assert.Equal(0.001, rpsf.GetRPSF(50));
            // A factor above 1 needs no shielding, so the thickness is 0.
            Assert.Equal(0, rpsf.TryGetDicke(1.5));
            // 0.01 is 10^-2, halfway in log between 10^-1 at 10 cm and 10^-3 at 20 cm, hence 15
            // cm.
            Assert.Equal(15, rpsf.TryGetDicke(0.01).Value, 9);
            // A factor below the table's last value is reached by no listed thickness, so the
            // result is null.
            Assert.Null(rpsf.TryGetDicke(0.0001));
        }

        [Fact]
        public void UnknownNuklidInMaterialTablesThrowsKeyNotFound()
        {
            var manager = new MaterialManager(Sysdata.DIR);

            Assert.Throws<KeyNotFoundException>(() => manager.Materials[0].RPSFs.GetNuklidRPSFs("Xx-1"));
        }

        [Fact]
        public void MaterialFileWithUnknownReferenceMaterialIsRejectedAndTheSetStays()
        {
            var manager = new MaterialManager(Sysdata.DIR);
            var datei = Path.GetTempFileName();
            // One tab-separated row whose RefMaterial Gips is not in the set; the density uses a
            // decimal comma.
            File.WriteAllText(datei, "Material\tDichte (g/cm3)\tDatei\tRefMaterial\tFarbe (r g b a)\nLeicht\t1,2\t\tGips\t1 1 1\n");

            // xUnit's Assert.Throws<Exception> demands exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => manager.Load(datei));
            Assert.NotNull(manager.GetMaterial("Beton"));
            File.Delete(datei);
        }

        [Fact]
        public void NuklidManagerReadsTheNuklidTableWithItsHalfLifeUnits()
        {
            var manager = new NuklidManager(Sysdata.DIR);

            Assert.Equal(new[] { "Co-60", "Cs-137", "Ir-192", "Am-241", "Tc-99m", "F-18" }, manager.Nuklide.Select(n => n.Name));
            // Co-60's half-life is converted from years at 365.25 days each to hours; Ir-192's
            // below from days, Tc-99m's from hours.
            Assert.Equal(5.27 * 365.25 * 24, manager.GetNuklid("Co-60").HWZh, 6);
            Assert.Equal(73.83 * 24, manager.GetNuklid("Ir-192").HWZh, 9);
            Assert.Equal(6.01 * 60, manager.GetNuklid("Tc-99m").HWZmin, 9);
            var f18 = manager.GetNuklid("F-18");
            Assert.Equal(109.77, f18.HWZmin, 9);
            // Tau is the decay constant per minute: ln 2 over the half-life in minutes.
            Assert.Equal(Math.Log(2) / 109.77, f18.Tau, 12);
            Assert.Equal(0.351, manager.GetNuklid("Co-60").Aequivalentdosisleistungskonstante);

            // Names match exactly: "Co-60+" is unknown, so TryGetNuklid gives null and GetNuklid
            // throws.
            Assert.Null(manager.TryGetNuklid("Co-60+"));
            Assert.Throws<KeyNotFoundException>(() => manager.GetNuklid("Co-60+"));
            Assert.DoesNotContain(NuklidManager.NULL, manager.Nuklide);
        }
    }
}
