/*
 * Maps a float dose rate to a Mogre colour value.
 */
using Mogre;

namespace RALRAREX.Application.UI.Window3D
{
    internal interface IColorMapper
    {
        ColourValue ToColor(float dosisLeistung);
    }
}
