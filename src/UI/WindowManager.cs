/*
 * Get creates a window the first time its exact runtime type is requested, wires its Closing and
 * Activated events and loads the current project; later requests return the same instance. Open
 * and Close show or hide it, and Window_Closing turns a user's close into Close unless Dispose has
 * set mDisposing. SetProject moves the project subscriptions from the old project to the new one,
 * and the two handlers pass each finished modification and selection change to every window in
 * mWindows.
 */
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Holds one instance of each project window for the whole program run and hands every one of
    /// them the current project, its changes and its selection, shown or not. Closing a window only
    /// hides it.
    /// </summary>
    public class WindowManager : IDisposable
    {
        /// <summary>
        /// In order of creation.
        /// </summary>
        private readonly List<WindowBase> mWindows = new List<WindowBase>();
        private Project mProject;
        private bool mDisposing;

        public T Get<T>() where T : WindowBase
        {
            return (T)Get(typeof(T));
        }

        public WindowBase Get(Type type)
        {
            // Matching is by exact type, so a subclass of type counts as a separate window;
            // Activator needs a public parameterless constructor.
            var window = mWindows.FirstOrDefault(w => w.GetType() == type);
            if (window != null)
                return window;

            window = (WindowBase)Activator.CreateInstance(type);
            mWindows.Add(window);
            window.Closing += Window_Closing;
            window.Activated += (sender, e) => BringToFront((Window)sender);
            // A window created before any SetProject gets its project later, in the second loop of
            // SetProject.
            if (mProject != null)
                window.LoadProject(mProject);
            return window;
        }

        public void Open<T>() where T : WindowBase
        {
            Open(Get<T>());
        }

        public void Open(WindowBase window)
        {
            window.Show();
            // Show alone does not restore a minimized window, so it is set back to Normal before
            // Activate.
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }

        public void Close(WindowBase window)
        {
            window.OnHiding();
            window.Hide();
        }

        /// <summary>
        /// Unloads the previous project from every window before loading the new one, so no window
        /// meets another that still shows the old project.
        /// </summary>
        public void SetProject(Project project)
        {
            if (mProject != null)
            {
                mProject.ModificationFinished -= Project_ModificationFinished;
                mProject.SelectionManager.SelectionChanged -= Project_SelectionChanged;
            }
            mProject = project;

            // Both loops iterate copies, so a window that Get adds during a call does not break
            // the enumeration; such a window already loads the new mProject, set above.
            foreach (var window in mWindows.ToArray())
            {
                if (window.Project != null)
                    window.UnloadProject(window.Project);
            }
            foreach (var window in mWindows.ToArray())
            {
                if (window.Project == null)
                    window.LoadProject(project);
            }

            // subscribed after the windows have loaded, so their own handlers on the project run first
            project.ModificationFinished += Project_ModificationFinished;
            project.SelectionManager.SelectionChanged += Project_SelectionChanged;
        }

        public void BringToFront(Window activated)
        {
            // The list starts with the activated window, then the main window, then the other
            // visible project windows; hidden windows are left out.
            var windows = new List<Window> { activated };
            if (App.MAIN_WINDOW != null && App.MAIN_WINDOW != activated)
                windows.Add(App.MAIN_WINDOW);
            windows.AddRange(mWindows.Where(w => w != activated && w.IsVisible));
            WindowExtensions.BringToFront(windows.ToArray());
        }

        public void AppSettingsChanged()
        {
            foreach (var window in mWindows.ToArray())
                window.ProgramSettingsChanged();
        }

        public void Dispose()
        {
            // Set first, so Window_Closing does not cancel the Close calls below and the windows
            // really close.
            mDisposing = true;
            if (mProject != null)
            {
                mProject.ModificationFinished -= Project_ModificationFinished;
                mProject.SelectionManager.SelectionChanged -= Project_SelectionChanged;
            }

            foreach (var window in mWindows.ToArray())
            {
                (window as IUnloadable)?.Unload();
                window.Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (mDisposing)
                return;

            // Cancelling keeps the instance alive for later Get calls, which would otherwise
            // return a closed window that WPF cannot show again.
            e.Cancel = true;
            Close((WindowBase)sender);
        }

        private void Project_ModificationFinished(IModificationSequence modifications)
        {
            foreach (var window in mWindows.ToArray())
                window.ProjectModified(modifications);
        }

        private void Project_SelectionChanged(object[] newSelection)
        {
            foreach (var window in mWindows.ToArray())
                window.ProjectItemSelectionChanged(newSelection);
        }
    }
}
