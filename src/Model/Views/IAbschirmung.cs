/*
 * Read-only view of a shielding layer, giving its material and thickness.
 */
using RALRAREX.Application.Model.Basics;
namespace RALRAREX.Application.Model.Views
{
    public interface IAbschirmung
    {
        Material Material { get; }
        double Dicke { get; }
    }
}
