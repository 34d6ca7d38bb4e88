/*
 * Declares creating, removing and editing named positions: coordinates as three doubles, a name,
 * and a shielding given by material and thickness.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public interface IPositionModification
    {
        IPosition AddPosition(string name, double x, double y, double z);

        void RemovePosition(IPosition position);

        void SetName(IPosition position, string name);

        void SetAbschirmung(IPosition position, Material material, double dickeM);

        void SetKoordinaten(IPosition position, double x, double y, double z);
    }
}
