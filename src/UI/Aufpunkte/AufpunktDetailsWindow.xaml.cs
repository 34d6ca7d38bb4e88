/*
 * Shows the one Aufpunkt selected in the project, its positions, and, for the selected position,
 * its sources with their active flags. Project load and unload, selection changes and project
 * modifications all lead into UpdateView. UpdateView either shows a message (none or several
 * selected) or rebuilds the view model and the position list, then calls UpdateQuellenInfos to
 * refresh the source list. Edits go through Project.Modify followed by Finish(false). mCurrent and
 * mCurrentPosition remember what is shown, so an unchanged selection only syncs instead of
 * rebuilding. The file also declares AufpunktListeLayout, which the list window uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Positionen;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.Utils;
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Modifications;

namespace RALRAREX.Application.UI.Aufpunkte 
{
  using RALRAREX.Application.Model.Primitives;

  /// <summary>
  /// Interaction logic for AufpunktDetailsWindow.xaml
  /// </summary>
  public partial class AufpunktDetailsWindow : WindowBase 
  {
    /// <summary>
    /// Neighbours of mCurrent in Project.Aufpunkte, set by UpdateView and null at either end; the
    /// navigation buttons read them.
    /// </summary>
    private IAufpunkt mPrevious;
    private IAufpunkt mNext;
    private IAufpunkt mCurrent;
    /// <summary>
    /// Maps position models to the row view models shown in ctrlPositionenListe.
    /// </summary>
    readonly ViewModelListManager<IAufpunktPosition, AufpunktPositionViewModel> mList;
    /// <summary>
    /// Fetched from the window manager on first use in CreatePositionViewModel and reused for every
    /// later row.
    /// </summary>
    IViewModelList<Positionen.SelectablePositionViewModel> mPositionList;

    /// <summary>
    /// The position whose sources are listed; the Aktiv click handlers modify this position.
    /// </summary>
    private IAufpunktPosition mCurrentPosition;

    private Editable editable;

    public AufpunktDetailsWindow() : 
      base("Aufpunkt-Details") 
    {
      this.InitializeComponent();
      // One Editable shared by the AufpunktViewModel and every position row created here, with no
      // edit-mode button attached.
      this.editable = new Editable(null, r => r.EditAufpunkte);
      this.mList = new ViewModelListManager<IAufpunktPosition, AufpunktPositionViewModel>(CreatePositionViewModel, ctrlPositionenListe);
    }

    private AufpunktPositionViewModel CreatePositionViewModel(IAufpunktPosition model)
    {
      if (mPositionList == null)
      {
        mPositionList = App.WINDOW_MANAGER.Get<PositionenListeWindow>();
      }
      return new AufpunktPositionViewModel(model, mPositionList.List, editable);
    }


    private void ctrlPositionenListe_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
    }

    public override void OnHiding()
    {
      ctrlPositionenListe.SelectedItems.Clear();
    }

    protected override void InternalLoadProject(RALRAREX.Application.Model.Project.Project project)
    {
      this.UpdateView(true);
    }

    protected override void InternalUnloadProject(RALRAREX.Application.Model.Project.Project project)
    {
      this.UpdateView(true);
    }

    public override void ProjectItemSelectionChanged(object[] newSelection)
    {
      // Syncs first, then updates without forcing, so the view is rebuilt only if the selected
      // Aufpunkt itself changed.
      this.mList.SyncSelection();
      this.UpdateView(false);
    }

    public override void ApplyCustomLayout(object customLayout)
    {
      AufpunktDetailsLayout layout = (AufpunktDetailsLayout)customLayout;
      // The layout may be null; the lists then receive null widths.
      this.ctrlPositionenListe.SetColumnWidths(layout?.AufpunktPositionenColumnWidths);
      this.ctrlQuellenListe.SetColumnWidths(layout?.QuellenPositionenColumnWidths);
      if (layout != null && layout.SplitterRatio.HasValue)
      {
        // Non-positive ratios are ignored, which also avoids dividing by zero. Ratio 2 gives the
        // top row 1* and the bottom row 0.5*, so the top gets two thirds of the height.
        if (layout.SplitterRatio.Value > 0.0)
        {
          this.ctrlSplittedGrid.RowDefinitions[0].Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
          this.ctrlSplittedGrid.RowDefinitions[2].Height = new System.Windows.GridLength(1.0 / layout.SplitterRatio.Value, System.Windows.GridUnitType.Star);
        }
      }
    }

    public override object CaptureCustomLayout()
    {
      // The ratio is top star value over bottom star value, the inverse of how ApplyCustomLayout
      // sets the rows; 1* over 0.5* stores 2 again.
      AufpunktDetailsLayout layout = new AufpunktDetailsLayout
      {
        AufpunktPositionenColumnWidths = this.ctrlPositionenListe.GetColumnWidths(),
        QuellenPositionenColumnWidths = this.ctrlQuellenListe.GetColumnWidths(),
        SplitterRatio = this.ctrlSplittedGrid.RowDefinitions[0].Height.Value / this.ctrlSplittedGrid.RowDefinitions[2].Height.Value,
      };
      return layout;
    }

    public override Type GetCustomLayoutType() => typeof(AufpunktDetailsLayout);

    private void ctrlButtonNextAufpunkt_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (this.mNext != null)
      {
        // Only the project selection changes here; UpdateView reads the new Aufpunkt back from
        // that selection.
        Project.SelectionManager.SetSingleSelection(this, typeof(IAufpunkt), mNext);
      }
    }

    private void ctrlButtonPreviousAufpunkt_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (this.mPrevious != null)
      {
        Project.SelectionManager.SetSingleSelection(this, typeof(IAufpunkt), mPrevious);
      }
    }

    public override void ProjectModified(IModificationSequence modifications)
    {
      // Forces a full rebuild when the shown Aufpunkt or one of its positions changed, when any
      // calculation-relevant change occurred, or when adaptive mode was toggled.
      if (modifications.GetType<AufpunktChanged>().Any(c => c.Target == this.mCurrent)
        || modifications.GetType<AufpunktPositionChanged>().Any(c => c.Target.Aufpunkt == this.mCurrent)
        || modifications.CalculationRelevantChanges || modifications.HasType<AdaptiveModeChanged>())
      {
        this.UpdateView(true);
      }
    }

    private void UpdateView(bool recalculate)
    {
      // Without a project this is null, so the message branch is taken.
      var aufpunkt = App.CURRENT_PROJECT?.SelectionManager.GetSingleSelectedItem<IAufpunkt>();

      if (aufpunkt == null)
      {
        this.mCurrent = null;
        this.mList.Clear(true);
        this.DataContext = null;
        this.ctrlPositionenListe.ItemsSource = null;
        this.ctrlMessageFrame.Visibility = System.Windows.Visibility.Visible;
        this.ctrlGridDetails.Visibility = System.Windows.Visibility.Collapsed;

        // No project or no selection leaves count at 0. Three selected Aufpunkte give "Mehrere
        // Aufpunkte (3)".
        int? selectionCount =  App.CURRENT_PROJECT?.SelectionManager.GetSelectedItemsArray(typeof(IAufpunkt))?.Length;
        int count = selectionCount.GetValueOrDefault();

        if (count == 0)
        {
          this.ctrlMessage.Text = "Kein Aufpunkt ausgewählt.";
        }
        else
        {
          this.ctrlMessage.Text = $"Mehrere Aufpunkte ({count}) wurden ausgewählt. ";
        }
        // Returns before UpdateQuellenInfos, so the source list and mCurrentPosition keep their
        // earlier values.
        return;
      }

      if (aufpunkt != this.mCurrent || recalculate)
      {
        this.mCurrent = aufpunkt;
        // Also fills mPrevious and mNext. The returned value is shifted by one before it goes to
        // AufpunktViewModel; a returned 2 becomes 3.
        int index = Enumerables.GetPreviousAndNext(this.Project.Aufpunkte, this.mCurrent, out this.mPrevious, out this.mNext) + 1;
        this.ctrlButtonPreviousAufpunkt.IsEnabled = this.mPrevious != null;
        this.ctrlButtonNextAufpunkt.IsEnabled = this.mNext != null;

        this.ctrlMessageFrame.Visibility = System.Windows.Visibility.Collapsed;
        this.ctrlGridDetails.Visibility = System.Windows.Visibility.Visible;
        this.DataContext = new AufpunktViewModel(this.mCurrent, editable, index);
        // Replaces all rows with the positions of the new Aufpunkt.
        this.mList.Reset(this.mCurrent.Positionen);
      }
      else
      {
        this.mList.SyncSelection();
      }
      // Passes the same flag on, so a forced rebuild also recomputes the sources.
      this.UpdateQuellenInfos(recalculate);
    }

    private void UpdateQuellenInfos(bool recalculate)
    {
      // No null check on the project is needed: this is reached only after UpdateView found a
      // selected Aufpunkt, which requires a project.
      var aufpunktPosition = App.CURRENT_PROJECT.SelectionManager.GetSingleSelectedItem<IAufpunktPosition>();

      if (aufpunktPosition == null)
      {
        this.ctrlQuellenListe.ItemsSource = null;
      }
      else if (aufpunktPosition != this.mCurrentPosition || recalculate)
      {
        // Dwell time in hours is turned into whole minutes by truncation: 1.5 h gives 90, and 0.01
        // h gives 0.
        this.ctrlQuellenListe.ItemsSource = PositionDetailsQuelleViewModel.CreateQuellenListe(this.Project, aufpunktPosition.Position, (int)(aufpunktPosition.AufenthaltszeitH * 60.0), aufpunktPosition.AktiveQuellePositionen);
      }

      // Stored even when null, so selecting any position afterwards counts as a change and
      // rebuilds the list.
      this.mCurrentPosition = aufpunktPosition;
    }


    private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {
      // Delete is hidden with no selection, when the Aufpunkt has only one position or when all are
      // selected, so the last position can't be removed from here.
      if (this.ctrlPositionenListe.SelectedItems.Count == 0 || this.ctrlPositionenListe.Items.Count == 1
        || this.ctrlPositionenListe.SelectedItems.Count == this.ctrlPositionenListe.Items.Count)
      {
        this.ctrlContextMenuDelete.Visibility = System.Windows.Visibility.Collapsed;
        return;
      }

      this.ctrlContextMenuDelete.Visibility = System.Windows.Visibility.Visible;

      // One selection names the position in the header; several show their count.
      if (this.ctrlPositionenListe.SelectedItems.Count == 1)
      {
        var position = (AufpunktPositionViewModel)this.ctrlPositionenListe.SelectedItem;
        this.ctrlContextMenuDelete.Header = $"Aufpunktnposition '{position.Position.Name}' löschen";
      }
      if (this.ctrlPositionenListe.SelectedItems.Count > 1)
      {
        this.ctrlContextMenuDelete.Header = $"{this.ctrlPositionenListe.SelectedItems.Count} Aufpunktnpositionen löschen...";
      }
    }

    /// <summary>
    /// Left click cycles the three states null → false → true → null.
    /// </summary>
    private void Aktiv_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // toggle separate value for semi-active case
      var quelleDetailViewModel = ((System.Windows.Controls.Border)sender).DataContext as PositionDetailsQuelleViewModel;
      // null here is the third state besides true and false.
      bool? current = this.mCurrentPosition.AktiveQuellePositionen.TryGetValue(quelleDetailViewModel.ReferencedQuellePosition);

      bool? aktiv;
      if (!current.HasValue)
      {
        aktiv = false;
      }
      else if (current.Value)
      {
        aktiv = null;
      }
      else
      {
        aktiv = true;
      }

      this.Project.Modify.Aufpunkte.SetQuellePositionAktiv(this.mCurrentPosition, quelleDetailViewModel.ReferencedQuellePosition, aktiv);
      // Commits the single change as its own modification sequence.
      this.Project.Modify.Finish(false);
    }

    /// <summary>
    /// Right click cycles the other way: null → true → false → null.
    /// </summary>
    private void Aktiv_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      var quelleDetailViewModel = ((System.Windows.Controls.Border)sender).DataContext as PositionDetailsQuelleViewModel;
      bool? current = this.mCurrentPosition.AktiveQuellePositionen.TryGetValue(quelleDetailViewModel.ReferencedQuellePosition);

      bool? aktiv;
      if (!current.HasValue)
      {
        aktiv = true;
      }
      else if (current.Value)
      {
        aktiv = false;
      }
      else
      {
        aktiv = null;
      }

      this.Project.Modify.Aufpunkte.SetQuellePositionAktiv(this.mCurrentPosition, quelleDetailViewModel.ReferencedQuellePosition, aktiv);
      this.Project.Modify.Finish(false);
    }

    private void ctrlQuellenListe_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Mirrors the selected source rows into the project selection under the view model type.
      Project.SelectionManager.SetMultiSelection(typeof(PositionDetailsQuelleViewModel), ctrlQuellenListe.SelectedItems);
    }

    private void ctrlContextMenuDelete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // ToModel maps the selected rows back to their position models before removal.
      foreach (var position in this.mList.ToModel(this.ctrlPositionenListe.SelectedItems))
      {
        this.Project.Modify.Aufpunkte.RemovePosition(position);
      }

      // One Finish after all removals, so they form a single modification sequence.
      this.Project.Modify.Finish(false);
    }

    private void ctrlContextMenuAdd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      var position = PositionUiHelper.GetNewPosition(this.Project);

      // The new position is added to the shown Aufpunkt.
      this.Project.Modify.Aufpunkte.AddPosition(this.mCurrent, position);

      this.Project.Modify.Finish(false);
    }
  }

  /// <summary>
  /// Saved layout of the Aufpunkt list window: state of its details window plus the list column
  /// widths.
  /// </summary>
  class AufpunktListeLayout : IDetailsFensterLayout
  {
    public WindowLayoutState DetailsWindow { get; set; }

    public double[] ColumnWidths { get; set; }
  }
}
