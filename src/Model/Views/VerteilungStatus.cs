/*
 * Calculation states of a distribution, set through IVerteilungModification.SetStatus.
 */
namespace RALRAREX.Application.Model.Views
{
    public enum VerteilungStatus
    {
        NoData, Dirty, Queued, Calculating, Valid
    }
}
