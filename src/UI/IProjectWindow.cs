namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Interface für ein Fenster, das ein Projekt annehmen und damit arbeiten kann
    /// </summary>
    public interface IProjectWindow
    {
        /// <summary>
        /// Name des Fensters
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Hands the window the project to work with; UnloadProject takes it away again.
        /// </summary>
        void LoadProject(RALRAREX.Application.Model.Project.Project project);
        void UnloadProject(RALRAREX.Application.Model.Project.Project project);

        /// <summary>
        /// Passes the changes made to the project so the window can update.
        /// </summary>
        void ProjectModified(RALRAREX.Application.Model.Modifications.IModificationSequence modifications);

        /// <summary>
        /// Receives the objects that are now selected.
        /// </summary>
        void ProjectItemSelectionChanged(object[] newSelection);
        /// <summary>
        /// Raised with the project that changed.
        /// </summary>
        event ProjectChangedDelegate ProjectChanged;
    }
}
