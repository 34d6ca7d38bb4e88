/*
 * Source-level factors: the weakening from the source's own shielding, and the characteristic dose
 * rate as activity times the nuclide's constant.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.UI.Abschirmung;


namespace RALRAREX.Application.Model.Views
{
    internal static class QuelleExtensions
    {
        /// <summary>
        /// Returns 1 without shielding; otherwise returns 1/RPSF for the nuclide at the shielding
        /// thickness scaled by 100. For example, an RPSF of 0.25 gives a factor of 4.
        /// </summary>
        public static double GetAbschirmungFN(this IQuelle quelle)
        {
            double abschirmung = 1.0;

            if (quelle.Abschirmung != null)
            {
                // Calculate Abschirmung
                var nuklid = quelle.Nuklid;
                var abschirmungsMaterial = quelle.Abschirmung.Material;
                var dicke = quelle.Abschirmung.Dicke * 100; // cm

                var rpsfResolver = abschirmungsMaterial.RPSFs.GetNuklidRPSFs(nuklid.Name);
                var rpsf = rpsfResolver.GetRPSF(dicke);

                abschirmung = 1 / rpsf;
            }

            return abschirmung;
        }

        public static double GetKennDLo(this IQuelle quelle)
        {
            var dl0 = quelle.Aktivitaet * quelle.Nuklid.Aequivalentdosisleistungskonstante;
            return dl0;
        }
    }
}
