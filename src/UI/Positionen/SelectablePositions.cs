/*
 * Keeps an observable list of entries labelled with their 1-based place and the position name,
 * mirroring the current project's positions. SetProject fills the list and subscribes to
 * ModificationFinished. Each finished modification appends added positions, removes deleted ones,
 * refreshes renamed ones and renumbers every entry after the first removal.
 */
using RALRAREX.Application.UI.ViewModel;
using System.Collections.ObjectModel;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Views;
using System;

namespace RALRAREX.Application.UI.Positionen
{
    public class SelectablePositions
    {
        private Project mCurrentProject;

        public SelectablePositions()
        {
            List = new ObservableCollection<SelectablePositionViewModel>();
        }

        public void SetProject(Project project)
        {
            // Unsubscribing before the switch stops updates from a project that is no longer
            // shown.
            if (mCurrentProject != null)
            {
                mCurrentProject.ModificationFinished -= Project_ModificationFinished;
                List.Clear();
            }

            mCurrentProject = project;

            if (mCurrentProject != null)
            {
                int start = 1;
                foreach (IPosition position in mCurrentProject.Positionen)
                    List.Add(new SelectablePositionViewModel(position, start++));

                mCurrentProject.ModificationFinished += Project_ModificationFinished;
            }
        }

        private void Project_ModificationFinished(IModificationSequence modifications)
        {
            // Int32.MaxValue marks "no removal", which makes the renumbering loop run zero times.
            int minIndex = Int32.MaxValue;

            foreach (var posChanged in modifications.GetType<PositionChanged>())
            {
                if (posChanged.Added)
                    List.Add(new SelectablePositionViewModel(posChanged.Target, List.Count + 1));
                if (posChanged.Removed)
                {
                    var index = IndexOf(posChanged.Target);
                    List.RemoveAt(index);
                    minIndex = Math.Min(index, minIndex);
                }
                else
                {
                    if (posChanged.NameChanged)
                    {
                        var index = IndexOf(posChanged.Target);
                        List[index].Update(index + 1);
                    }
                }
            }

            // After a removal every later entry shifts down: removing entry 2 of 5 gives minIndex
            // 1, and the three entries after it are relabelled 2 to 4.
            for (int i = minIndex; i < List.Count; i++)
                List[i].Update(i + 1);
        }

        /// <summary>
        /// Matches by reference and returns -1 when the position is not in the list.
        /// </summary>
        private int IndexOf(IPosition position)
        {
            for (int i = 0; i < List.Count; i++)
            {
                if (List[i].Position == position)
                    return i;
            }

            return -1;
        }

        public ObservableCollection<SelectablePositionViewModel> List { get; }
    }
}
