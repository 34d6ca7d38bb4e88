/*
 * Tracks which Aufpunkt position and which Quelle position were selected most recently. Update
 * reads the current single selections from a SelectionManager and compares them with those
 * recorded at the end of the previous call. Whichever kind changed since that call decides the
 * result. For positions, an IAufpunktPosition or a plain IPosition counts. For Quelle positions, a
 * direct IQuellePosition or the position referenced by a PositionDetailsQuelleViewModel counts. A
 * kind that did not change leaves its last result in place.
 */
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Positionen;

namespace RALRAREX.Application.UI.Selection
{
    // Tracks the most recently selected Aufpunkt and Quelle positions across the different selection types.
    class AufpunktAndQuellePositionSelectionManager
    {
        private IPosition selectedPosition;
        private IAufpunktPosition selectedAufpunktPosition;

        private IAufpunktPosition previousAufpunktPosition;
        private IQuellePosition previousQuellePosition;
        private IPosition previousPosition;
        private PositionDetailsQuelleViewModel previousQuellePositionInAufpunktDetails;

        /// <summary>
        /// Exactly one of the two fields is set after a change, and an IAufpunktPosition maps to
        /// its Position. For example, a new IPosition selection with an unchanged Aufpunkt
        /// selection returns that IPosition.
        /// </summary>
        public IPosition LastSelectedAufpunktPosition => selectedPosition ?? selectedAufpunktPosition?.Position;
        public IQuellePosition LastSelectedQuellePosition { get; private set; }

        public void Update(SelectionManager selectionManager)
        {
            var selectedPosition = selectionManager.GetSingleSelectedItem<IPosition>();
            var selectedAufpunktPosition = selectionManager.GetSingleSelectedItem<IAufpunktPosition>();

            // The locals shadow the fields, hence the this. qualifier. If both kinds changed in
            // one call, the Aufpunkt change wins and the plain position is ignored.
            if (selectedAufpunktPosition != previousAufpunktPosition)
            {
                this.selectedPosition = null;
                this.selectedAufpunktPosition = selectedAufpunktPosition;
            }
            else if (selectedPosition != previousPosition)
            {
                this.selectedPosition = selectedPosition;
                this.selectedAufpunktPosition = null;
            }

            var selectedQuellePosition = selectionManager.GetSingleSelectedItem<IQuellePosition>();
            var selectedQuellePositionInAufpunktDetails = selectionManager.GetSingleSelectedItem<PositionDetailsQuelleViewModel>();
            if (selectedQuellePosition != previousQuellePosition)
            {
                // A change of the direct selection prefers the direct position and falls back to
                // the details view model's reference, which also covers a deselection to null.
                LastSelectedQuellePosition = selectedQuellePosition ?? selectedQuellePositionInAufpunktDetails?.ReferencedQuellePosition;
            }
            else if (selectedQuellePositionInAufpunktDetails != previousQuellePositionInAufpunktDetails)
            {
                // Only the details row changed, so its referenced position is preferred.
                LastSelectedQuellePosition = selectedQuellePositionInAufpunktDetails?.ReferencedQuellePosition ?? selectedQuellePosition;
            }

            // Recorded on every call, changed or not, so that the next call sees only new changes.
            previousAufpunktPosition = selectedAufpunktPosition;
            previousPosition = selectedPosition;
            previousQuellePosition = selectedQuellePosition;
            previousQuellePositionInAufpunktDetails = selectedQuellePositionInAufpunktDetails;
        }
    }
}
