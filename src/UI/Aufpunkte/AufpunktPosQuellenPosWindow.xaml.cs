/*
 * Shows the calculation between the last selected aufpunkt position and quelle position. Selection
 * changes, project loads and unloads, and calculation-relevant modifications all lead to
 * UpdateView, which builds a fresh AufpunktPosQuellenPosViewModel as DataContext or shows a prompt
 * when either selection is missing. While the window is hidden, updates are deferred through a
 * dirty flag and replayed once it becomes visible again. A toggle swaps the FN and adaptive FN
 * grid columns between per-entry and cumulative variants, and the column widths plus that toggle
 * state are saved and restored as a custom layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALRAREX.Application.Calculations;
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Selection;

namespace RALRAREX.Application.UI.Aufpunkte
{
    /// <summary>
    /// Interaction logic for AufpunktPosQuellenPos.xaml
    /// </summary>
    public partial class AufpunktPosQuellenPosWindow
    {
        /// <summary>
        /// Set when an update arrives while the window is hidden, so that the visibility handler
        /// can replay it later instead of computing for an invisible grid.
        /// </summary>
        private bool mDirty;

        /// <summary>
        /// Gets the current position.
        /// </summary>
        public IPosition CurrentPosition { get; private set; }
        
        /// <summary>
        /// Gets the current quelle position.
        /// </summary>
        public IQuellePosition CurrentQuellePosition { get; private set; }

        private readonly AufpunktAndQuellePositionSelectionManager mSelectionManager = new AufpunktAndQuellePositionSelectionManager();

        /// <summary>
        /// Snapshot of every grid column taken in the constructor, before any swapping. Layout
        /// widths are stored and applied by index into this list, so they stay stable even while
        /// the toggle removes some of these columns from the view.
        /// </summary>
        private readonly List<System.Windows.Controls.GridViewColumn> originalColumns = new List<System.Windows.Controls.GridViewColumn>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AufpunktPosQuellenPosWindow" /> class.
        /// </summary>
        public AufpunktPosQuellenPosWindow() : base("Aufpunktposition - Quellenposition")
        {
            InitializeComponent();
            IsVisibleChanged += AufpunktQuellenWindow_IsVisibleChanged;
            var columns = ((System.Windows.Controls.GridView)ctrlSchirmungListe.View).Columns;
            // The snapshot must be taken before SetFnMode, because SetFnMode removes one column of
            // each FN pair from the view.
            originalColumns.AddRange(columns);
            SetFnMode(toggleFnMode.IsChecked==true);
        }

        /// <summary>
        /// Keeps exactly one column of each pair in the view: for cumulative mode, the cumulative
        /// column takes the place of the plain one, and the reverse otherwise.
        /// </summary>
        private void SetFnMode(bool kumulativ)
        {
            var columns = ((System.Windows.Controls.GridView)ctrlSchirmungListe.View).Columns;
            if (kumulativ)
            {
                ShowColumn(columns, columnFn, columnFnKumulativ);
                ShowColumn(columns, columnFnAdaptiv, columnFnAdaptivKumulativ);
            }
            else
            {
                ShowColumn(columns, columnFnKumulativ, columnFn);
                ShowColumn(columns, columnFnAdaptivKumulativ, columnFnAdaptiv);
            }
        }

        /// <summary>
        /// Puts newColumn at oldColumn's index and then drops oldColumn. For example, [A, Fn, B]
        /// becomes [A, FnK, Fn, B] and then [A, FnK, B]. If newColumn is already shown, only the
        /// removal happens, so repeated calls with the same mode leave the view unchanged.
        /// </summary>
        private void ShowColumn(System.Windows.Controls.GridViewColumnCollection collection, System.Windows.Controls.GridViewColumn oldColumn, System.Windows.Controls.GridViewColumn newColumn)
        {
            if (!collection.Contains(newColumn))
            {
                collection.Insert(collection.IndexOf(oldColumn), newColumn);
            }
            collection.Remove(oldColumn);
        }

        private void AufpunktQuellenWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Replays an update that was skipped while the window was hidden, and only on the
            // transition to visible.
            if (this.mDirty == true && this.IsVisible)
            {
                UpdateView();
                this.mDirty = false;
            }
        }

        /// <summary>
        /// Is called when the project was loaded.
        /// When the project is deleted, this method is called with null and UnloadProject is not called.
        /// </summary>
        /// <param name="project">The project.</param>
        protected override void InternalLoadProject(Project project)
        {
            // Passing false forces a rebuild even if the selected references did not change,
            // because the project itself did.
            UpdateView(false);
        }

        /// <summary>
        /// Is called before the project is unloaded.
        /// </summary>
        /// <param name="project">The project.</param>
        protected override void InternalUnloadProject(Project project)
        {
            UpdateView(false);
        }

        /// <summary>
        /// Is called whenever one or more items are selected in the treeview.
        /// </summary>
        /// <param name="newSelection">The newly selected items.</param>
        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            UpdateView(true);
        }

        public override void ApplyCustomLayout(object customLayout)
        {
            var state = (AufpunktPosQuellenPosLayout)customLayout;
            if (state?.ColumnWidths != null)
            {
                // Stops at the shorter of the stored widths and the captured columns, so a saved
                // layout with a different column count applies only its common prefix.
                for (var i = 0; i < state.ColumnWidths.Length && i < this.originalColumns.Count; i++)
                {
                    this.originalColumns[i].Width = state.ColumnWidths[i];
                }
            }

            // A missing layout or a missing flag falls back to non-cumulative mode, and the toggle
            // button is synced so it matches the columns shown.
            var kumulativ = state?.FNKumulativ ?? false;
            this.toggleFnMode.IsChecked = kumulativ;
            SetFnMode(kumulativ);
        }

        public override Type GetCustomLayoutType()
        {
            return typeof(AufpunktPosQuellenPosLayout);
        }

        public override object CaptureCustomLayout()
        {
            return new AufpunktPosQuellenPosLayout {
                ColumnWidths = originalColumns.Select(c => c.Width).ToArray(),
                FNKumulativ = toggleFnMode.IsChecked ?? false
            };
        }

        /// <summary>
        /// With selectionOnly true, the rebuild is skipped when both selected objects are
        /// reference-equal to the ones already shown. When there is no project, both selections
        /// become null, which leads to the prompt message.
        /// </summary>
        private void UpdateView(bool selectionOnly)
        {
            IQuellePosition selectedQp = null;
            IPosition selectedAp = null;
            if (App.CURRENT_PROJECT != null)
            {
                this.mSelectionManager.Update(App.CURRENT_PROJECT.SelectionManager);
                selectedAp = this.mSelectionManager.LastSelectedAufpunktPosition;
                selectedQp = this.mSelectionManager.LastSelectedQuellePosition;
            }
            if (selectionOnly == true && ReferenceEquals(this.CurrentPosition, selectedAp) && ReferenceEquals(this.CurrentQuellePosition, selectedQp))
            {
                // no view update needed if there is no change
                return;
            }
            this.CurrentPosition = selectedAp;
            this.CurrentQuellePosition = selectedQp;
            UpdateView();
        }

        public event Action<AufpunktPosQuellenPosWindow> ViewUpdated;

        private void UpdateView()
        {
            // Raised before the visibility check, so subscribers are notified even when the
            // rebuild itself is deferred.
            ViewUpdated?.Invoke(this);
            if (this.IsVisible==false)
            {
                this.mDirty = true;
                return;
            }
            this.CurrentPosition = this.mSelectionManager.LastSelectedAufpunktPosition;
            if (this.CurrentPosition!=null && this.CurrentQuellePosition!=null)
            {
                ctrlMessageFrame.Visibility = Visibility.Collapsed;
                ctrlGridDetails.Visibility = Visibility.Visible;
                // A new intersector is created over the project's current Bauteile on each
                // rebuild, so the shielding list reflects the latest geometry.
                var intersector = new BauteilLineIntersector(new BauteilFinder(Project.Bauteile), new BauteilPolygonProvider());
                this.DataContext = new AufpunktPosQuellenPosViewModel(this.CurrentPosition, this.CurrentQuellePosition, intersector);
            }
            else
            {
                this.DataContext = null;
                ctrlMessageFrame.Visibility = Visibility.Visible;
                ctrlGridDetails.Visibility = Visibility.Collapsed;
                ctrlMessage.Text = "Bitte eine Position und eine Quelle-Position auswählen.";
            }
        }

        /// <summary>
        /// Is called when the project was modified
        /// </summary>
        /// <param name="modifications">The modifications.</param>
        public override void ProjectModified(IModificationSequence modifications)
        {
            // Only modifications flagged as calculation-relevant, or ones containing an
            // AufpunktChanged, trigger a rebuild. The full UpdateView is used here, because the
            // selection did not change but the numbers may have.
            if (modifications.CalculationRelevantChanges || modifications.HasType<AufpunktChanged>())
            {
                this.UpdateView();
            }
        }

        private void toggleFnMode_Click(object sender, RoutedEventArgs e)
        {
            SetFnMode(toggleFnMode.IsChecked==true);
        }
    }

    internal class AufpunktPosQuellenPosLayout
    {
        public double[] ColumnWidths { get; set; }

        public bool? FNKumulativ { get; set; }
    }
}
