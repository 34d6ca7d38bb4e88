/*
 * Lists all Verteilungen of the loaded project and lets them be edited through a context menu,
 * per-row controls and a details window. The rows are VerteilungListItemViewModel instances made
 * by mListManager. The list is filled on load, cleared on unload and updated from each
 * VerteilungChanged in a modification sequence. The action handlers never touch the list
 * themselves; they call Project.Modify and end with Finish. The layout stores the details-window
 * state and the column widths in a VerteilungenListeLayout.
 */
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;
using System;
using System.Windows;

namespace RALRAREX.Application.UI.Verteilungen
{
    public partial class VerteilungenListeWindow : WindowBase
    {
        private readonly ViewModelListManager<Model.Views.IVerteilung, VerteilungListItemViewModel> mListManager;
        private readonly DetailsWindowManager<VerteilungDetailsWindow> mDetailsWindowManager;
        private readonly IEditable mEditable;

        //### Construction ####

        public VerteilungenListeWindow() : base("VerteilungenListe")
        {
            InitializeComponent();

            // The same Editable serves as the window's DataContext and is passed to every row view
            // model through the factory below.
            DataContext = this.mEditable = new Editable(null, r => r.EditVerteilungen);

            this.mListManager = new ViewModelListManager<Model.Views.IVerteilung, VerteilungListItemViewModel>(v => new VerteilungListItemViewModel(v, mEditable), ctrlListe);
            this.mDetailsWindowManager = new DetailsWindowManager<VerteilungDetailsWindow>(ctrlButtonDetails, this);
        }

        //### Overrides ###

        protected override void InternalLoadProject(Project project)
        {
            foreach (var verteilung in project.Verteilungen)
                mListManager.Add(verteilung);
        }

        protected override void InternalUnloadProject(Project project)
        {
            mListManager.Clear();
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            // The list's selected rows are aligned with the project selection; newSelection itself
            // is not read here.
            mListManager.SyncSelection();
        }

        public override void ProjectModified(IModificationSequence modifications)
        {
            foreach (var change in modifications.GetType<VerteilungChanged>())
                mListManager.ApplyChange(change);
        }

        //### Layout Overrides ###

        public override void ApplyCustomLayout(object customLayout)
        {
            // customLayout must be a VerteilungenListeLayout, the type returned by
            // GetCustomLayoutType; any other type makes the cast throw InvalidCastException.
            mDetailsWindowManager.ApplyLayout((VerteilungenListeLayout)customLayout);
            ctrlListe.SetColumnWidths(((VerteilungenListeLayout)customLayout).ColumnWidths);
        }

        public override Type GetCustomLayoutType()
        {
            return typeof(VerteilungenListeLayout);
        }

        public override object CaptureCustomLayout()
        {
            var layout = new VerteilungenListeLayout();

            mDetailsWindowManager.CaptureLayout(layout);
            layout.ColumnWidths = ctrlListe.GetColumnWidths();

            return layout;
        }

        //### Event Handlers ###

        private void ctrlListe_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Delete and copy each get a singular and a plural caption format, filled from
            // ctrlListe.SelectedItems.
            ContextMenuHelper.DependsOnSelection(ctrlContextMenuDelete, "Verteilung '{0}' löschen", "{0} Verteilungen löschen...", ctrlListe.SelectedItems);
            ContextMenuHelper.DependsOnSelection(ctrlContextMenuCopy, "Verteilung '{0}' kopieren", "{0} Verteilungen kopieren...", ctrlListe.SelectedItems);
        }

        private void ctrlContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            // Every selected item is removed, as the menu caption says; with nothing selected the
            // item is hidden.
            foreach (VerteilungListItemViewModel selection in ctrlListe.SelectedItems)
                Project.Modify.Verteilungen.RemoveVerteilung(selection.Verteilung);
            // Finish is called once, after the removal of every selected row has been requested.
            Project.Modify.Finish();
        }

        private void ctrlContextMenuAdd_Click(object sender, RoutedEventArgs e)
        {
            // The arguments follow the order used by the copy handler: default origin, XY plane,
            // extents 10 by 10, resolution 0.1, visible, Raumkorrektur on, Adaptiv off, Zeit 8.
            Project.Modify.Verteilungen.AddVerteilung("Neue Verteilung", default, Ebene.XY, 10, 10, 0.1, true, true, false, 8);
            Project.Modify.Finish();  
        }

        private void CalculateVerteilungClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is cast to the row view model, so this handler
            // works only from inside a list row.
            var item = (VerteilungListItemViewModel)((FrameworkElement)sender).DataContext;

            // Only NoData, Dirty and Valid can be queued; any other status, such as Calculating or
            // Queued, gets an info box instead.
            if (item.Verteilung.Status == VerteilungStatus.NoData || item.Verteilung.Status == VerteilungStatus.Dirty || item.Verteilung.Status == VerteilungStatus.Valid)
            {
                Project.Modify.Verteilungen.SetStatus(item.Verteilung, VerteilungStatus.Queued, 0);
                Project.Modify.Finish();
            }
            else
            {
                InfoBox.Show("Fehler", "Die Verteilung kann derzeit nicht berechnet werden", $"Die Verteilung kann derzeit nicht berechnet werden, sie ist im Zustand '{item.Verteilung.Status}'", null);
            }
        }

        private void ctrlContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            // Like delete, copy works on every selected item.
            foreach (VerteilungListItemViewModel selection in ctrlListe.SelectedItems)
            {
                var item = selection.Verteilung;

                var copy = Project.Modify.Verteilungen.AddVerteilung(item.Name + " - Kopie", new Model.Primitives.Vector(item.X, item.Y, item.Z),
                                         item.Dimensionen, item.Dim1, item.Dim2, item.Aufloesung, item.Visible, item.Raumkorrektur, item.Adaptiv, item.Zeit);
            
                // The copy is set to NoData whatever status the source had; position, plane,
                // extents and parameters are taken over, and the name gets ' - Kopie'.
                Project.Modify.Verteilungen.SetStatus(copy, VerteilungStatus.NoData, 0);
            }
            Project.Modify.Finish();
        }

        /// <summary>
        /// A row checkbox commits its row view model at once, which sends the name and visibility
        /// if they differ from the model.
        /// </summary>
        private void PART_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ((IViewModel)((FrameworkElement)sender).DataContext).Commit();
        }

        private void CtrlListe_ItemDoubleClick(IViewModel obj)
        {
            // The clicked row becomes the list selection before the details window is shown.
            this.ctrlListe.SelectedItem = obj;
            this.mDetailsWindowManager.Show();
        }
    }
}
