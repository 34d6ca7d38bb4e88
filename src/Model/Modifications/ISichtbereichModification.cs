/*
 * Declares adding, renaming, re-bounding, selecting and removing named Sichtbereich entries
 * bounded by min and max vectors.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public interface ISichtbereichModification
    {
        ISichtbereich AddSichtbereich(string name, Vector min, Vector max);
        void SetName(ISichtbereich sichtbereich, string name);

        void SelectSichtbereich(ISichtbereich sichtbereich);

        void SetMinMax(ISichtbereich sichtbereich, Vector min, Vector max);

        void RemoveSichtbereich(ISichtbereich sichtbereich);
    }
}
