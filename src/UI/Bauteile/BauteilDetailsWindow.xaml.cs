/*
 * Shows the single Bauteil selected in the project, with its Unterbauteile in an editable list and
 * buttons for the previous and next Bauteil. UpdateView reads the project selection and either
 * shows a message or fills the DataContext and the list manager. It runs on project load and
 * unload, on selection changes, and on modifications that touch the shown Bauteil. The copy,
 * delete, insert, add and reorder handlers queue changes on Project.Modify and end with one
 * Finish(false). The test nuclide comes from the BauteilListeWindow, which is looked up lazily and
 * whose TestNuklidChanged event keeps the sub-part view models current.
 */
using RALRAREX.Application.License;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALRAREX.Application.UI.Bauteile;

public partial class BauteilDetailsWindow : WindowBase
{
    /// <summary>
    /// Neighbours of mCurrent in Project.Bauteile, set by GetPreviousAndNext in UpdateView; a null
    /// value disables the matching navigation button and the click handler.
    /// </summary>
    private IBauteil mPrevious;
    private IBauteil mNext;
    /// <summary>
    /// Bauteil now shown, or null when none or several are selected; ProjectModified does nothing
    /// while it is null.
    /// </summary>
    private IBauteil mCurrent;

    /// <summary>
    /// Filled on the first GetTestNuklid call, which is the only place that subscribes to its
    /// event, so the handler is attached once.
    /// </summary>
    private BauteilListeWindow mParent;
    private readonly RALRAREX.Application.UI.ViewModel.ViewModelListManager<RALRAREX.Application.Model.Views.IUnterbauteil, BauteilViewModel> mListManager;
    private readonly Editable mEditable;

    // /////////////////////////////////////////////////////////////////////
    // /////////////////////////////////////////////////////////////////////

    public BauteilDetailsWindow() : base("Bauteil-Details")
    {
        InitializeComponent();

        // No edit-mode button is passed here; the same instance goes to the header view model and
        // to every sub-part view model.
        this.mEditable = new RALRAREX.Application.UI.ViewModel.Editable(null, (r => r.EditBauteile));
        // The list manager creates a view model through CreateViewModel for each Unterbauteil it
        // puts into ctrlUnterbauteileListe.
        this.mListManager = new RALRAREX.Application.UI.ViewModel.ViewModelListManager<RALRAREX.Application.Model.Views.IUnterbauteil, BauteilViewModel>(this.CreateViewModel, this.ctrlUnterbauteileListe);
    }

    /// <summary>
    /// Load and unload both rebuild the whole view, because UpdateView reads the selection of
    /// App.CURRENT_PROJECT, not the project passed in.
    /// </summary>
    protected override void InternalLoadProject(RALRAREX.Application.Model.Project.Project project)
    {
        this.UpdateView(selectionOnly: false);
    }

    protected override void InternalUnloadProject(RALRAREX.Application.Model.Project.Project project)
    {
        this.UpdateView(selectionOnly: false);
    }

    // /////////////////////////////////////////////////////////////////////
    // /////////////////////////////////////////////////////////////////////

    public override object CaptureCustomLayout()
    {
        // Only the sub-part column widths are stored; the shown Bauteil comes from the selection
        // again after a restore.
        return new BauteilDetailsLayout() { ColumnWidths = this.ctrlUnterbauteileListe.GetColumnWidths() };
    }

    public override Type GetCustomLayoutType()
    {
        return typeof(BauteilDetailsLayout);
    }

    public override void ApplyCustomLayout(object customLayout)
    {
        BauteilDetailsLayout layout = (BauteilDetailsLayout)customLayout;

        // A null layout passes through the cast, and the null-conditional then hands null widths
        // on to SetColumnWidths.
        this.ctrlUnterbauteileListe.SetColumnWidths(layout?.ColumnWidths);
    }

    // /////////////////////////////////////////////////////////////////////
    // /////////////////////////////////////////////////////////////////////

    private BauteilViewModel CreateViewModel(IUnterbauteil bauteil)
    {
        var result = new BauteilViewModel(bauteil, this.mEditable);

        // No notification, because the view model is new and nothing is bound to it yet.
        result.UpdateTestNuklid(this.GetTestNuklid(), false);
        return result;
    }

