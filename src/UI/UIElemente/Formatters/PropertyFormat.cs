/*
 * Names the value formats for properties: string, integer and several floating-point variants.
 */
namespace RALRAREX.Application.UI.UIElemente.Formatters
{
    public enum PropertyFormat
    {
        String, Integer,
        Float1,
        Float2,
        Float3,
        Float0or1,
        Float1or2,
        FloatLarge,
        FloatE3,
        Float2to6,
    }
}
