/*
 * Plain implementations of the model interfaces, set by object initialisers, from which the tests
 * build their scenes. Materials and nuclides come from two managers loaded once from Sysdata.DIR
 * and shared by all tests through using static. Building parts carry position and extent as
 * vectors and have no rotation. Sources and their positions must be linked by the test itself.
 */
using System.Collections.Generic;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Tests
{
    /// <summary>
    /// Plain model elements for the tests, with the real base data from sysdata/.
    /// </summary>
    static class Modell
    {
        /// <summary>
        /// Both managers load in the type initialiser; a failure there surfaces as a
        /// TypeInitializationException in every test that uses Modell.
        /// </summary>
        internal static readonly MaterialManager MATERIALIEN = new MaterialManager(Sysdata.DIR);
        internal static readonly NuklidManager NUKLIDE = new NuklidManager(Sysdata.DIR);

        internal class Koerper : IBauteilBase
        {
            /// <summary>
            /// Every part defaults to Beton with no Dicke or Dichte of its own; tests set Dichte to
            /// check density scaling.
            /// </summary>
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
            /// <summary>
            /// Angles are fixed at 0, so parts are axis-aligned boxes reaching from Position to
            /// Position + Ausdehnung.
            /// </summary>
            public double WinkelX => 0;
            public double WinkelY => 0;
            public double WinkelZ => 0;
            public Vector Rotation => default;
        }

        internal class Wand : Koerper, IBauteil
        {
            /// <summary>
            /// Adding a sub-part here does not set its Parent; the test sets it.
            /// </summary>
            public List<IUnterbauteil> Teile { get; } = new List<IUnterbauteil>();
            public IEnumerable<IUnterbauteil> Unterbauteile => Teile;
        }

        internal class Teil : Koerper, IUnterbauteil
        {
            public IBauteil Parent { get; set; }
        }

        internal class Ort : IPosition
        {
            public string Name { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
            public IAbschirmung Abschirmung { get; set; }
        }

        internal class Quelle : IQuelle
        {
            public string Name { get; set; }
            public Nuklid Nuklid { get; set; }
            public double Aktivitaet { get; set; }
            /// <summary>
            /// Defaults of no reduction and one use per day.
            /// </summary>
            public double RedFaktor { get; set; } = 1;
            public int AnzahlProTag { get; set; } = 1;
            public IAbschirmung Abschirmung { get; set; }
            /// <summary>
            /// Filled by hand; creating a QuellePosition for this source does not add it here.
            /// </summary>
            public List<IQuellePosition> Liste { get; } = new List<IQuellePosition>();
            public IEnumerable<IQuellePosition> Positionen => Liste;
        }

        internal class QuellePosition : IQuellePosition
        {
            public IPosition Position { get; set; }
            public IQuelle Quelle { get; set; }
            public double AufenthaltszeitMin { get; set; }
            public double VersatzzeitMin { get; set; }
            public IAbschirmung Abschirmung { get; set; }
        }

        internal class Verteilung : IVerteilung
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
    }
}
