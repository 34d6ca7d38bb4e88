using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Allgemeine Klasse eines Projektfensters.
    /// Ein Fenster zur Anzeige, Eingabe und Modifizierung von Teilen eines AuswertungsProjekte (dosisleistungsprojekt, bauteildatenbank, schirmung, strahlenschutz, bestrahlung)
    /// </summary>
    public abstract class WindowBase : Window, IProjectWindow
    {
        #region Konstruktoren

        /// <summary>
        /// The name is fixed at construction and identifies the window when its layout is saved;
        /// it is also the window's title, shown in its header.
        /// </summary>
        protected WindowBase(string name)
        {
            WindowName = name;
            Title = name;

            Loaded += (sender, e) =>
            {
                // The content is wrapped on Loaded, so a subclass's Content and Title must be set
                // by then.
                WindowExtensions.HideMinimizeButton(this);
                WrapContent();
            };
        }

        #endregion Konstruktoren

        #region Eigenschaften

        public event ProjectChangedDelegate ProjectChanged;

        /// <summary>
        /// Gibt den Namen des Projektfensters zurück, bzw. setzt diesen fest. Wird zum identifizieren des Fenster beim speichern des Fensterlayouts gebraucht.
        /// </summary>
        public string WindowName
        {
            get;
            private set;
        }

        public Project Project
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the last layout passed to ApplyLayout. CaptureLayout returns it when the current
        /// state cannot be captured.
        /// </summary>
        private WindowLayoutState layout;
        public WindowLayoutState CaptureLayout()
        {
            var result = new WindowLayoutState { WindowName = WindowName };

            if (!result.CaptureWindowLayout(this))
            {
                // When capturing fails, the previously applied layout is kept instead of saving an
                // incomplete one, and none when none was applied.
                return layout;
            }

            var customLayout = CaptureCustomLayout();
            // Subclasses supply custom layout data via CaptureCustomLayout. Null is stored as
            // null.
            result.Custom = customLayout != null ? JObject.FromObject(customLayout) : null;

            return result;
        }

        public void ApplyLayout(WindowLayoutState newLayout)
        {
            // The layout is stored even when it is null, which clears the fallback used by
            // CaptureLayout.
            layout = newLayout;

            layout?.ApplyWindowLayout(this);

            // Custom data is only restored when the subclass declares a type for it in
            // GetCustomLayoutType.
            if (layout?.Custom != null && GetCustomLayoutType() != null)
                ApplyCustomLayout(layout.Custom.ToObject(GetCustomLayoutType()));
        }

        #endregion Eigenschaften

        #region Private Methoden

        private void WrapContent()
        {
            // WindowChrome replaces the system caption. The top 32 pixels act as the drag area,
            // and a 5-pixel edge keeps the window resizable.
            var chrome = new WindowChrome()
            {
                CornerRadius = new CornerRadius(0),
                CaptionHeight = 32,
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = new Thickness(5)
            };
            SetValue(WindowChrome.WindowChromeProperty, chrome);

            // The original content must be read before Content is replaced below.
            var original = (UIElement)Content;

            var windowBorder = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray
            };
            var grid = new Grid();
            windowBorder.Child = grid;
            Content = windowBorder;

            grid.Style = new Style(typeof(Grid));
            // Row 0 is Auto-sized for the header, and row 1 takes the remaining height for the
            // original content.
            grid.Children.Add(new WindowHeader { Title = Title });
            grid.Children.Add(original);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());

            Grid.SetRow(original, 1);
        }

        #endregion Private Methoden

        #region Öffentliche Methoden

        /// <summary>
        /// Fügt das angegebenen DosisLeistungsProjekt zum Projektfenster hinzu und aktualisiert alle Felder.
        /// </summary>
        /// <param name="project"></param>
        public void LoadProject(Project project)
        {
            // Only one project can be loaded at a time. A second load without unloading throws.
            if (Project != null)
                throw new InvalidOperationException("Projektdaten müssen erst entladen werden, bevor neue Projektdaten geladen werden können.");

            // Project is already set when InternalLoadProject runs, so subclasses can read it
            // there.
            Project = project;

            InternalLoadProject(project);

            ProjectChanged?.Invoke(project);
        }

        /// <summary>
        /// Lädt das angegebene DosisLeistungsProjekt aus dem Projektfenster heraus.
        /// Da nur ein Projekt eingeladen sein kann, werden keine weitere Oprationen unternommen.
        /// </summary>
        /// <param name="project"></param>
        public void UnloadProject(Project project)
        {
            // The comparison is by reference. Passing null while nothing is loaded passes this
            // check.
            if (Project != project)
                throw new InvalidOperationException("Zu entladendes Projekt stimmt nicht mit aktuell geladenem Projekt überein.");

            // InternalUnloadProject runs while Project still holds the old project. Listeners get
            // null only after it is cleared.
            InternalUnloadProject(project);
            Project = null;

            ProjectChanged?.Invoke(null);
        }

        /// <summary>
        /// Called after Project has been set. It must not call LoadProject again, because Project
        /// is no longer null.
        /// </summary>
        protected abstract void InternalLoadProject(Project project);
        protected abstract void InternalUnloadProject(Project project);

        /// <summary>
        /// Wird aufgerufen, sobald eines der Dockable-Fenster geschlossen wird.
        /// Implementierende Klassen können nun Einstellungen speichern, da das Fenster ja quasi noch offen ist.
        /// </summary>
        public virtual void OnHiding() { }

        /// <summary>
        /// Wird aufgerufen, sobald Programm-Einstellungen geändert wurden.
        /// Implementierte Klassen können nun die Darstellung von DosisleistungsProjekt-Objekten ändern.
        /// </summary>
        public virtual void ProgramSettingsChanged() { }

        public abstract void ProjectItemSelectionChanged(object[] newSelection);

        public abstract void ProjectModified(IModificationSequence modifications);

        public virtual Type GetCustomLayoutType() => null;
        public virtual void ApplyCustomLayout(object customLayout) { }
        public virtual object CaptureCustomLayout() => null;
        #endregion Öffentliche Methoden
    }
}
