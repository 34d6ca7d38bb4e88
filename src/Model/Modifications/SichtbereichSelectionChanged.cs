/*
 * A record with no data saying that the view-area selection changed.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public class SichtbereichSelectionChanged : ModificationBase
    {
    }
}
