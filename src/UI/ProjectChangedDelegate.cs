/*
 * Callback signature that receives a project, used by the IProjectWindow.ProjectChanged event.
 */
using RALRAREX.Application.Model.Project;

namespace RALRAREX.Application.UI
{
    public delegate void ProjectChangedDelegate(Project project);
}
