/*
 * Shows the details of exactly one selected Verteilung, or a message when none or several are
 * selected. Selection changes, project unload and additions or removals all run through
 * UpdateView. UpdateView picks the selected item, works out its neighbours and its position in
 * Project.Verteilungen, and builds a fresh VerteilungViewModel as the DataContext. The previous
 * and next buttons do not update the view themselves; they only set the project selection.
 */
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;
using System.Linq;
using System.Windows;

namespace RALRAREX.Application.UI.Verteilungen
{
    public partial class VerteilungDetailsWindow : WindowBase
    {
        public VerteilungDetailsWindow() : base("VerteilungDetails")
        {
            InitializeComponent();
            // One Editable is kept for the window's lifetime and handed to every
            // VerteilungViewModel built later.
            mEditable = new Editable(null, r => r.EditVerteilungen);
            UpdateView(new object[] { });
        }

        //### WindowBase Overrides ###
      
        protected override void InternalLoadProject(Project project)
        {
        }

        protected override void InternalUnloadProject(Project project)
        {
            UpdateView(new object[] { });
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            UpdateView(newSelection);
        }

        public override void ProjectModified(IModificationSequence modifications)
        {
            // If the shown item itself changed, only its view model is rebuilt; its neighbours and
            // position stay as they are.
            if (modifications.GetType<VerteilungChanged>().Any(c => c.Target == mCurrent))
            {
                DataContext = new VerteilungViewModel(mCurrent, mEditable);
                return;
            }

            // Adding or removing items can shift the position and the neighbours, so UpdateView is
            // rerun for the same item; with nothing shown this step is skipped.
            if (modifications.GetType<VerteilungChanged>().Any(c => c.Added || c.Removed) && mCurrent != null)
                UpdateView(new object[] { mCurrent });
        }

        //### Own Members ###

        //### private members

        private Model.Views.IVerteilung mCurrent;
        private Model.Views.IVerteilung mPrevious, mNext;
        private readonly IEditable mEditable;

        //### Private Methods ###

        private void UpdateView(object[] newSelection)
        {
            // count is used as the number of IVerteilung entries in the selection; other objects
            // in it are ignored.
            mCurrent = (Model.Views.IVerteilung)Arrays.FindFirst(newSelection, o => o is Model.Views.IVerteilung, out var count);

            if (count == 1)
            {
                // Adding 1 turns the returned value into the shown position: a return of 2 in a
                // list of 5 shows '3 / 5'. mPrevious and mNext are filled here and read by the
                // button handlers.
                var index = 1 + Enumerables.GetPreviousAndNext(Project.Verteilungen, mCurrent, out mPrevious, out mNext);

                ctrlButtonPreviousVerteilung.IsEnabled = mPrevious != null;
                ctrlButtonNextVerteilung.IsEnabled = mNext != null;

                ctrlItemIndex.Text = $"{index} / {Project.Verteilungen.Count()}"; 
                ctrlMessageFrame.Visibility = Visibility.Collapsed;
                ctrlGridDetails.Visibility = Visibility.Visible;

                DataContext = new VerteilungViewModel(mCurrent, mEditable);
            }
            else
            {
                DataContext = null;

                ctrlMessageFrame.Visibility = Visibility.Visible;
                ctrlGridDetails.Visibility = Visibility.Collapsed;

                ctrlMessage.Text = count == 0 ?
                    "Keine Verteilung ausgewählt." : $"Mehrere Verteilungen ({count}) wurden ausgewählt. ";
            }
        }

        private void ctrlButtonPreviousVerteilung_Click(object sender, RoutedEventArgs e)
        {
            if (mPrevious != null)
                Project.SelectionManager.SetSingleSelection(this, typeof(Model.Views.IVerteilung), mPrevious);
        }

        /// <summary>
        /// Commits the current view model when a checkbox is clicked; with no DataContext nothing
        /// happens.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as IViewModel)?.Commit();
        }

        private void ctrlButtonNextVerteilung_Click(object sender, RoutedEventArgs e)
        {
            if (mNext != null)
                Project.SelectionManager.SetSingleSelection(this, typeof(Model.Views.IVerteilung), mNext);
        }
    }
}
