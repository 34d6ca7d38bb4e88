using System.Windows;

namespace RALRAREX.Application.UI.Abschirmung
{
	/// <summary>
	/// Modal dialog on an AbschirmungViewModel: shielding on or off, its material and its
	/// thickness in millimetres.
	/// </summary>
	public partial class AbschirmungWindow : Window
	{
		public AbschirmungWindow()
		{
			InitializeComponent();
			ctrlMaterial.ItemsSource = App.MATERIAL_MANAGER.Materials;
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
