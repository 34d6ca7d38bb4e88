using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// Modal dialog on a SichtbereichViewModel: name and bounds of a view region. OK commits the
    /// view model; cancel leaves the region unchanged.
    /// </summary>
    public partial class SichtbereichWindow : Window
    {
        public SichtbereichWindow()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // OK by Enter leaves the focus in the text box, whose value is otherwise taken only
            // when it loses the focus.
            (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

            ((IViewModel)DataContext).Commit();
            DialogResult = true;
        }
    }
}
