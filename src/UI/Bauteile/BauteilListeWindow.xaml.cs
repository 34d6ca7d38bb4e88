/*
 * Lists every Bauteil of the project through a view-model list manager and opens the details
 * window from the details button or on a double-click. Add, copy, delete, insert and reorder
 * actions queue changes on Project.Modify and end with one Finish(false). ProjectModified rebuilds
 * the list when the order changed and otherwise adds, removes or reloads single rows. The test
 * nuclide combo box feeds every row's view model and raises TestNuklidChanged, which the details
 * window uses for its sub-part rows. The layout stores the details window state, the nuclide name
 * and the column widths.
 */
using RALRAREX.Application.License;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Vector = RALRAREX.Application.Model.Primitives.Vector;

namespace RALRAREX.Application.UI.Bauteile;

public partial class BauteilListeWindow : WindowBase
{
    /// <summary>
    /// Keeps one view model per project Bauteil in ctrlListe, created through CreateViewModel.
    /// </summary>
    private readonly ViewModelListManager<IBauteil, BauteilViewModel> mListManager;
    /// <summary>
    /// Ties the details window to the details button and to this window; ApplyCustomLayout and
    /// CaptureCustomLayout also pass through it.
    /// </summary>
    private readonly DetailsWindowManager<BauteilDetailsWindow> mDetailsWindowManager;
    /// <summary>
    /// Shared by every row view model and used as the window's DataContext; it is linked to the
    /// edit-mode button.
    /// </summary>
    private readonly IEditable mEditable;

    public BauteilListeWindow() : base("Bauteilliste")
    {
        InitializeComponent();

        var editable = new Editable(this.ctrlButtonEditMode, (r => r.EditBauteile));

        this.mEditable = editable;
        this.DataContext = editable;

        // The "no nuclide" entry comes first, then every nuclide.
        this.ctrlComboTestNuklid.ItemsSource = new[] { NuklidManager.NULL }.Concat(App.NUKLID_MANAGER.Nuklide).ToArray();

        this.mListManager = new ViewModelListManager<IBauteil, BauteilViewModel>(this.CreateViewModel, this.ctrlListe);
        this.mDetailsWindowManager = new DetailsWindowManager<BauteilDetailsWindow>(this.ctrlButtonDetails, this);
    }

    // /////////////////////////////////////////////////////////////////////

    private BauteilViewModel CreateViewModel(IBauteil bauteil)
    {
        var result = new BauteilViewModel(bauteil, this.mEditable);

        // No notification, because nothing is bound to a newly built view model yet.
        result.UpdateTestNuklid(this. GetTestNuklid(), false);
        return result;
    }

    // /////////////////////////////////////////////////////////////////////

    public event Action<Nuklid> TestNuklidChanged;

    /// <summary>
    /// Both an empty selection and the NULL entry give null, so callers see only a real Nuklid or
    /// null.
    /// </summary>
    public Nuklid GetTestNuklid()
    {
        if (this.ctrlComboTestNuklid.SelectedItem != null && this.ctrlComboTestNuklid.SelectedItem != NuklidManager.NULL)
            return (Nuklid)this.ctrlComboTestNuklid.SelectedItem;

        return null;
    }

    /// <summary>
    /// Load fills the list from the project's Bauteile, and unload clears it.
    /// </summary>
    protected override void InternalLoadProject(Project project)
    {
        this.mListManager.Reset(project.Bauteile);
    }

    protected override void InternalUnloadProject(Project project)
    {
        this.mListManager.Clear(true);
    }

    // /////////////////////////////////////////////////////////////////////

    public override void ProjectItemSelectionChanged(object[] newSelection)
    {
        this.mListManager.SyncSelection();
    }

