using System;
using System.Collections.Generic;
using System.Linq;
using RALRAREX.Application.Calculations;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Positionen;
using RALRAREX.Application.UI.Quellen;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Aufpunkte
{
    /// <summary>
    /// Represents an aufpunkt and a quelle position.
    /// Has a View-Model, that contains the calculation from aufpunkt position to quelle position.
    /// </summary>
    internal class AufpunktPosQuellenPosViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AufpunktPosQuellenPosViewModel"/> class.
        /// </summary>
        /// <param name="aufpunktPosition"></param>
        /// <param name="quellePosition"></param>
        public AufpunktPosQuellenPosViewModel(IPosition aufpunktPosition, IQuellePosition quellePosition, IBauteilLineIntersector intersector)
        {
            // Straight-line distance in the model's length unit. The window labels it in metres.
            Abstand = (ToVector(aufpunktPosition) - ToVector(quellePosition.Position)).GetLength();
            // Create VM for aufpunktPosition
            Position = new PositionViewModel(aufpunktPosition, ReadonlyEditable.INSTANCE);
            // Wrap modelQuellePosition in VM.
            IViewModelList<SelectablePositionViewModel> availablePositionListe = App.WINDOW_MANAGER.Get<PositionenListeWindow>();
            // Builds the read-only wrappers that feed the header and the source's nuclide.
            QuellePosition = new QuellePositionViewModel(quellePosition, availablePositionListe.List, editable: ReadonlyEditable.INSTANCE);

            Schirmungen = new List<SchirmungEntry>();

            Vector p_q = ToVector(quellePosition.Position);
            Vector p_i = ToVector(aufpunktPosition);

            // With no intersector only the Abschirmung entries of the position, the quelle
            // position and the quelle are listed.
            if (intersector != null)
            {
                // Hits run from the source to the aufpunkt. Each distance is measured from the
                // source, so the sort below orders them along that path.
                foreach (var bauteilHit in intersector.Intersect(p_q, p_i))
                {
                    // Thickness is converted to cm, for example 0.24 × 100 = 24.
                    var dickeCm = bauteilHit.Bauteil.GetDicke() * 100;
                    var vecAbstand = (p_q - bauteilHit.Hit).GetLength();
                    GetBauteilLfdNr(bauteilHit.Bauteil, out var bauteilLfdNr, out var unterbauteilLfdNr);
                    Schirmungen.Add(new SchirmungEntry
                    {
                        DickeCm = dickeCm.ToString("0.##"),
                        Dicke = dickeCm,
                        AbstandValue = vecAbstand,
                        Abstand = vecAbstand.ToString("0.00"),
                        MaterialRef = bauteilHit.Bauteil.Material,
                        Bezeichnung = GetBauteilName(bauteilHit.Bauteil),
                        Dichte = bauteilHit.Bauteil.Dichte ?? bauteilHit.Bauteil.Material.Dichte,
                        UnterBauteilLfdNr = unterbauteilLfdNr,
                        BauteilLfdNr = bauteilLfdNr
                    });
                }
            }

            // The source's position shielding is added only when the source sits at a position
            // other than the aufpunkt's.
            if (QuellePosition.ModelObject.Position != Position.ModelObject)
            {
                // The quelle position has an abschirmung on position level.
                AddAbschirmung(0, 2, $"Abschirmung Position '{QuellePosition.ModelObject.Position.Name}'", QuellePosition.ModelObject.Position.Abschirmung, QuellePosition.Nuklid);
            }

            // The quelle position has an abschirmung on quelle position level.
            AddAbschirmung(0, 1, $"Abschirmung Quelleposition '{QuellePosition.ToString()}'", QuellePosition.ModelObject.Abschirmung, QuellePosition.Nuklid);

            // The quelle position has an abschirmung on quelle level.
            AddAbschirmung(0, 0, $"Abschirmung Quelle '{QuellePosition.ModelObject.Quelle.Name}'", QuellePosition.ModelObject.Quelle.Abschirmung, QuellePosition.Nuklid);

            // The aufpunkt position has an abschirmung on position level.
            AddAbschirmung(Abstand, 0, $"Abschirmung Position '{Position.Name}'", Position.ModelObject.Abschirmung, QuellePosition.Nuklid);

            // Sort all Schirmung entries based on the distance
            Schirmungen.Sort();

            // startdicke is the remaining fraction of the dose rate so far, starting at 1.
            // TryGetDicke maps it to the equivalent thickness of the current material, and that
            // thickness is added on before the layer is evaluated.
            double startdicke = 1;
            double fnGesamt = 1;
            foreach (var schirm in Schirmungen)
            {
                var crpsf = schirm.MaterialRef.RPSFs.GetNuklidRPSFs(quellePosition.Quelle.Nuklid.Name, schirm.Dichte);
                double rpsf = crpsf.GetRPSF(schirm.Dicke);
                // A null result means the fraction cannot be expressed in this material. The layer
                // is then counted as 1 and flagged as overflow.
                var newStartDicke = crpsf.TryGetDicke(startdicke);

                if (newStartDicke.HasValue)
                {
                    schirm.StartDickeCmAdaptiv = newStartDicke.Value.ToString("0.##");
                    var rpsfAdaptiv = crpsf.GetRPSF(schirm.Dicke + newStartDicke.Value);
                    // A layer that would not lower the fraction is clamped so that its factor is
                    // 1.
                    if (rpsfAdaptiv >= startdicke)
                    {
                        // Die Schirmung hat keine Wirkung.
                        rpsfAdaptiv = startdicke;
                    }
                    // Example: a fraction of 0.5 going to 0.1 gives FN adaptiv 5 and a cumulative
                    // value of 10.
                    schirm.FNadaptiv = startdicke / rpsfAdaptiv;
                    schirm.FNadaptiv_kumulativ = 1 / rpsfAdaptiv;
                    schirm.FNadaptivUeberlauf = false;
                    startdicke = rpsfAdaptiv;
                }
                else
                {
                    schirm.FNadaptiv = 1;
                    schirm.FNadaptiv_kumulativ = 1 / startdicke;
                    schirm.FNadaptivUeberlauf = true;
                }

                // The plain FN uses each layer on its own, with no starting thickness. Its product
                // gives FNgesamt.
                schirm.FN = 1 / rpsf;
                fnGesamt *= schirm.FN;
                schirm.FN_kumulativ = fnGesamt;
            }

            FNgesamt = fnGesamt;
            FNgesamtAdaptiv = 1 / startdicke;
        }

        /// <summary>
        /// Sub-components show as "parent - child".
        /// </summary>
        private string GetBauteilName(IBauteilBase bauteil)
        {
            if (bauteil is IUnterbauteil unterbauteil)
                return unterbauteil.Parent.Name + " - " + unterbauteil.Name;
            return bauteil.Name;
        }

        /// <summary>
        /// A null abschirmung adds nothing. It uses the material's density and never an override.
        /// </summary>
        private void AddAbschirmung(double abstand, int abstandTieBreaker, string bezeichnung, IAbschirmung abschirmung, Nuklid nuklid)
        {
            if (abschirmung == null)
                return;

            Schirmungen.Add(new SchirmungEntry
            {
                AbstandValue = abstand,
                Abstand = abstand.ToString("0.00"),
                Dicke = abschirmung.Dicke * 100,
                DickeCm = (abschirmung.Dicke * 100).ToString("0.#"),

                Bezeichnung = bezeichnung,
                MaterialRef = abschirmung.Material,
                Dichte = abschirmung.Material.Dichte,
                AbstandTieBreaker = abstandTieBreaker
            });
        }

        /// <summary>
        /// Both numbers are one-based. A number stays null when the item is not found in its list.
        /// </summary>
        private static void GetBauteilLfdNr(IBauteilBase bauteil, out int? bauteilLfdNr, out int? unterbauteilLfdNr)
        {
            if (bauteil is IUnterbauteil unterbauteil)
            {
                GetBauteilLfdNr(unterbauteil.Parent, out bauteilLfdNr, out _);
                unterbauteilLfdNr = LfdNrOf(unterbauteil.Parent.Unterbauteile, unterbauteil);
                return;
            }

            bauteilLfdNr = LfdNrOf(App.CURRENT_PROJECT.Bauteile, bauteil);
            unterbauteilLfdNr = null;
        }

        private static int? LfdNrOf<T>(IEnumerable<T> items, T search)
        {
            int i = 1;
            foreach (var item in items)
            {
                if (Equals(item, search))
                {
                    return i;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Converts a position to a Vector from its X, Y and Z values.
        /// </summary>
        private static Vector ToVector(IPosition pos)
        {
            return new Vector(pos.X, pos.Y, pos.Z);
        }

        public PositionViewModel Position { get; }

        public QuellePositionViewModel QuellePosition { get; }

        /// <summary>
        /// Gets the fn gesamt.
        /// </summary>
        /// <value>
        /// The fn gesamt.
        /// </value>
        public double FNgesamt { get; }

        /// <summary>
        /// Gets the adaptiv fn gesamt.
        /// </summary>
        /// <value>
        /// The adaptiv fn gesamt.
        /// </value>
        public double FNgesamtAdaptiv { get; }

        /// <summary>
        /// Gets the abstand.
        /// </summary>
        /// <value>
        /// The abstand.
        /// </value>
        public double Abstand { get; }

        /// <summary>
        /// Gets the schirmungen.
        /// </summary>
        /// <value>
        /// The schirmungen.
        /// </value>
        public List<SchirmungEntry> Schirmungen { get; }

        /// <summary>
        /// Represents an schirmung entry in the list.
        /// </summary>
        public class SchirmungEntry : IComparable<SchirmungEntry>
        {
            /// <summary>
            /// Gets or sets the abstand value.
            /// </summary>
            /// <value>
            /// The abstand value.
            /// </value>
            public double AbstandValue { get; set; }

            /// <summary>
            /// Gets or sets the abstand.
            /// </summary>
            /// <value>
            /// The abstand as string with 2 decimal placements.
            /// </value>
            public string Abstand { get; set; }

            /// <summary>
            /// Gets or sets the lfdNr of the bauteil.
            /// </summary>
            public int? BauteilLfdNr { get; set; }

            public int? UnterBauteilLfdNr { get; set; }

            /// <summary>
            /// Gets or sets the bezeichnung.
            /// </summary>
            /// <value>
            /// The bezeichnung.
            /// </value>
            public string Bezeichnung { get; set; }

            public Material MaterialRef { get; set; }
            public string Material => MaterialRef.Name;

            /// <summary>
            /// Gets or sets the dicke in cm as formatted string.
            /// </summary>
            /// <value>
            /// The dicke in cm.
            /// </value>
            public string DickeCm { get; set; }

            /// <summary>
            /// Dichte für die Berechnung des DickeRPSFs, bzw. null wenn nur für DR der Quelle
            /// </summary>
            public double? Dichte { get; set; }

            public double Dicke { get; set; }

            /// <summary>
            /// Gets or sets the fn.
            /// </summary>
            /// <value>
            /// The fn.
            /// </value>
            public double FN { get; set; }

            public double FN_kumulativ { get; set; }

            /// <summary>
            /// Gets or sets the adaptiv fn.
            /// </summary>
            /// <value>
            /// The adaptiv fn.
            /// </value>
            public double FNadaptiv { get; set; }

            public double FNadaptiv_kumulativ { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [adaptiv fn overflow error].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [adaptiv fn overflow error]; otherwise, <c>false</c>.
            /// </value>
            public bool FNadaptivUeberlauf { get; set; }

            /// <summary>
            /// Gets or sets the start dicke.
            /// </summary>
            /// <value>
            /// The start dicke.
            /// </value>
            public string StartDickeCmAdaptiv { get; set; }

            /// <summary>
            /// Gets or sets the order of entries with the same abstand.
            /// </summary>
            public int AbstandTieBreaker { get; set; }

            /// <summary>
            /// Sorts by distance first and then by the tie-breaker.
            /// </summary>
            public int CompareTo(SchirmungEntry other)
            {
                int abstandCompare = AbstandValue.CompareTo(other.AbstandValue);
                if(abstandCompare == 0)
                    return AbstandTieBreaker.CompareTo(other.AbstandTieBreaker);
                return abstandCompare;
            }
        }
    }
}
