/*
 * Collects the 3D color scheme, the dose-rate color scale and the calculation limits, reads them
 * from user and application configuration, and writes them back. The parameterized constructor
 * first runs the default constructor, then overrides only what the configuration supplies. The two
 * Write methods store the current values in the same configuration fields, with colors as hex
 * strings and the last scale entry without a threshold. ConvertDosisleistungsColors and
 * StringToColor are the shared parsing helpers and can also be called on their own.
 */
using System;
using System.Collections.Generic;

using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Primitives;

namespace RALRAREX.Application.Model.Settings
{
    public class ProgramSettings
    {
        /// <summary>
        /// Chaining to this() makes every color start at its built-in value. StringToColor then
        /// keeps that value whenever a configured string is missing or unparsable.
        /// </summary>
        public ProgramSettings(User userConfiguration, Configuration.Application appConfiguration) : this()
        {
            if (userConfiguration?.Window3D != null)
            {
                var window3D = userConfiguration.Window3D;
                ColorAufpunkt = StringToColor(window3D.ColorAufpunkt, ColorAufpunkt);
                ColorAufpunktHighlight = StringToColor(window3D.ColorAufpunktHighlight, ColorAufpunktHighlight);
                ColorQuelle = StringToColor(window3D.ColorQuelle, ColorQuelle);
                ColorQuelleHighlight = StringToColor(window3D.ColorQuelleHighlight, ColorQuelleHighlight);
                ColorBauteil = StringToColor(window3D.ColorBauteil, ColorBauteil);
                ColorBauteilHighlight = StringToColor(window3D.ColorBauteilHighlight, ColorBauteilHighlight);
                BauteilLineHighlighting = window3D.BauteilLineHighlighting;
                // Sub-part colors fall back to the part colors assigned just above, not to the
                // built-in defaults. So a configuration that sets only ColorBauteil colors
                // sub-parts the same way, which depends on the part colors being assigned first.
                ColorUnterBauteil = StringToColor(window3D.ColorUnterBauteil, ColorBauteil);
                ColorUnterBauteilHighlight = StringToColor(window3D.ColorUnterBauteilHighlight, ColorBauteilHighlight);
                // The sub-part flag is nullable in the configuration; when it is unset it follows
                // the part flag.
                UnterBauteilLineHighlighting = window3D.UnterBauteilLineHighlighting ?? window3D.BauteilLineHighlighting;
            }

            // A null or empty color list means the defaults are used. A list with entries is
            // validated strictly, and a malformed one throws and aborts construction.
            if (appConfiguration?.GrenzwertColors != null && appConfiguration.GrenzwertColors.Length != 0)
            {
                DosisleistungsColors = ConvertDosisleistungsColors(appConfiguration.GrenzwertColors);
            }
            else
            {
                DosisleistungsColors = GetDefaultDosisleistungsColors();
            }
            // Replaces the default-built settings from this() with ones read from the
            // configuration, where each value still falls back on its own.
            Berechnung = new BerechnungSettings(appConfiguration);
        }

        public ProgramSettings()
        {
            ColorAufpunkt = new Color(0.9f, 0.9f, 0.1f, 1f);
            ColorAufpunktHighlight = new Color(1f, 0.9f, 0.1f, 1f);
            ColorQuelle = new Color(0.9f, 0.2f, 0.2f, 1f);
            ColorQuelleHighlight = new Color(1f, 0.3f, 0.3f, 1f);
            ColorBauteil = new Color(0.9f, 0.9f, 0.9f, 1f);
            ColorBauteilHighlight = new Color(1f, 0.5f, 0.5f, 1f);
            BauteilLineHighlighting = true;
            ColorUnterBauteil = new Color(0.9f, 0.9f, 0.9f, 1f);
            ColorUnterBauteilHighlight = new Color(1f, 0.5f, 0.5f, 1f);
            UnterBauteilLineHighlighting = true;

            DosisleistungsColors = GetDefaultDosisleistungsColors();
            Berechnung = new BerechnungSettings();
        }

        public BerechnungSettings Berechnung { get; set; }

        #region Farbschema 3D

        public Color ColorAufpunkt { get; set; }
        public Color ColorAufpunktHighlight { get; set; }
        public Color ColorQuelle { get; set; }
        public Color ColorQuelleHighlight { get; set; }
        public Color ColorBauteil { get; set; }
        public Color ColorBauteilHighlight { get; set; }
        public bool BauteilLineHighlighting { get; set; }

        public Color ColorUnterBauteil { get; set; }
        public Color ColorUnterBauteilHighlight { get; set; }
        public bool UnterBauteilLineHighlighting { get; set; }

        /// <summary>
        /// Ordered threshold-color pairs for dose-rate coloring. In both the defaults and the
        /// converted configuration the last key is positive infinity, so the scale has no finite
        /// upper end.
        /// </summary>
        public KeyValuePair<double, Color>[] DosisleistungsColors { get; set; }

        /// <summary>
        /// Requires at least two entries. Every entry except the last must have a threshold, the
        /// last must not, and the last becomes positive infinity; for example, thresholds 0.2, 0.5
        /// and none yield keys 0.2, 0.5 and infinity. Entries keep their configured order and are
        /// not sorted. An empty or unparsable color string becomes default(Color) rather than an
        /// error.
        /// </summary>
        public static KeyValuePair<double, Color>[] ConvertDosisleistungsColors(GrenzwertColorSetting[] settings)
        {
            if (settings.Length < 2)
            {
                throw new Exception("Grenzwert-Farb-Einstellung muss mindestens aus zwei Einträgen bestehen.");
            }

            var result = new KeyValuePair<double, Color>[settings.Length];
            for (var i = 0; i < result.Length; ++i)
            {
                var setting = settings[i];

                if (((i < result.Length - 1)) && (!setting.Grenzwert.HasValue))
                {

                    throw new Exception("Grenzwert-Farb-Einstellung ist ungültig: Grenzwert ist nicht gesetzt.");
                }

                if ((i == result.Length - 1) && (setting.Grenzwert.HasValue))
                {
                    throw new Exception("Grenzwert-Farb-Einstellung ist ungültig: Letzter Grenzwert darf nicht gesetzt sein.");
                }

                result[i] = new KeyValuePair<double, Color>(setting.Grenzwert ?? double.PositiveInfinity, StringToColor(setting.Color, default));
            }

            return result;
        }

