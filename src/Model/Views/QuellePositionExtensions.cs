using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.UI.Abschirmung;

using System;

namespace RALRAREX.Application.Model.Views
{
    /// <summary>
    /// Dose-rate calculation for a source at a measuring point.
    /// </summary>
    internal static class QuellePositionExtensions
    {
        /// <summary>
        /// Counts the shieldings at source, on the source-point path and at the point; 0 to 3.
        /// </summary>
        public static int AnzahlAbschirmungen(this IQuellePosition thiss)
        {
            var anzahl = 0;
            if (thiss.Quelle.Abschirmung != null)
            {
                anzahl++;
            }
            if (thiss.Abschirmung != null)
            {
                anzahl++;
            }
            if (thiss.Position.Abschirmung != null)
            {
                anzahl++;
            }
            return anzahl;
        }

        #region Kennzahl

        /// <summary>
        /// Fragt die Dosisleistungskennzahl für den Punkt P ab.
        /// Indizes
        /// x - bezieht sich auf den Punkt P.
        /// i - berücksichtigt Wichtungsfaktoren aus tVersatz und aufenthaltzeitMin
        /// Version: DL_x,i = DL_0 * DL_T,x * tVersatz / (WF_x * WF_i)
        /// </summary>
        /// <param name="thiss">Instanz auf die der Extension einwirken soll</param>
        /// <param name="tVersatz">Die Halbwertszeit für die Berechnung von tVersatz.</param>
        /// <param name="abschirmungFnQuellePosition">Der zwischengespeicherte Wert für Funktion Abschirmung_fn(Quelle, Aufpunkt).</param>
        /// <returns>Die Dosisleistungskennzahl für den Punkt P.</returns>
        public static double GetKennDLx(this IQuellePosition thiss, double? tVersatz = null, double? abschirmungFnQuellePosition = null)
        {
            // Factor 1000 turns mSv into µSv, matching the µSv/h limits.
            var dl0 = thiss.Quelle.GetKennDLo() * 1000.0;
            // The divisor multiplies the shielding functions of source, path and point; each is 1
            // where no shielding applies.
            var wfQ = thiss.Quelle.GetAbschirmungFN();
            // A cached path value may be passed in to avoid recomputing it for many points.
            if (abschirmungFnQuellePosition == null)
            {
                abschirmungFnQuellePosition = thiss.Abschirmung.GetAbschirmungFn(thiss.Quelle.Nuklid);
            }
            wfQ *= abschirmungFnQuellePosition.Value;
            wfQ *= (thiss.Position?.Abschirmung).GetAbschirmungFn(thiss.Quelle.Nuklid);
            var dlx = dl0 / wfQ;

            // Decay over the offset time applies only when the reduction factor is exactly 1; any
            // other value already replaces time weighting.
            if (thiss.Quelle.RedFaktor == 1.0)
            {
                if (tVersatz == null)
                {
                    // Example: tau 0.01 per min and 60 min offset give exp(-0.6) ≈ 0.55.
                    tVersatz = Math.Exp(-thiss.Quelle.Nuklid.Tau * thiss.VersatzzeitMin);
                }
                dlx *= tVersatz.Value;
            }
            return dlx;
        }

        /// <summary>
        /// Frag die gewichtete Aktivität ab.
        /// Version: DL_x = A * exp(-tau * versatzzeit)
        /// </summary>
        /// <param name="thiss">Instanz auf die der Extension einwirken soll</param>
        /// <param name="tVersatz">Die Halbwertszeit für die Berechnung von tVersatz.</param>
        /// <returns>Die gewichtete Aktivität.</returns>
        public static double GetAktivitaet(this IQuellePosition thiss, double? tVersatz = null)
        {
            // Same rule as GetKennDLx: decay is applied only when RedFaktor is exactly 1.
            if (tVersatz == null)
            {
                tVersatz = Math.Exp(-thiss.Quelle.Nuklid.Tau * thiss.VersatzzeitMin);
            }
            var a = thiss.Quelle.Aktivitaet;
            if (thiss.Quelle.RedFaktor == 1.0)
            {
                a = thiss.Quelle.Aktivitaet * tVersatz.Value;
            }
            return a;
        }

