/*
 * Details window for one selected position. It follows the project's selection and shows the
 * position's editable values through a PositionViewModel. Below them, it lists one row per source
 * position with its contribution. The shown position and its neighbours in Project.Positionen are
 * kept in fields that drive the previous and next buttons, which set the project's selection.
 * Project modifications recompute the neighbours when positions are added or removed; otherwise
 * they only rebuild the values and the source list.
 */
using System.Linq;
using System.Windows;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;

namespace RALRAREX.Application.UI.Positionen
{
    public partial class PositionenDetailsWindow : WindowBase
    {
        private IPosition mPrevious;
        private IPosition mNext;
        private IPosition mCurrent;
        /// <summary>
        /// Editing depends on the EditPositionen right; this one object goes to every
        /// PositionViewModel made in ShowPosition.
        /// </summary>
        private readonly IEditable mEditable;

        public PositionenDetailsWindow()
            : base("Positionen-Details")
        {
            InitializeComponent();

            mEditable = new Editable(null, rights => rights.EditPositionen);

            // Shows the no-selection message until a selection arrives.
            UpdateView(new object[0]);
        }

        /// <summary>
        /// The view is built from the selection, not when a project loads.
        /// </summary>
        protected override void InternalLoadProject(Project project)
        {
        }

        protected override void InternalUnloadProject(Project project)
        {
            // This also sets mCurrent to null, so the first selection in a later project is never
            // skipped as unchanged.
            UpdateView(new object[0]);
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            UpdateView(newSelection, true);
        }

        /// <summary>
        /// Exactly one selected IPosition shows its details, zero or several a message. With
        /// selectionOnly set and the same position still selected, nothing is rebuilt.
        /// </summary>
        private void UpdateView(object[] newSelection, bool selectionOnly = false)
        {
            var selectedItem = (IPosition)newSelection.FindFirst(o => o is IPosition, out var selectionCount);
            if (selectionCount == 1)
            {
                // A repeated selection event for the same position keeps the window as it is.
                // ProjectModified passes selectionOnly false, so the window rebuilds even for the
                // same position.
                if (mCurrent == selectedItem && selectionOnly)
                    return;

                mCurrent = selectedItem;
                // Neighbours are fixed here; ProjectModified recomputes them only when positions
                // are added or removed.
                Project.Positionen.GetPreviousAndNext(mCurrent, out mPrevious, out mNext);

                ctrlButtonPreviousPosition.IsEnabled = mPrevious != null;
                ctrlButtonNextPosition.IsEnabled = mNext != null;

                ctrlMessageFrame.Visibility = Visibility.Hidden;
                ctrlGridDetails.Visibility = Visibility.Visible;

                ShowPosition();
            }
            else
            {
                mCurrent = null;

                DataContext = null;
                ctrlQuellenListe.ItemsSource = null;
                ctrlMessageFrame.Visibility = Visibility.Visible;
                ctrlGridDetails.Visibility = Visibility.Hidden;

                // Example: three selected positions show "Mehrere Positionen (3) wurden
                // ausgewählt.".
                ctrlMessage.Text = selectionCount == 0 ?
                    "Keine Position ausgewählt." : $"Mehrere Positionen ({selectionCount}) wurden ausgewählt. ";
            }
        }

        private void ShowPosition()
        {
            DataContext = new PositionViewModel(mCurrent, mEditable);
            // The source list is replaced whole, never updated in place, so every refresh must go
            // through ShowPosition.
            ctrlQuellenListe.ItemsSource = PositionDetailsQuelleViewModel.CreateQuellenListe(Project, mCurrent, null, null);
        }

        /// <summary>
        /// Added or removed positions change the neighbours; a change of a position or a source
        /// (names included) or of anything the dose values depend on rebuilds the values and the
        /// source list.
        /// </summary>
        public override void ProjectModified(IModificationSequence modifications)
        {
            // With no single position shown there is nothing to refresh; the next selection builds
            // everything anew.
            if (mCurrent == null)
                return;

            // Passing the current position as a new selection recomputes the neighbours and button
            // states, then redraws.
            if (modifications.GetType<PositionChanged>().Any(c => c.Added || c.Removed))
                UpdateView(new object[] { mCurrent });
            else if (modifications.HasType<PositionChanged>() || modifications.HasType<QuelleChanged>()
                || modifications.CalculationRelevantChanges || modifications.HasType<AdaptiveModeChanged>())
                ShowPosition();
        }

        private void ctrlButtonPreviousPosition_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the SelectionManager, so the neighbour becomes the project's selection
            // and not just this window's.
            if (mPrevious != null)
                Project.SelectionManager.SetSingleSelection(this, typeof(IPosition), mPrevious);
        }

        private void ctrlButtonNextPosition_Click(object sender, RoutedEventArgs e)
        {
            if (mNext != null)
                Project.SelectionManager.SetSingleSelection(this, typeof(IPosition), mNext);
        }

        private void AbschirmungLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            // ShowPosition set DataContext to a PositionViewModel for the shown position.
            var viewModel = (PositionViewModel)DataContext;
            viewModel.AbschirmungCommand.Execute(viewModel);
        }
    }
}
