// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: start-up, the render window and its viewports. No render system is loaded,
// so no configuration is needed and the window handle handed in is not painted on.
using System.Collections.Generic;
using System.IO;

namespace Mogre
{
    public class NameValuePairList
    {
        /// <summary>
        /// Not kept: no render system reads the parameters.
        /// </summary>
        public string this[string key]
        {
            set { }
        }

        public NameValuePairList ReadOnlyInstance => this;
    }

    /// <summary>
    /// Holds no sections: the stand-in has no resources to locate.
    /// </summary>
    public class ConfigFile
    {
        public void Load(string filename, string separators, bool trimWhitespace)
        {
        }

        public SectionIterator GetSectionIterator() => new SectionIterator();

        public class SectionIterator
        {
            internal SectionIterator()
            {
            }

            public bool MoveNext() => false;

            public string CurrentKey => null;

            public IEnumerable<KeyValuePair<string, string>> Current => new KeyValuePair<string, string>[0];
        }
    }

    /// <summary>
    /// Writes the messages to the default log file, as OGRE does.
    /// </summary>
    public class LogManager
    {
        private string mDefaultLog;

        public void CreateLog(string name, bool defaultLog)
        {
            File.WriteAllText(name, "");
            if (defaultLog || mDefaultLog == null)
            {
                mDefaultLog = name;
            }
        }

        public void LogMessage(string message)
        {
            if (mDefaultLog != null)
            {
                File.AppendAllText(mDefaultLog, message + System.Environment.NewLine);
            }
        }
    }

    public class Root
    {
        public Root(string pluginFileName, string configFileName)
        {
        }

        public bool RestoreConfig() => true;

        public void ShowConfigDialog()
        {
        }

        public void Initialise(bool autoCreateWindow)
        {
        }

        public RenderWindow CreateRenderWindow(string name, uint width, uint height, bool fullScreen, NameValuePairList miscParams)
        {
            return new RenderWindow(width, height);
        }

        public SceneManager CreateSceneManager(SceneType typeMask, string instanceName) => new SceneManager();
    }

    public class RenderWindow
    {
        internal RenderWindow(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        internal uint Width { get; }
        internal uint Height { get; }

        public Viewport AddViewport(Camera cam) => new Viewport(this);

        public void Update(bool swapBuffers)
        {
        }

        /// <summary>
        /// OGRE reads the new size from the window handle; the stand-in keeps its size.
        /// </summary>
        public void WindowMovedOrResized()
        {
        }
    }

    public class Viewport
    {
        private readonly RenderWindow mWindow;
        private float mWidth = 1, mHeight = 1;

        internal Viewport(RenderWindow window)
        {
            mWindow = window;
        }

        public int ActualWidth => (int)(mWindow.Width * mWidth);
        public int ActualHeight => (int)(mWindow.Height * mHeight);

        public ColourValue BackgroundColour { get; set; }

        public void SetDimensions(float left, float top, float width, float height)
        {
            mWidth = width;
            mHeight = height;
        }
    }
}
