/*
 * A part sharing the IBauteilBase members, with a link back to its parent Bauteil.
 */
namespace RALRAREX.Application.Model.Views
{
    public interface IUnterbauteil : IBauteilBase
    {
        IBauteil Parent { get; }
    }
}
