/*
 * Wraps one position for editing in a list. LoadFromModel copies the name, the coordinates, the
 * DLkorr and DLmax values and a shielding description from the model into properties. Commit
 * writes an edited name and edited coordinates back through the project's Modify interface. DLkorr
 * and DLmax come from the project's view-model calculations under the current adaptive setting, so
 * each reload recomputes them. Shielding is edited in a separate dialog reached through
 * AbschirmungCommand.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.UI.Abschirmung;

namespace RALRAREX.Application.UI.Positionen
{
    internal class PositionViewModel : ViewModelBase<IPosition>
    {
        public PositionViewModel(IPosition position, IEditable editable)
            : base(position, editable)
        {
            // Position must be set before LoadFromModel, since LoadFromModelInternal reads every
            // value from it.
            Position = position;
            LoadFromModel(false);

            AbschirmungCommand = new GenericCommand(obj => SetAbschirmungFenster(), true);
        }

        private void SetAbschirmungFenster()
        {
            // The callbacks either set material and thickness or clear the shielding with null and
            // 0; Finish runs only when the helper returns true.
            if (AbschirmungUiHelper.OpenAbschirmungFenster(Position.Abschirmung,
                (Material mat, double dicke) => App.CURRENT_PROJECT.Modify.Positionen.SetAbschirmung(Position, mat, dicke),
                () => App.CURRENT_PROJECT.Modify.Positionen.SetAbschirmung(Position, null, 0)
                ))
                App.CURRENT_PROJECT.Modify.Finish();
        }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            // Each property is handed to the notifier with its old and new value before being
            // overwritten, so the comparison sees the difference.
            notifier.Compare(nameof(Name), Name, Position.Name);
            Name = Position.Name;

            notifier.Compare(nameof(X), X, Position.X);
            X = Position.X;

            notifier.Compare(nameof(Y), Y, Position.Y);
            Y = Position.Y;

            notifier.Compare(nameof(Z), Z, Position.Z);
            Z = Position.Z;

            var einstrahlung = App.CURRENT_PROJECT.ViewModelCalculations.GetPositionEinstrahlung(Position, null, App.CURRENT_PROJECT.AdaptiveFn);

            double dlkorr = einstrahlung.DL_Korr_Raumkorrigiert;
            notifier.Compare(nameof(DLkorr), DLkorr, dlkorr);
            DLkorr = dlkorr;

            double dlmax = einstrahlung.DL_Max;
            notifier.Compare(nameof(DLmax), DLmax, dlmax);
            DLmax = dlmax;

            string abschirmungInfo = AbschirmungUiHelper.GetAbschirmungInfoString(Position.Abschirmung);
            notifier.Compare(nameof(AbschirmungInfo), AbschirmungInfo, abschirmungInfo);
            AbschirmungInfo = abschirmungInfo;
        }

        public IPosition Position { get; private set; }

        public string Name { get; set; }

        public string AbschirmungInfo { get; private set; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double DLkorr { get; set; }
        public double DLmax { get; set; }

        public GenericCommand AbschirmungCommand { get; private set; }

        public override void Commit()
        {
            if (Position.Name != Name)
            {
                App.LOG.Debug("Modified Position Name from " + Position.Name + " to " + Name + ".");
                App.CURRENT_PROJECT.Modify.Positionen.SetName(Position, Name);
            }

            // All three coordinates are written together if any one differs, e.g. changing only Z
            // still calls SetKoordinaten with the unchanged X and Y.
            if (Position.X != X || Position.Y != Y || Position.Z != Z)
            {
                App.LOG.DebugFormat("Modified Position Koordinaten from {0}, {1}, {2} to {3}, {4}, {5}.", Position.X,
                    Position.Y, Position.Z, X, Y, Z);
                App.CURRENT_PROJECT.Modify.Positionen.SetKoordinaten(Position, X, Y, Z);
            }

            // Finish runs even when nothing changed.
            App.CURRENT_PROJECT.Modify.Finish();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