    /// <summary>
    /// The first call fetches the list window from App.WINDOW_MANAGER and subscribes to it. Later
    /// calls reuse it and return its current choice, which is null for the "no nuclide" entry.
    /// </summary>
    private Model.Basics.Nuklid GetTestNuklid()
    {
        if (this.mParent == null)
        {
            this.mParent = App.WINDOW_MANAGER.Get<BauteilListeWindow>();
            this.mParent.TestNuklidChanged += this.ParentWindow_TestNuklidChanged;
        }

        return this.mParent.GetTestNuklid();
    }

    /// <summary>
    /// Pushes a new nuclide to every existing sub-part view model with notification on, because
    /// these view models are already bound.
    /// </summary>
    private void ParentWindow_TestNuklidChanged(Model.Basics.Nuklid testNuklid)
    {
        foreach (BauteilViewModel vm in this.ctrlUnterbauteileListe.Items)
        {
            vm.UpdateTestNuklid(testNuklid, true);
        }
    }

    // /////////////////////////////////////////////////////////////////////
    // /////////////////////////////////////////////////////////////////////

    public override void ProjectItemSelectionChanged(object[] newSelection)
    {
        this.UpdateView(selectionOnly: true);
    }

    /// <summary>
    /// When exactly one Bauteil is selected, the view is rebuilt unless selectionOnly is true and
    /// the Bauteil has not changed. In that case only the list selection is synced, so the existing
    /// view models and list are kept. Example: Bauteile [A, B, C] with B selected gives index 1,
    /// previous A, next C, and header number 2.
    /// </summary>
    private void UpdateView(bool selectionOnly = false)
    {
        IBauteil current = App.CURRENT_PROJECT.SelectionManager.GetSingleSelectedItem<IBauteil>();
        if (current == null)
        {
            //falls kein oder mehrere bauteile markiert sind einfach nichts anzeigen
            this.mCurrent = null;
            this.DataContext = null;
            this.ctrlMessageFrame.Visibility = Visibility.Visible;
            this.ctrlGridDetails.Visibility = Visibility.Collapsed;
            this.ctrlMessage.Text = "Keins oder mehrere Bauteile ausgewählt.";

            // Clearing the list also clears the project's sub-part selection.
            this.mListManager.Clear(true);
            return;
        }

        // Reference comparison: the same Bauteil selected again keeps its list and only mirrors
        // the sub-part selection.
        if (this.mCurrent == current && selectionOnly)
        {
            this.mListManager.SyncSelection();
            return;
        }

        this.mCurrent = current;

        // vorherige und nächste Bauteile
        int currentBauteilIndex = Enumerables.GetPreviousAndNext<IBauteil>(Project.Bauteile, this.mCurrent, out mPrevious, out mNext);

        this.ctrlButtonPreviousBauteil.IsEnabled = (this.mPrevious != null);
        this.ctrlButtonNextBauteil.IsEnabled = (this.mNext != null);
        this.ctrlMessageFrame.Visibility = Visibility.Collapsed;
        this.ctrlGridDetails.Visibility = Visibility.Visible;

        // Passes currentBauteilIndex + 1 as the position, so the first Bauteil shows as 1.
        this.DataContext = new BauteilViewModel(this.mCurrent, this.mEditable, currentBauteilIndex + 1);

        this.mListManager.Reset(this.mCurrent.Unterbauteile);
        // Called after Reset so that it works on the view models of the newly shown Bauteil.
        this.mListManager.SyncSelection();
    }

    // /////////////////////////////////////////////////////////////////////
    // /////////////////////////////////////////////////////////////////////

