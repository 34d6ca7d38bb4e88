// Stand-in for DampBase, the library that reads the lists of a legacy project folder, with only
// the members Serializers/LegacyProjectReader.cs calls. The original .dat format is unknown, so
// the load methods read the same lists from plain text files of their own in
// Settings.projektverzeichnis:
//
// - UTF-8, tab-separated, the first line names the columns (any order, case ignored), one row per
//   entry, numbers with "." as decimal point. A missing file is an empty list.
// - "Nr" is the entry's index in its array, counting from 1; index 0 and unlisted indices stay
//   empty (null). The Aufpunkt and Quellen arrays have the model as first index; there is only
//   model 1.
// - The names end in .dat, so Project.SaveAs copies them together with projnam.dat.
//
//   material.dat      Nr, m_name                            -> MatListe.matfeld[Nr]
//   nuklide.dat       Nr, m_name                            -> NUKListe.NUKfeld[Nr]
//   bauteile.dat      Nr, UNr, b_name, b_mat, b_x1, b_y1, b_z1, b_dx, b_dy, b_dz, b_wx, b_wy, b_wz
//                     -> BtlModul.BauteilFeld[Nr, UNr]: UNr 0 is the building part, 1.. its
//                        sub-parts (AnzUBtl = highest UNr); b_mat is a material Nr, 0 for none
//   aufpunkte.dat     Nr, Bezeichnung                       -> AufpListe.APkt_Array[1, Nr]
//   apositionen.dat   Nr, PosNr, m_pos, m_x, m_y, m_z, m_t  -> AufpListe.APktPos_Array[1, Nr, PosNr]
//                     (Nr of the Aufpunkt; a_AnzPos = highest PosNr; m_t in seconds)
//   quellen.dat       Nr, m_name, m_energie, m_nom_akt      -> QuellListe.QPkt_Array[1, Nr]
//                     (m_energie is a nuclide Nr; QModel_Array[1].m_AnzQPkt = highest Nr)
//   qpositionen.dat   Nr, PosNr, m_pos, m_x, m_y, m_z, m_Zeit -> QuellListe.QPos_Array[1, Nr, PosNr]
//                     (Nr of the Quelle; m_AnzQPos = highest PosNr; m_Zeit in hours)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DampBase
{
    public static class Settings
    {
        public static string projektverzeichnis = "";
    }

    public static class MatListe
    {
        public class Mat_Typ
        {
            public string m_name;
        }

        public static Mat_Typ[] matfeld = new Mat_Typ[1];

        public static void init_matfeld()
        {
            matfeld = new Mat_Typ[1];
        }

        public static void load_mat()
        {
            var zeilen = Zeile.Lesen("material.dat");
            matfeld = new Mat_Typ[Zeile.Hoechste(zeilen, "Nr") + 1];
            foreach (var zeile in zeilen)
            {
                matfeld[zeile.Ganz("Nr")] = new Mat_Typ { m_name = zeile.Text("m_name") };
            }
        }
    }

    public static class NUKListe
    {
        public class NUK_Typ
        {
            public string m_name;
        }

        public static NUK_Typ[] NUKfeld = new NUK_Typ[1];

        public static void init_NUKfeld()
        {
            NUKfeld = new NUK_Typ[1];
        }

        public static void load_NUK()
        {
            var zeilen = Zeile.Lesen("nuklide.dat");
            NUKfeld = new NUK_Typ[Zeile.Hoechste(zeilen, "Nr") + 1];
            foreach (var zeile in zeilen)
            {
                NUKfeld[zeile.Ganz("Nr")] = new NUK_Typ { m_name = zeile.Text("m_name") };
            }
        }
    }

    public static class BtlModul
    {
        public class BtlTyp
        {
            public string b_name;
            public int b_mat;
            public double b_x1, b_y1, b_z1;
            public double b_dx, b_dy, b_dz;
            public double b_wx, b_wy, b_wz;
            public int AnzUBtl;
        }

        public static BtlTyp[,] BauteilFeld = new BtlTyp[1, 1];

        public static void init_btlfeld()
        {
            BauteilFeld = new BtlTyp[1, 1];
        }

        public static void load_btl()
        {
            var zeilen = Zeile.Lesen("bauteile.dat");
            BauteilFeld = new BtlTyp[Zeile.Hoechste(zeilen, "Nr") + 1, Zeile.Hoechste(zeilen, "UNr") + 1];
            foreach (var zeile in zeilen)
            {
                BauteilFeld[zeile.Ganz("Nr"), zeile.Ganz("UNr")] = new BtlTyp
                {
                    b_name = zeile.Text("b_name"),
                    b_mat = zeile.Ganz("b_mat"),
                    b_x1 = zeile.Zahl("b_x1"),
                    b_y1 = zeile.Zahl("b_y1"),
                    b_z1 = zeile.Zahl("b_z1"),
                    b_dx = zeile.Zahl("b_dx"),
                    b_dy = zeile.Zahl("b_dy"),
                    b_dz = zeile.Zahl("b_dz"),
                    b_wx = zeile.Zahl("b_wx"),
                    b_wy = zeile.Zahl("b_wy"),
                    b_wz = zeile.Zahl("b_wz")
                };
            }
            foreach (var zeile in zeilen)
            {
                var bauteil = BauteilFeld[zeile.Ganz("Nr"), 0];
                if (bauteil != null)
                {
                    bauteil.AnzUBtl = Math.Max(bauteil.AnzUBtl, zeile.Ganz("UNr"));
                }
            }
        }
    }

    public static class AufpListe
    {
        public class APkt_Typ
        {
            public string Bezeichnung;
            public int a_AnzPos;
        }

        public class APos_Typ
        {
            public string m_pos;
            public double m_x, m_y, m_z;
            public double m_t;
        }

        public static APkt_Typ[,] APkt_Array = new APkt_Typ[2, 1];
        public static APos_Typ[,,] APktPos_Array = new APos_Typ[2, 1, 1];

        // The stand-in has one Aufpunkt model only (index 1), so there is no model list to read.
        public static void init_APktModel_Array()
        {
        }

        public static void einlesen_AModelle()
        {
        }

        public static void init_APkt_Array()
        {
            APkt_Array = new APkt_Typ[2, 1];
        }

        public static void init_APos_Array()
        {
            APktPos_Array = new APos_Typ[2, 1, 1];
        }

        public static void einlesen_APkte()
        {
            var zeilen = Zeile.Lesen("aufpunkte.dat");
            APkt_Array = new APkt_Typ[2, Zeile.Hoechste(zeilen, "Nr") + 1];
            foreach (var zeile in zeilen)
            {
                APkt_Array[1, zeile.Ganz("Nr")] = new APkt_Typ { Bezeichnung = zeile.Text("Bezeichnung") };
            }
        }

        // Reads after einlesen_APkte, whose entries take the position counts.
        public static void einlesen_APositionen()
        {
            var zeilen = Zeile.Lesen("apositionen.dat");
            APktPos_Array = new APos_Typ[2, APkt_Array.GetLength(1), Zeile.Hoechste(zeilen, "PosNr") + 1];
            foreach (var zeile in zeilen)
            {
                int nr = zeile.Ganz("Nr");
                int posNr = zeile.Ganz("PosNr");
                if (nr >= APkt_Array.GetLength(1) || APkt_Array[1, nr] == null)
                {
                    throw new FormatException($"apositionen.dat: Aufpunkt {nr} fehlt in aufpunkte.dat.");
                }
                APktPos_Array[1, nr, posNr] = new APos_Typ
                {
                    m_pos = zeile.Text("m_pos"),
                    m_x = zeile.Zahl("m_x"),
                    m_y = zeile.Zahl("m_y"),
                    m_z = zeile.Zahl("m_z"),
                    m_t = zeile.Zahl("m_t")
                };
                APkt_Array[1, nr].a_AnzPos = Math.Max(APkt_Array[1, nr].a_AnzPos, posNr);
            }
        }
    }

    public static class QuellListe
    {
        public class QModel_Typ
        {
            public int m_AnzQPkt;
        }

        public class QPkt_Typ
        {
            public string m_name;
            public int m_energie;
            public double m_nom_akt;
            public int m_AnzQPos;
        }

        public class QPktPos_Class
        {
            public string m_pos;
            public double m_x, m_y, m_z;
            public double m_Zeit;
        }

        public static QModel_Typ[] QModel_Array = new QModel_Typ[2];
        public static QPkt_Typ[,] QPkt_Array = new QPkt_Typ[2, 1];
        public static QPktPos_Class[,,] QPos_Array = new QPktPos_Class[2, 1, 1];

        public static void init_QModel_Array()
        {
            QModel_Array = new QModel_Typ[2];
        }

        public static void init_QPktArray()
        {
            QPkt_Array = new QPkt_Typ[2, 1];
        }

        public static void init_QPktPosArray()
        {
            QPos_Array = new QPktPos_Class[2, 1, 1];
        }

        public static void load_QModel()
        {
            QModel_Array[1] = new QModel_Typ { m_AnzQPkt = Zeile.Hoechste(Zeile.Lesen("quellen.dat"), "Nr") };
        }

        public static void load_QPkt()
        {
            var zeilen = Zeile.Lesen("quellen.dat");
            QPkt_Array = new QPkt_Typ[2, Zeile.Hoechste(zeilen, "Nr") + 1];
            foreach (var zeile in zeilen)
            {
                QPkt_Array[1, zeile.Ganz("Nr")] = new QPkt_Typ
                {
                    m_name = zeile.Text("m_name"),
                    m_energie = zeile.Ganz("m_energie"),
                    m_nom_akt = zeile.Zahl("m_nom_akt")
                };
            }
        }

        // Reads after load_QPkt, whose entries take the position counts.
        public static void load_QPos()
        {
            var zeilen = Zeile.Lesen("qpositionen.dat");
            QPos_Array = new QPktPos_Class[2, QPkt_Array.GetLength(1), Zeile.Hoechste(zeilen, "PosNr") + 1];
            foreach (var zeile in zeilen)
            {
                int nr = zeile.Ganz("Nr");
                int posNr = zeile.Ganz("PosNr");
                if (nr >= QPkt_Array.GetLength(1) || QPkt_Array[1, nr] == null)
                {
                    throw new FormatException($"qpositionen.dat: Quelle {nr} fehlt in quellen.dat.");
                }
                QPos_Array[1, nr, posNr] = new QPktPos_Class
                {
                    m_pos = zeile.Text("m_pos"),
                    m_x = zeile.Zahl("m_x"),
                    m_y = zeile.Zahl("m_y"),
                    m_z = zeile.Zahl("m_z"),
                    m_Zeit = zeile.Zahl("m_Zeit")
                };
                QPkt_Array[1, nr].m_AnzQPos = Math.Max(QPkt_Array[1, nr].m_AnzQPos, posNr);
            }
        }
    }

    /// <summary>
    /// One row of a list file, its cells looked up by column name.
    /// </summary>
    internal class Zeile
    {
        private readonly string mDatei;
        private readonly Dictionary<string, string> mZellen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private Zeile(string datei)
        {
            mDatei = datei;
        }

        internal static List<Zeile> Lesen(string dateiName)
        {
            var zeilen = new List<Zeile>();
            string datei = Path.Combine(Settings.projektverzeichnis, dateiName);
            if (!File.Exists(datei))
            {
                return zeilen;
            }

            string[] text = File.ReadAllLines(datei);
            if (text.Length == 0)
            {
                return zeilen;
            }
            string[] spalten = text[0].Split('\t');
            foreach (string zeile in text.Skip(1).Where(z => z.Trim().Length > 0))
            {
                string[] zellen = zeile.Split('\t');
                var neu = new Zeile(dateiName);
                for (int i = 0; i < spalten.Length && i < zellen.Length; i++)
                {
                    neu.mZellen[spalten[i].Trim()] = zellen[i].Trim();
                }
                zeilen.Add(neu);
            }
            return zeilen;
        }

        internal static int Hoechste(List<Zeile> zeilen, string spalte)
        {
            return zeilen.Count == 0 ? 0 : zeilen.Max(z => z.Ganz(spalte));
        }

        internal string Text(string spalte)
        {
            if (!mZellen.TryGetValue(spalte, out string wert))
            {
                throw new FormatException($"{mDatei}: Spalte '{spalte}' fehlt.");
            }
            return wert;
        }

        internal int Ganz(string spalte)
        {
            if (!int.TryParse(Text(spalte), NumberStyles.Integer, CultureInfo.InvariantCulture, out int wert) || wert < 0)
            {
                throw new FormatException($"{mDatei}: '{Text(spalte)}' in Spalte '{spalte}' ist keine Nummer.");
            }
            return wert;
        }

        internal double Zahl(string spalte)
        {
            if (!double.TryParse(Text(spalte), NumberStyles.Float, CultureInfo.InvariantCulture, out double wert))
            {
                throw new FormatException($"{mDatei}: '{Text(spalte)}' in Spalte '{spalte}' ist keine Zahl.");
            }
            return wert;
        }
    }
}
