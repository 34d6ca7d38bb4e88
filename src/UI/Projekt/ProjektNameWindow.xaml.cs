/*
 * Asks for a project name; OK closes the dialog with a true result only when the name is not blank
 * or whitespace.
 */
using System.Windows;

namespace RALRAREX.Application.UI.Projekt
{
	/// <summary>
	/// Dialog zum Ändern des Projektnamens.
	/// </summary>
	public partial class ProjektNameWindow : Window
	{
		public ProjektNameWindow()
		{
			InitializeComponent();
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(ctrlName.Text))
				return;

			DialogResult = true;
		}
	}
}
