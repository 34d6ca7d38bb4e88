/*
 * Holds the dose-rate limits and yearly hour bases used by calculations. Values come from the
 * application configuration, with built-in fallbacks for anything missing, and
 * GetGrenzwertTypSetting hands out the limit pair for one target type.
 */
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Primitives;

using System.ComponentModel;

namespace RALRAREX.Application.Model.Settings
{
    public class BerechnungSettings
    {
        /// <summary>
        /// Chains to the configuration constructor with null, so every property gets its built-in
        /// fallback value.
        /// </summary>
        public BerechnungSettings() : this(null)
        {
        }

        public BerechnungSettings(Configuration.Application appConfiguration)
        {
            // Null-conditional access down the configuration chain lets each value fall back on
            // its own. For example, a configuration with Personal limits but no Geraete block
            // keeps the Personal values and uses 0.20 µSv/h for devices.
            Geraete_uSvPerHour = appConfiguration?.Grenzwerte?.Geraete?.uSvPerHour ?? 0.20;
            Personal_uSvPerHour = appConfiguration?.Grenzwerte?.Personal?.uSvPerHour ?? 0.50;
            Personal_mSvPerAnno = appConfiguration?.Grenzwerte?.Personal?.mSvPerAnno ?? 1;
            Personal_hPerAnno = appConfiguration?.StundenProJahrPersonal ?? 2000;
            Bevoelkerung_uSvPerHour = appConfiguration?.Grenzwerte?.Bevoelkerung?.uSvPerHour ?? 0.11;
            Bevoelkerung_mSvPerAnno = appConfiguration?.Grenzwerte?.Bevoelkerung?.mSvPerAnno ?? 1;
            Bevoelkerung_hPerAnno = appConfiguration?.StundenProJahrBevoelkerung ?? 8000;
        }

        #region Geräte

        /// <summary>
        /// The System.ComponentModel attributes give label, group and help text to tools that read
        /// them, such as a property grid. The three groups share unit labels, so only the category
        /// tells them apart.
        /// </summary>
        [DisplayName("µSv/h")]
        [Category("Werte Geräte")]
        [Description("Gerätegrenzwert in µSv/h.")]
        public double Geraete_uSvPerHour { get; set; }

        #endregion

        #region Personal

        [DisplayName("µSv/h")]
        [Category("Werte Personal")]
        [Description("Grenzwert für Personal in µSv/h.")]

        public double Personal_uSvPerHour { get; set; }
        [DisplayName("mSv/a")]
        [Category("Werte Personal")]
        [Description("Jahresgrenzwert für Personal in mSv/a.")]
        public double Personal_mSvPerAnno { get; set; }
        [DisplayName("h/a")]
        [Category("Werte Personal")]
        [Description("Berechnungsgrundlage: Stunden pro Jahr für Personal.")]
        public int Personal_hPerAnno { get; set; }

        #endregion

        #region Bevölkerung

        [DisplayName("µSv/h")]
        [Category("Werte Bevölkerung")]
        [Description("Grenzwert für Bevölkerung in µSv/h.")]
        public double Bevoelkerung_uSvPerHour { get; set; }
        [DisplayName("mSv/a")]
        [Category("Werte Bevölkerung")]
        [Description("Jahresgrenzwert für Bevölkerung in mSv/a.")]
        public double Bevoelkerung_mSvPerAnno { get; set; }
        [DisplayName("h/a")]
        [Category("Werte Bevölkerung")]
        [Description("Berechnungsgrundlage: Stunden pro Jahr für Bevölkerung.")]
        public int Bevoelkerung_hPerAnno { get; set; }
        #endregion

        /// <summary>
        /// Builds a new pair of hourly and yearly limits on each call. Devices carry only an hourly
        /// limit, and any enum value not listed returns null, so callers must handle null.
        /// </summary>
        public GrenzwertTypSetting GetGrenzwertTypSetting(AufpunktTyp aufpunktTyp)
        {
            switch (aufpunktTyp)
            {
                case AufpunktTyp.Personal:
                    return new GrenzwertTypSetting(Personal_uSvPerHour, Personal_mSvPerAnno);
                case AufpunktTyp.Bevölkerung:
                    return new GrenzwertTypSetting(Bevoelkerung_uSvPerHour, Bevoelkerung_mSvPerAnno);
                case AufpunktTyp.Gerät:
                    return new GrenzwertTypSetting(Geraete_uSvPerHour, null);
                default:
                    return null;
            }
        }
    }
}
