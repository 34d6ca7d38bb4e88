/*
 * Lists every Aufpunkt of the project and lets the user add, copy and delete them through
 * Project.Modify, each action ending with Finish(false). A checkbox switches the project's
 * adaptive mode. A DetailsWindowManager opens AufpunktDetailsWindow from a button or a
 * double-click, and its state is saved with the column widths in AufpunktListeLayout.
 * ProjectModified applies each AufpunktChanged to its row. It reloads the whole list when
 * calculation-relevant data, positions or adaptive mode change.
 */
using System.Windows.Controls;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using System;
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Modifications;
namespace RALRAREX.Application.UI.Aufpunkte 
{
  /// <summary>
  /// Interaction logic for AufpunktListeWindow.xaml
  /// </summary>
  public partial class AufpunktListeWindow : WindowBase 
  {
    private DetailsWindowManager<AufpunktDetailsWindow> mDetailsWindowManager;

    private readonly Editable mEditable;

    readonly ViewModelListManager<IAufpunkt, AufpunktViewModel> mList;

    public AufpunktListeWindow() : 
      base("Aufpunktliste") 
    {
      InitializeComponent();
      // The Editable is tied to the edit-mode button and is also the window's DataContext; it is
      // shared by every row.
      this.DataContext = this.mEditable = new Editable(this.ctrlButtonEditMode, r => r.EditAufpunkte);
      // Rows get index 0, unlike the details window, which passes the Aufpunkt's place in the
      // project list.
      this.mList = new ViewModelListManager<IAufpunkt, AufpunktViewModel>((a) =>  new AufpunktViewModel(a, this.mEditable, 0), this.ctrlListe);
      this.mDetailsWindowManager = new DetailsWindowManager<AufpunktDetailsWindow>(this.ctrlButtonDetails, this);
    }

    protected override void InternalLoadProject(RALRAREX.Application.Model.Project.Project project)
    {
      // Sets the checkbox from the project before the list is filled.
      this.ctrlCheckBoxAdaptiv.IsChecked = project.AdaptiveFn;
      foreach (var aufpunkt in project.Aufpunkte)
      {
        this.mList.Add(aufpunkt); 
      }
    }

    public override void ApplyCustomLayout(object customLayout)
    {
      // The same layout object feeds both the details window manager and the column widths.
      this.mDetailsWindowManager.ApplyLayout((AufpunktListeLayout)customLayout);
      this.ctrlListe.SetColumnWidths(((AufpunktListeLayout)customLayout)?.ColumnWidths);
    }

    public override Type GetCustomLayoutType()
    {
      return typeof(AufpunktListeLayout);
    }

    public override object CaptureCustomLayout()
    {
      AufpunktListeLayout layout = new AufpunktListeLayout();
      this.mDetailsWindowManager.CaptureLayout(layout);
      layout.ColumnWidths = this.ctrlListe.GetColumnWidths();
      return layout;
    }

    protected override void InternalUnloadProject(RALRAREX.Application.Model.Project.Project project)
    {
      this.mList.Clear(true);
    }

    public override void ProjectItemSelectionChanged(object[] newSelection)
    {
      this.mList.SyncSelection();
    }

    public override void ProjectModified(IModificationSequence modifications)
    {
      foreach (var aufpunktModification in modifications.GetType<AufpunktChanged>())
      {
        this.mList.ApplyChange(aufpunktModification, true);
      }
      // Calculated values may change, so the checkbox is synced first and every row is then
      // reloaded from its model.
      if (modifications.CalculationRelevantChanges ||
        modifications.GetType<AufpunktPositionChanged>().Length > 0 ||
        modifications.HasType<AdaptiveModeChanged>())
      {
        this.UpdateAdaptiveMode();
        this.mList.LoadFromModel(true);
      }
    }

    private void ctrlListe_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
    }

    private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {
      ContextMenuHelper.DependsOnSelection(ctrlContextMenuCopy, "Aufpunkt '{0}' kopieren", "{0} Aufpunkte kopieren", this.ctrlListe.SelectedItems);
      ContextMenuHelper.DependsOnSelection(ctrlContextMenuDelete, "Aufpunkt '{0}' löschen", "{0} Aufpunkte löschen", this.ctrlListe.SelectedItems);
    }

    private void ctrlContextMenuDelete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // All selected Aufpunkte are removed, then one Finish commits them together.
      foreach (AufpunktViewModel aufpunkt in this.ctrlListe.SelectedItems)
      {
        this.Project.Modify.Aufpunkte.RemoveAufpunkt(aufpunkt.Aufpunkt);
      }
      this.Project.Modify.Finish(false);
    }

    private void ctrlContextMenuAdd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Creates an Aufpunkt of type sonstiges with both limit values set to 0.0.
      this.Project.Modify.Aufpunkte.AddAufpunkt("Neuer Aufpunkt", AufpunktTyp.sonstiges, 0.0, 0.0);
      this.Project.Modify.Finish(false);
    }

    private void ctrlContextMenuCopy_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      foreach (AufpunktViewModel item in ctrlListe.SelectedItems)
      {
        var aufpunktModel = item.Aufpunkt;
        // "A1" is copied as "A1 - Kopie" with the same type and both limit values.
        var copy = this.Project.Modify.Aufpunkte.AddAufpunkt(aufpunktModel.Name + " - Kopie", aufpunktModel.Typ, aufpunktModel.DLgrenz_µSvPerHour, aufpunktModel.DLgrenz_mSvPerAnno);
        foreach (var aufpunktPosition in aufpunktModel.Positionen)
        {
          // The copy refers to the same Position objects. Only the position and its dwell time are
          // carried over, not the active source flags.
          var positionCopy = this.Project.Modify.Aufpunkte.AddPosition(copy, aufpunktPosition.Position);
          this.Project.Modify.Aufpunkte.SetPositionZeit(positionCopy, aufpunktPosition.AufenthaltszeitH);
        }
      }
      this.Project.Modify.Finish(false);
    }

    private void CtrlListe_ItemDoubleClick(IViewModel obj)
    {
      // Selects the clicked item first, so it is the selected Aufpunkt when the details window
      // opens.
      this.ctrlListe.SelectedItem = obj;
      this.mDetailsWindowManager.Show();
    }

    private void ctrlCheckBoxAdaptiv_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
      // Cached calculations are invalidated before the mode changes.
      this.Project.ViewModelCalculations.Invalidate();
      this.Project.Modify.SetAdaptiv(this.ctrlCheckBoxAdaptiv.IsChecked.GetValueOrDefault());
      this.Project.Modify.Finish(false);
    }

    private void UpdateAdaptiveMode()
    {
      // Assigns only on a difference; a WPF checkbox raises its Checked or Unchecked event only
      // when its value actually changes.
      if (this.ctrlCheckBoxAdaptiv.IsChecked != this.Project.AdaptiveFn)
      {
        this.ctrlCheckBoxAdaptiv.IsChecked = this.Project.AdaptiveFn;
      }
    }

  }
}
