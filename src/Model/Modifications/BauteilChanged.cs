/*
 * A change record for a building part or sub-part whose flags say what was edited. It derives from
 * ModificationBase directly, so it has no Added, Removed or UnspecificChange flags.
 */
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    /// <summary>
    /// One change of a building part or sub-part; every edit adds its own record.
    /// </summary>
    public class BauteilChanged : ModificationBase
    {
        public BauteilChanged(IBauteilBase target)
        {
            Target = target;
        }

        public IBauteilBase Target { get; }
        public bool NameChanged { get; set; }
        public bool PositionChanged { get; set; }
        public bool AusdehnungChanged { get; set; }
        public bool MaterialChanged { get; set; }
        public bool DickeOrDichteChanged { get; set; }
        public bool UnterbauteileOrderChanged { get; set; }

        /// <summary>
        /// Example: a record with only NameChanged set returns false, because a rename leaves dose
        /// results unchanged.
        /// </summary>
        internal override bool CalculationRelevant => PositionChanged || AusdehnungChanged || MaterialChanged || DickeOrDichteChanged || UnterbauteileOrderChanged;
    }
}
