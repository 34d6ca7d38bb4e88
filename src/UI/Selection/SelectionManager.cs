/*
 * Keeps the selected items per type in a dictionary. Every set and clear goes through Process,
 * which runs one change at a time. Changes requested while one runs, for example from the
 * dependency callbacks, are queued and run after it. InternalSet compares the old and new lists
 * and reports to ISelectionDependencies each removed item and then the new items. After the queue
 * is empty, SelectionChanged fires once with the items of all types in one array, but only if some
 * list actually changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALRAREX.Application.UI.Selection
{
    public class SelectionManager
    {
        /// <summary>
        /// Limits how many queued changes may follow the first one in a single Process call.
        /// </summary>
        private const int MAX_RECURSION = 50;

        // Mutable fields:
        private System.Collections.Generic.Queue<Action> mQueuedSelectionChanges = new Queue<Action>();

        // Internal state:
        private bool mChanges;
        /// <summary>
        /// Counts the queued changes run after the first one. It is checked before it is
        /// incremented, so 50 follow-ups run and the 51st throws.
        /// </summary>
        private int mRecursions;

        // Data:
        private readonly Dictionary<Type, List<object>> mSelectedItems = new Dictionary<Type, List<object>>();

        // Injected:
        private readonly ISelectionDependencies mDependencies;

        public SelectionManager(ISelectionDependencies dependencies)
        {
            mDependencies = dependencies;
        }

        // Events:
        public event Action<object[]> SelectionChanged;


        public void SetMultiSelection(Type type, IEnumerable items)
        {
            // The enumeration runs inside the lambda, so a queued call reads items when it runs,
            // not when it was requested.
            Process(() => InternalSet(type, items.Cast<object>().ToArray()));
        }

        /// <summary>
        /// When the queue is empty, the action runs directly, kept in the queue while it runs.
        /// Changes requested meanwhile are queued and run after the current one.
        /// </summary>
        private void Process(Action action)
        {
            if (mQueuedSelectionChanges.Count == 0)
            {
                try
                {
                    // Keeping the running action in the queue makes Count non-zero, so that nested
                    // calls from the callbacks queue themselves instead of running at once.
                    mQueuedSelectionChanges.Enqueue(action);
                    action.Invoke();
                    mQueuedSelectionChanges.Dequeue();

                    while (mQueuedSelectionChanges.Count > 0)
                    {
                        if (mRecursions >= MAX_RECURSION)
                            throw new Exception("Internal error: recursion detected while processing selection changes.");
                        mRecursions += 1;

                        // Peek before Dequeue keeps the action queued while it runs, for the same
                        // reason as above.
                        mQueuedSelectionChanges.Peek().Invoke();
                        mQueuedSelectionChanges.Dequeue();
                    }
                }
                finally
                {
                    // Also after a throw, from a change or the guard above: a change left in the
                    // queue would make every later one only queue itself.
                    mQueuedSelectionChanges.Clear();
                    mRecursions = 0;
                }

                // After a throw this is skipped and mChanges stays set, so the next processed
                // change raises the event.
                if (mChanges)
                {
                    InvokeSelectionChanged();
                    mChanges = false;
                }
            }
            else
            {
                // A nested call returns at once, and its action runs later in the outer loop.
                mQueuedSelectionChanges.Enqueue(action);
            }
        }

        private List<object> GetOrAddList(Type type)
        {
            // Any lookup through here creates an empty list, so reading a type's selection also
            // adds a dictionary entry.
            if (!mSelectedItems.TryGetValue(type, out var list))
                mSelectedItems[type] = list = new List<object>();
            return list;
        }

        public bool IsSelected<T>(T item)
        {
            // The key is the static type T, so IsSelected<object>(x) checks the list stored under
            // object, not the runtime type of x.
            if (!mSelectedItems.TryGetValue(typeof (T), out var list))
                return false;
            return list.Contains(item);
        }

        public void ClearSelection(object sender, Type type)
        {
            Process(() => InternalSet(type, new object[0]));
        }

        public void SetSingleSelection(object sender, Type type, object item)
        {
            // A null item turns into an empty selection, which clears the type.
            var items = item != null ? new[] {item} : new object[0];
            Process(() => InternalSet(type, items));
        }

        public IEnumerable<object> GetSelectedItems(Type type) => GetOrAddList(type);
        public object[] GetSelectedItemsArray(Type type) => GetOrAddList(type).ToArray();
        public T GetSingleSelectedItem<T>() 
            where T : class
        {
            // Returns null unless exactly one item is selected for that type.
            if (mSelectedItems.TryGetValue(typeof (T), out var list) && list.Count == 1)
                return (T)list[0];
            else
                return null;
        }

        private void InternalSet(Type type, object[] items)
        {
            var list = GetOrAddList(type);
            var removedItems = new List<object>();
            var itemSelected = new bool[items.Length];

            // Walks backwards so that RemoveAt does not shift entries not yet visited. Kept items
            // keep their order, and new items are appended in input order. For example, [A,B] with
            // items [B,C] becomes [B,C], and A is reported as deselected.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var keptItemIndex = FindIndex(items, list[i]);
                if (keptItemIndex >= 0)
                {
                    itemSelected[keptItemIndex] = true;
                }
                else
                {
                    removedItems.Add(list[i]);
                    list.RemoveAt(i);
                    mChanges = true;
                }
            }

            for (var i = 0; i < items.Length; i++)
            {
                if (!itemSelected[i])
                {
                    list.Add(items[i]);
                    mChanges = true;
                }
            }

            // Deselection callbacks run after the list is updated. OnSelectionChanged is called
            // even when nothing changed.
            foreach (var removedItem in removedItems)
                mDependencies.OnItemDeselected(type, removedItem, this);
            mDependencies.OnSelectionChanged(type, items, this);
        }

        private int FindIndex(object[] items, object item)
        {
            for (var itemIndex = 0; itemIndex < items.Length; itemIndex++)
            {
                // Uses reference equality. A duplicate in items marks only its first index, so [A]
                // set to [A,A] becomes [A,A].
                if (items[itemIndex] == item)
                    return itemIndex;
            }

            return -1;
        }

        private void InvokeSelectionChanged()
        {
            // Concatenates the lists of all types in dictionary enumeration order.
            var size = mSelectedItems.Sum(kvp => kvp.Value.Count);
            var selectedItems = new object[size];
            var offset = 0;
            foreach (var kvp in mSelectedItems)
            {
                foreach (var item in kvp.Value)
                    selectedItems[offset++] = item;
            }

            App.LOG.Debug("Selected items changed to: " + string.Join(", ", selectedItems));
            SelectionChanged?.Invoke(selectedItems);
        }
    }
}
