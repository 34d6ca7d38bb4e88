/*
 * Window that lists the project's positions, one view model per row. A context menu adds, copies
 * and deletes positions, each row has a shielding link, and a checkbox controls the project's
 * adaptive mode. Every edit goes through Project.Modify and ends with Finish; the resulting
 * modification sequence returns through ProjectModified, which updates the rows and the checkbox.
 * Loading a project fills both the rows and a separate numbered list exposed through
 * IViewModelList, and unloading clears both. Column widths and the details window state are saved
 * and restored through PositionenListeLayout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.Aufpunkte;
using RALRAREX.Application.UI.Quellen;
using RALRAREX.Application.UI.Abschirmung;
using RALRAREX.Application.Model.Modifications;

namespace RALRAREX.Application.UI.Positionen
{
    /// <summary>
    /// Interaction logic for PositionenListeWindow.xaml
    /// </summary>
    public partial class PositionenListeWindow : WindowBase, IViewModelList<SelectablePositionViewModel>
    {
        private readonly ViewModelListManager<IPosition, PositionViewModel> mListManager;
        private readonly SelectablePositions mSelectablePositions = new SelectablePositions();
        private readonly DetailsWindowManager<PositionenDetailsWindow> mDetailsWindowManager;

        private readonly IEditable mEditable;

        public PositionenListeWindow()
            : base("Positionsliste")
        {
            InitializeComponent();

            // Edit rights follow the edit-mode button and the EditPositionen right; the same
            // object is the DataContext and is shared with every row view model.
            mEditable = new Editable(ctrlButtonEditMode, r => r.EditPositionen);

            DataContext = mEditable;

            // Each position in the project becomes one PositionViewModel shown in ctrlListe.
            mListManager = new ViewModelListManager<IPosition, PositionViewModel>(pos => new PositionViewModel(pos,
                mEditable), ctrlListe);
            mDetailsWindowManager = new DetailsWindowManager<PositionenDetailsWindow>(ctrlButtonDetails, this);
        }

        /// <summary>
        /// Exposes the numbered list kept by mSelectablePositions, not the rows shown in ctrlListe.
        /// </summary>
        ObservableCollection<SelectablePositionViewModel> IViewModelList<SelectablePositionViewModel>.List
        {
            get { return mSelectablePositions.List; }
        }

        protected override void InternalLoadProject(Project project)
        {
            mListManager.Reset(project.Positionen);
            this.ctrlCheckBoxAdaptiv.IsChecked = project.AdaptiveFn;
            mSelectablePositions.SetProject(project);
        }

        protected override void InternalUnloadProject(Project project)
        {
            mListManager.Clear(true);
            // Passing null unsubscribes from the old project's modification events and empties the
            // numbered list.
            mSelectablePositions.SetProject(null);
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            mListManager.SyncSelection();
        }

        public override void ProjectModified(IModificationSequence modifications)
        {
            // Each position change is applied to its own row.
            foreach (PositionChanged pc in modifications.GetType<PositionChanged>())
            {
                mListManager.ApplyChange(pc, true);
            }

            // A calculation-relevant change or a switch of adaptive mode can alter DLkorr and
            // DLmax of every position, so all rows reload.
            if (modifications.CalculationRelevantChanges || modifications.HasType<AdaptiveModeChanged>())
                mListManager.LoadFromModel(true);

            // Writing only on a difference leaves the checkbox untouched when it already matches
            // the project.
            if (this.ctrlCheckBoxAdaptiv.IsChecked != Project.AdaptiveFn)
                this.ctrlCheckBoxAdaptiv.IsChecked = Project.AdaptiveFn;
        }

        private void ctrlListe_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The two format strings cover one selected position and several.
            ContextMenuHelper.DependsOnSelection(ctrlContextMenuCopy, "Position '{0}' kopieren",
                "{0} Positionen kopieren", ctrlListe.SelectedItems);
            ContextMenuHelper.DependsOnSelection(ctrlContextMenuDelete, "Position '{0}' löschen",
                "{0} Positionen löschen", ctrlListe.SelectedItems);

            // The used-by submenu is rebuilt on every opening and is enabled only for exactly one
            // selected position.
            ctrlContextMenuUsedBy.Items.Clear();
            ctrlContextMenuUsedBy.IsEnabled = ctrlListe.SelectedItems.Count == 1;

            if (ctrlListe.SelectedItems.Count == 1)
            {
                var position = ((PositionViewModel)ctrlListe.SelectedItems[0]).ModelObject;

                // One entry per Aufpunkt and per Quelle that refers to the position; clicking it
                // focuses the matching list window and selects that item there.
                foreach (var entry in App.CURRENT_PROJECT.GetAufpunktPositionen(position))
                {
                    var mi = new MenuItem() { Header = "Aufpunkt: " + entry.Aufpunkt.Name };
                    mi.Click += (_1, _2) => SelectItem<AufpunktListeWindow, IAufpunkt>(entry.Aufpunkt);
                    ctrlContextMenuUsedBy.Items.Add(mi);
                }

                foreach (var entry in App.CURRENT_PROJECT.GetQuellePositionen(position))
                {
                    var mi = new MenuItem() { Header = "Quelle: " + entry.Quelle.Name };
                    mi.Click += (_1, _2) => SelectItem<QuellenListeWindow, IQuelle>(entry.Quelle);
                    ctrlContextMenuUsedBy.Items.Add(mi);
                }
            }
        }

        private void SelectItem<TWindow, TItem>(TItem item)
            where TWindow : WindowBase
        {
            App.WINDOW_MANAGER.Get<TWindow>().Focus();
            // The window is focused first, then the item becomes the project's single selection
            // under its type.
            App.CURRENT_PROJECT.SelectionManager.SetSingleSelection(this, typeof(TItem), item);
        }

        private void ctrlContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            // All selected positions are checked before any is removed: if one is still referenced
            // by an Aufpunkt or a Quelle, a message names the references and nothing is deleted.
            foreach (PositionViewModel vm in ctrlListe.SelectedItems)
            {
                var pos = vm.ModelObject;

                var stillUsing = new List<string>();

                foreach (var entry in App.CURRENT_PROJECT.GetAufpunktPositionen(pos))
                    stillUsing.Add("Aufpunkt " + entry.Aufpunkt.Name);

                foreach (var entry in App.CURRENT_PROJECT.GetQuellePositionen(pos))
                    stillUsing.Add("Quelle " + entry.Quelle.Name);

                if (stillUsing.Count > 0)
                {
                    InfoBox.Show("Position löschen",
                        "Position kann nicht gelöscht werden",
                        "Die Position '" + vm.Name + "' kann nicht gelöscht werden, da sie noch verwendet wird von Quellen und/oder Aufpunkten. Bitte entfernen Sie zunächst die Verweise auf diese Position von " + string.Join(", ", stillUsing) + ".",
                        null, this, false);
                    return;
                }
            }

            // Removals are collected into one modification sequence closed by a single Finish.
            foreach (PositionViewModel vm in ctrlListe.SelectedItems)
            {
                Project.Modify.Positionen.RemovePosition(vm.Position);
            }

            Project.Modify.Finish();
        }

        private void ctrlContextMenuAdd_Click(object sender, RoutedEventArgs e)
        {
            Project.Modify.Positionen.AddPosition("Neue Position", 0, 0, 0);
            Project.Modify.Finish();
        }

        private void ctrlContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            // Each copy gets the original name plus " - Kopie", the same coordinates and, when
            // present, the same shielding material and thickness; all copies end in one Finish.
            foreach (PositionViewModel vm in ctrlListe.SelectedItems)
            {
                var originalPosition = vm.Position;

                var position = Project.Modify.Positionen.AddPosition(originalPosition.Name + " - Kopie",
                    originalPosition.X, originalPosition.Y, originalPosition.Z);

                if (originalPosition.Abschirmung != null)
                    Project.Modify.Positionen.SetAbschirmung(position, originalPosition.Abschirmung.Material, originalPosition.Abschirmung.Dicke);
            }

            Project.Modify.Finish();
        }

        private void AbschirmungLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            // Each link label's DataContext is its row's view model.
            var posVM = (PositionViewModel)((LinkLabel)sender).DataContext;
            posVM.AbschirmungCommand.Execute(posVM);
        }
        
        public override void ApplyCustomLayout(object customLayout)
        {
            // The null-conditional lets a missing layout pass null as column widths.
            mDetailsWindowManager.ApplyLayout((PositionenListeLayout)customLayout);
            ctrlListe.SetColumnWidths(((PositionenListeLayout)customLayout)?.ColumnWidths);
        }

        public override Type GetCustomLayoutType()
        {
            return typeof (PositionenListeLayout);
        }

        public override object CaptureCustomLayout()
        {
            var layout = new PositionenListeLayout();
            mDetailsWindowManager.CaptureLayout(layout);
            layout.ColumnWidths = ctrlListe.GetColumnWidths();
            return layout;
        }

        private void ctrlListe_ItemDoubleClick(IViewModel obj)
        {
            // The double-clicked row becomes the selection before the details window is shown.
            ctrlListe.SelectedItem = obj;

            mDetailsWindowManager.Show();
        }

        private void ctrlCheckBoxAdaptiv_Checked(object sender, RoutedEventArgs e)
        {
            // A null checkbox state counts as false.
            Project.Modify.SetAdaptiv(ctrlCheckBoxAdaptiv.IsChecked.GetValueOrDefault());
            Project.Modify.Finish();
        }
    }
}
