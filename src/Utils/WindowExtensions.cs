using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace RALRAREX.Application.Utils
{
    /**
     * Hilfsfunktionen für die Fenster der App.
     * Alle Fenster, die der App gehören haben den gleichen Owner (Hauptfenster)
     * und denselben z-Index, sodass immer beim Sprung zwischen Windows (z.B. Alt+Tab)
     * die App mit allen Fenstern als Einheit behandelt wird.
     *
     * Dies resultiert allerdings in einer falschen Z-Reihenfolge der Form (Hauptfenster und Kind 1 im Vordergrund, dann andere Programme) Kind 2 im Hintergrund.
     * Diese falsche Reihenfolge korrigiert BringToFront, indem es den z-Index der App-Fenster prüft und ggf. korrigiert.
     */
    internal static class WindowExtensions
    {
        #region File Interop

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern int GetWindowTextLength(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern int GetWindowText(IntPtr hwnd, System.Text.StringBuilder lpString, int cch);

        #endregion

        private const Int32 GWL_STYLE = (-16);
        private const Int32 WS_MAXIMIZEBOX = 0x10000;
        private const Int32 WS_MINIMIZEBOX = 0x20000;

        internal static void HideMinimizeButton(this Window window)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            // Reads the current style and clears only the minimize bit, keeping every other style
            // flag unchanged.
            int currentStyle = GetWindowLong(helper.Handle, GWL_STYLE);
            SetWindowLong(helper.Handle, GWL_STYLE, currentStyle & ~WS_MINIMIZEBOX);
        }

        private const Int32 SW_SHOWNOACTIVATE = 4;
        private const Int32 HWND_TOPMOST = -1;
        private const Int32 HWND_TOP = 0;
        private const UInt32 SWP_NOACTIVATE = 0x0010;
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;

        internal static string GetCaptionOfWindow(IntPtr hwnd)
        {
            try
            {
                int length = GetWindowTextLength(hwnd);
                // The capacity leaves room beyond the reported length, which can change between
                // the two calls, and for the terminating null.
                var title = new System.Text.StringBuilder("", length + 5);
                GetWindowText(hwnd, title, length + 2);
                return title.ToString();
            }
            catch (Exception error)
            {
                // Returns the exception text as the caption rather than throwing, so callers
                // always get a string.
                return error.Message;
            }
        }

        /**
         * Bringt die gegebenen Fenster in den Vordergrund.
         * 
         * Dies macht Windows auch leider als Einheit, d.h. dazwischenliegende andere Anwendungsfenster
         * werden nach hintenverschoben.
         * 
         * Dieses Verhalten muss korrigiert werden, indem das oberste Fenster der App (jump target)
         * auf die Position der anderen App-Fenster zurückverschoben wird.
         */
        internal static void BringToFront(params Window[] windows)
        {
            // Handles are taken once up front so the callback can compare each enumerated window
            // against them by index.
            var handles = Array.ConvertAll(windows, w => new WindowInteropHelper(w).Handle);

            bool first = true;
            int index = 0;
            IntPtr jumpTarget = IntPtr.Zero;
            int jumpTargetIndex = 0;
            int numRemaining = windows.Length;
            int nonRalrarexWindowsInBetween = 0;

            // EnumWindows walks top-level windows from the top of the z-order down, so index
            // counts positions from the front and the first of our handles found is the app window
            // currently in front.
            EnumWindows((wnd, param) => {
                var ourIndex = Array.IndexOf(handles, wnd);
                if (ourIndex >= 0) //wir haben was gefunden
                {
                    if (first) //wenn dies das erste ist, müssen wir nix tun
                    {
                        App.LOG.DebugFormat("Found window {0} at z-index {1}", windows[ourIndex].Title, index);
                    }
                    else if (jumpTarget != IntPtr.Zero && nonRalrarexWindowsInBetween > 0) //im anderen Fall müssen wir noch den Z-Index einstellen
                    {
                        App.LOG.DebugFormat("Moving window {0} from z-index {1} to z-index {2}.", windows[ourIndex].Title, index, jumpTargetIndex);

                        //Wir setzen das Fenster, vor den Jumptarget, was schon von uns behandelt wurde
                        SetWindowPos(wnd, jumpTarget.ToInt32(), 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE);
                    }

                    // Every app window found becomes the anchor for the next one, so the group is
                    // rebuilt in its existing relative order, each window under its predecessor.
                    jumpTarget = wnd;
                    jumpTargetIndex = index;
                    first = false;

                    // Returning false stops the enumeration once every requested handle has been
                    // seen; a handle that is never found (for example a window that has no handle
                    // yet) lets the walk run to the end.
                    if (--numRemaining == 0)
                    {
                        return false; //Nachdem wir alle gefunden haben, können wir aus der Enumeration aussteigen.
                    }
                }
                else if (!first)
                {
                    ++nonRalrarexWindowsInBetween;
                }

                ++index;
                return true; //alles andere interessiert uns nicht.
            }, IntPtr.Zero);
        }
    }
}
