/*
 * Collects the name and folder of a new project. OK closes the dialog only when both fields hold
 * non-blank text.
 */
using System.Windows;

namespace RALRAREX.Application.UI.Projekt
{
	/// <summary>
	/// Dialog für Name und Ordner eines neuen Projekts.
	/// </summary>
	public partial class NeuesProjektWindow : Window
	{
		public NeuesProjektWindow()
		{
			InitializeComponent();
		}

		private void SelectFolderClick(object sender, RoutedEventArgs e)
		{
			// A cancelled picker returns null, so the typed folder is kept.
			ctrlFolder.Text = ProjectFolderBrowser.Open(ctrlFolder.Text, createIfNotExists: true) ?? ctrlFolder.Text;
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(ctrlName.Text) || string.IsNullOrWhiteSpace(ctrlFolder.Text))
				return;

			DialogResult = true;
		}
	}
}
