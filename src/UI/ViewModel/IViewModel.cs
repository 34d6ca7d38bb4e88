using System.ComponentModel;

namespace RALRAREX.Application.UI.ViewModel
{
    public interface IViewModel : INotifyPropertyChanged
    {
        IEditable Editable { get; }
        /// <summary>
        /// Running number; UpdateLfdNr changes it, and notify controls whether a change event is
        /// raised.
        /// </summary>
        int LfdNr { get; }
        void UpdateLfdNr(int newLfdNr, bool notify);

        /**
        * load all properties from the model object.
        */
        void LoadFromModel(bool notify);

        /// <summary>
        /// The model object this view model reads from and writes back to.
        /// </summary>
        object ModelObject { get; }

        /**
        * update the model object with the data from this viewmodel
        */
        void Commit();
    }
}
