/*
 * Supplies the default layout state for a given window.
 */
using RALRAREX.Application.Configuration;

namespace RALRAREX.Application.UI
{
    interface IDefaultWindowLayoutResolver
    {
        WindowLayoutState GetDefaultLayout(WindowBase window);
    }
}
