/*
 * Lets the user pick a material file for a project in a modal dialog, either from the material
 * manager's list or by browsing to any existing file. TrySelectMaterial builds and shows the
 * dialog, and the OK and Cancel handlers set the result it checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace RALRAREX.Application.UI
{
	/// <summary>
	/// Dialog zur Auswahl einer Datenquelle (Material-Datei).
	/// </summary>
	public partial class MaterialAuswahl : Window
	{
		public MaterialAuswahl()
		{
			InitializeComponent();
		}

		public string MaterialFile
		{
			get { return ctrlFiles.Text; }
		}

		/// <summary>
		/// Returns true and the chosen path only when the dialog is confirmed; otherwise
		/// materialFile is null.
		/// </summary>
		public static bool TrySelectMaterial(string projektName, Window window, out string materialFile)
		{
			var dialog = new MaterialAuswahl();
			dialog.ctrlTitle.Text = "Projekt " + projektName;
			dialog.Owner = window;
			dialog.ctrlFiles.ItemsSource = App.MATERIAL_MANAGER.MaterialFiles;
			if (App.MATERIAL_MANAGER.MaterialFiles.Length > 0)
			{
				// zuletzt verwendete Datei vorbelegen:
				string recent = App.USER_CONFIG?.Content?.RecentMaterialFile ?? "";
				// If the recent file is not in the list, FindIndex gives -1 and Math.Max turns it
				// into 0, so the first entry is preselected.
				dialog.ctrlFiles.SelectedIndex = Math.Max(0, Array.FindIndex(App.MATERIAL_MANAGER.MaterialFiles,
					f => string.Equals(f, recent, StringComparison.OrdinalIgnoreCase)));
			}
			if (dialog.ShowDialog() == true)
			{
				materialFile = dialog.MaterialFile;
				// Stored so the next call preselects this file.
				App.USER_CONFIG.Content.RecentMaterialFile = materialFile;
				return true;
			}
			else
			{
				materialFile = null;
				return false;
			}
		}

		private void SelectFileClick(object sender, RoutedEventArgs e)
		{
			// Datei öffnen:
			OpenFileDialog selectFileDialog = new OpenFileDialog {CheckFileExists = true};
			if (selectFileDialog.ShowDialog(this) == true)
			{
				// The browsed path may not be in the list; MaterialFile reads Text, so it still
				// becomes the result.
				ctrlFiles.Text = selectFileDialog.FileName;
			}
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
