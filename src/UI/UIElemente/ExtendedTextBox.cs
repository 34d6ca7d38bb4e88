using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.UIElemente
{
    /// <summary>
    /// A text box whose edit ends with Enter or the loss of focus: the text is then written to the
    /// bound property and the view model in the DataContext is committed, unless the binding has a
    /// validation error.
    /// </summary>
    public class ExtendedTextBox : TextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Commit();
        }

        private void Commit()
        {
            if (IsReadOnly)
            {
                return;
            }

            GetBindingExpression(TextProperty)?.UpdateSource();
            if (!Validator.GetError(this))
            {
                (DataContext as IViewModel)?.Commit();
            }
        }
    }
}
