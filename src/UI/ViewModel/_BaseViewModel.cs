/*
 * Tracks whether bound views may edit. Editable recomputes this from a rights check and an
 * optional toggle button, and raises change notifications for both IsReadOnly and IsEditable.
 * ReadonlyEditable is a shared instance that stays read-only. Update runs at construction, on each
 * toggle change and on any App.RIGHTS property change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using RALRAREX.Application.License;

namespace RALRAREX.Application.UI.ViewModel
{
    internal class Editable : IEditable, INotifyPropertyChanged
    {
        private bool mIsReadOnly;
        private readonly ToggleButton mEditButton;
        private readonly Func<Rights, bool> mHasRight;

        public Editable(ToggleButton editButton, Func<Rights, bool> hasRight)
        {
            mEditButton = editButton;
            mHasRight = hasRight;

            if (editButton != null)
            {
                editButton.Checked += delegate { Update(); };
                editButton.Unchecked += delegate { Update(); };
            }
            App.RIGHTS.PropertyChanged += delegate { Update(); };
            Update();
        }

        private void Update()
        {
            // Without a button, the right alone decides; a null IsChecked (indeterminate) counts
            // as unchecked.
            IsEditable = mHasRight.Invoke(App.RIGHTS) && (mEditButton == null || (mEditButton.IsChecked ?? false));

            if (mEditButton != null)
            {
                // Hidden rather than Collapsed keeps the button's layout space when the right is
                // missing.
                mEditButton.Visibility = mHasRight.Invoke(App.RIGHTS) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool IsReadOnly
        {
            get => mIsReadOnly;
            set
            {
                // Returning early means an unchanged value raises no notifications.
                if (mIsReadOnly == value) return;
                mIsReadOnly = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReadOnly)));
                // IsEditable is derived from the same field, so both names are raised together.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditable)));
            }
        }

        public bool IsEditable
        {
            get => !mIsReadOnly;
            set => IsReadOnly = !value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    internal class ReadonlyEditable : IEditable, INotifyPropertyChanged
    {
        public static readonly IEditable INSTANCE = new ReadonlyEditable();

        public bool IsReadOnly => true;

        public bool IsEditable => false;

        /// <summary>
        /// Never raised, since both values are constant.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

}
