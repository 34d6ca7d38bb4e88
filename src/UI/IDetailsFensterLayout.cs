/*
 * Holds the readable and writable layout state of a details window.
 */
using RALRAREX.Application.Configuration;

namespace RALRAREX.Application.UI
{
    interface IDetailsFensterLayout
    {
        WindowLayoutState DetailsWindow { get; set; }
    }
}
