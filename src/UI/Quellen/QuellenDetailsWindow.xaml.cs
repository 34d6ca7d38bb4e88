/*
 * Shows the details of one selected source (IQuelle). The source's own fields appear through a
 * QuelleViewModel set as DataContext, and its positions appear in ctrlPositionenListe through a
 * ViewModelListManager. Every selection change goes through UpdateView. Exactly one IQuelle in the
 * selection fills the details and sets the previous and next sources for the navigation buttons.
 * Any other count hides the details grid and shows a message instead. Project modifications either
 * rebuild the view or patch single position rows, and the add and delete menu actions batch their
 * edits through Project.Modify and close the batch with Finish.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Positionen;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;

namespace RALRAREX.Application.UI.Quellen
{
    /// <summary>
    /// Persisted layout of this window. GetCustomLayoutType names this type, and
    /// CaptureCustomLayout and ApplyCustomLayout fill and read it.
    /// </summary>
    class QuellenDetailsLayout
    {
        public double[] ColumnWidths { get; set; }
    }

    public partial class QuellenDetailsWindow : WindowBase
    {
        /// <summary>
        /// Set together with mCurrent in UpdateView from Project.Quellen.GetPreviousAndNext, and
        /// read by the two navigation buttons.
        /// </summary>
        private IQuelle mPrevious;
        private IQuelle mNext;
        private IQuelle mCurrent;
        private readonly ViewModelListManager<IQuellePosition, QuellePositionViewModel> mList;
        private readonly IEditable mEditable;
        /// <summary>
        /// Fetched from the window manager on the first position view model, not in the
        /// constructor.
        /// </summary>
        private IViewModelList<SelectablePositionViewModel> mPositionList;

        public QuellenDetailsWindow()
            : base("Quellen-Details")
        {
            InitializeComponent();

            // No edit-mode button is passed here, unlike the list window. Editing rights come from
            // EditQuellen.
            mEditable = new Editable(null, rights => rights.EditQuellen);

            mList = new ViewModelListManager<IQuellePosition, QuellePositionViewModel>(CreatePositionViewModel, ctrlPositionenListe);

            // Starts in the message state, because an empty selection has a count of 0.
            UpdateView(new object[0]);
        }

        private QuellePositionViewModel CreatePositionViewModel(IQuellePosition model)
        {
            // Cache the position list of the Positionenliste window on first use
            if (mPositionList == null)
                mPositionList = App.WINDOW_MANAGER.Get<PositionenListeWindow>();

            // Every row shares this window's mEditable and gets the list of the Positionenliste
            // window.
            return new QuellePositionViewModel(model, mPositionList.List, mEditable);
        }

        private void ctrlPositionenListe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        protected override void InternalLoadProject(Project project)
        {
        }

        protected override void InternalUnloadProject(Project project)
        {
            // Resets to the empty state so that no source of the unloaded project stays shown.
            UpdateView(new object[0]);
        }

        public override Type GetCustomLayoutType() => typeof(QuellenDetailsLayout);
        public override void ApplyCustomLayout(object customLayout)
        {
            // With a null layout the ?. hands null widths to SetColumnWidths.
            ctrlPositionenListe.SetColumnWidths(((QuellenDetailsLayout)customLayout)?.ColumnWidths);
        }
        public override object CaptureCustomLayout()
        {
            return new QuellenDetailsLayout
            {
                ColumnWidths = ctrlPositionenListe.GetColumnWidths()
            };
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            // selectionOnly lets a re-selection of the same source skip the rebuild.
            UpdateView(newSelection, true);
        }

        private void UpdateView(object[] newSelection, bool selectionOnly = false)
        {
            var selectionCount = 0;
            // Returns the first IQuelle in the selection. The code treats selectionCount as the
            // number of IQuelle entries: 1 shows details, 0 or more shows a message.
            var selectedItem = (IQuelle)newSelection.FindFirst(o => o is IQuelle, out selectionCount);
            if (selectionCount == 1)
            {
                // The same source reported again as a pure selection change keeps the current view
                // model and rows, and only re-syncs which rows are selected.
                if (mCurrent == selectedItem && selectionOnly)
                {
                    mList.SyncSelection();
                    return;
                }

                mCurrent = selectedItem;

                // The shown number is the returned index plus one, so an index of 3 is shown as 4.
                var currentIndex = Project.Quellen.GetPreviousAndNext(mCurrent, out mPrevious, out mNext);

                ctrlButtonPreviousQuelle.IsEnabled = mPrevious != null;
                ctrlButtonNextQuelle.IsEnabled = mNext != null;

                ctrlMessageFrame.Visibility = Visibility.Hidden;
                ctrlGridDetails.Visibility = Visibility.Visible;

                DataContext = new QuelleViewModel(mCurrent, mEditable, currentIndex + 1);

                // Reset runs before SyncSelection so that the selection is applied to the rows of
                // the new source.
                mList.Reset(mCurrent.Positionen);
                mList.SyncSelection();
            }
            else
            {
                mCurrent = null;

                // Clearing the rows and then unsetting ItemsSource leaves the list empty for the
                // message state.
                mList.Clear(true);

                DataContext = null;
                ctrlMessageFrame.Visibility = Visibility.Visible;
                ctrlGridDetails.Visibility = Visibility.Hidden;

                if (selectionCount == 0)
                    ctrlMessage.Text = $"Keine Quelle ausgewählt.";
                else
                    ctrlMessage.Text = $"Mehrere Quellen ({selectionCount}) wurden ausgewählt. ";

                ctrlPositionenListe.ItemsSource = null;
            }
        }

        private void ctrlButtonNextQuelle_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the project-wide single IQuelle selection. The window itself updates
            // through its selection handling, not here.
            if (mNext != null)
                Project.SelectionManager.SetSingleSelection(this, typeof (IQuelle), mNext);
        }

        private void ctrlButtonPreviousQuelle_Click(object sender, RoutedEventArgs e)
        {
            if (mPrevious != null)
                Project.SelectionManager.SetSingleSelection(this, typeof (IQuelle), mPrevious);
        }

        /// <summary>
        /// A change to the current source rebuilds everything, because its positions may have been
        /// replaced. The view model keeps the shown number.
        /// </summary>
        public override void ProjectModified(IModificationSequence modifications)
        {
            if (modifications.GetType<QuelleChanged>().Any(c => c.Target == mCurrent))
            {
                DataContext = new QuelleViewModel(mCurrent, mEditable, ((QuelleViewModel)DataContext).LfdNr);
                mList.Reset(mCurrent.Positionen);
                return;
            }

            // Otherwise only position changes whose position belongs to the current source are
            // applied, one row at a time.
            foreach (var change in modifications.GetType<QuellePositionChanged>().Where(c => c.Target.Quelle == mCurrent))
                mList.ApplyChange(change);
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Delete is hidden with no selection, when the list holds a single position and when
            // all are selected, so the last position of a source cannot be removed from this menu.
            if (ctrlPositionenListe.SelectedItems.Count == 0 || ctrlPositionenListe.Items.Count == 1
                || ctrlPositionenListe.SelectedItems.Count == ctrlPositionenListe.Items.Count)
                ctrlContextMenuDelete.Visibility = Visibility.Hidden;
            else
            {
                ctrlContextMenuDelete.Visibility = Visibility.Visible;
                // A single selection names its position in the menu header, while several selected
                // positions show their count instead.
                if (ctrlPositionenListe.SelectedItems.Count == 1)
                {
                    var positionInListe = (QuellePositionViewModel) ctrlPositionenListe.SelectedItem;
                    ctrlContextMenuDelete.Header = $"Quellenposition '{positionInListe.Position.Name}' löschen";
                }
                if (ctrlPositionenListe.SelectedItems.Count > 1)
                {
                    ctrlContextMenuDelete.Header = $"{ctrlPositionenListe.SelectedItems.Count} Quellenpositionen löschen...";
                }
            }
        }

        private void AbschirmungLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            // Each row's LinkLabel has that row's view model as DataContext, and the view model is
            // passed to its own command.
            var viewModel = (QuellePositionViewModel)((LinkLabel)sender).DataContext;
            viewModel.AbschirmungCommand.Execute(viewModel);
        }

        private void AbschirmungQuelleLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            // This link sits in the details area, so its DataContext is the window's
            // QuelleViewModel.
            var viewModel = (QuelleViewModel)((LinkLabel)sender).DataContext;
            viewModel.AbschirmungCommand.Execute(viewModel);
        }

        private void ctrlContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            // ToModel maps the selected rows back to IQuellePosition. All removals form one batch
            // that Finish closes.
            foreach (var quellePosition in mList.ToModel(ctrlPositionenListe.SelectedItems))
                Project.Modify.Quellen.RemovePosition(quellePosition);

            Project.Modify.Finish();
        }

        private void ctrlContextMenuAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new position is chosen by PositionUiHelper and attached to the shown source
            // mCurrent.
            var newPosition = PositionUiHelper.GetNewPosition(Project);
            Project.Modify.Quellen.AddPosition(mCurrent, newPosition);
            Project.Modify.Finish();
        }
    }
}
