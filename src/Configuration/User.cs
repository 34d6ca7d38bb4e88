/*
 * Persists per-user settings as indented JSON in a fixed file under a given directory, and
 * restores window placement. Load returns defaults when the file is absent and rethrows read or
 * parse failures with the path in the message. Save creates the directory first and reports
 * failures by returning false. Window geometry is captured from a WPF window into
 * WindowPositionState or WindowLayoutState and applied back later, with a clamp to the virtual
 * screen once the window has loaded.
 */
using System;
using System.IO;
using System.Windows;

using Newtonsoft.Json;

using RALRAREX.Application.UI;

namespace RALRAREX.Application.Configuration
{
	public class User
	{
		[JsonIgnore]
		public const string FILE_NAME = "userconfig.json";

		#region Settings

		public string ProjectFolder { get; set; }
		public Workspace[] Workspaces { get; set; }
		public Window3DSettings Window3D { get; set; }
		public WindowLayoutState MainMenuLayout { get; set; }
		public string[] RecentProjects { get; set; }

		/// <summary>
		/// Left out of the JSON when null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string RecentMaterialFile { get; set; }

		#endregion

		public static bool Exists(string directory)
		{
			var configPath = Path.Combine(directory, FILE_NAME);
			return File.Exists(configPath);
		}

