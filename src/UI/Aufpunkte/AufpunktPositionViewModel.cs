/*
 * Editable row model for one aufpunkt position, which links it to one of the available positions.
 * LoadFromModelInternal derives the display values (list number, stay time in minutes, shielding
 * info, dose rates and dose) and reports each change to the notifier before assigning it. Commit
 * writes a changed position or stay time back through the project's modify API and then finishes
 * the modification.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Abschirmung;
using RALRAREX.Application.UI.Positionen;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Aufpunkte
{
    internal class AufpunktPositionViewModel : ViewModelBase<IAufpunktPosition>
    {
        public AufpunktPositionViewModel(IAufpunktPosition aufpunktPosition, ObservableCollection<SelectablePositionViewModel> positions, Editable editable)
            : base(aufpunktPosition, editable)
        {
            AvailablePositions = positions;
            AufpunktPosition = aufpunktPosition;
            LoadFromModel(false);
        }

        public IAufpunktPosition AufpunktPosition { get; private set; }

        public SelectablePositionViewModel Position { get; set; }

        public int PositionLfdNr { get; private set; }

        public int AufenthaltszeitMin { get; set; }

        public double DL_max { get; set; }

        public double? DL_korr { get; set; }

        public double? Dosis { get; set; }

        public ObservableCollection<SelectablePositionViewModel> AvailablePositions { get; }

        public string AbschirmungPositionInfo { get; private set; }

        public int? ManuellEingestellteQuellPositionen { get; private set; }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            // Single throws if the model's position is not in the available list, or if it appears
            // more than once.
            var position = AvailablePositions.Single(s => s.Position == AufpunktPosition.Position);
            notifier.Compare(nameof(Position), Position, position);
            Position = position;

            // Rounds hours to whole minutes, for example 1.26 h → 75.6 + 0.5 → 76 min.
            int aufenthaltszeitMin = (int)(AufpunktPosition.AufenthaltszeitH * 60 + 0.5);
            notifier.Compare(nameof(AufenthaltszeitMin), AufenthaltszeitMin, aufenthaltszeitMin);
            AufenthaltszeitMin = aufenthaltszeitMin;

            int positionLfdNr = AvailablePositions.IndexOf(Position) + 1;
            notifier.Compare(nameof(PositionLfdNr), PositionLfdNr, positionLfdNr);
            PositionLfdNr = positionLfdNr;

            string abschirmungPositionInfo = AbschirmungUiHelper.GetAbschirmungInfoString(Position.Position.Abschirmung);
            notifier.Compare(nameof(AbschirmungPositionInfo), AbschirmungPositionInfo, abschirmungPositionInfo);
            AbschirmungPositionInfo = abschirmungPositionInfo;

            // The calculation receives the truncated minute count, for example 75 for 1.26 h, not
            // the rounded AufenthaltszeitMin.
            var posEinstrahlung = App.CURRENT_PROJECT.ViewModelCalculations.GetPositionEinstrahlung(Position.Position, (int)(AufpunktPosition.AufenthaltszeitH * 60), App.CURRENT_PROJECT.AdaptiveFn, AufpunktPosition.AktiveQuellePositionen);
            notifier.Compare(nameof(DL_max), DL_max, posEinstrahlung.DL_Max);
            DL_max = posEinstrahlung.DL_Max;
            // Aufpunkte of type Gerät get no corrected dose rate, which also leaves Dosis null.
            var dlKorr = AufpunktPosition.Aufpunkt.Typ == AufpunktTyp.Gerät ? null : (double?)posEinstrahlung.DL_Korr_Raumkorrigiert;
            notifier.Compare(nameof(DL_korr), DL_korr, dlKorr);
            DL_korr = dlKorr;
            // Dose is the corrected rate times the stay in hours, for example 2.0 × 90 / 60 = 3.0.
            double? dosis = DL_korr.HasValue ? DL_korr.Value * AufenthaltszeitMin / 60.0 : (double?)null;
            notifier.Compare(nameof(Dosis), Dosis, dosis);
            Dosis = dosis;
            var manuell = AufpunktPosition.AktiveQuellePositionen?.Count;
            // Both a missing list and an empty list show as null, so only a non-zero manual
            // selection count is displayed.
            if (manuell == 0) manuell = null;
            notifier.Compare(nameof(ManuellEingestellteQuellPositionen), ManuellEingestellteQuellPositionen, manuell);
            ManuellEingestellteQuellPositionen = manuell;
        }

        public override void Commit()
        {
            if (AufpunktPosition.Position != Position.Position)
            {
                App.LOG.Debug($"Modified AufpunktPosition Position from {AufpunktPosition.Position} to {Position.Position}.");
                App.CURRENT_PROJECT.Modify.Aufpunkte.SetPosition(AufpunktPosition, Position.Position);
            }
            // Compares in hours, so a stored time that is not a whole number of minutes differs
            // here and is replaced by the minute-based value.
            if (AufpunktPosition.AufenthaltszeitH != AufenthaltszeitMin / 60.0)
            {
                App.LOG.Debug($"Modified AufpunktPosition Aufenthaltszeit from {AufpunktPosition.AufenthaltszeitH}h to {AufenthaltszeitMin / 60.0}h.");
                App.CURRENT_PROJECT.Modify.Aufpunkte.SetPositionZeit(AufpunktPosition, AufenthaltszeitMin / 60.0);
            }
            // Called even when neither setter ran, closing the modification sequence in every
            // case.
            App.CURRENT_PROJECT.Modify.Finish(false);
        }

        public override string ToString()
        {
            return Position.Name;
        }
    }
}
