/*
 * Lists every source of the loaded project and lets the user add, copy and delete sources. An
 * Editable bound to ctrlButtonEditMode and the EditQuellen right is both the window's DataContext
 * and shared by every row view model. Loading fills the rows from project.Quellen, unloading
 * clears them, and modifications are applied only as QuelleChanged. A DetailsWindowManager opens
 * QuellenDetailsWindow from the details button or a double-click, and it stores that window's
 * state in this window's layout. Context menu actions queue edits on Project.Modify and end them
 * with one Finish.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Quellen
{
    /// <summary>
    /// Implements IDetailsFensterLayout so that DetailsWindowManager can write and read
    /// DetailsWindow in the same object that holds the column widths.
    /// </summary>
    class QuellenListeLayout : IDetailsFensterLayout
    {
        public WindowLayoutState DetailsWindow { get; set; }
        public double[] ColumnWidths { get; set; }
    }

    public partial class QuellenListeWindow : WindowBase
    {
        private readonly ViewModelListManager<IQuelle, QuelleViewModel> mListManager;
        private readonly DetailsWindowManager<QuellenDetailsWindow> mDetailsWindowManager;
        private readonly IEditable mEditable;

        public QuellenListeWindow() : base("Quellenliste")
        {
            InitializeComponent();

            var editable = new Editable(ctrlButtonEditMode, rights => rights.EditQuellen);
            mEditable = editable;
            // The window's DataContext is the Editable itself, so window-level bindings see the
            // edit mode, while rows get their own view models.
            DataContext = editable;

            // The lambda reads mEditable, so every row shares one edit state.
            mListManager = new ViewModelListManager<IQuelle, QuelleViewModel>(quelle => new QuelleViewModel(quelle, mEditable), ctrlListe);

            mDetailsWindowManager = new DetailsWindowManager<QuellenDetailsWindow>(ctrlButtonDetails, this);
        }

        protected override void InternalLoadProject(Project project)
        {
            mListManager.Reset(project.Quellen);
        }

        protected override void InternalUnloadProject(Project project)
        {
            mListManager.Clear(true);
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            // The rows stay as they are, and only which rows are selected is re-synced.
            mListManager.SyncSelection();
        }

        public override void ProjectModified(IModificationSequence modifications)
        {
            // Only changes to sources affect this list, so position changes are not handled here.
            foreach (var change in modifications.GetType<QuelleChanged>())
                mListManager.ApplyChange(change);
        }

        public override void ApplyCustomLayout(object customLayout)
        {
            // Details window state and column widths are restored from the same layout object.
            mDetailsWindowManager.ApplyLayout((QuellenListeLayout) customLayout);
            ctrlListe.SetColumnWidths(((QuellenListeLayout) customLayout)?.ColumnWidths);
        }

        public override Type GetCustomLayoutType() => typeof (QuellenListeLayout);

        public override object CaptureCustomLayout()
        {
            var layout = new QuellenListeLayout();
            // Fills DetailsWindow through the IDetailsFensterLayout interface before the column
            // widths are added.
            mDetailsWindowManager.CaptureLayout(layout);
            layout.ColumnWidths = ctrlListe.GetColumnWidths();
            return layout;
        }

        private void ctrlListe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Each item's header comes from the singular or plural format for the current
            // selection.
            ContextMenuHelper.DependsOnSelection(ctrlContextMenuCopy, "Quelle '{0}' kopieren", "{0} Quellen kopieren", ctrlListe.SelectedItems);
            ContextMenuHelper.DependsOnSelection(ctrlContextMenuDelete, "Quelle '{0}' löschen", "{0} Quellen löschen", ctrlListe.SelectedItems);
        }

        private void ctrlContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            // Every selected source is removed in one batch that Finish closes.
            foreach (QuelleViewModel viewModel in ctrlListe.SelectedItems)
                Project.Modify.Quellen.RemoveQuelle(viewModel.Quelle);

            Project.Modify.Finish();
        }

        private void ctrlContextMenuAdd_Click(object sender, RoutedEventArgs e)
        {
            // Uses the first nuclide of the global nuclide manager; LINQ First throws if that list
            // is empty. The three 1s fill activity, count per day and reduction factor, in the
            // order used by the copy below.
            Project.Modify.Quellen.AddQuelle("Neue Quelle", App.NUKLID_MANAGER.Nuklide.First(), 1, 1, 1);
            Project.Modify.Finish();
        }

        private void ctrlContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ctrlListe.SelectedItems)
            {
                var quelle = ((QuelleViewModel)item).Quelle;

                // AddQuelle returns the new source before Finish, so the same batch can add its
                // shielding and positions to it.
                var copy = Project.Modify.Quellen.AddQuelle(quelle.Name + " - Kopie", quelle.Nuklid, quelle.Aktivitaet, quelle.AnzahlProTag, quelle.RedFaktor);
                if (quelle.Abschirmung != null)
                {
                    Project.Modify.Quellen.SetAbschirmung(copy, quelle.Abschirmung.Material, quelle.Abschirmung.Dicke);
                }

                foreach (var position in quelle.Positionen)
                {
                    // The copy refers to the same IPosition as the original, and the times and
                    // shielding of the original position are then copied onto it.
                    var positionCopy = Project.Modify.Quellen.AddPosition(copy, position.Position);
                    Project.Modify.Quellen.SetPositionsZeiten(positionCopy, position.VersatzzeitMin, position.AufenthaltszeitMin);

                    if (position.Abschirmung != null)
                    {
                        Project.Modify.Quellen.SetAbschirmung(positionCopy,
                            position.Abschirmung.Material, position.Abschirmung.Dicke);
                    }
                }
            }

            // One Finish closes the edits for all copied sources.
            Project.Modify.Finish();
        }

        private void AbschirmungLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            var viewModel = (QuelleViewModel) ((LinkLabel) sender).DataContext;
            viewModel.AbschirmungCommand.Execute(viewModel);
        }

        private void CtrlListe_ItemDoubleClick(IViewModel obj)
        {
            // Selects the clicked row before the details window opens.
            ctrlListe.SelectedItem = obj;
            mDetailsWindowManager.Show();
        }
    }
}
