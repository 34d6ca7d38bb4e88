using System;
using System.IO;

using Newtonsoft.Json;

using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Persistence
{
    /// <summary>
    /// A distribution's parameters. Its calculated data is not part of the project file but lies
    /// in the file DatenDatei in the project folder: int32 width, int32 count, then count float32
    /// values, little-endian.
    /// </summary>
    public class Verteilung
    {
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Dim1 { get; set; }
        public double Dim2 { get; set; }
        public double Aufloesung { get; set; }
        public Ebene Dimensionen { get; set; }
        public bool Sichtbar { get; set; }
        public bool? Adaptiv { get; set; }
        public bool Raumkorrektur { get; set; }
        public int Zeit { get; set; }
        public string DatenDatei { get; set; }
        public int DatenWidth { get; set; }

        [JsonIgnore]
        public float[] Daten { get; set; }

        public void SaveDaten(string folder)
        {
            if (DatenDatei == null || Daten == null)
            {
                return;
            }
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, DatenDatei))))
            {
                writer.Write(DatenWidth);
                writer.Write(Daten.Length);
                foreach (float wert in Daten)
                {
                    writer.Write(wert);
                }
            }
        }

        /// <summary>
        /// Throws if the file is missing or too short.
        /// </summary>
        public void LoadDaten(string folder)
        {
            if (DatenDatei == null)
            {
                return;
            }
            string fileName = Path.Combine(folder, DatenDatei);
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                // The width is DatenWidth, which the project file holds.
                reader.ReadInt32();
                var daten = new float[reader.ReadInt32()];
                for (int i = 0; i < daten.Length; i++)
                {
                    daten[i] = reader.ReadSingle();
                }
                Daten = daten;
            }
        }
    }
}
