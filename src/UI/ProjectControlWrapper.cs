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

namespace RALRAREX.Application.UI
{
	/// <summary>
	/// Diese Klasse ist eine spezielle Warpper-Klasse für gewöhnlichen WPF-Controls.
	/// Es wird ein Fenster vom Typ RALRAREX.UI.ProjectWindow erzeugt, in dem der Inhalt des
	/// Controls gesetzt wird (steht natürlich nich unter dem Control-Namen sondern Content).
	/// Durch diese Klasse wird ein Projekt-Fenster simuliert, das für angedockte
	/// Fenster in der WPF-Oberfläche benötigt wird.
	/// </summary>
	internal class ProjectControlWrapper : Window, IProjectWindow
	{
		#region Felder

		/// <summary>
		/// The wrapped window receives every project call. This class only adds the frame and the
		/// load/unload bookkeeping.
		/// </summary>
		private readonly IProjectWindow mProjectWindow;
		/// <summary>
		/// This is the last layout passed to ApplyLayout. CaptureLayout falls back to it when the
		/// current window state cannot be captured.
		/// </summary>
		private WindowLayoutState layout;

		#endregion Felder

		#region Konstruktoren

		/// <summary>
		/// Until Loaded fires, Content is the bare control. WrapContent replaces it with the framed
		/// version.
		/// </summary>
		protected ProjectControlWrapper(FrameworkElement uiElement, IProjectWindow projectWindow)
		{
			this.mProjectWindow = projectWindow;

			this.Content = uiElement;

			this.Loaded += new RoutedEventHandler(this.ProjectWindowWrapper_Loaded);
		}

		#endregion Konstruktoren

		#region Methoden

		private void ProjectWindowWrapper_Loaded(object sender, RoutedEventArgs e)
		{
			// Content is wrapped on Loaded rather than in the constructor, so that Title is
			// available for the header by then.
			WindowExtensions.HideMinimizeButton(this);
			this.WrapContent();
		}

		#endregion Methoden

		#region Eigenschaften

		public event ProjectChangedDelegate ProjectChanged;

		/// <summary>
		/// Gibt den Namen des hier eingekapselten Projektfensters zurück.
		/// </summary>
		public string WindowName
		{
			// This returns the wrapped window's Name, not this window's Title. CaptureLayout
			// stores it as the layout's window name.
			get { return this.mProjectWindow.Name; }
		}

		public Project Project
		{
			get;
			private set;
		}

		public WindowLayoutState CaptureLayout()
		{
			// The captured layout is keyed by the window name.
			var result = new WindowLayoutState { WindowName = WindowName };

			// If capturing fails, the previously applied layout is returned unchanged so that the
			// saved state is not lost. With no earlier layout, the incomplete result is used.
			if (!result.CaptureWindowLayout(this))
			{
				if (layout != null)
					return layout;
			}

			var customLayout = CaptureCustomLayout();
			// A null custom layout is stored as null instead of an empty JSON object.
			result.Custom = customLayout != null ? JObject.FromObject(customLayout) : null;

			return result;
		}

		public void ApplyLayout(WindowLayoutState newLayout)
		{
			// The layout is stored even when it is null, which clears the CaptureLayout fallback.
			layout = newLayout;

			layout?.ApplyWindowLayout(this);

			// Custom data is only deserialized when both the data and a target type exist; the
			// wrapped window declares the type.
			if (layout?.Custom != null && GetCustomLayoutType() != null)
				ApplyCustomLayout(layout.Custom.ToObject(GetCustomLayoutType()));
		}

		#endregion Eigenschaften

		#region Private Methoden

		private void WrapContent()
		{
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
			// The header is added first. Row 0 is Auto-sized for the header, and row 1 takes the
			// remaining height for the control.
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
			// Only one project can be loaded at a time. Loading a second one without unloading
			// first throws.
			if (Project != null)
				throw new InvalidOperationException("Projektdaten müssen erst entladen werden, bevor neue Projektdaten geladen werden können.");

			// Project is set before the wrapped window is notified, so it is already visible
			// during that call.
			Project = project;

			mProjectWindow.LoadProject(project);

			ProjectChanged?.Invoke(project);
		}

		/// <summary>
		/// Lädt das angegebene DosisLeistungsProjekt aus dem Projektfenster heraus.
		/// Da nur ein Projekt eingeladen sein kann, werden keine weiteren Oprationen unternommen.
		/// </summary>
		/// <param name="project"></param>
		public void UnloadProject(Project project)
		{
			// Unloading compares by reference against the loaded project. Passing null while
			// nothing is loaded passes this check.
			if (Project != project)
				throw new InvalidOperationException("Zu entladendes Projekt stimmt nicht mit aktuell geladenem Projekt überein.");

			// The wrapped window is unloaded while Project still refers to the old project.
			// Listeners are told afterwards, with null.
			mProjectWindow.UnloadProject(project);
			Project = null;

			ProjectChanged?.Invoke(null);
		}

		/// <summary>
		/// Wird aufgrufen, sobald eines der Dockable-Fenster geschlossen wird.
		/// Implementierende Klassen können nun Einstellungen speichern, da das Fenster ja quasi noch offen ist.
		/// </summary>
		public void OnHiding() { (mProjectWindow as WindowBase)?.OnHiding(); }

		/// <summary>
		/// Wird aufgerufen, sobald Programm-Einstellungen geändert wurden.
		/// Implementierte Klassen können nun die Darstellung von DosisleistungsProjekt-Objekten ändern.
		/// </summary>
		public void ProgramSettingsChanged() { (mProjectWindow as WindowBase)?.ProgramSettingsChanged(); }

		public Type GetCustomLayoutType() => (mProjectWindow as WindowBase)?.GetCustomLayoutType();
		public void ApplyCustomLayout(object customLayout) { (mProjectWindow as WindowBase)?.ApplyCustomLayout(customLayout); }
		public object CaptureCustomLayout() => (mProjectWindow as WindowBase)?.CaptureCustomLayout();

		public void ProjectItemSelectionChanged(object[] newSelection)
		{
			mProjectWindow.ProjectItemSelectionChanged(newSelection);
		}

		public void ProjectModified(IModificationSequence modifications)
		{
			mProjectWindow.ProjectModified(modifications);
		}

		#endregion Öffentliche Methoden
	}
}
