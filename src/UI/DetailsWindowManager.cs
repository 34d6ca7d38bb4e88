/*
 * Keeps a toggle button, a parent window and a details window of type T, fetched from
 * App.WINDOW_MANAGER, in step. Clicking the button opens or closes the details window. Hiding the
 * parent closes the details window, and showing the parent reopens it if the button is checked.
 * When the details window's visibility changes for any other reason, the button's checked state is
 * updated to match. ApplyLayout and CaptureLayout copy the details window's layout and its open
 * state between that window and a layout object.
 */
using RALRAREX.Application.Configuration;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RALRAREX.Application.UI
{
    internal class DetailsWindowManager<T>
        where T : WindowBase, new()
    {
        #region Members

        private readonly ToggleButton mToggleButton;
        private readonly Window mParentWindow;
        private WindowLayoutState mPositionState;

        /// <summary>
        /// The two flags are true only while the parent visibility handler calls Close or Open.
        /// They stop DetailsWindow_IsVisibleChanged from copying that forced visibility onto the
        /// button.
        /// </summary>
        private bool parentClosing = false;
        private bool parentOpening = false;

        #endregion

        #region Constructor and Event Handling

        public DetailsWindowManager(ToggleButton toggleButton, Window parentWindow)
        {
            mToggleButton = toggleButton;
            mParentWindow = parentWindow;

            mToggleButton.Click += ToggleButton_Click;

            mParentWindow.IsVisibleChanged += MParentWindow_IsVisibleChanged;
            mParentWindow.Loaded += MParentWindow_Loaded;
        }

        private void MParentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The details window's visibility is tracked from the parent's Loaded event onward,
            // not from construction.
            App.WINDOW_MANAGER.Get<T>().IsVisibleChanged += DetailsWindow_IsVisibleChanged;
        }

        private void MParentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var details = App.WINDOW_MANAGER.Get<T>();

            if (!mParentWindow.IsVisible)
            {
                // The button is deliberately left checked here, so the details window can come
                // back when the parent is shown again.
                parentClosing = true;
                App.WINDOW_MANAGER.Close(details);
                parentClosing = false;
                return;
            }

            // A null IsChecked counts as unchecked, so the details window is reopened only for an
            // explicit true.
            if (mToggleButton.IsChecked ?? false)
            {
                parentOpening = true;
                App.WINDOW_MANAGER.Open(details);
                parentOpening = false;
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ShowDetailsWindow(mToggleButton.IsChecked ?? false);
        }

        #endregion

        #region Public Methods

        private void ShowDetailsWindow(bool show)
        {
            var details = App.WINDOW_MANAGER.Get<T>();
            // Nothing happens when the window is already in the requested state, for example show
            // = true while it is already visible.
            if (show != details.IsVisible)
            {
                if (show)
                {
                    App.WINDOW_MANAGER.Open(details);
                }
                else
                {
                    App.WINDOW_MANAGER.Close(details);
                }
            }
        }

        private void DetailsWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Parent-driven changes are ignored so the button keeps the user's choice; without
            // this, closing the parent would uncheck it.
            if (parentClosing || parentOpening)
            {
                return;
            }
           
            //User schließt Detailsfenster manuell
            mToggleButton.IsChecked = App.WINDOW_MANAGER.Get<T>().IsVisible;
        }

        public void ApplyLayout(IDetailsFensterLayout layout)
        {
            var details = App.WINDOW_MANAGER.Get<T>();

            // The details window is fetched before this check. With a null layout, nothing else
            // changes.
            if (layout == null)
            {
                return;
            }

            mPositionState = layout.DetailsWindow;
            if (mPositionState != null)
            {
                details.ApplyLayout(mPositionState);

                // Setting IsChecked does not raise Click, so this line only records the open
                // state. The window opens the next time the parent becomes visible while the
                // button is checked.
                mToggleButton.IsChecked = mPositionState.IsOpen;
            }
        }

        public void CaptureLayout(IDetailsFensterLayout layout)
        {
            if (layout == null)
            {
                return;
            }

            WindowLayoutState details = App.WINDOW_MANAGER.Get<T>().CaptureLayout();
            if (details != null)
            {
                // IsOpen comes from the button rather than from visibility, so a window hidden
                // along with its parent is still saved as open.
                details.IsOpen = mToggleButton.IsChecked ?? false;
            }

            // A null capture is stored as well, which clears any earlier layout state.
            layout.DetailsWindow = details;
        }

        public void Show()
        {
            // The window is opened directly because setting IsChecked does not raise Click.
            mToggleButton.IsChecked = true;
            ShowDetailsWindow(true);
        }

        #endregion
    }
}
