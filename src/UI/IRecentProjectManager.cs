using System.Collections.Generic;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Verwaltung der zuletzt verwendeten Projekte
    /// </summary>
    public interface IRecentProjectManager
    {
        /// <summary>
        /// füge ein neues Projekt hinzu
        /// </summary>
        void Add(string projectPath);

        /// <summary>
        /// Returns the stored project paths.
        /// </summary>
        IEnumerable<string> GetRecentProjects();
    }
}
