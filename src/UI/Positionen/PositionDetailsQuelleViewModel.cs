using System.Collections;
using System.Collections.Generic;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;

namespace RALRAREX.Application.UI.Positionen
{
    /// <summary>
    /// One row per source position: what it contributes at a target position, as worked out by
    /// ViewModelCalculations.GetPositionEinstrahlung.
    /// </summary>
    public class PositionDetailsQuelleViewModel
    {
        /// <summary>
        /// A null stay time and a null set of active source positions give the plain values of the
        /// position, as in the position list.
        /// </summary>
        public static IEnumerable CreateQuellenListe(Project project, IPosition position, int? aufenthaltszeitMin, Dictionary<IQuellePosition, bool> aktiveQuellePositionen)
        {
            var einstrahlung = project.ViewModelCalculations.GetPositionEinstrahlung(position, aufenthaltszeitMin, project.AdaptiveFn, aktiveQuellePositionen);

            var liste = new List<PositionDetailsQuelleViewModel>();
            foreach (var quelle in einstrahlung.Quellen)
            {
                foreach (var quellePosition in quelle.QuellePositionen)
                    liste.Add(new PositionDetailsQuelleViewModel(quelle, quellePosition, aktiveQuellePositionen?.TryGetValue(quellePosition.QuellePos)));
            }
            return liste;
        }

        private PositionDetailsQuelleViewModel(PositionEinstrahlungQuelle quelle, PositionEinstrahlungQuellePosition quellePosition, bool? aktivOverride)
        {
            QuelleLfdNr = quelle.QuelleLfdNr;
            Quelle = quelle.Quelle;
            QuellePosLfdNr = quellePosition.QuellePosLfdNr;
            ReferencedQuellePosition = quellePosition.QuellePos;
            Abstand = quellePosition.Abstand;
            DL_Korr = quellePosition.DL_Korr;
            DL_Max = quellePosition.DL_Max;
            FN_Bauteile = quellePosition.FN_Bauteile;
            FN_Gesamt = quellePosition.FN_Gesamt;
            GetroffeneBauteile = quellePosition.GetroffeneBauteile;
            WirksameAbschirmungen = quellePosition.WirksameAbschirmungen;
            EinstrahlzeitMin = quellePosition.EinstrahlzeitMin;
            EntferntBeiRaumkorrektur = quellePosition.EntferntBeiRaumkorrektur;
            AktivOverride = aktivOverride;
        }

        public IQuellePosition ReferencedQuellePosition { get; }
        public IQuelle Quelle { get; }

        public int QuelleLfdNr { get; }
        public int QuellePosLfdNr { get; }
        public double Abstand { get; }
        public double DL_Korr { get; }
        public double? DL_Max { get; }
        public double? FN_Bauteile { get; }
        public double FN_Gesamt { get; }
        public int GetroffeneBauteile { get; }
        public int WirksameAbschirmungen { get; }
        public int EinstrahlzeitMin { get; }
        public bool EntferntBeiRaumkorrektur { get; }

        /// <summary>
        /// The explicit flag of the reference position, null where none is set; without one the
        /// position counts unless room correction removes it, as in the calculation.
        /// </summary>
        public bool? AktivOverride { get; }
        public bool Aktiv => AktivOverride ?? !EntferntBeiRaumkorrektur;
    }
}
