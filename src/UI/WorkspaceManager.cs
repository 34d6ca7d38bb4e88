using RALRAREX.Application.Configuration;
using System;
using System.Linq;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// The four workspaces "1" to "4": each keeps the layout and open state of the main menu's
    /// windows. Their details windows follow through their parents' own layouts.
    /// </summary>
    public class WorkspaceManager
    {
        private static readonly string[] NAMES = { "1", "2", "3", "4" };

        private readonly Workspace[] mWorkspaces;
        private readonly WindowManager mWindowManager;
        private readonly Type[] mWindowTypes;
        private Workspace mCurrent;

        public WorkspaceManager(Workspace[] stored, WindowManager windowManager, params Type[] windowTypes)
        {
            mWindowManager = windowManager;
            mWindowTypes = windowTypes;
            mWorkspaces = NAMES.Select(name => stored?.FirstOrDefault(w => w?.Name == name) ?? new Workspace { Name = name }).ToArray();
        }

        public Workspace[] GetWorkspaces()
        {
            CaptureCurrent();
            return mWorkspaces;
        }

        public void SwitchToWorkspace(string name)
        {
            CaptureCurrent();
            // Hidden first, so each details window follows its parent's reopening.
            foreach (var type in mWindowTypes)
                mWindowManager.Close(mWindowManager.Get(type));
            mCurrent = mWorkspaces.First(w => w.Name == name);

            foreach (var type in mWindowTypes)
            {
                var window = mWindowManager.Get(type);
                var layout = FindLayout(mCurrent, window.WindowName);
                if (layout != null)
                    window.ApplyLayout(layout);

                if (layout != null && layout.IsOpen)
                    mWindowManager.Open(window);
                else
                    mWindowManager.Close(window);
            }
        }

        private void CaptureCurrent()
        {
            if (mCurrent == null)
                return;

            mCurrent.Items = mWindowTypes.Select(type => mWindowManager.Get(type)).Select(window => new WorkspaceItem
            {
                Name = window.WindowName,
                // a window never shown has no layout to capture: it keeps the one it was given
                WindowLayout = double.IsInfinity(window.RestoreBounds.Left) ? FindLayout(mCurrent, window.WindowName) : window.CaptureLayout()
            }).ToArray();
        }

        private static WindowLayoutState FindLayout(Workspace workspace, string windowName)
        {
            return workspace.Items?.FirstOrDefault(i => i?.Name == windowName)?.WindowLayout;
        }
    }
}
