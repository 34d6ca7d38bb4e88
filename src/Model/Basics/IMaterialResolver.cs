/*
 * Declares looking up a Material by its name string.
 */
namespace RALRAREX.Application.Model.Basics
{
    public interface IMaterialResolver
    {
        Material GetMaterial(string materialName);
    }
}
