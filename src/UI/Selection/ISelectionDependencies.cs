/*
 * Callbacks for when a single item of a type is deselected and for when the selection of a type
 * changes, each given the SelectionManager involved.
 */
using System;
using System.Collections.Generic;

namespace RALRAREX.Application.UI.Selection
{
    public interface ISelectionDependencies
    {
        void OnItemDeselected(Type type, Object item, SelectionManager selectionManager);
        void OnSelectionChanged(Type type, IReadOnlyCollection<Object> items, SelectionManager selectionManager);
    }
}
