using System;
using System.Globalization;

namespace RALRAREX.Application.Model.Primitives
{
    /// <summary>
    /// An RGBA colour with channels from 0 to 1.
    /// </summary>
    public struct Color
    {
        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }

        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Channels on a 0 to 255 scale.
        /// </summary>
        public Color(byte r, byte g, byte b, byte a)
            : this(r / 255f, g / 255f, b / 255f, a / 255f)
        {
        }

        /// <summary>
        /// Scales all four channels, alpha included.
        /// </summary>
        public static Color operator *(Color c, double f)
        {
            return new Color((float)(c.R * f), (float)(c.G * f), (float)(c.B * f), (float)(c.A * f));
        }

        /// <summary>
        /// "#RRGGBBAA", read back by TryParse.
        /// </summary>
        public string ToHexString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(R), ToByte(G), ToByte(B), ToByte(A));
        }

        /// <summary>
        /// Reads "#RRGGBBAA"; false for anything else.
        /// </summary>
        public static bool TryParse(string s, out Color color)
        {
            color = default;
            if (s == null || !s.StartsWith("#") || s.Length != 9
                || !uint.TryParse(s.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }
            color = new Color((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }

        public System.Windows.Media.Color ToWindowsColor()
        {
            return System.Windows.Media.Color.FromArgb(ToByte(A), ToByte(R), ToByte(G), ToByte(B));
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255);
        }
    }
}