    /// <summary>
    /// An order change resets the whole list and returns, so the per-item handling below is
    /// skipped. Otherwise additions and removals are applied row by row, and changed Bauteile are
    /// reloaded in place.
    /// </summary>
    public override void ProjectModified(IModificationSequence modifications)
    {
        if (modifications.HasType<BauteileOrderChanged>())
        {
            this.mListManager.Reset(this.Project.Bauteile);
            return;
        }

        foreach (BauteilAddedRemoved bar in modifications.GetType<BauteilAddedRemoved>())
        {
            // A sub-part added to or removed from a Bauteil only changes that Bauteil's row, so it
            // is reloaded instead of added or removed.
            if (bar.Unterbauteil != null)
            {
                // Unterbauteil einfach Referenz-Bauteil neu setzen
                this.mListManager.LoadFromModel(bar.Bauteil, true);
            }
            else if (bar.Change == AddRemove.Added)
            {
                this.mListManager.Add(bar.Bauteil);
            }
            else if (bar.Change == AddRemove.Removed)
            {
                this.mListManager.Remove(bar.Bauteil);
            }
            else
            {
                // Any Change value other than Added or Removed throws.
                throw new Exception($"Unbekannter Change-Typ '{bar.Change}'.");
            }
        }

        foreach (BauteilChanged bc in modifications.GetType<BauteilChanged>())
        {
            // Only targets that are IBauteil reload a row; other targets are ignored here.
            if (bc.Target is IBauteil)
            {
                this.mListManager.LoadFromModel((IBauteil)bc.Target, true);
            }
        }
    }

    // /////////////////////////////////////////////////////////////////////

    public override void ApplyCustomLayout(object customLayout)
    {
        // A null layout passes the cast; it then selects the NULL nuclide and passes null column
        // widths.
        BauteilListeLayout layout = (BauteilListeLayout)customLayout;

        this.mDetailsWindowManager.ApplyLayout(layout);

        string nuklidName = layout?.TestNuklidName;
        if (nuklidName != null)
        {
            // A stored name that TryGetNuklid cannot resolve falls back to the "no nuclide" entry
            // instead of leaving the old choice.
            this.ctrlComboTestNuklid.SelectedItem = App.NUKLID_MANAGER.TryGetNuklid(nuklidName) ?? NuklidManager.NULL;
        }
        else
        {
            this.ctrlComboTestNuklid.SelectedItem = NuklidManager.NULL;
        }

        this.ctrlListe.SetColumnWidths(layout?.ColumnWidths);
    }

    public override Type GetCustomLayoutType()
    {
        return typeof(BauteilListeLayout);
    }

    public override object CaptureCustomLayout()
    {
        // A null TestNuklidName is stored when no nuclide is chosen, and ApplyCustomLayout turns
        // it back into the NULL entry.
        BauteilListeLayout result = new BauteilListeLayout();

        this.mDetailsWindowManager.CaptureLayout(result);
        result.TestNuklidName = this.GetTestNuklid()?.Name;
        result.ColumnWidths = this.ctrlListe.GetColumnWidths();

        return result;
    }

    // /////////////////////////////////////////////////////////////////////

    private void ctrlListe_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// This per-row button finds its Bauteil through the clicked element's DataContext, which is
    /// the row's view model.
    /// </summary>
    private void ctrlButtonDelete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (this.Project == null)
            return;

        var fe = sender as FrameworkElement;
        var vm = (BauteilViewModel)fe.DataContext;

