/*
 * Base for user controls that show one project at a time, exposing it with a fixed ControlName.
 * ProjectChanged fires after each load with the project and after each unload with null.
 * LoadProject and UnloadProject must alternate: loading while a project is held, or unloading a
 * different one, throws InvalidOperationException. Subclasses do their work in the internal hooks,
 * which run after the project is set on load and before it is cleared on unload. ApplyLayout
 * stores a layout and forwards its custom part, while CaptureLayout returns null.
 */
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Project;
using System;
using System.Windows.Controls;

namespace RALRAREX.Application.UI
{
    public abstract class ProjectControlBase : UserControl, IProjectWindow
    {
        public event ProjectChangedDelegate ProjectChanged;

        public string ControlName { get; }
        public Project Project { get; private set; }

        private WindowLayoutState layout;


        protected ProjectControlBase(string name)
        {
            ControlName = name;
        }

        public WindowLayoutState CaptureLayout()
        {
            return null;
        }

        public void ApplyLayout(WindowLayoutState newLayout)
        {
            this.layout = newLayout;
            // The custom part is forwarded only when the layout has Custom data and the subclass
            // names a type. With the default null type, Custom is ignored.
            if (this.layout?.Custom != null && this.GetCustomLayoutType() != null)
            {
                this.ApplyCustomLayout(this.layout.Custom.ToObject(this.GetCustomLayoutType()));
            }
        }

        public void LoadProject(Project project)
        {
            if (this.Project != null)
            {
                throw new InvalidOperationException("Projektdaten müssen erst entladen werden, bevor neue Projektdaten geladen werden können.");
            }
            this.Project = project;
            InternalLoadProject(project);
            this.ProjectChanged?.Invoke(project);
        }

        public void UnloadProject(Project project)
        {
            // Reference comparison: unloading null while nothing is loaded passes, calls
            // InternalUnloadProject(null) and raises ProjectChanged(null).
            if (this.Project != project)
            {
                throw new InvalidOperationException("Zu entladendes Projekt stimmt nicht mit aktuell geladenem Projekt überein.");
            }
            
            InternalUnloadProject(project);
            this.Project = null;
            this.ProjectChanged?.Invoke(null);
        }

        protected abstract void InternalLoadProject(Project project);
        protected abstract void InternalUnloadProject(Project project);
        public abstract void ProjectItemSelectionChanged(object[] newSelection);
        public abstract void ProjectModified(Model.Modifications.IModificationSequence modifications);

        /// <summary>
        /// Overridable no-op hooks. The layout ones return null by default, which disables custom
        /// layout handling in ApplyLayout.
        /// </summary>
        public virtual void OnHiding()
        {
        }

        public virtual void ProgramSettingsChanged()
        {
        }
        public virtual Type GetCustomLayoutType()
        {
            return null;
        }

        public virtual void ApplyCustomLayout(object customLayout)
        {
        }

        public virtual object CaptureCustomLayout()
        {
            return null;
        }

    }
}
