/*
 * A combo box that edits one property of its DataContext, named by Property, through a
 * PropertyBinding. Whenever the DataContext or Property changes, the binding is retargeted,
 * enum-typed properties get their values as items, and the current value is selected. A user
 * selection is copied into the binding, then either committed or reset if Validator reports an
 * error, and the shown selection is synchronised again. mSuppressSelectionChanged keeps these
 * programmatic selections from being committed a second time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALRAREX.Application.UI.UIElemente.Bindings;

namespace RALRAREX.Application.UI.UIElemente
{
    internal class ExtendedComboBox : ComboBox
    {
        private static readonly DependencyProperty PropertyProperty = DependencyProperty.Register("Property", typeof(string), typeof(ExtendedComboBox), new PropertyMetadata("", PropertyProperty_PropertyChanged));

        private readonly PropertyBinding mBinding;
        private bool mSuppressSelectionChanged;

        static ExtendedComboBox()
        {
            // Makes the control look up styles keyed by its own type instead of those keyed by
            // ComboBox.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedComboBox), new FrameworkPropertyMetadata(typeof(ExtendedComboBox)));
        }

        public ExtendedComboBox()
        {
            mBinding = new PropertyBinding(DisplayValue);
            DataContextChanged += ExtendedComboBox_DataContextChanged;
            SelectionChanged += ExtendedComboBox_SelectionChanged;
        }

        private void ExtendedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuppressSelectionChanged)
            {
                return;
            }

            // A null selection in an empty list, as when the items are cleared, is not written
            // back; with items present, a null selection is still committed.
            if (SelectedItem == null && Items.Count <= 0)
            {
                return;
            }

            mBinding.CurrentValue = SelectedItem;
            Commit();
        }

        public string Property
        {
            get { return (string)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        private void ExtendedComboBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            mBinding.UpdateBinding(DataContext, Property);
            CheckForEnum();
            DisplayValue();
        }

        private static void PropertyProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var extendedComboBox = (ExtendedComboBox)d;
            extendedComboBox.mBinding.UpdateBinding(extendedComboBox.DataContext, extendedComboBox.Property);
            extendedComboBox.CheckForEnum();
            extendedComboBox.DisplayValue();
        }

        private void CheckForEnum()
        {
            // Only enum properties get items filled in here; for other types ItemsSource is left
            // as the caller set it.
            if (mBinding.PropertyType?.IsEnum == true)
            {
                ItemsSource = Enum.GetValues(mBinding.PropertyType);
            }
        }

        private void DisplayValue()
        {
            if (this.SelectedItem == mBinding.CurrentValue)
            {
                return;
            }
            
            // The flag wraps the assignment so the SelectionChanged it raises returns early
            // instead of committing the value that was just read from the binding.
            mSuppressSelectionChanged = true;
            this.SelectedItem = mBinding.CurrentValue;
            mSuppressSelectionChanged = false;
        }

        private void Commit()
        {
            // When the binding is inactive nothing is committed or reset, although
            // SelectionChanged has already set CurrentValue.
            if (!mBinding.IsActive)
            {
                return;
            }

            // On a validation error the binding is reset instead of committed, and DisplayValue
            // then shows whatever value the binding holds after that.
            if(Validator.GetError(this))
            {
                mBinding.Reset();
            }
            else
            {
                mBinding.Commit();
            }

            DisplayValue();
        }
    }
}
