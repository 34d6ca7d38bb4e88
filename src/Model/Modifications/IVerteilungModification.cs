/*
 * Declares the write operations for distributions: creating one with position, plane, extents,
 * resolution and calculation parameters, storing computed data and calculation status, editing
 * name, visibility, geometry and parameters, removing one, and flagging all distributions as dirty
 * in a single call.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public interface IVerteilungModification
    {

        void MarkiereAlleVerteilungenDirty();

        IVerteilung AddVerteilung(string name,
                                  Vector position,
                                  Ebene dimensionen,
                                  double dim1, double dim2, double aufloesung,
                                  bool sichtbar,
                                  bool raumKorrektur,
                                  bool adaptiv,
                                  int zeit);

        /// <summary>
        /// The daten array is stored together with datenWidth, which is read back as
        /// IVerteilung.DatenWidth.
        /// </summary>
        void SetBerechneteDaten(IVerteilung verteilung, float[] daten, int datenWidth);

        /// <summary>
        /// Status and progress are set together and read back as IVerteilung.Status and Progress.
        /// </summary>
        void SetStatus(IVerteilung verteilung, VerteilungStatus status, double progress);

        void SetName(IVerteilung verteilung, string name);
        void SetVisible(IVerteilung verteilung, bool sichtbar);
        void SetDimensions(IVerteilung verteilung, Vector position, Ebene dimensionen, double dim1, double dim2, double aufloesung);

        void SetParameter(IVerteilung verteilung, bool raumKorrektur, bool adaptiv, int zeit);

        void RemoveVerteilung(IVerteilung verteilung);

    }
}
