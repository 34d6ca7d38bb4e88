/*
 * Declares edits of the Bauteil list: adding, reordering and removing IBauteil entries and their
 * IUnterbauteil children at given indices. It also declares setting name, position, extent,
 * material, and nullable thickness and density.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    public interface IBauteilModification
    {
        /// <summary>
        /// Fügt ein neues Bauteil an der letzten Stelle hinzu.
        /// </summary>
        IBauteil AddBauteil(string name, Material material, Vector position, Vector ausdehnung, double? dickeM, double? dichte, int insertIndex);

        void ReorderBauteil(IBauteil bauteil, int newIndex);

        void RemoveBauteil(IBauteil bauteil);

        /// <summary>
        /// These setters take IBauteilBase, so they serve both IBauteil and IUnterbauteil objects,
        /// as RenderBauteil does.
        /// </summary>
        void SetName(IBauteilBase bauteil, string name);

        void SetPosition(IBauteilBase bauteil, Vector position);

        void SetAusdehnung(IBauteilBase bauteil, Vector ausdehnung);

        void SetDicke(IBauteilBase bauteil, double? dickeM);

        void SetDichte(IBauteilBase bauteil, double? dichte);

        void SetMaterial(IBauteilBase bauteil, Material material);

        IUnterbauteil AddUnterbauteil(IBauteil bauteil, string name, Material material, Vector position, Vector ausdehnung, double? dickeM, double? dichte, int insertIndex);

        void ReorderUnterbauteil(IUnterbauteil bauteil, int newIndex);

        /// <summary>
        /// Unlike ReorderUnterbauteil, removal also takes the parent IBauteil.
        /// </summary>
        void RemoveUnterbauteil(IBauteil bauteil, IUnterbauteil unterbauteil);
    }
}
