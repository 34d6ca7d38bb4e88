/*
 * A record with no data saying that the part order changed; it is not calculation relevant.
 */
namespace RALRAREX.Application.Model.Modifications
{
    public class BauteileOrderChanged : ModificationBase
    {
    }
}
