using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.UI.Positionen
{
    /// <summary>
    /// Display entry "index: name" for one position.
    /// </summary>
    public class SelectablePositionViewModel
    {
        public SelectablePositionViewModel(IPosition position, int index)
        {
            Position = position;
            Update(index);
        }

        /// <summary>
        /// The position's name is read anew on each call, so a rename shows only after Update.
        /// </summary>
        public void Update(int index)
        {
            Name = index + ": " + Position.Name;
        }
        public IPosition Position { get; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
