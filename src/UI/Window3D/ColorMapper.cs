using System.Collections.Generic;
using Mogre;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// Gives a dose rate the colour of its band in App.SETTINGS.DosisleistungsColors, the same
    /// lookup as DosisleistungToColorConverter.
    /// </summary>
    internal class ColorMapper : IColorMapper
    {
        private readonly KeyValuePair<double, Color>[] mColors = App.SETTINGS.DosisleistungsColors;

        public ColourValue ToColor(float dosisLeistung)
        {
            int maxIndex = mColors.Length - 1;
            var color = mColors[maxIndex].Value;
            // The last entry is the catch-all; the first key above the value wins.
            for (int i = 0; i < maxIndex; i++)
            {
                if (dosisLeistung < mColors[i].Key)
                {
                    color = mColors[i].Value;
                    break;
                }
            }

            return new ColourValue(color.R, color.G, color.B, color.A);
        }
    }
}