		/// <summary>
		/// A missing file gives a default-constructed User whose settings are all null or false; a
		/// file holding the JSON literal null deserializes to null, which is returned as is.
		/// </summary>
		public static User Load(string directory)
		{
			var configPath = Path.Combine(directory, FILE_NAME);
			if(!File.Exists(configPath))
			{
				App.LOG.InfoFormat("User configuration file {0} not found. Default configuration is used.", configPath);
				return new User();
			}

			try
			{
				string configData = File.ReadAllText(configPath);
				User user = JsonConvert.DeserializeObject<User>(configData);
				App.LOG.InfoFormat("User configuration file {0} was successfully loaded.", configPath);

				return user;
			}
			catch(Exception ex)
			{
				App.LOG.ErrorFormat("User configuration file {0} could not be deserialized: {1}", configPath, ex);

				// Wraps the error in a German message for display and keeps the original as the
				// inner exception.
				throw new Exception("Datei '" + configPath + "' konnte nicht geladen werden: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Returns false when either directory creation or writing fails; only the write failure is
		/// shown to the user, while the directory failure is only logged.
		/// </summary>
		public bool Save(string directory)
		{
			try
			{
				if(!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
					App.LOG.InfoFormat("Created AppData directory {0}.", directory);
				}
			}
			catch(Exception ex)
			{
				App.LOG.InfoFormat("Creating AppData directory {0} failed: {1}", directory, ex);
				return false;
			}

			var configPath = Path.Combine(directory, FILE_NAME);

			try
			{
				string configData = JsonConvert.SerializeObject(this, Formatting.Indented);
				File.WriteAllText(configPath, configData);
				App.LOG.InfoFormat("Saved user configuration to {0}.", configPath);
				return true;
			}
			catch(Exception ex)
			{
				App.LOG.ErrorFormat("User configuration file {0} could not be saved: {1}", configPath, ex);
				InfoBox.Show("Warnung", "Benutzereinstellungen wurden nicht gespeichert", "Benutzereinstellungen konnten nicht gespeichert werden. Datei '" + configPath + "' konnte nicht geschrieben werden: " + ex.Message, ex.ToString(), null, false);
				return false;
			}
		}
	}

	/// <summary>
	/// Colours are kept as strings. UnterBauteilLineHighlighting is nullable, so a file without it
	/// loads as null rather than false.
	/// </summary>
	public class Window3DSettings
	{
		public string ColorAufpunkt { get; set; }
		public string ColorAufpunktHighlight{ get; set; }
		public string ColorQuelle { get; set; }
		public string ColorQuelleHighlight{ get; set; }
		public string ColorBauteil { get; set; }
		public string ColorBauteilHighlight { get; set; }
		public string ColorUnterBauteil { get; set; }
		public string ColorUnterBauteilHighlight { get; set; }
		public bool BauteilLineHighlighting { get; set; }
		public bool? UnterBauteilLineHighlighting { get; set; }
	}

	/// <summary>
	/// Extends the stored position with the window state, an optional name and free-form custom
	/// JSON.
	/// </summary>
	public class WindowLayoutState : WindowPositionState
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string WindowName { get; set; }

		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public WindowState State { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public Newtonsoft.Json.Linq.JObject Custom { get; set; }

		/// <summary>
		/// Converts Custom to T on demand and returns null when no custom data was stored.
		/// </summary>
		public T GetCustom<T>() where T : class
		{
			return Custom?.ToObject<T>();
		}

		/// <summary>
		/// Leaves this instance's state unchanged and returns false when the window has no usable
		/// restore bounds; the window state is taken only after the geometry has been captured.
		/// </summary>
		public bool CaptureWindowLayout(Window window)
		{
			if(!CaptureWindowLayout(window, this))
				return false;

			State = window.WindowState;
			return true;
		}

		/// <summary>
		/// Manual startup location makes WPF use Left and Top rather than placing the window
		/// itself; the state is set before the base class applies the geometry.
		/// </summary>
		public override void ApplyWindowLayout(Window window)
		{
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.WindowState = State;

			base.ApplyWindowLayout(window);
		}
	}

	public class WindowPositionState
	{
		#region Settings

		public bool IsOpen { get; set; }

		public double X { get; set; }
		public double Y { get; set; }

		public double Width { get; set; }
		public double Height { get; set; }

		#endregion

		/// <summary>
		/// Returns null when the capture fails.
		/// </summary>
		public static WindowPositionState CaptureWindowLayout(Window window)
		{
			var state = new WindowPositionState();
			return CaptureWindowLayout(window, state) ? state : null;
		}

		protected static bool CaptureWindowLayout(Window window, WindowPositionState result)
		{
			// RestoreBounds is Rect.Empty, whose Left is infinite, for example before the window
			// has been shown; capture is refused then.
			if(double.IsInfinity(window.RestoreBounds.Left))
				return false;

			var bounds = window.RestoreBounds;
			// When the window is maximized or minimized, Left, Top, Width and Height describe that
			// state, so the restore bounds are used to store the normal placement instead.
			bool normal = window.WindowState == WindowState.Normal;

			result.X = normal ? window.Left : bounds.Left;
			result.Y = normal ? window.Top : bounds.Top;

			double width = normal ? window.Width : bounds.Width;
			double height = normal ? window.Height : bounds.Height;

			// Only dimensions that are not sized to content are stored; with WidthAndHeight
			// neither is, and skipped ones keep their prior value, which is 0 for a new state.
			if(window.SizeToContent == SizeToContent.Manual)
			{
				result.Width = width;
				result.Height = height;
			}
			else if(window.SizeToContent == SizeToContent.Width)
			{
				result.Height = height;
			}
			else if(window.SizeToContent == SizeToContent.Height)
			{
				result.Width = width;
			}

			result.IsOpen = window.IsVisible;
			return true;
		}

		/// <summary>
		/// NaN sizes are skipped so the window's own sizing stays in effect; the clamp to the
		/// screen waits for Loaded.
		/// </summary>
		public virtual void ApplyWindowLayout(Window window)
		{
			window.Left = X;
			window.Top = Y;

			if(window.SizeToContent == SizeToContent.Manual)
			{
				if(!double.IsNaN(Width))
					window.Width = Width;
				if(!double.IsNaN(Height))
					window.Height = Height;
			}
			else if(window.SizeToContent == SizeToContent.Width)
			{
				if(!double.IsNaN(Height))
					window.Height = Height;
			}
			else if(window.SizeToContent == SizeToContent.Height)
			{
				if(!double.IsNaN(Width))
					window.Width = Width;
			}

			window.Loaded += Window_Loaded;
		}

		/// <summary>
		/// Shrinks the size to the screen first, then moves the left and top edges onto it, then
		/// shifts the window back so its right and bottom edges fit; on a screen 0..1920 wide, a
		/// window at Left 1800 with Width 400 moves to 1520.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var window = ((Window)sender);

			// The virtual screen spans all monitors and can start at negative coordinates.
			var screenBounds = new System.Drawing.Rectangle((int)SystemParameters.VirtualScreenLeft, (int)SystemParameters.VirtualScreenTop, (int)SystemParameters.VirtualScreenWidth, (int)SystemParameters.VirtualScreenHeight);

			if(window.Width > screenBounds.Size.Width)
				window.Width = screenBounds.Size.Width;
			if(window.Height > screenBounds.Size.Height)
				window.Height = screenBounds.Size.Height;

			if(window.Left < screenBounds.X)
				window.Left = screenBounds.X;
			if(window.Top < screenBounds.Y)
				window.Top = screenBounds.Y;

			if(window.Left + window.Width > screenBounds.X + screenBounds.Width)
				window.Left = (screenBounds.X + screenBounds.Width) - window.Width;
			if(window.Top + window.Height > screenBounds.Y + screenBounds.Height)
				window.Top = (screenBounds.Y + screenBounds.Height) - window.Height;
		}
	}

	/// <summary>
	/// A named set of window layouts, one per item.
	/// </summary>
	public class Workspace
	{
		public string Name { get; set; }
		public WorkspaceItem[] Items { get; set; }
	}

	public class WorkspaceItem
	{
		public string Name { get; set; }

		/// <summary>
		/// Left out of the JSON when null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public WindowLayoutState WindowLayout { get; set; }
	}
}
