using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Modifications
{
    /// <summary>
    /// Distributions are results, so none of these changes is calculation relevant.
    /// </summary>
    public class VerteilungChanged : EntityChanged<IVerteilung>
    {
        public VerteilungChanged(IVerteilung target) : base(target)
        {
        }

        public bool StatusChange { get; set; }
        public bool DatenChange { get; set; }
        public bool VisibilityChange { get; set; }
        public bool ParameterChange { get; set; }
        public bool DimensionsChange { get; set; }
    }
}