        /// <summary>
        /// Eight ascending thresholds ending in positive infinity. WriteToApplicationConfiguration
        /// turns these into a list whose threshold shape ConvertDosisleistungsColors accepts.
        /// </summary>
        public static KeyValuePair<double, Color>[] GetDefaultDosisleistungsColors()
        {
            return new KeyValuePair<double, Color>[]
            {
                new KeyValuePair<double, Color>(0.13, new Color(218, 255, 218, 255)),
                new KeyValuePair<double, Color>(0.20, new Color(124, 217, 40, 255)),
                new KeyValuePair<double, Color>(0.50, new Color(231, 202, 41, 255)),
                new KeyValuePair<double, Color>(3.0, new Color(255, 146, 38, 255)),
                new KeyValuePair<double, Color>(5.0, new Color(255, 130, 50, 255)),
                new KeyValuePair<double, Color>(10, new Color(255, 109, 61, 255)),
                new KeyValuePair<double, Color>(3000, new Color(225, 0, 5, 255)),
                new KeyValuePair<double, Color>(double.PositiveInfinity, new Color(142, 0, 0, 255)),
            };
        }

        #endregion

        /// <summary>
        /// Creates the Window3D section if it is absent, then overwrites the fields the constructor
        /// reads from it, with colors as hex strings.
        /// </summary>
        public void WriteToUserConfiguration(User userConfig)
        {
            if (userConfig == null)
            {
                throw new ArgumentNullException("userConfig");
            }

            if (userConfig.Window3D == null)
            {
                userConfig.Window3D = new Window3DSettings();
            }
            userConfig.Window3D.BauteilLineHighlighting = BauteilLineHighlighting;
            userConfig.Window3D.UnterBauteilLineHighlighting = UnterBauteilLineHighlighting;
            userConfig.Window3D.ColorAufpunkt = ColorAufpunkt.ToHexString();
            userConfig.Window3D.ColorAufpunktHighlight = ColorAufpunktHighlight.ToHexString();
            userConfig.Window3D.ColorQuelle = ColorQuelle.ToHexString();
            userConfig.Window3D.ColorQuelleHighlight = ColorQuelleHighlight.ToHexString();
            userConfig.Window3D.ColorBauteil = ColorBauteil.ToHexString();
            userConfig.Window3D.ColorBauteilHighlight = ColorBauteilHighlight.ToHexString();
            userConfig.Window3D.ColorUnterBauteil = ColorUnterBauteil.ToHexString();
            userConfig.Window3D.ColorUnterBauteilHighlight = ColorUnterBauteilHighlight.ToHexString();
        }

        /// <summary>
        /// Replaces the whole color list and the whole limits block and sets both hour bases;
        /// Berechnung must not be null here. Devices get no yearly limit, as in
        /// GetGrenzwertTypSetting.
        /// </summary>
        public void WriteToApplicationConfiguration(Configuration.Application applicationConfig)
        {
            if (applicationConfig == null)
            {
                throw new ArgumentNullException(nameof(applicationConfig));
            }

            // set grenzwertColors
            applicationConfig.GrenzwertColors = new GrenzwertColorSetting[DosisleistungsColors.Length];
            // The last entry is written without a threshold, which is the rule
            // ConvertDosisleistungsColors checks on load. Its positive-infinity key is therefore
            // never stored.
            for (var i = 0; i < applicationConfig.GrenzwertColors.Length; ++i)
            {
                double? grenzwert = null;
                if (i < applicationConfig.GrenzwertColors.Length - 1)
                {
                    grenzwert = DosisleistungsColors[i].Key;
                }
                applicationConfig.GrenzwertColors[i] = new GrenzwertColorSetting
                {
                    Grenzwert = grenzwert,
                    Color = DosisleistungsColors[i].Value.ToHexString(),
                };
            }

            // set grenzwerte
            applicationConfig.Grenzwerte = new GrenzwertTypSettings
            {
                Bevoelkerung = new GrenzwertTypSetting(Berechnung.Bevoelkerung_uSvPerHour, Berechnung.Bevoelkerung_mSvPerAnno),
                Geraete = new GrenzwertTypSetting(Berechnung.Geraete_uSvPerHour, null),
                Personal = new GrenzwertTypSetting(Berechnung.Personal_uSvPerHour, Berechnung.Personal_mSvPerAnno)
            };
            applicationConfig.StundenProJahrBevoelkerung = Berechnung.Bevoelkerung_hPerAnno;
            applicationConfig.StundenProJahrPersonal = Berechnung.Personal_hPerAnno;
        }

        /// <summary>
        /// Returns defaultColor for null, empty or unparsable input, so a bad configured color
        /// keeps the fallback instead of throwing.
        /// </summary>
        public static Color StringToColor(string color, Color defaultColor)
        {
            if (string.IsNullOrEmpty(color))
            {
                return defaultColor;
            }
            if (Color.TryParse(color, out Color result))
            {
                return result;
            }
            return defaultColor;
        }
    }
}