        this.Project.Modify.Bauteile.RemoveBauteil((IBauteil)vm.Bauteil);
        this.Project.Modify.Finish(false);
    }

    // ================================================================

    private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Each entry gets one text for a single selected item and one for several; the insert
        // entry has null for several.
        ContextMenuHelper.DependsOnSelection(
            this.ctrlContextMenuDelete,
            "Bauteil '{0}' löschen", "{0} Bauteile löschen",
            this.ctrlListe.SelectedItems
        );

        ContextMenuHelper.DependsOnSelection(
            this.ctrlContextMenuCopy,
            "Bauteil '{0}' kopieren", "{0} Bauteile kopieren",
            this.ctrlListe.SelectedItems
        );

        ContextMenuHelper.DependsOnSelection(
            this.ctrlContextMenuInsert,
            "Neues Bauteil vor '{0}' einfügen", null,
            this.ctrlListe.SelectedItems
        );
    }

    private void ctrlContextMenuDelete_Click(object sender, RoutedEventArgs e)
    {
        // All selected Bauteile are removed and then committed by one Finish.
        foreach (BauteilViewModel vm in this.ctrlListe.SelectedItems)
        {
            Project.Modify.Bauteile.RemoveBauteil((IBauteil)vm.Bauteil);
        }

        Project.Modify.Finish(false);
    }

    /// <summary>
    /// The new Bauteil sits at the origin with the first configured material, and int.MaxValue is
    /// passed as its insert index.
    /// </summary>
    private void ctrlContextMenuAdd_Click(object sender, RoutedEventArgs e)
    {
		// Add-Button erzeugt immer eine Box von 20cm x 20cm x 20cm
        Project.Modify.Bauteile.AddBauteil(
            name: "Neues Bauteil",
            material: App.MATERIAL_MANAGER.Materials[0],
            position: new Vector(0, 0, 0),
            ausdehnung: new Vector(0.2, 0.2, 0.2),
            dickeM: null, dichte: null,  // verwende Rahmenbauteil
            insertIndex: int.MaxValue
        );

        Project.Modify.Finish(false);
    }

    private void ctrlContextMenuCopy_Click(object sender, RoutedEventArgs e)
    {
        // Each copy gets " - Kopie" added to its name, and its sub-parts are then added under
        // their own names to the new Bauteil returned by AddBauteil. All of this is queued before
        // the single Finish.
        foreach (BauteilViewModel vm in this.ctrlListe.SelectedItems)
        {
            IBauteil source = (IBauteil)vm.Bauteil;
            IBauteil target = Project.Modify.Bauteile.AddBauteil(
                name: source.Name + " - Kopie",
                material: source.Material,
                position: source.Position,
                ausdehnung: source.Ausdehnung,
                dickeM: source.Dicke,
                dichte: source.Dichte,
                insertIndex: int.MaxValue
            );

            // A Bauteil whose Unterbauteile is null is copied without sub-parts.
            if (source.Unterbauteile != null)
            {
                foreach (IUnterbauteil us in source.Unterbauteile)
                {
                    Project.Modify.Bauteile.AddUnterbauteil(target,
                        name: us.Name,
                        material: us.Material,
                        position: us.Position,
                        ausdehnung: us.Ausdehnung,
                        dickeM: us.Dicke,
                        dichte: us.Dichte,
                        insertIndex: int.MaxValue
                    );
                }
            }
        }

        Project.Modify.Finish(false);
    }

    private void CtrlListe_Reorder(ExtendedListView listView, object sourceItem, object targetItem)
    {
        IBauteil source = (IBauteil)((BauteilViewModel)sourceItem).Bauteil;

        // The drop target's row index becomes the new position; for example, dropping on the first
        // row gives 0.
        int insertIndex = listView.Items.IndexOf(targetItem);

        Project.Modify.Bauteile.ReorderBauteil(source, insertIndex);
        Project.Modify.Finish(false);
    }

    private void ctrlContextMenuInsert_Click(object sender, RoutedEventArgs e)
    {
        // Needs a selected row; the new Bauteil gets the same defaults as the add entry but is
        // placed at the selected row's index.
        if (this.ctrlListe.SelectedIndex < 0)
            return;

        Project.Modify.Bauteile.AddBauteil(
            name: "Neues Bauteil",
            material: App.MATERIAL_MANAGER.Materials[0],
            position: new Vector(0, 0, 0),
            ausdehnung: new Vector(0.2, 0.2, 0.2),
            dickeM: null, dichte: null,  // verwende Rahmenbauteil
            insertIndex: this.ctrlListe.SelectedIndex
        );

        Project.Modify.Finish(false);
    }

    // ================================================================

    private void CtrlListe_ItemDoubleClick(IViewModel obj)
    {
        // Selects the double-clicked row before showing the details window.
        this.ctrlListe.SelectedItem = obj;
        this.mDetailsWindowManager.Show();
    }

    // ================================================================

    private void ctrlComboTestNuklid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Subscribers such as the details window are told first; then every row here is updated
        // with notification on, since the rows are already bound.
        Nuklid nuklid = this.GetTestNuklid();
        this.TestNuklidChanged?.Invoke(nuklid);

        foreach (BauteilViewModel vm in this.ctrlListe.Items)
        {
            vm.UpdateTestNuklid(nuklid, true);
        }

    }
}