    private void ctrlButtonNextBauteil_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Changes the project selection instead of the view directly; the window itself is passed
        // as the caller of SetSingleSelection.
        if (this.mNext != null)
            Project.SelectionManager.SetSingleSelection(this, typeof(Model.Views.IBauteil), this.mNext);
    }

    // /////////////////////////////////////////////////////////////////////

    private void ctrlButtonPreviousBauteil_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (this.mPrevious != null)
            Project.SelectionManager.SetSingleSelection(this, typeof(Model.Views.IBauteil), this.mPrevious);
    }

    // ================================================================

    private void ctrlContextMenuAdd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Passes int.MaxValue rather than a list position, unlike the insert handler, which passes
        // the selected row's index.
        this.AddNeuesUnterbauteil(int.MaxValue);
    }

    private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {
        // Each entry gets one text for a single selected item and one for several; the insert
        // entry has null for several.
        ContextMenuHelper.DependsOnSelection(
            this.ctrlContextMenuDelete,
            "Unterbauteil '{0}' löschen", "{0} Unterbauteile löschen",
            this.ctrlUnterbauteileListe.SelectedItems
        );

        ContextMenuHelper.DependsOnSelection(
            this.ctrlContextMenuCopy,
            "Unterbauteil '{0}' kopieren", "{0} Unterbauteile kopieren",
            this.ctrlUnterbauteileListe.SelectedItems
        );

        ContextMenuHelper.DependsOnSelection(
            this.ctrlContextMenuInsert,
            "Neues Unterbauteil vor '{0}' einfügen", null,
            this.ctrlUnterbauteileListe.SelectedItems
        );
    }

    private void ctrlContextMenuCopy_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The parent Bauteil comes from the header view model in DataContext, so this handler
        // expects a Bauteil to be shown.
        IBauteil target = (IBauteil)((BauteilViewModel)this.DataContext).Bauteil;

        // Every selected sub-part is copied into the same parent with " - Kopie" appended to its
        // name, keeping its material, geometry, thickness and density.
        foreach (BauteilViewModel vm in this.ctrlUnterbauteileListe.SelectedItems)
        {
            IUnterbauteil source = (IUnterbauteil)vm.Bauteil;

            Project.Modify.Bauteile.AddUnterbauteil(target,
                name: source.Name + " - Kopie",
                material: source.Material,
                position: source.Position,
                ausdehnung: source.Ausdehnung,
                dickeM: source.Dicke,
                dichte: source.Dichte,
                insertIndex: int.MaxValue
            );
        }

        // One Finish covers all the copies queued in the loop.
        Project.Modify.Finish(false);
    }

    private void ctrlContextMenuDelete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        IBauteil target = (IBauteil)((BauteilViewModel)this.DataContext).Bauteil;

        // All removals are queued first and finished together below.
        foreach (BauteilViewModel vm in this.ctrlUnterbauteileListe.SelectedItems)
        {
            IUnterbauteil ub = (IUnterbauteil)vm.Bauteil;

            Project.Modify.Bauteile.RemoveUnterbauteil(target, ub);
        }

        Project.Modify.Finish(false);
    }

    private void ctrlContextMenuInsert_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // SelectedIndex is -1 when no row is selected, and the insert is then skipped.
        if (this.ctrlUnterbauteileListe.SelectedIndex < 0)
            return;

        this.AddNeuesUnterbauteil(this.ctrlUnterbauteileListe.SelectedIndex);
    }

    private void AddNeuesUnterbauteil(int insertIndex)
    {
        // The new sub-part takes the parent's position and extent and the first configured
        // material; thickness and density stay null.
        IBauteil target = (IBauteil)((BauteilViewModel)this.DataContext).Bauteil;

        // normales "Insert"
        Project.Modify.Bauteile.AddUnterbauteil(target,
            name: "Neues Unterbauteil",
            material: App.MATERIAL_MANAGER.Materials[0],
            position: target.Position,
            ausdehnung: target.Ausdehnung,
            dickeM: null, dichte: null,  // verwende Rahmenbauteil
            insertIndex: insertIndex
        );

        Project.Modify.Finish(false);
    }

    private void CtrlUnterbauteileListe_Reorder(RALRAREX.Application.UI.UIElemente.ExtendedListView listView, object sourceItem, object targetItem)
    {
        IUnterbauteil source = (IUnterbauteil)((BauteilViewModel)sourceItem).Bauteil;

        // The drop target's row index becomes the new position; for example, dropping on the third
        // row gives 2.
        int insertIndex = listView.Items.IndexOf(targetItem);

        Project.Modify.Bauteile.ReorderUnterbauteil(source, insertIndex);
        Project.Modify.Finish(false);
    }

    /// <summary>
    /// Returns at once when nothing is shown. Any BauteilAddedRemoved modification rebuilds the
    /// view fully, and so does a BauteilChanged aimed at the shown Bauteil or at one of its
    /// sub-parts.
    /// </summary>
    public override void ProjectModified(IModificationSequence modifications)
    {
        if (this.mCurrent == null)
            return;

        if (modifications.HasType<BauteilAddedRemoved>())
        {
            this.UpdateView(selectionOnly: false);
            return;
        }

        foreach (var b in modifications.GetType<BauteilChanged>())
        {
            // Skips changes whose target is neither the shown Bauteil nor a sub-part whose Parent
            // is the shown Bauteil; a non-sub-part target gives a null Parent here.
            if (this.mCurrent != b.Target && (b.Target as IUnterbauteil)?.Parent != this.mCurrent)
                continue;

            // The loop keeps going after a rebuild, so each matching change calls UpdateView
            // again.
            this.UpdateView(selectionOnly: false);
        }
    }
}
