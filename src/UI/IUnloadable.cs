/*
 * Implemented by objects that can be unloaded through one call.
 */
namespace RALRAREX.Application.UI
{
    public interface IUnloadable
    {
        void Unload();
    }
}
