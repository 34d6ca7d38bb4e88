/*
 * Imports a project stored in the older file layout, recognised by a projnam.dat file in its
 * directory, into a ProjectData object. Load first stores the directory in the shared
 * DampBase.Settings.projektverzeichnis, which GetProjectName reads. It then fills Bauteile,
 * Aufpunkte and Quellen in turn. Aufpunkte and Quellen share one positions list, so a location
 * used by both ends up as a single Position that both refer to by name. Each loading step wraps
 * any exception in one that names the failing section.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Persistence;

namespace RALRAREX.Application.Serializers
{
    static class LegacyProjectReader
    {
        public static bool IsLegacyProject(string verzeichnis)
        {
            // Only the existence of projnam.dat is checked, not its content.
            string name = Path.Combine(verzeichnis, "projnam.dat");
            return File.Exists(name);
        }

        public static ProjectData Load(string verzeichnis)
        {
            // Trailing slashes or backslashes are cut and exactly one '/' is appended, so both
            // "proj\" and "proj" become "proj/". This has to happen before any other step reads
            // the directory.
            DampBase.Settings.projektverzeichnis = verzeichnis.TrimEnd(new char[] { '/', '\\' }) + "/";

            var projectData = new ProjectData()
            {
                Name = GetProjectName()
            };

            List<Position> positions = new List<Position>();
            projectData.Bauteile = LoadBauteile();
            // Aufpunkte are loaded before Quellen, so when both use the same coordinates, the
            // Position keeps the name from the Aufpunkt.
            projectData.Aufpunkte = LoadAufpunkte(positions);
            projectData.Quellen = LoadQuellen(positions);
            projectData.Positionen = positions;

            return projectData;
        }

        private static string GetProjectName()
        {
            try
            {
                var name = Path.Combine(DampBase.Settings.projektverzeichnis, "projnam.dat");
                var content = File.ReadAllText(name, Encoding.Default);
                return content.Trim();
            }
            catch (Exception e)
            {
                throw new Exception($"Projektname konnte nicht geladen werden: {e.Message}", e);
            }
        }

        private static List<Bauteil> LoadBauteile()
        {
            try
            {
                // The material list is loaded before the parts because PopulateBauteil looks up
                // material names through each part's index into it.
                DampBase.MatListe.init_matfeld();
                DampBase.MatListe.load_mat();
                DampBase.BtlModul.init_btlfeld();
                DampBase.BtlModul.load_btl();

                List<Bauteil> bauteile = new List<Bauteil>();
                // Index 0 is unused
                for (int i = 1; i <= DampBase.BtlModul.BauteilFeld.GetLength(0) - 1; i++)
                {
                    var bauteil = new Bauteil();
                    PopulateBauteil(DampBase.BtlModul.BauteilFeld[i, 0], bauteil);

                    // Row i, column 0 holds the main part, and columns 1 to AnzUBtl hold its
                    // sub-parts. A part without sub-parts keeps Unterbauteile null rather than an
                    // empty list.
                    for (int j = 1; j <= DampBase.BtlModul.BauteilFeld[i, 0].AnzUBtl; j++)
                    {
                        var unterbauteil = new Unterbauteil();
                        PopulateBauteil(DampBase.BtlModul.BauteilFeld[i, j], unterbauteil);

                        if (bauteil.Unterbauteile == null)
                        {
                            bauteil.Unterbauteile = new List<Unterbauteil>();
                        }
                        bauteil.Unterbauteile.Add(unterbauteil);
                    }
                    bauteile.Add(bauteil);
                }

                return bauteile;
            }
            catch (Exception e)
            {
                throw new Exception($"Fehler beim Laden der Bauteile: {e.Message}", e);
            }
        }

        private static void PopulateBauteil(DampBase.BtlModul.BtlTyp btl, Model.Persistence.BauteilBase bauteil)
        {
            bauteil.Name = btl.b_name.Trim();
            // A part whose material slot is empty keeps Material unset instead of failing.
            if (DampBase.MatListe.matfeld[btl.b_mat] != null)
            {
                bauteil.Material = DampBase.MatListe.matfeld[btl.b_mat].m_name.Trim();
            }

            bauteil.X = btl.b_x1;
            bauteil.Y = btl.b_y1;
            bauteil.Z = btl.b_z1;
            bauteil.dX = btl.b_dx;
            bauteil.dY = btl.b_dy;
            bauteil.dZ = btl.b_dz;
            bauteil.WinkelX = btl.b_wx;
            bauteil.WinkelY = btl.b_wy;
            bauteil.WinkelZ = btl.b_wz;
        }

        private static List<Aufpunkt> LoadAufpunkte(List<Position> positions)
        {
            uint i = 0;
            try
            {
                DampBase.AufpListe.init_APktModel_Array();
                DampBase.AufpListe.init_APkt_Array();
                DampBase.AufpListe.init_APos_Array();
                DampBase.AufpListe.einlesen_AModelle();
                DampBase.AufpListe.einlesen_APkte();
                DampBase.AufpListe.einlesen_APositionen();

                List<Aufpunkt> aufpunkte = new List<Aufpunkt>();

                // Index 0 is unused
                for (i = 1; i <= DampBase.AufpListe.APkt_Array.GetLength(1) - 1; i++)
                {
                    // Only model row 1 of the array is read, and empty slots are skipped, so gaps
                    // in the numbering produce no entries.
                    if (DampBase.AufpListe.APkt_Array[1, i] == null)
                    {
                        continue;
                    }

                    var aufpunkt = new Aufpunkt();
                    aufpunkt.Name = DampBase.AufpListe.APkt_Array[1, i].Bezeichnung.Trim();

                    List<AufpunktPosition> apktPositions = new List<AufpunktPosition>();
                    for (uint j = 1; j <= DampBase.AufpListe.APkt_Array[1, i].a_AnzPos; j++)
                    {
                        apktPositions.Add(ConvertAufpunktPosition(DampBase.AufpListe.APktPos_Array[1, i, j], positions));
                    }

                    aufpunkt.Positionen = apktPositions.ToArray();
                    aufpunkte.Add(aufpunkt);
                }

                return aufpunkte;
            }
            catch (Exception e)
            {
                throw new Exception($"Fehler beim Laden der Aufpunkte: {e.Message}", e);
            }
        }

        private static AufpunktPosition ConvertAufpunktPosition(DampBase.AufpListe.APos_Typ APktPosition, List<Position> positions)
        {
            var aufpunktPosition = new AufpunktPosition();
            var position = GetOrAddPosition(APktPosition.m_pos.Trim(), APktPosition.m_x, APktPosition.m_y, APktPosition.m_z, positions);
            aufpunktPosition.Position = position.Name;
            // m_t is divided by 60 and rounded half up. For example, 150 gives 2.5 + 0.5 = 3, and
            // 89 gives 1.
            aufpunktPosition.AufenthaltszeitMin = (int)(APktPosition.m_t / 60f + 0.5f);

            return aufpunktPosition;
        }

        private static List<Quelle> LoadQuellen(List<Position> positions)
        {
            try
            {
                DampBase.QuellListe.init_QModel_Array();
                DampBase.QuellListe.init_QPktArray();
                DampBase.QuellListe.init_QPktPosArray();
                DampBase.QuellListe.load_QModel();
                DampBase.QuellListe.load_QPkt();
                DampBase.QuellListe.load_QPos();

                // The NUK list must be loaded before the loop, which uses each source's m_energie
                // value as an index into it to get the nuclide name.
                DampBase.NUKListe.init_NUKfeld();
                DampBase.NUKListe.load_NUK();

                List<Quelle> quellen = new List<Quelle>();

                // Index 0 is unused
                for (uint j = 1; j <= DampBase.QuellListe.QModel_Array[1].m_AnzQPkt; j++)
                {
                    // The number of Quellen comes from model 1's m_AnzQPkt, not from the array
                    // length as in LoadAufpunkte.
                    var quelle = new Quelle();
                    quelle.Name = DampBase.QuellListe.QPkt_Array[1, j].m_name.Trim();

                    var nuklid = DampBase.NUKListe.NUKfeld[DampBase.QuellListe.QPkt_Array[1, j].m_energie];
                    quelle.Nuklid = nuklid.m_name.Trim();
                    quelle.Aktivitaet = DampBase.QuellListe.QPkt_Array[1, j].m_nom_akt;

                    List<QuellePosition> quellePositionen = new List<QuellePosition>();
                    for (uint k = 1; k <= DampBase.QuellListe.QPkt_Array[1, j].m_AnzQPos; k++)
                    {
                        quellePositionen.Add(ConvertQuellePosition(DampBase.QuellListe.QPos_Array[1, j, k], positions));
                    }

                    quelle.Positionen = quellePositionen.ToArray();
                    quellen.Add(quelle);
                }

                return quellen;
            }
            catch (Exception e)
            {
                throw new Exception($"Fehler beim Laden der Quellen: {e.Message}", e);
            }
        }

        private static QuellePosition ConvertQuellePosition(DampBase.QuellListe.QPktPos_Class source, List<Position> positions)
        {
            var qPos = new QuellePosition();
            var position = GetOrAddPosition(source.m_pos.Trim(), source.m_x, source.m_y, source.m_z, positions);
            qPos.Position = position.Name;
            // m_Zeit is multiplied by 60 and truncated rather than rounded as for Aufpunkte, so
            // 1.5 gives 90 and 0.99 gives 59.
            qPos.AufenthaltszeitMin = (int)(source.m_Zeit * 60f);
            return qPos;
        }

        private static Position GetOrAddPosition(string name, double x, double y, double z, List<Position> positions)
        {
            // A linear search returns the first stored Position within 0.001 on all three axes,
            // and the given name is then ignored. So (1, 2, 0.0005) reuses an existing (1, 2, 0)
            // under that entry's name. Otherwise a new Position is appended to the shared list.
            foreach (var position in positions)
            {
                if (VeryClose(position.X, x) && VeryClose(position.Y, y) && VeryClose(position.Z, z))
                {
                    return position;
                }
            }

            Position newPosition = new Position()
            {
                Name = name,
                X = x,
                Y = y,
                Z = z
            };
            positions.Add(newPosition);
            return newPosition;
        }

        private static bool VeryClose(double a, double b)
        {
            // The difference must be strictly less than 0.001, so coordinates 0.001 or more apart
            // count as different.
            return Math.Abs(a - b) < 0.001;
        }
    }
}
