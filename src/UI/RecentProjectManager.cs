using System;
using System.Collections.Generic;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Keeps at most five distinct project paths, most recently opened first.
    /// </summary>
    internal class RecentProjectManager : IRecentProjectManager
    {
        #region Felder

        private const int MAX_RECENT_PROJECTS = 5;

        private readonly LinkedList<string> mRecentProjects = new LinkedList<string>();

        #endregion Felder

        #region Konstruktoren

        public RecentProjectManager(IEnumerable<string> recentProjects)
        {
            if (recentProjects != null)
            {
                // recentProjects sind vom Serialisierer so angelegt, dass die
                // zuletzt geöffneten ersten im Array (und damit auch in der Collection) stehen.
                foreach (var path in recentProjects)
                {
                    // Null entries and duplicates are dropped. The first occurrence wins, which
                    // keeps the newest position.
                    if (path != null && !mRecentProjects.Contains(path))
                        mRecentProjects.AddLast(path);
                }
                // Trimming removes from the end, so only the five newest survive. For example,
                // seven input paths keep the first five.
                this.TrimExcess();
            }
        }             

        #endregion Konstruktoren

        #region Methoden

        public void Add(string projectPath)
        {
            // Removing an existing entry first moves a reopened project to the front instead of
            // listing it twice.
            mRecentProjects.Remove(projectPath);
            mRecentProjects.AddFirst(projectPath);
            this.TrimExcess();
        }

        private void TrimExcess()
        {
            while (mRecentProjects.Count > MAX_RECENT_PROJECTS)
            {
                mRecentProjects.RemoveLast();
            }
        }
                           
        #endregion Methoden

        #region Interfaceimplementierung / Überschreibungen

        /// <summary>
        /// Methode, die einen Enumerable der Projektmappen zurückgibt, mit den zuletzt offenen Projektmappen.
        /// Die zuletzt benutzte Projektmappe (letzten 5 Stück) sind am Anfang des Arrays abgelegt.
        /// </summary>
        /// <returns>Ein Enumerable der Projektmappen, die bereits benutzt wurden</returns>
        public IEnumerable<string> GetRecentProjects()
        {
            // The live list is returned, not a copy, ordered newest first.
            return mRecentProjects;
        }

        #endregion Interfaceimplementierung / Überschreibungen
    }
}
