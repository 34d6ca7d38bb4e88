/*
 * Declares two ways to look up a Nuklid by name.
 */
namespace RALRAREX.Application.Model.Basics
{
    public interface INuklidResolver
    {
        Nuklid GetNuklid(string name);

        Nuklid TryGetNuklid(string name);
    }
}
