/*
 * Shows the details of the single selected Aufpunkt: its header data, its positions, and the
 * sources (Quellen) of the selected position, with buttons that step to the neighbouring point.
 * UpdateView is the one refresh path. It reads the current selection from the project's
 * SelectionManager, either shows a message or rebuilds the view models, and then hands over to
 * UpdateQuellenInfos for the sources list. Edits such as adding or deleting positions or toggling
 * a source's active state go through Project.Modify and Finish. The display is refreshed when
 * ProjectModified sees changes that concern the current point. The column widths and the splitter
 * ratio are saved and restored through AufpunktDetailsLayout.
 */
using RALRAREX.Application.License;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Positionen;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALRAREX.Application.UI.Aufpunkte
{
    /// <summary>
    /// Interaction logic for AufpunktDetailsControl.xaml
    /// </summary>
    public partial class AufpunktDetailsControl : ProjectControlBase
    {
        /// <summary>
        /// Neighbours of mCurrent, filled by GetPreviousAndNext in UpdateView; null at either end,
        /// which also disables the matching button.
        /// </summary>
        private IAufpunkt mPrevious;
        private IAufpunkt mNext;

        /// <summary>
        /// The point the view models were last built for; UpdateView compares against it to skip
        /// rebuilding when the selection has not changed.
        /// </summary>
        private IAufpunkt mCurrent;

        /// <summary>
        /// Keeps the position view models in ctrlPositionenListe in step with the model list and
        /// the selection.
        /// </summary>
        private readonly ViewModelListManager<IAufpunktPosition, AufpunktPositionViewModel> mList;

        /// <summary>
        /// Fetched lazily on the first call to CreatePositionViewModel; every position view model
        /// shares its List.
        /// </summary>
        private IViewModelList<SelectablePositionViewModel> mPositionList;

        /// <summary>
        /// The position whose sources are shown; compared in UpdateQuellenInfos to avoid rebuilding
        /// the sources list.
        /// </summary>
        private IAufpunktPosition mCurrentPosition;

        private Editable editable;

        public AufpunktDetailsControl()
            : base("Aufpunkt-Details")
        {
            InitializeComponent();
            // One Editable instance is passed to every view model, so edit rights are decided in
            // one place by the EditAufpunkte flag of r.
            this.editable = new Editable(null, r => r.EditAufpunkte);
            this.mList = new ViewModelListManager<IAufpunktPosition, AufpunktPositionViewModel>(CreatePositionViewModel, this.ctrlPositionenListe);

            // With no project loaded, the null-conditional selection lookup yields no point, so
            // the control starts in message mode.
            UpdateView(recalculate: true);
        }

        private AufpunktPositionViewModel CreatePositionViewModel(IAufpunktPosition model)
        {
            if (this.mPositionList == null)
            {
                this.mPositionList = App.WINDOW_MANAGER.Get<PositionenListeWindow>();
            }
            return new AufpunktPositionViewModel(model, this.mPositionList.List, this.editable);
        }

        private void ctrlPositionenListe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public override void OnHiding()
        {
            // Clears the list's selection while hidden, so a stale selection is not kept.
            this.ctrlPositionenListe.SelectedItems.Clear();
        }


        protected override void InternalLoadProject(Project project)
        {
            UpdateView(recalculate: true);
        }

        protected override void InternalUnloadProject(Project project)
        {
            UpdateView(recalculate: true);
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            // The selection is synced first; UpdateView(false) then rebuilds only if a different
            // point is now selected.
            this.mList.SyncSelection();
            UpdateView(recalculate:false);
        }

        public override void ApplyCustomLayout(object customLayout)
        {
            var layout = (AufpunktDetailsLayout)customLayout;
            // A null layout passes null widths through to both lists.
            this.ctrlPositionenListe.SetColumnWidths(layout?.AufpunktPositionenColumnWidths);
            this.ctrlQuellenListe.SetColumnWidths(layout?.QuellenPositionenColumnWidths);

            // A missing ratio, or one that is zero or negative, leaves the rows as they are; this
            // also avoids dividing by zero below.
            if (layout != null && layout.SplitterRatio.HasValue)
            {
                if (layout.SplitterRatio.Value> 0)
                {
                    this.ctrlSplittedGrid.RowDefinitions[0].Height = new GridLength(1d, GridUnitType.Star);
                    // Row 0 is fixed at 1* and row 2 gets 1/ratio*, so the saved ratio is restored
                    // exactly. For example, a ratio of 2 gives 1* and 0.5*, so the top row takes
                    // two thirds.
                    this.ctrlSplittedGrid.RowDefinitions[2].Height = new GridLength(1d/layout.SplitterRatio.Value, GridUnitType.Star);
                }
            }
        }

        public override object CaptureCustomLayout()
        {
            return new AufpunktDetailsLayout()
            {
                AufpunktPositionenColumnWidths = this.ctrlPositionenListe.GetColumnWidths(),
                QuellenPositionenColumnWidths = this.ctrlQuellenListe.GetColumnWidths(),
                SplitterRatio = this.ctrlSplittedGrid.RowDefinitions[0].Height.Value / this.ctrlSplittedGrid.RowDefinitions[2].Height.Value
            };
        }

        public override Type GetCustomLayoutType()
        {
            return typeof(AufpunktDetailsLayout);
        }

        private void ctrlButtonNextAufpunkt_Click(object sender, RoutedEventArgs e)
        {
            if (this.mNext != null)
            {
                Project.SelectionManager.SetSingleSelection(this, typeof(IAufpunkt), mNext);
            }
        }

        private void ctrlButtonPreviousAufpunkt_Click(object sender, RoutedEventArgs e)
        {
            if (this.mPrevious != null)
            {
                Project.SelectionManager.SetSingleSelection(this, typeof(IAufpunkt), mPrevious);
            }

           
        }

        public override void ProjectModified(IModificationSequence modifications)
        {
            // A rebuild is needed when the current point changed, one of its positions changed, or
            // anything calculation-relevant changed, because the source lists depend on the
            // calculation.
            if (modifications.GetType<AufpunktChanged>().Any(c => c.Target == this.mCurrent)
                || modifications.GetType<AufpunktPositionChanged>().Any(c => c.Target.Aufpunkt == this.mCurrent)
                || modifications.CalculationRelevantChanges)
            {
                UpdateView(recalculate: true);
            }
        }

        private void UpdateView(bool recalculate)
        {
            // Only a single selected point is shown; none, or several, switch to the message
            // frame.
            var aufpunkt = App.CURRENT_PROJECT?.SelectionManager.GetSingleSelectedItem<IAufpunkt>();
            if (aufpunkt == null)
            {
                this.mCurrent = null;
                this.mList.Clear(true);
                this.DataContext = null;
                this.ctrlPositionenListe.ItemsSource = null;

                this.ctrlMessageFrame.Visibility = Visibility.Visible;
                this.ctrlGridDetails.Visibility = Visibility.Hidden;

                // Counts every selected point, so the message can tell "none" apart from "several
                // (n)".
                var anz = App.CURRENT_PROJECT?.SelectionManager.GetSelectedItemsArray(typeof(IAufpunkt))?.Length ?? 0;
                if (anz == 0)
                {
                    this.ctrlMessage.Text = "Kein Aufpunkt ausgewählt.";
                }
                else
                {
                    this.ctrlMessage.Text = $"Mehrere Aufpunkte ({anz}) wurden ausgewählt. ";
                }
                return;
            }

            // Rebuilds when the point changed or the caller forces it; otherwise only the list
            // selection is synced.
            if ((aufpunkt != this.mCurrent) || recalculate)
            {
                this.mCurrent = aufpunkt;
                var index = Project.Aufpunkte.GetPreviousAndNext(this.mCurrent, out this.mPrevious, out this.mNext);

                this.ctrlButtonPreviousAufpunkt.IsEnabled = this.mPrevious != null;
                this.ctrlButtonNextAufpunkt.IsEnabled = this.mNext != null;

                this.ctrlMessageFrame.Visibility = Visibility.Hidden;
                this.ctrlGridDetails.Visibility = Visibility.Visible;

                // index is zero-based, so a point at index 0 is shown as number 1.
                DataContext = new AufpunktViewModel(this.mCurrent, this.editable, index+1);

                this.mList.Reset(this.mCurrent.Positionen);
            } else
            {
                this.mList.SyncSelection();
            }
            UpdateQuellenInfos(recalculate);
        }

        private void UpdateQuellenInfos(bool recalculate)
        {
            // CURRENT_PROJECT is used without a null check; it is reached only after a point was
            // found in the selection, which needs a project.
            var aufpunktPosition = App.CURRENT_PROJECT.SelectionManager.GetSingleSelectedItem<IAufpunktPosition>();
            if (aufpunktPosition == null)
            {
                // Forgotten with the list, so selecting the same position again rebuilds it.
                this.mCurrentPosition = null;
                this.ctrlQuellenListe.ItemsSource = null;
            } else
            {
                if ((aufpunktPosition != this.mCurrentPosition) || recalculate)
                {
                    mCurrentPosition = aufpunktPosition;
                    // The stay time is given in hours and converted to whole minutes by
                    // truncation. For example, 1.5 h gives 90, and 0.01 h gives 0.6, which
                    // truncates to 0.
                    var liste = PositionDetailsQuelleViewModel.CreateQuellenListe(Project, aufpunktPosition.Position, (int) (aufpunktPosition.AufenthaltszeitH * 60), aufpunktPosition.AktiveQuellePositionen);
                    ctrlQuellenListe.ItemsSource = liste;
                }
            }
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Delete is hidden when nothing is selected or when every position is selected, so a
            // point always keeps at least one position through this menu.
            if (this.ctrlPositionenListe.SelectedItems.Count == 0 || this.ctrlPositionenListe.Items.Count ==1
                || this.ctrlPositionenListe.SelectedItems.Count == this.ctrlPositionenListe.Items.Count)
            {
                this.ctrlContextMenuDelete.Visibility = Visibility.Hidden;
            } else
            {
                this.ctrlContextMenuDelete.Visibility = Visibility.Visible;
                if (this.ctrlPositionenListe.SelectedItems.Count == 1)
                {
                    var vm = (AufpunktPositionViewModel)this.ctrlPositionenListe.SelectedItem;
                    // The header names the position for a single selection and shows a count for
                    // several.
                    this.ctrlContextMenuDelete.Header = $"Aufpunktnposition '{vm.Position.Name}' löschen";
                }
                if (this.ctrlPositionenListe.SelectedItems.Count > 1)
                {
                    this.ctrlContextMenuDelete.Header = $"{ this.ctrlPositionenListe.SelectedItems.Count} Aufpunktnpositionen löschen...";
                }
            }
        }

        private void Aktiv_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border = (Border)sender;
            var vm = border.DataContext as PositionDetailsQuelleViewModel;
            // A left click cycles the active state null → false → true → null.
            var current = this.mCurrentPosition.AktiveQuellePositionen.TryGetValue(vm.ReferencedQuellePosition);
            if (current == null)
            {
                current = false;
            } else if (current == true)
            {
                current = null;
            } else
            {
                current = true;
            }
            // The change is committed at once; the display is refreshed through ProjectModified,
            // not here.
            Project.Modify.Aufpunkte.SetQuellePositionAktiv(this.mCurrentPosition, vm.ReferencedQuellePosition, current);
            Project.Modify.Finish(false);
        }

        private void Aktiv_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border = (Border)sender;
            var vm = border.DataContext as PositionDetailsQuelleViewModel;
            // A right click cycles the other way, null → true → false → null, so each button
            // undoes the other.
            var current = this.mCurrentPosition.AktiveQuellePositionen.TryGetValue(vm.ReferencedQuellePosition);
            if (current == null)
            {
                current = true;
            }
            else if (current == true)
            {
                current = false;
            }
            else
            {
                current = null;
            }
            Project.Modify.Aufpunkte.SetQuellePositionAktiv(this.mCurrentPosition, vm.ReferencedQuellePosition, current);
            Project.Modify.Finish(false);
        }

        private void ctrlQuellenListe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Publishes the selected sources to the project selection so that other views can
            // react.
            Project.SelectionManager.SetMultiSelection(typeof(PositionDetailsQuelleViewModel), this.ctrlQuellenListe.SelectedItems);
        }

        private void ctrlContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selected view models are mapped back to their positions, removed in one
            // modification sequence, and finished once.
            var items = mList.ToModel(this.ctrlPositionenListe.SelectedItems);
            foreach (var item in items)
            {
                Project.Modify.Aufpunkte.RemovePosition(item);
            }
            Project.Modify.Finish(false);
        }

        private void ctrlContextMenuAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new position is appended to the current point. The button is reachable only
            // while the details grid, and so a current point, is shown.
            var pos = PositionUiHelper.GetNewPosition(Project);

            Project.Modify.Aufpunkte.AddPosition(mCurrent, pos);
            Project.Modify.Finish(false);
        }
    }

    /// <summary>
    /// Data that is saved and restored by the layout methods above; every member may be null when
    /// no layout was stored.
    /// </summary>
    internal class AufpunktDetailsLayout
    {
        public double[] AufpunktPositionenColumnWidths { get; set; }

        public double[] QuellenPositionenColumnWidths { get; set; }

        public double? SplitterRatio { get; set; }
    }
}
