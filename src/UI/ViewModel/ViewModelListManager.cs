/*
 * Keeps a ListView's items in step with a set of model objects, wrapping each model in a view
 * model from the factory and numbering the rows 1-based in list order. Model changes arrive
 * through ApplyChange, Add, Remove and LoadFromModel. Selection flows both ways: from the ListView
 * to the project's SelectionManager in the SelectionChanged handler, and back through
 * SyncSelection. The mSuppressSelectionChanged flag blocks the handler while the manager itself
 * changes items or selection, so those changes are not written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using RALRAREX.Application.Model;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Utils;

namespace RALRAREX.Application.UI.ViewModel
{
    /// <summary>
    /// Handles ViewModelClasses
    /// </summary>
    /// <remarks>
    /// The methods in <see cref="ViewModelManager"/> are the entry point for the UI to communicate with the data model in a decoupled manner.
    /// Effectively, the UI code competes here for the writer lock, until the operation sequence is applied and the read-only data structures are rebuild. 
    /// 
    /// Actions here are expected to be short-lived for this reason.    
    /// </remarks>
    /// <typeparam name="TModel">Type of the ModelClass</typeparam>
    /// <typeparam name="TViewModel">Type of the ViewModelClass</typeparam>
    internal class ViewModelListManager<TModel, TViewModel> where TModel : class where TViewModel : IViewModel
    {
        private readonly Func<TModel, TViewModel> mFactory;
        private readonly IList mViewModelList;
        private readonly ListView mListView;

        private bool mSuppressSelectionChanged = false;

        public ViewModelListManager(Func<TModel, TViewModel> factory, ListView viewModelList)
        {
            mFactory = factory;
            mViewModelList = viewModelList.Items;
            mListView = viewModelList;
            viewModelList.SelectionChanged += ViewModelList_SelectionChanged;
        }

        private void ViewModelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuppressSelectionChanged) return;
            App.CURRENT_PROJECT.SelectionManager.SetMultiSelection(typeof(TModel), ToModel(mListView.SelectedItems));
        }

        public void Clear(bool clearSelection = true)
        {
            // With clearSelection false the handler is suppressed, so removing the items does not
            // overwrite the SelectionManager's selection.
            mSuppressSelectionChanged = !clearSelection;
            mViewModelList.Clear();
            mSuppressSelectionChanged = false;
        }

        public void LoadFromModel(TModel modelObject, bool notify = true)
        {
            App.LOG.DebugFormat("LoadFromModel " + modelObject);
            ToViewModel(modelObject).LoadFromModel(notify);
        }

        public void LoadFromModel(bool notify = true)
        {
            App.LOG.DebugFormat("LoadFromModel ALL");
            foreach (var m in mViewModelList)
            {
                ((IViewModel)m).LoadFromModel(notify);
            }
        }

        public void SyncSelection()
        {
            // Returns early when the ListView selection already matches the stored selection,
            // compared by each view model's model reference.
            if (mListView.SelectedItems.IsEquivalentTo(App.CURRENT_PROJECT.SelectionManager.GetSelectedItems(typeof(TModel)),
                    (TViewModel viewModel, TModel model) => viewModel.ModelObject == model)) return;
            mSuppressSelectionChanged = true;
            mListView.SelectedItems.Clear();
            foreach (TModel m in App.CURRENT_PROJECT.SelectionManager.GetSelectedItems(typeof(TModel)))
            {
                int index = TryFindViewModel(m);
                // Selected model objects without a row are skipped.
                if (index >= 0) mListView.SelectedItems.Add(mViewModelList[index]);
            }
            mSuppressSelectionChanged = false;
        }

        public void Reset(IEnumerable<TModel> listData)
        {
            // Rows are rebuilt without notifications and the stored selection is reapplied, all
            // while the handler is suppressed.
            mSuppressSelectionChanged = true;
            mViewModelList.Clear();
            int lfdNr = 1;
            foreach (TModel i in listData)
            {
                var individueller = mFactory(i);
                individueller.UpdateLfdNr(lfdNr++, notify: false);
                mViewModelList.Add(individueller);
            }
            SyncSelection();
            mSuppressSelectionChanged = false;
        }

        public void Remove(TModel modelObject)
        {
            int index = FindViewModel(modelObject);
            // Renumbers the rows after the removed one before removing it: the row at index i gets
            // i, its 1-based number after the shift. For example, removing index 1 from three rows
            // gives the row at index 2 the number 2. Throws when the model has no row.
            for (var i = index + 1; i < mViewModelList.Count; i++)
            {
                ((TViewModel)mViewModelList[i]).UpdateLfdNr(i, notify: true);
            }
            mViewModelList.RemoveAt(index);
        }

        public void TryToViewModel(IEnumerable modelObjects, IList transformResult)
        {
            foreach (var modelObject in modelObjects)
            {
                // Objects of other types are skipped; a TModel without a row makes ToViewModel
                // throw.
                if (modelObject is TModel model)
                    transformResult.Add(ToViewModel(model));
            }
        }

        public IEnumerable<TViewModel> ToViewModel(IEnumerable<TModel> modelObjects)
        {
            return modelObjects.Select(ToViewModel);
        }

        public TViewModel[] ToViewModel(TModel[] modelObjects)
        {
            return Array.ConvertAll<TModel, TViewModel>(modelObjects, ToViewModel);
        }

        public IEnumerable<TModel> ToModel(IEnumerable<TViewModel> viewModelObjects)
        {
            return viewModelObjects.Select(m => (TModel)m.ModelObject);
        }

        public IEnumerable<TModel> ToModel(IEnumerable viewModelObjects)
        {
            return ToModel(viewModelObjects.Cast<TViewModel>());
        }

        #region Neue Operationssequenzen anwenden
        /// <summary>
        /// Added appends a row, Removed deletes one, and any other change reloads the existing
        /// row's fields.
        /// </summary>
        public void ApplyChange(EntityChanged<TModel> change, bool notify = true)
        {
            if (change.Added)
            {
                Add(change.Target);
                return;
            }
            if (change.Removed)
            {
                Remove(change.Target);
                return;
            }
            LoadFromModel(change.Target, notify);
        }

        public void Add(TModel modelObject)
        {
            var viewModel = mFactory(modelObject);
            // The appended row gets the next number, Count + 1, without a notification.
            viewModel.UpdateLfdNr(mViewModelList.Count + 1, notify: false);
            mViewModelList.Add(viewModel);
        }
        #endregion // Neue Operationssequenzen anwenden


        #region Getter

        private int FindViewModel(TModel modelObject)
        {
            int index = TryFindViewModel(modelObject);
            if (index < 0)
                throw new Exception($"Model object {modelObject} could not be found.");
            return index;
        }

        private int TryFindViewModel(TModel modelObject)
        {
            // Linear search by reference, since == on a class-constrained type parameter compares
            // references; returns -1 when absent and throws on null.
            if (modelObject == null) throw new ArgumentNullException(nameof(modelObject));
            for (int i = 0; i < mViewModelList.Count; i++)
            {
                if (((TViewModel)mViewModelList[i]).ModelObject == modelObject)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Throws when the model object has no row.
        /// </summary>
        public TViewModel ToViewModel(TModel modelObject)
        {
            return (TViewModel)mViewModelList[FindViewModel(modelObject)];
        }
        #endregion // Getter
    }
}