        /// <summary>
        /// Frag das Zeitintegralmittel IntMittel ab.
        /// Version: DL_x = DL * (1/tau * exp(-tau * aufenthaltszeit) - 1/tau * exp(-tau * 0)) / aufenthaltszeit
        /// </summary>
        /// <param name="thiss">Instanz auf die der Extension einwirken soll</param>
        /// <returns>Das Zeitintegralmittel</returns>
        public static double GetIntMittel(this IQuellePosition thiss)
        {
            // Umgang mit eingebenem Integral-Mittelwert
            // - Wenn Integral-Mittelwert = fix (!= 1) ist wird dieser eingegebener Wert als Reduktionsfaktor verwendet, egal ob Aufenthaltszeit >0
            // - sonst NUR wenn Aufenthaltszeit>0, wird nach der Berechung des Reduktionsfaktors das Integralmittel angewandt.
            // - In allen anderen Fällen, wird Integral-Mittel auf 1 gesetzt.
            if (thiss.Quelle.RedFaktor == 1.0 && thiss.AufenthaltszeitMin > 0.0)
            {
                // Mean of exp(-tau t) over the stay time T, i.e. (1 - exp(-tau T)) / (tau T); e.g.
                // tau T = 1 gives ≈ 0.63. Tau 0 divides by zero.
                double tau = thiss.Quelle.Nuklid.Tau;
                double i1 = Math.Exp(-tau * thiss.AufenthaltszeitMin);
                double i2 = Math.Exp(-tau * 0);
                return (1.0 / tau * i2 - 1.0 / tau * i1) / thiss.AufenthaltszeitMin;
            }
            else
            {
                return thiss.Quelle.RedFaktor;
            }
        }

        /// <summary>
        /// Gets the Kennzahl that is modified for the Quelle Position Vollplan.
        /// </summary>
        /// <param name="thiss">The instance to work on.</param>
        /// <returns></returns>
        public static double GetKennDLxi(this IQuellePosition thiss)
        {
            // Dose-rate index combined with the time-integral mean or the fixed reduction factor.
            var kennDLxi = thiss.GetKennDLx() * thiss.GetIntMittel();
            return kennDLxi;
        }

        #endregion

        /// <summary>
        /// Frag die Dosisleistung Quelle-Position pro Tag ab.
        /// Ist die Aufenthaltsdauer pro Tag (Aufenthaltszeit * Anzahl pro Tag) kürzer als hours, wird die Kennzahl anteilig gewichtet.
        /// </summary>
        /// <param name="thiss">Die Instanz auf dem die Extension arbeiten soll.</param>
        /// <param name="hours">Die Stunden eines Tages [h]. Sollte eine Aufenthaltszeit von hours länger sein als in der Quelle angegeben, wird mit hours gerechnet.</param>
        /// <param name="kennDLxi">Wenn bereits ausgerechnet der Wert der Kennzahl DLx,i für eine Quelle an einer Position.</param>
        /// <returns>Die Dosisleistung.</returns>
        public static double GetDL_h_pro_Tag(this IQuellePosition thiss, double? hours, double? kennDLxi = null)
        {
            // Minutes of stay per day; only shorter stays scale the rate down, longer ones are
            // capped at the full rate.
            double aufenthaltsdauerProTagMin = thiss.AufenthaltszeitMin * thiss.Quelle.AnzahlProTag;
            if (kennDLxi == null)
            {
                kennDLxi = thiss.GetKennDLxi();
            }
            double dl = kennDLxi.Value;
            // Example: 120 min per day with hours 8 scales the rate by 120/480 = 0.25. Null hours
            // means no scaling.
            if (hours != null && aufenthaltsdauerProTagMin < hours.Value * 60.0)
            {
                dl *= aufenthaltsdauerProTagMin / (hours.Value * 60.0);
            }
            return dl;
        }
    }
}
