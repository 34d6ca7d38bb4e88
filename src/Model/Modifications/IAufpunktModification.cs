/*
 * Declares edits of Aufpunkt objects: creating one with a name, AufpunktTyp and two limit values,
 * and renaming it or changing its type and limits. It also covers adding, moving and removing
 * IAufpunktPosition entries, with an hours value and a nullable active flag per IQuellePosition.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public interface IAufpunktModification
    {
        IAufpunkt AddAufpunkt(string name, AufpunktTyp typ, double dlGrenz_uSvHour, double? dlGrenz_mSvAnno);
        void SetName(IAufpunkt aufpunkt, string name);
        IAufpunktPosition AddPosition(IAufpunkt aufpunkt, IPosition position);

        void SetPosition(IAufpunktPosition aufpunktPosition, IPosition position);
        void SetQuellePositionAktiv(IAufpunktPosition aufpunktPosition, IQuellePosition position, bool? aktiv);
        void SetPositionZeit(IAufpunktPosition aufpunktPosition, double aufenthaltszeitH);
        /// <summary>
        /// Takes the yearly limit first and the hourly one second, the reverse of the order in
        /// AddAufpunkt.
        /// </summary>
        void SetGrenzwerte(IAufpunkt aufpunkt, double? dlGrenzPerAnno, double dlGrenzPerHour);
        void SetTyp(IAufpunkt aufpunkt, AufpunktTyp typ);

        void RemovePosition(IAufpunktPosition aufpunktPosition);
        void RemoveAufpunkt(IAufpunkt aufpunkt);
    }
}
