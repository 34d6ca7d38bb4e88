using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Views;
using System.ComponentModel;

namespace RALRAREX.Application.UI.Positionen
{
    /// <summary>
    /// Display entry "index: name" for one position.
    /// </summary>
    public class SelectablePositionViewModel : INotifyPropertyChanged
    {
        public SelectablePositionViewModel(IPosition position, int index)
        {
            Position = position;
            Update(index);
        }

        /// <summary>
        /// The position's name is read anew on each call, so a rename shows only after Update,
        /// which tells the bound lists.
        /// </summary>
        public void Update(int index)
        {
            Name = index + ": " + Position.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }
        public IPosition Position { get; }

        public string Name { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return Name;
        }
    }
}
