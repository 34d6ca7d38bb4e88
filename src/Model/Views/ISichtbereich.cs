/*
 * Named region bounded by the two corner vectors Min and Max.
 */
using RALRAREX.Application.Model.Primitives;
namespace RALRAREX.Application.Model.Views
{
    public interface ISichtbereich
    {
        string Name { get; }
        Vector Min { get; }
        Vector Max { get; }
    }
}
