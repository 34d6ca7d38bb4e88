/*
 * Holds the display values for one Aufpunkt: its editable name and type, plus totals derived from
 * its positions, the project's dose calculation and the calculation settings.
 * LoadFromModelInternal recomputes everything and passes each old and new value to the comparer
 * before assigning it. Commit writes only a changed name or type back through the project's Modify
 * interface and then finishes the modification.
 */
using System;
using System.Linq;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Aufpunkte
{
    class AufpunktViewModel : ViewModelBase<IAufpunkt>
    {
        public AufpunktViewModel(IAufpunkt aufpunkt, IEditable editable, int lfdNr = 0) :
            base(aufpunkt, editable)
        {
            // Aufpunkt has to be set before LoadFromModel, since loading reads every value from
            // it.
            Aufpunkt = aufpunkt;
            LoadFromModel(false);

            UpdateLfdNr(lfdNr, false);
        }

        public IAufpunkt Aufpunkt { get; private set; }

        public string Name { get; set; }
        public int hPerAnnoPersonal { get; set; }
        public int hPerAnnoBevoelkerung { get; set; }
        public bool VorgabenErreicht { get; set; }
        public string VorgabenErreichtText { get; set; }
        public double? DLgrenz_µSvPerHour { get; set; }
        public double? DLgrenz_mSvPerAnno { get; set; }
        public double? DL_mSvPerAnno { get; set; }
        public AufpunktTyp Typ { get; set; }
        public int? AnzahlPositionen { get; set; }
        public string ZeitStundenProTag { get; set; }
        public double? DLmax { get; set; }
        public double? DLkorr { get; set; }
        public double? Dosis { get; set; }
        public double? DL_mSvPerAnno2000h { get; set; }
        public double? DL_mSvPerAnno8000h { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override void Commit()
        {
            // Only changed fields are sent, but Finish is called every time, even when nothing
            // changed.
            if (Aufpunkt.Name != Name)
            {
                App.LOG.Debug($"Modified Aufpunkt Name from {Aufpunkt.Name} to {Name}.");
                App.CURRENT_PROJECT.Modify.Aufpunkte.SetName(Aufpunkt, Name);
            }

            if (Aufpunkt.Typ != Typ)
            {
                App.LOG.Debug($"Modified Aufpunkt Typ from {Aufpunkt.Typ} to {Typ}.");
                App.CURRENT_PROJECT.Modify.Aufpunkte.SetTyp(Aufpunkt, Typ);
            }

            App.CURRENT_PROJECT.Modify.Finish(false);
        }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            notifier.Compare(nameof(Name), Name, Aufpunkt.Name);
            Name = Aufpunkt.Name;

            notifier.Compare(nameof(Typ), Typ, Aufpunkt.Typ);
            Typ = Aufpunkt.Typ;

            var grenzwert = App.SETTINGS.Berechnung?.GetGrenzwertTypSetting(Typ);
            notifier.Compare(nameof(DLgrenz_µSvPerHour), DLgrenz_µSvPerHour, grenzwert?.uSvPerHour);
            DLgrenz_µSvPerHour = grenzwert?.uSvPerHour;

            notifier.Compare(nameof(DLgrenz_mSvPerAnno), DLgrenz_mSvPerAnno, grenzwert?.mSvPerAnno);
            DLgrenz_mSvPerAnno = grenzwert?.mSvPerAnno;

            double zeitStundenProTag = 0;
            foreach (var pos in Aufpunkt.Positionen)
            {
                zeitStundenProTag += pos.AufenthaltszeitH;
            }
            // The hours of all positions are added up; positions of 3 h and 4.5 h show "7.5", and
            // a total of 0 shows as an empty string.
            string formattedZeitStundenProTag = zeitStundenProTag != 0 ? zeitStundenProTag.ToString("0.#") : "";
            notifier.Compare(nameof(ZeitStundenProTag), ZeitStundenProTag, formattedZeitStundenProTag);
            ZeitStundenProTag = formattedZeitStundenProTag;

            int anzPositionen = Aufpunkt.Positionen.Count();
            notifier.Compare(nameof(AnzahlPositionen), AnzahlPositionen, anzPositionen);
            AnzahlPositionen = anzPositionen;

            // The yearly hours are copied from the settings so they can be shown next to the
            // yearly values computed below.
            notifier.Compare(nameof(hPerAnnoBevoelkerung), hPerAnnoBevoelkerung, App.SETTINGS.Berechnung.Bevoelkerung_hPerAnno);
            hPerAnnoBevoelkerung = App.SETTINGS.Berechnung.Bevoelkerung_hPerAnno;
            notifier.Compare(nameof(hPerAnnoPersonal), hPerAnnoPersonal, App.SETTINGS.Berechnung.Personal_hPerAnno);
            hPerAnnoPersonal = App.SETTINGS.Berechnung.Personal_hPerAnno;

            double maxDL = 0;
            double sumDLkorr = 0;
            double sumDosis = 0;
            bool vorgabenErreicht = true;

            foreach (var pos in Aufpunkt.Positionen)
            {
                // Each position's stay is passed in whole minutes, truncated, so 1.25 h becomes 75
                // and 0.01 h becomes 0.
                var DL = App.CURRENT_PROJECT.ViewModelCalculations.GetPositionEinstrahlung(pos.Position, (int)(pos.AufenthaltszeitH * 60), App.CURRENT_PROJECT.AdaptiveFn, pos.AktiveQuellePositionen);

                // DLkorr sums the corrected rates of all positions, DLmax keeps the highest single
                // maximum, and Dosis weights each corrected rate by the hours spent there.
                sumDLkorr += DL.DL_Korr_Raumkorrigiert;
                maxDL = Math.Max(maxDL, DL.DL_Max);
                sumDosis += DL.DL_Korr_Raumkorrigiert * pos.AufenthaltszeitH;
            }

            // For type Gerät, the rate sum, the dose and both yearly values stay null; only DLmax
            // is kept.
            double? dlKorr = Typ != AufpunktTyp.Gerät
                ? sumDLkorr
                : (double?)null;
            notifier.Compare(nameof(DLkorr), DLkorr, dlKorr);
            DLkorr = dlKorr;

            notifier.Compare(nameof(DLmax), DLmax, maxDL);
            DLmax = maxDL;

            double? dosis = Typ != AufpunktTyp.Gerät
                ? sumDosis
                : (double?)null;
            notifier.Compare(nameof(Dosis), Dosis, dosis);
            Dosis = dosis;

            // The dose is divided by 8, multiplied by Personal_hPerAnno and divided by 1000, so
            // Dosis 16 with 2000 h gives 16 / 8 * 2000 / 1000 = 4.
            double? dl_mSvPerAnno2000h = Typ != AufpunktTyp.Gerät
                ? sumDosis / 8 * App.SETTINGS.Berechnung.Personal_hPerAnno / 1000
                : (double?)null;
            notifier.Compare(nameof(DL_mSvPerAnno2000h), DL_mSvPerAnno2000h, dl_mSvPerAnno2000h);
            DL_mSvPerAnno2000h = dl_mSvPerAnno2000h;

            // This works the same way with 24 and the Bevoelkerung hours, so Dosis 24 with 8000 h
            // gives 24 / 24 * 8000 / 1000 = 8.
            double? dl_mSvPerAnno8000h = Typ != AufpunktTyp.Gerät
                ? sumDosis / 24 * App.SETTINGS.Berechnung.Bevoelkerung_hPerAnno / 1000
                : (double?)null;
            notifier.Compare(nameof(DL_mSvPerAnno8000h), DL_mSvPerAnno8000h, dl_mSvPerAnno8000h);
            DL_mSvPerAnno8000h = dl_mSvPerAnno8000h;

            // Each type is checked against its own limit: Bevölkerung against the 24-based yearly
            // value, Personal against the 8-based one, and Gerät against DLmax. The Value reads
            // cannot meet null, because Gerät never enters the first two checks.
            if (Typ == AufpunktTyp.Bevölkerung && DL_mSvPerAnno8000h.Value > App.SETTINGS.Berechnung.Bevoelkerung_mSvPerAnno)
            {
                vorgabenErreicht = false;
            }

            if (Typ == AufpunktTyp.Personal && DL_mSvPerAnno2000h.Value > App.SETTINGS.Berechnung.Personal_mSvPerAnno)
            {
                vorgabenErreicht = false;
            }

            if (Typ == AufpunktTyp.Gerät && DLmax.Value > App.SETTINGS.Berechnung.Geraete_uSvPerHour)
            {
                vorgabenErreicht = false;
            }

            notifier.Compare(nameof(VorgabenErreicht), VorgabenErreicht, vorgabenErreicht);
            VorgabenErreicht = vorgabenErreicht;
            string vorgabenErreichtText = vorgabenErreicht ? "Vorgaben erreicht" : "Vorgaben nicht erreicht";
            notifier.Compare(nameof(VorgabenErreichtText), VorgabenErreichtText, vorgabenErreichtText);
            VorgabenErreichtText = vorgabenErreichtText;
        }
    }
}
