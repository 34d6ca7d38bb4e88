/*
 * Shows a modal message window with an optional expandable details pane; Show builds and opens it,
 * and the expander handlers swap between remembered collapsed and expanded heights.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALRAREX.Application.UI
{
	/// <summary>
	/// Interaction logic for InfoBox.xaml
	/// </summary>
	public partial class InfoBox : Window
	{
		private double mMinHeight;
		private double mCollapsedHeight;
		private double mExpandedHeight;

		public InfoBox()
		{
			InitializeComponent();
		}

		#region Control Event Handlers

		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			mCollapsedHeight = this.Height;
			this.MinHeight = mMinHeight + 150;
			// On the first expansion mExpandedHeight is still 0, so the window keeps its height
			// and only its minimum grows.
			if (mExpandedHeight > 0)
				this.Height = mExpandedHeight;
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			mExpandedHeight = this.Height;
			this.MinHeight = mMinHeight;
			this.Height = mCollapsedHeight;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#endregion Control Event Handlers


		public static void Show(string windowTitle, string title, string message, string details, Window window = null, bool unhandledException = false)
		{
			var box = new InfoBox();

			if (string.IsNullOrEmpty(details))
				box.ctrlExpander.Visibility = Visibility.Collapsed;
			else
				box.ctrlDetails.Text = details;

			// Captures the layout's own minimum before any expansion, so collapsing can restore it
			// after the 150-unit increase.
			box.mMinHeight = box.MinHeight;

			// With unhandledException the owner is the given window even when null; otherwise null
			// falls back to App.MAIN_WINDOW.
			box.Owner = unhandledException ? window : window ?? App.MAIN_WINDOW;
			box.Title = windowTitle ?? "Meldung";
			box.ctrlTitle.Text = title ?? "Meldung";
			box.ctrlMessage.Text = message ?? "-";
			box.ShowDialog();
		}
	}
}
