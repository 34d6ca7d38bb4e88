/*
 * Writes a small project in the legacy tab-separated .dat format into a temporary folder and reads
 * it with LegacyProjectReader. The test checks name trimming, the nesting of sub-parts and the
 * resolution of material and nuclide numbers to names. It also checks the merging of a source
 * position into a nearby Aufpunkt position.
 */
using System;
using System.IO;
using System.Linq;
using RALRAREX.Application.Serializers;
using Xunit;

namespace RALRAREX.Tests
{
    public class LegacyProjectTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test and calls Dispose after it, so each test gets its
        /// own folder, deleted with its contents.
        /// </summary>
        private readonly string mFolder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private void Schreibe(string datei, params string[] zeilen)
        {
            // Lines are written with '|' for readability and turned into tabs here.
            File.WriteAllLines(Path.Combine(mFolder, datei), zeilen.Select(z => z.Replace('|', '\t')));
        }

        [Fact]
        public void LegacyFolderIsReadWithMergedPositionsMinutesAndResolvedNames()
        {
            // An empty folder is not taken for a legacy project; after the writes below, it is.
            Assert.False(LegacyProjectReader.IsLegacyProject(mFolder));
            Schreibe("projnam.dat", "  Altprojekt  ");
            Schreibe("material.dat", "Nr|m_name", "1|Beton ", "2|Blei");
            Schreibe("nuklide.dat", "Nr|m_name", "1|Co-60", "2|Cs-137");
            Schreibe("bauteile.dat", "Nr|UNr|b_name|b_mat|b_x1|b_y1|b_z1|b_dx|b_dy|b_dz|b_wx|b_wy|b_wz",
                "1|0|Wand|1|0|0|0|0.3|5|3|0|0|90",
                "1|1|Fenster|2|0|1|1|0.3|1|1|0|0|0");
            // Aufpunkt 2 is an empty slot; AP1 lies within 0.001 of the source position Q1.
            Schreibe("aufpunkte.dat", "Nr|Bezeichnung", "1|Arbeitsplatz", "3|Flur");
            Schreibe("apositionen.dat", "Nr|PosNr|m_pos|m_x|m_y|m_z|m_t", "1|1|AP1|1.0004|2|0|90");
            Schreibe("quellen.dat", "Nr|m_name|m_energie|m_nom_akt", "1|Strahler|2|3.7");
            // Q1 lies within 0.001 of AP1, so it reappears under AP1's name; its m_Zeit of 1.5 is
            // expected as 90 minutes, and Q2's 0.999 as 59.
            Schreibe("qpositionen.dat", "Nr|PosNr|m_pos|m_x|m_y|m_z|m_Zeit", "1|1|Q1|1|2|0|1.5", "1|2|Q2|4|2|0|0.999");

            Assert.True(LegacyProjectReader.IsLegacyProject(mFolder));
            var data = LegacyProjectReader.Load(mFolder + "/");

            Assert.Equal("Altprojekt", data.Name);
            var wand = Assert.Single(data.Bauteile);
            Assert.Equal(("Wand", "Beton", 0.3, 90.0), (wand.Name, wand.Material, wand.dX, wand.WinkelZ));
            var fenster = Assert.Single(wand.Unterbauteile);
            Assert.Equal(("Fenster", "Blei", 1.0), (fenster.Name, fenster.Material, fenster.Y));

            Assert.Equal(new[] { "Arbeitsplatz", "Flur" }, data.Aufpunkte.Select(a => a.Name));
            var apos = Assert.Single(data.Aufpunkte[0].Positionen);
            Assert.Equal(("AP1", 2.0), (apos.Position, apos.AufenthaltszeitMin));
            Assert.Empty(data.Aufpunkte[1].Positionen);

            var quelle = Assert.Single(data.Quellen);
            // Numbers resolve to names by Nr: m_energie 2 names Cs-137, and b_mat 1 and 2 name
            // Beton, with its trailing space trimmed, and Blei.
            Assert.Equal(("Strahler", "Cs-137", 3.7), (quelle.Name, quelle.Nuklid, quelle.Aktivitaet));
            Assert.Equal(new[] { ("AP1", 90.0), ("Q2", 59.0) }, quelle.Positionen.Select(p => (p.Position, p.AufenthaltszeitMin)));
            Assert.Equal(new[] { ("AP1", 1.0004), ("Q2", 4.0) }, data.Positionen.Select(p => (p.Name, p.X)));
        }
    }
}
