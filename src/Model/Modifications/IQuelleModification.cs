/*
 * Declares edits of Quelle objects: creating one with a nuclide, activity, daily count and
 * reduction factor, and changing each of these or its name. It also covers removing it and
 * managing its positions with their times, place and shielding.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public interface IQuelleModification
    {
        IQuelle AddQuelle(string name, Nuklid nuklid, double aktivitaet, int anzahlProTag, double redFaktor);

        void SetName(IQuelle quelle, string name);
        void SetPositionsZeiten(IQuellePosition quellePosition, double versatzzeitMin, double verweilzeitMin);
        void SetPosition(IQuellePosition quellePosition, IPosition position);
        void SetAbschirmung(IQuelle quelle, Material material, double dickeM);

        IQuellePosition AddPosition(IQuelle quelle, IPosition position);

        /// <summary>
        /// Shielding can be set on the IQuelle, on one IQuellePosition here, or on the IPosition,
        /// matching the three checks in VerteilungsBerechnung.
        /// </summary>
        void SetAbschirmung(IQuellePosition quelle, Material material, double dickeM);

        void RemovePosition(IQuellePosition quellePosition);

        void SetNuklid(IQuelle quelle, Nuklid nuklid);
        void SetAktivitaet(IQuelle quelle, double aktivitaet);
        void RemoveQuelle(IQuelle quelle);

        void SetRedFaktor(IQuelle quelle, double redFaktor);
        void SetAnzahlProTag(IQuelle quelle, int anzahlProTag);
    }
}
