using Mogre;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Color = RALRAREX.Application.Model.Primitives.Color;
using Vector = RALRAREX.Application.Model.Primitives.Vector;
using BoxVolume = RALRAREX.Application.Model.Primitives.BoxVolume;
using OgreColor = Mogre.ColourValue;
using Math = System.Math;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// Embeds an OGRE render window in a WinForms panel and builds the scene objects shown in it.
    /// After Dispose, the mouse, paint and view methods do nothing, and the factory methods that
    /// check mDisposed throw ObjectDisposedException.
    /// </summary>
    internal class Renderer : IDisposable, IRenderObjectBuilder
    {
        public Panel WindowsFormsPanel { get; }

        private readonly RenderWindow mWindow;
        private readonly Root mRoot;
        private Camera mCamera;
        private SceneNode mCameraNode;
        private Viewport mViewport;
        private LogManager mLogManager;
        private readonly SceneManager mSceneManager;

        private readonly SceneNode mRootSceneNode;

        /// <summary>
        /// Set while a redraw is pending. TriggerRedraw uses it to post at most one Redraw at a
        /// time.
        /// </summary>
        private bool mRedrawNeeded;
        private bool mDisposed;

        private void Log(string message)
        {
            mLogManager?.LogMessage(message);
        }

        public Renderer(Panel windowsFormsPanel, string logsDir)
        {
            WindowsFormsPanel = windowsFormsPanel;
            WorldBoundingBox = new BoxVolume();

            // Runs before the Root is created, so the log manager already exists when OGRE starts
            // writing its log.
            SetupLogging(logsDir);

            mRoot = new Root(Path.Combine("..", "etc", "plugins.cfg"), Path.Combine("..", "etc", "config.cfg"));
            // Resource locations are registered and initialised before the render system is
            // initialised.
            SetupResources();

            InitializeRoot();

            {
                NameValuePairList parameters = new NameValuePairList();
                // Passing the panel handle makes OGRE render into the panel instead of opening its
                // own window. The 800x600 size is replaced by the panel size on the first Resize.
                parameters["externalWindowHandle"] = windowsFormsPanel.Handle.ToString();
                mWindow = mRoot.CreateRenderWindow(Guid.NewGuid().ToString(), 800, 600, false, parameters.ReadOnlyInstance);
            }

            mSceneManager = mRoot.CreateSceneManager(SceneType.ST_GENERIC, "default");

            // All application nodes hang under this node, not directly under the scene manager
            // root.
            mRootSceneNode = mSceneManager.CreateSceneNode("rootnode");
            mSceneManager.RootSceneNode.AddChild(mRootSceneNode);

            SetupCameraAndViewport();

            windowsFormsPanel.Resize += WindowsFormsPanel_Resize;
            windowsFormsPanel.Paint += WindowsFormsPanel_Paint;
            windowsFormsPanel.MouseMove += WindowsFormsPanel_MouseMove;
            windowsFormsPanel.MouseWheel += WindowsFormsPanel_MouseWheel;
        }

        public SceneManager SceneManager
        {
            get
            {
                return mSceneManager;
            }
        }

        /// <summary>
        /// x and y are panel pixels. They are divided by the viewport size to give the 0..1 range
        /// the camera ray expects. Results come nearest first. The camera and the light have
        /// QueryFlags 0, so they never match any mask. Entities created without a user object yield
        /// null entries.
        /// </summary>
        public IEnumerable<object> ScreenPick(int x, int y, uint queryMask)
        {
            Ray r = mCamera.GetCameraToViewportRay(
                (float)x / (float)mViewport.ActualWidth, 
                (float)y / (float)mViewport.ActualHeight);
            
            RaySceneQuery rayQuery = mSceneManager.CreateRayQuery(r);
            rayQuery.QueryMask = queryMask;
            rayQuery.SetSortByDistance(true);

            RaySceneQueryResult queryResult = rayQuery.Execute();

            // The results belong to the query, so they are copied before it is destroyed.
            try
            {
                if (queryResult.Count == 0)
                {
                    return Enumerable.Empty<object>();
                }
                else
                {
                    return queryResult.Select(e => e.movable.UserObject).ToList();
                }
            }
            finally
            {
                mSceneManager.DestroyQuery(rayQuery);
            }
        }

        /// <summary>
        /// Only the orthographic mode zooms with the wheel. One notch (Delta 120) shrinks the ortho
        /// width by 8 units, and the width never drops below 1.
        /// </summary>
        private void WindowsFormsPanel_MouseWheel(object sender, MouseEventArgs e)
        {
            if (mDisposed) return;

            // Hineinzoomen im Orthographischem Modus
            if (mCamera.ProjectionType == ProjectionType.PT_ORTHOGRAPHIC)
            {
                // Zoomschritte nach oben oder unten gehen
                mCamera.OrthoWindowWidth += -e.Delta / 15.0f;

                // Camerawindow darf nicht negativ oder 0 werden
                if (mCamera.OrthoWindowWidth < 1.0) mCamera.OrthoWindowWidth = 1.0f;
            }

            // Aktualisierung
            TriggerRedraw();
        }

        public BoxVolume WorldBoundingBox { get; private set; }

        public void UpdateWorldBoundingBox(Vector min, Vector max)
        {
            WorldBoundingBox.Min = min;
            WorldBoundingBox.Max = max;
            OnWorldBoundingBoxChanged();
        }

        #region Kamerasteuerung

        // Kamera über Windows-Event moven
        private MouseEventArgs mLastMouseMoveEvent;

        // Camera-Winkel
        private double mRoll, mPitch;

        #endregion

        #region Events

        public event Action<BoxVolume> WorldBoundingBoxChanged;

        #endregion

        /// <summary>
        /// The first move only records the event, because deltas are always taken against the
        /// previous event. The event is recorded whether or not a button is held.
        /// </summary>
        private void WindowsFormsPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (mDisposed)
            {
                return;
            }

            if (mLastMouseMoveEvent != null)
            {
                // Verschiebung berechnen
                SceneNode n = mCameraNode;
                float fRotModifier = 1; // Rotation-Modifikator
                float fTransModifier = 1; // Translation-Modifikator

                float dx = e.X - mLastMouseMoveEvent.X;
                float dy = e.Y - mLastMouseMoveEvent.Y;

                // The camera sits at positive z on its node, so this value is negative. The
                // perspective moves below therefore scale with the camera distance. Example: dx 10
                // px, z 50, panel width 500 gives a world move of -1.
                float fCameraDistanceZ = -mCamera.Position.z;

                float fWorldMoveX = dx * fCameraDistanceZ * 1.0F /
                                    Convert.ToSingle(WindowsFormsPanel.Size.Width);

                float fWorldMoveY = dy * fCameraDistanceZ * 1.0F /
                                    Convert.ToSingle(WindowsFormsPanel.Size.Height);

                if (e.Button == MouseButtons.Left)
                {
                    if (mCamera.ProjectionType == ProjectionType.PT_ORTHOGRAPHIC)
                    {
                        // Im Orthogonalen wird Kamera um den Mittelpunkt rotiert
                        mRoll -= dx * 6.0 / WindowsFormsPanel.Width;
                        // One full panel width of drag turns the view by 6 radians. The modulo
                        // keeps both angles within (-2π, 2π).
                        mPitch -= dy * 6.0 / WindowsFormsPanel.Height;
                        mRoll %= 2 * Math.PI;
                        mPitch %= 2 * Math.PI;
                    }
                    else
                    {
                        // Im Perspektivischen wird wie im 3D Max's oder Blender's rotiert. Praktischer als im orth. Modus :-)
                        mRoll += fWorldMoveX * fRotModifier / 10;

                        // In perspective mode the rotation speed scales with the camera distance,
                        // through fWorldMoveX and fWorldMoveY.
                        mPitch += fWorldMoveY * fRotModifier / 10;

                        mRoll %= 2 * Math.PI;
                        mPitch %= 2 * Math.PI;
                    }
                    UpdateCameraDirection();
                }

                if (e.Button == MouseButtons.Middle)
                {
                    if (mCamera.ProjectionType == ProjectionType.PT_ORTHOGRAPHIC)
                    {
                        // Verschieben im Orthogonalen: Bildschirmgröße / Pixelgröße ^= Objektgröße / x
                        n.Translate(
                            -dx * mCamera.OrthoWindowWidth / WindowsFormsPanel.Width,
                            dy * mCamera.OrthoWindowHeight / WindowsFormsPanel.Height,
                            0,
                            Node.TransformSpace.TS_LOCAL);
                    }
                    else
                    {
                        // The translation is in the camera node's local space, so panning follows
                        // the current rotation. In orthographic mode pixels are converted by ortho
                        // width per panel width. Example: width 200 and panel 800 px turn a 40 px
                        // drag into 10 units.
                        n.Translate(
                            fWorldMoveX * fTransModifier,
                            -fWorldMoveY * fTransModifier,
                            0.0F,
                            Node.TransformSpace.TS_LOCAL);
                    }
                }

                if (e.Button == MouseButtons.Right)
                {
                    if (mCamera.ProjectionType == ProjectionType.PT_ORTHOGRAPHIC)
                    {
                        // Verzerren im Orthogonalen: Camerawindow-Größe vergrößern
                        mCamera.OrthoWindowWidth += (dx - dy) / 2;

                        // Camerawindow darf nicht negativ oder 0 werden
                        if (mCamera.OrthoWindowWidth < 1.0) mCamera.OrthoWindowWidth = 1.0f;
                    }
                    else
                    {
                        // Hineinzoomen im Perspektivischem Modus
                        Vector3 v3 = mCamera.Position;
                        // Dragging right or up moves the camera along its local z toward or away
                        // from the node it orbits.
                        v3.z = mCamera.Position.z + (-fWorldMoveX + fWorldMoveY) * fTransModifier;
                        mCamera.Position = v3;
                    }
                }

                // Aktualisierung
                TriggerRedraw();
            }

            mLastMouseMoveEvent = e;
        }

        /// <summary>
        /// Attaches the node under the application root and wraps it. The returned object owns
        /// removal and visibility of that node.
        /// </summary>
        public IRenderObject Add(SceneNode node, Action<Color, double> colorSetter = null)
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException("Renderer");
            }

            mRootSceneNode.AddChild(node);

            TriggerRedraw();

            return new RenderObject(this, node, colorSetter);
        }

        #region Protected Methods

        protected void OnWorldBoundingBoxChanged()
        {
            WorldBoundingBoxChanged?.Invoke(WorldBoundingBox);
        }

        #endregion

        #region Window Events

        /// <summary>
        /// The paint handler forces a redraw even when no redraw is pending, so OGRE repaints
        /// whenever WinForms paints the panel.
        /// </summary>
        private void WindowsFormsPanel_Paint(object sender, PaintEventArgs e)
        {
            mRedrawNeeded = true;

            Redraw();
        }

        private void WindowsFormsPanel_Resize(object sender, EventArgs e)
        {
            mWindow.WindowMovedOrResized();

            // Keeps the projection matching the panel shape after OGRE adopts the new window size.
            mCamera.AspectRatio = (float)mViewport.ActualWidth / (float)mViewport.ActualHeight;

            TriggerRedraw();
        }

        /// <summary>
        /// Repeated calls before the posted Redraw runs post nothing more. BeginInvoke defers the
        /// render to the UI message loop, outside the current handler.
        /// </summary>
        public void TriggerRedraw()
        {
            if (mDisposed)
            {
                return;
            }

            if (!mRedrawNeeded)
            {
                mRedrawNeeded = true;

                // "Die einfachste Möglichkeit, in der der OGRE dokumentiert ist, ein Fenster zu malen, ist folgende:
                // myWindow.Activated = true;
                // Root.Instance.RenderOneFrame();
                //
                // Jedoch ist anzumerken, dass die .Net-Environment normalerweise für das Zeichnen von Controls verantwortlich ist. Das bedeutet, dass:
                // Unmittelbar nach der Paint-Routine durch die .NET-Environment der Event PaintWindows aufgerufen wird. Wird in dieser Methode
                // das Ogre-Fenster aktualisiert, so befinden sich beide Größen im richten Verhältnis.
                //
                // Wird jedoch im WinForms-Formular die Paint-Routine überladen, so entsteht eine Endlosschleife, da beim
                // nochmaligen Neuzeichnen erneut neu gezeichnet wird.

                // http://www.ogre3d.org/phpBB2/viewtopic.php?t=48156
                WindowsFormsPanel.BeginInvoke(new Action(Redraw));
            }
        }

        private void Redraw()
        {
            if (mRedrawNeeded && !mDisposed)
            {
                // When this returns early the flag stays set. TriggerRedraw then posts nothing
                // further, and only the Paint handler calls Redraw again.
                if (WindowsFormsPanel.IsDisposed || WindowsFormsPanel.Parent == null)
                {
                    return;
                }

                // "Die einfachste Möglichkeit, in der der OGRE dokumentiert ist, ein Fenster zu malen, ist folgende:
                // myWindow.Activated = true;
                // Root.Instance.RenderOneFrame();
                //
                // Jedoch ist anzumerken, dass die .Net-Environment normalerweise für das Zeichnen von Controls verantwortlich ist. Das bedeutet, dass:
                // Unmittelbar nach der Paint-Routine durch die .NET-Environment der Event PaintWindows aufgerufen wird. Wird in dieser Methode
                // das Ogre-Fenster aktualisiert, so befinden sich beide Größen im richten Verhältnis.
                //
                // Wird jedoch im WinForms-Formular die Paint-Routine überladen, so entsteht eine Endlosschleife, da beim
                // nochmaligen Neuzeichnen erneut neu gezeichnet wird.

                mWindow.Update(true);

                // Cleared only after a successful update, so the next TriggerRedraw can post
                // again.
                mRedrawNeeded = false;
            }
        }

        #endregion

        #region Initialisations

        private void SetupLogging(string logsDir)
        {
            // With no log directory, no log manager is created and Log does nothing.
            if (string.IsNullOrEmpty(logsDir))
            {
                return;
            }

            mLogManager = new LogManager();

            if (!Directory.Exists(logsDir))
            {
                Directory.CreateDirectory(logsDir);
            }

            mLogManager.CreateLog(Path.Combine(logsDir, "ogre.log"), true);
            mLogManager.LogMessage("--------------------- WORKING DIRECTORY ---------------------");
            foreach (FileInfo fi in new DirectoryInfo(Directory.GetCurrentDirectory()).GetFiles())
            {
                mLogManager.LogMessage(fi.FullName);
            }
            mLogManager.LogMessage("--------------------- ENDE WORKING DIRECTORY ---------------------");
        }

        private void SetupResources()
        {
            // Load resource paths from config file
            ConfigFile cf = new ConfigFile();
            // Go through all sections & settings in the file
            string secName = null, typeName = null, archName = null;

            // Settings are read with ':' or '=' as separators. Each section name becomes the
            // resource group of its entries.
            cf.Load(Path.Combine("..", "etc", "resources.cfg"), ":=", true);

            var seci = cf.GetSectionIterator();
            Log("--------------------- OGRE RESOURCE CONFIG ---------------------");
            while (seci.MoveNext())
            {
                secName = seci.CurrentKey;
                foreach (KeyValuePair<string, string> keyValue in seci.Current)
                {
                    typeName = keyValue.Key;
                    archName = keyValue.Value;
                    Log(secName + "." + typeName + " = " + archName);
                    ResourceGroupManager.Singleton.AddResourceLocation(archName, typeName, secName);
                }
            }
            Log("--------------------- ENDE OGRE RESOURCE CONFIG ---------------------");

            ResourceGroupManager.Singleton.InitialiseAllResourceGroups();
        }

        private void InitializeRoot()
        {
            // The config dialog appears only when no saved render system configuration can be
            // restored. false means no automatic window; the window is created on the panel
            // afterwards.
            if (!mRoot.RestoreConfig())
            {
                mRoot.ShowConfigDialog();
            }

            mRoot.Initialise(false);
        }

        private void SetupCameraAndViewport()
        {
            mCameraNode = mSceneManager.CreateSceneNode("MainCameraNode");

            // Camera Parameter
            mCamera = mSceneManager.CreateCamera("MainCamera");
            // Query flags 0 keep the camera and the light out of every ScreenPick result.
            mCamera.QueryFlags = 0;
            // Orthogonaler Startmodus
            mCamera.ProjectionType = ProjectionType.PT_ORTHOGRAPHIC;
            // Position setzen
            mCamera.Position = new Vector3(0, 0, 50.0f);
            // The light is attached to the camera node, so it rotates with the view and always
            // shines along the viewing direction.
            mCamera.LookAt(new Vector3(0, 0, -1.0f));
            // Objekte zw. 1 und 100000 geben ogre soon ne Vorgabe für die Depth Buffer Precision wie weit er wann was abschneiden und drauf verzichten soll z.B. 
            mCamera.NearClipDistance = 1f;
            mCamera.FarClipDistance = 100000f;
            // Camera am CameraNode anhängen
            mCameraNode.AttachObject(mCamera);

            // Licht an der Kameraposition - Umgebungslicht hat immer den gleichen Auftreffwinkel, damit die ungetextete Vorderseite auch noch auffällt. 
            mSceneManager.AmbientLight = new ColourValue(1.0f, 1.0f, 1.0f);
            // möglichkeit aus Orientierung am Objekt konstant von einer Seite zu leuchten
            Light ml = mSceneManager.CreateLight("MainCameraLight");
            ml.QueryFlags = 0;
            ml.Type = Light.LightTypes.LT_DIRECTIONAL;
            ml.DiffuseColour = new ColourValue(1.0f, 1.0f, 1.0f);
            ml.SpecularColour = new ColourValue(1.0f, 1.0f, 1.0f);
            // Position egal bei Richtungslicht, nur direction wichtig
            ml.Position = new Vector3(0, 0, 0);
            ml.SetDirection(0, 0, -1f);
            mCameraNode.AttachObject(ml);

            // Kamera fährt am Ursprung mit
            mCameraNode.Position = new Vector3(0, 0, 0);

            // The camera node is a child of the application root, and rotation and panning act on
            // this node. The camera itself only moves along local z.
            mRootSceneNode.AddChild(mCameraNode);

            // Setting up the view
            mViewport = mWindow.AddViewport(mCamera);
            // Background
            mViewport.SetDimensions(0, 0, 1, 1);
            mViewport.BackgroundColour = BACKGROUND_COLOR;
            // Aspekt
            mCamera.AspectRatio = (float)mViewport.ActualWidth / (float)mViewport.ActualHeight;
        }

        /// <summary>
        /// This only sets the flag. Event handlers and factory methods check the flag afterwards.
        /// </summary>
        public void Dispose()
        {
            if (mDisposed)
            {
                return;
            }

            mDisposed = true;
        }

        private static Mogre.Vector3 ToMogre(Vector vector)
        {
            return new Mogre.Vector3(
                (float)vector.X,
                (float)vector.Y,
                (float)vector.Z);
        }
        #endregion

        #region Views

        private static readonly ColourValue BACKGROUND_COLOR = new ColourValue(1.0f, 1.0f, 1.0f);

        // auf Punkte the Rahmens ruhen
        public void ResetCamera()
        {
            if (mDisposed)
            {
                return;
            }

            ///////////////////////
            // Position an den Mittelpunkt verschieben
            ///////////////////////

            // In den SceneNode wird reingezoomt, daher muss der SceneNode in der t Mitten des Profils sein
            mCameraNode.Position = ToMogre(WorldBoundingBox.Center);

            ///////////////////////
            // Blickrichtung nach vorne orientieren
            ///////////////////////

            SetCameraDirection(0, 0);


            ///////////////////////
            // Kamerazoom in bestimmte Entfernung setzen
            ///////////////////////

            if (mCamera.ProjectionType == ProjectionType.PT_PERSPECTIVE)
            {
                // Perspective framing uses the bounding box size. Orthographic mode uses a fixed
                // distance of 1000, since distance does not change its scale.
                double dist = GetCameraDistance(
                    mCamera.FOVy,
                    mCamera.AspectRatio,
                    WorldBoundingBox.Size);

                SetCameraDistance(dist);
            }
            else
            {
                SetCameraDistance(1000);
            }

            // Setting the ortho width also derives the height from the aspect ratio. The height is
            // raised if the box is taller, and the final width gets 10% margin. Example: box width
            // 100 gives width 110.
            mCamera.OrthoWindowWidth = (float)WorldBoundingBox.Size.X;
            if (mCamera.OrthoWindowHeight < WorldBoundingBox.Size.Y)
            {
                mCamera.OrthoWindowHeight = (float)WorldBoundingBox.Size.Y;
            }
            mCamera.OrthoWindowWidth *= 1.1f;
        }


        #region Kamera

        // perspektivischer Camera-Lookup. entweder orthograhisch oder perspektivisch.
        public void CameraOrthographic(bool enabled)
        {
            if (mDisposed)
            {
                return;
            }

            // Switching the mode resets the camera, because the distance and zoom of one mode do
            // not fit the other.
            ProjectionType c = ProjectionType.PT_ORTHOGRAPHIC;
            if (enabled)
            {
                c = ProjectionType.PT_ORTHOGRAPHIC;
            }
            else
            {
                c = ProjectionType.PT_PERSPECTIVE;
            }

            if (mCamera.ProjectionType != c)
            {
                mCamera.ProjectionType = c;
                ResetCamera();
                TriggerRedraw();
            }
        }

        // Auf einen vorgegebenen Abstand die Kamera setzen
        private void SetCameraDistance(double dist)
        {
            // hinter das Objekt mit W-Wert dist setzen, bei x + y=0. Objekt ist im Ursprung
            mCamera.Position = new Vector3(0f, 0, (float)dist);
        }

        /// <summary>
        /// Fits width and height of the box into the field of view with 50% margin, then adds the
        /// box depth. Example: fovY 0.5 rad, aspect 1, size (10, 10, 2): 10 / tan 0.5 ≈ 18.3; ×1.5
        /// + 2 ≈ 29.5.
        /// </summary>
        private double GetCameraDistance(Radian fovY, double aspectRatio, Vector size)
        {
            Mogre.Vector3 s = ToMogre(size);

            // Theta von 45°, dann für Breite: tan(theta)= error / adjacent
            double theta = fovY.ValueRadians * aspectRatio;
            double dist1 = s[0] / Math.Tan(theta);
            double theta2 = fovY.ValueRadians;
            double dist2 = s[1] / Math.Tan(theta2);

            return Math.Max(dist1, dist2) * 1.5 + s[2];
        }

        // Deklaration der Kamera
        private void SetCameraDirection(float roll, float pitch)
        {
            mRoll = roll;
            mPitch = pitch;
            UpdateCameraDirection();
        }

        /// <summary>
        /// Snaps to the nearest multiple of π/2 when within 0.08 rad. Example: 1.52 becomes π/2 ≈
        /// 1.5708; 1.40 stays 1.40.
        /// </summary>
        private double SnapAngle(double angle)
        {
            double step = Math.PI / 2;
            double result = Math.Round(angle / step) * step;
            if (Math.Abs(angle - result) < 0.08)
            {
                return result;
            }
            else
            {
                return angle;
            }
        }

        // Camerarichtungs-Lookup
        private void UpdateCameraDirection()
        {
            // The orientation is rebuilt from the stored angles every time, so the applied angles
            // do not accumulate. Roll comes before pitch. Snapping happens only in orthographic
            // mode, and mRoll and mPitch keep their unsnapped values.
            SceneNode n = mCameraNode;
            // Immer im Ursprung starten und nur in W-Richtung schauen
            n.ResetOrientation();
            double roll = mRoll;
            double pitch = mPitch;

            if (mCamera.ProjectionType == ProjectionType.PT_ORTHOGRAPHIC)
            {
                roll = SnapAngle(roll);
                pitch = SnapAngle(pitch);
            }

            n.Roll(new Radian((float)roll));
            n.Pitch(new Radian((float)pitch));
        }

        #endregion

        #endregion

        #region Scene Manager

        public SceneNode CreateSceneNode()
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException("Renderer");
            }

            // Node and entity names come from GUIDs, because OGRE needs unique names within a
            // scene manager.
            return mSceneManager.CreateSceneNode(System.Guid.NewGuid().ToString());
        }

        public Entity CreateEntity(string meshName)
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException("Renderer");
            }

            return mSceneManager.CreateEntity(System.Guid.NewGuid().ToString(), meshName);
        }

        /// <summary>
        /// Erstellt einen Würfel
        /// </summary>
        /// <param name="dX">Die Länge des Würfels in X-Richtung</param>
        /// <param name="dY">Die Länge des Würfels in Y-Richtung</param>
        /// <param name="dZ">Die Länge des Würfels in Z-Richtung</param>
        /// <param name="userObject">das UserObject, welches an den Würfel angehängt wird. Anhand dieses
        /// Objektes kann die Zeichnung dem ursprünglichen Objekt wieder zugeordnet und wieder entfernt werden.</param>
        /// <returns>Der Würfel als SceneNode</returns>
        public SceneNode CreateCube(float dX, float dY, float dZ, Material material, object userObject = null, uint queryFlags = 0)
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException("Renderer");
            }

            // The OGRE prefab cube is 100 units wide and centred on its origin. Scaling by d/100
            // gives the requested size, and offsetting by half moves one corner to the node
            // origin. The bounding radius is set to the cube's half-diagonal, sqrt(3·100²) ≈
            // 173.2.
            Entity en = mSceneManager.CreateEntity(SceneManager.PrefabType.PT_CUBE);
            en.SetMaterial(new MaterialPtr(material));
            en.QueryFlags = queryFlags;
            en.UserObject = userObject;

            ((Mesh)en.GetMesh())._setBoundingSphereRadius((float)Math.Sqrt(3 * Math.Pow(100, 2)));

            SceneNode node = CreateSceneNode();
            node.SetPosition(dX / 2, dY / 2, dZ / 2);
            node.SetScale(dX / 100, dY / 100, dZ / 100);

            node.AttachObject(en);

            node._updateBounds();

            return node;
        }


        // Eine Kugel erzeugen mit gewünschtem Material, Durchmesser d und userObject
        public SceneNode CreateSphere(float d, Material material, object userObject = null)
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException("Renderer");
            }

            // Entity mit gewünschte Materialoberfläche erzeugen
            Entity en = mSceneManager.CreateEntity(SceneManager.PrefabType.PT_SPHERE);
            en.SetMaterial(new MaterialPtr(material));
            en.UserObject = userObject;

            // SceneNode erstellen
            SceneNode node = CreateSceneNode();
            // The prefab sphere is 100 units in diameter, so scaling by d/100 gives diameter d.
            // The sphere stays centred on the node, and its entity keeps default query flags.
            node.SetScale(d / 100, d / 100, d / 100);

            node.AttachObject(en);

            node._updateBounds();

            return node;
        }
        #endregion

        public Material CreateMaterial()
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException("Renderer");
            }

            return (MaterialPtr)MaterialManager.Singleton.Create(Guid.NewGuid().ToString(), ResourceGroupManager.DEFAULT_RESOURCE_GROUP_NAME);
        }

        // Erstellen der Kantenlinien ohne Beachtung der Kameraausrichtung im dunkleren Bereich.
        public ManualObject CreateAxisAlignedLineBox(Vector topleft, Vector bottomright, Color color)
        {
            ManualObject o = mSceneManager.CreateManualObject();
            var mat = CreateMaterial();
            Pass p = mat.GetTechnique(Convert.ToUInt16(0)).GetPass(Convert.ToUInt16(0));
            mat.SetAmbient(0, 0, 0);
            // Aussehen der Kanten bestimmen, udn der Dunkelheit
            mat.SetLightingEnabled(true);
            mat.SetDepthWriteEnabled(false);
            mat.SetDiffuse(0, 0, 0, color.A);
            mat.SetSceneBlending(SceneBlendFactor.SBF_SOURCE_ALPHA, SceneBlendFactor.SBF_ONE_MINUS_SOURCE_ALPHA);
            mat.SetSelfIllumination(new ColourValue(
                color.R,
                color.G,
                color.B,
                color.A));

            o.EstimateVertexCount(8);
            // Punkte zu Linien verbinden
            o.Begin(mat.Name, Mogre.RenderOperation.OperationTypes.OT_LINE_LIST);
            // Punkte schaffen.
            // Der Würfel ist somit zwischen Punkt 0 (topleft) und Punkt 7 (bottomright)
            o.Position((float)topleft.X, (float)topleft.Y, (float)topleft.Z);
            o.Position((float)topleft.X, (float)topleft.Y, (float)bottomright.Z);
            o.Position((float)topleft.X, (float)bottomright.Y, (float)topleft.Z);
            o.Position((float)topleft.X, (float)bottomright.Y, (float)bottomright.Z);
            o.Position((float)bottomright.X, (float)topleft.Y, (float)topleft.Z);
            o.Position((float)bottomright.X, (float)topleft.Y, (float)bottomright.Z);
            o.Position((float)bottomright.X, (float)bottomright.Y, (float)topleft.Z);
            o.Position((float)bottomright.X, (float)bottomright.Y, (float)bottomright.Z);
            // Die Verbindungen herstellen
            o.Index(0); o.Index(1);
            o.Index(0); o.Index(4);
            o.Index(0); o.Index(2);
            o.Index(3); o.Index(7);
            o.Index(3); o.Index(1);
            o.Index(3); o.Index(2);
            o.Index(6); o.Index(7);
            o.Index(6); o.Index(2);
            o.Index(6); o.Index(4);
            o.Index(5); o.Index(7);
            o.Index(5); o.Index(4);
            o.Index(5); o.Index(1);

            o.End();
            return o;
        }

        // Punkt im Fenster auf 3D Objekt malen
        public System.Windows.Point GetPointOnWindow(Vector iPoint)
        {
            Mogre.Vector3 P = ToMogre(iPoint);
            // Projects the point to normalized device coordinates (-1..1) and maps them to 0..1 of
            // the viewport size, rounding to whole pixels.
            var Q = mCamera.ProjectionMatrix * mCamera.GetViewMatrix(false) * P;
            double X = Q.x / 2 + 0.5f;
            // Screen rows grow downward, normalized y upward.
            double Y = (0.5f - Q.y / 2);
            // den Vektor auf den Bildschirm mappen
            return new System.Windows.Point((int)((double)mViewport.ActualWidth * X + .5), (int)((double)mViewport.ActualHeight * Y + .5));
        }

        public ManualObject CreateCylinder(double height, double thickness, Mogre.Material material)
        {
            ManualObject o = mSceneManager.CreateManualObject();

            Pass p = material.GetTechnique(Convert.ToUInt16(0)).GetPass(Convert.ToUInt16(0));
            o.EstimateVertexCount(100);
            o.Begin(material.Name, Mogre.RenderOperation.OperationTypes.OT_TRIANGLE_LIST);

            uint vertIndex = 0;
            // 25 segments with 4 vertices each give exactly the 100 vertices estimated. Only the
            // side wall is built, without caps, around the local z axis from 0 to height.
            double inc = 1d / 25d * 2 * Math.PI;
            for (int i = 0; i < 25; ++i)
            {
                double angle = inc * i;
                float x = (float)(Math.Cos(angle) * thickness);
                float y = (float)(Math.Sin(angle) * thickness);
                o.Position(x, y, 0);
                o.Position(x, y, (float)height);

                angle = inc * (i + 1);
                x = (float)(Math.Cos(angle) * thickness);
                y = (float)(Math.Sin(angle) * thickness);
                o.Position(x, y, (float)height);
                o.Position(x, y, 0);

                // Quad
                // (angle1Low,Bottom) -> (angle1Low,Top) -> (angle1High,Top) -> (angle1High,Bottom)
                o.Quad(vertIndex + 3, vertIndex + 2, vertIndex + 1, vertIndex);
                vertIndex += 4;
            }

            o.End();
            // Render queue group 100 is drawn after the default groups, the same as for lines.
            o.RenderQueueGroup = 100;

            return o;
        }

        #region Lines
        public ManualObject CreateLine(Vector from, Vector to, Color color)
        {
            ManualObject o = mSceneManager.CreateManualObject();

            var m = CreateMaterial();
            Pass p = m.GetTechnique(Convert.ToUInt16(0)).GetPass(Convert.ToUInt16(0));
            m.ReceiveShadows = false;
            m.SetAmbient(0, 0, 0);
            m.SetLightingEnabled(true);
            m.SetDepthWriteEnabled(false);
            m.SetDiffuse(0, 0, 0, color.A);
            m.SetSceneBlending(SceneBlendFactor.SBF_SOURCE_ALPHA, SceneBlendFactor.SBF_ONE_MINUS_SOURCE_ALPHA);
            m.SetSelfIllumination(new ColourValue(
                color.R,
                color.G,
                color.B,
                color.A));
            o.EstimateVertexCount(2);
            o.Begin(m.Name, Mogre.RenderOperation.OperationTypes.OT_LINE_LIST);
            o.Position((float)from.X, (float)from.Y, (float)from.Z);
            o.Position((float)to.X, (float)to.Y, (float)to.Z);
            o.Index(0);
            o.Index(1);
            o.End();
            o.RenderQueueGroup = 100;
            return o;
        }
        #endregion

        #region Section
        // Texturen sind bei Texturwänden und beim Schnittbild zum Einsatz gekommen.
        // Im Moment erstellen, ist einfach aber anfangs nur für axisAligned wichtig gewessen
        public ManualObject CreateAxisAlignedQuad(TexturePtr texture, Vector topleft, Vector bottomright, out Material material)
        {
            var m = mSceneManager.CreateManualObject();

            material = CreateMaterial();
            Pass p = material.GetTechnique(Convert.ToUInt16(0)).GetPass(Convert.ToUInt16(0));

            material.SetSceneBlending(SceneBlendType.SBT_MODULATE);
            material.SetAmbient(1, 1, 1);
            material.SetDepthWriteEnabled(false);

            material.SetDiffuse(0, 0, 0, 1);
            // bei raus benutzen, da meistens beim erstellen verwendet.
            p.CreateTextureUnitState(texture.Name).SetTextureAddressingMode(TextureUnitState.TextureAddressingMode.TAM_CLAMP);

            m.EstimateVertexCount(4);
            m.Begin(material.Name);

            // Die entsprechenden Punkte mit TextureKoordinaten setzen
            m.Position((float)topleft.X, (float)topleft.Y, (float)topleft.Z);
            m.TextureCoord(0, 0, 0);

            if (topleft.X == bottomright.X)
            {
                m.Position((float)topleft.X, (float)topleft.Y, (float)bottomright.Z);
                m.TextureCoord(0, 1);
                m.Position((float)topleft.X, (float)bottomright.Y, (float)bottomright.Z);
                m.TextureCoord(1, 1);
                m.Position((float)topleft.X, (float)bottomright.Y, (float)topleft.Z);
                m.TextureCoord(1, 0);
            }
            else if (topleft.Y == bottomright.Y)
            {
                m.Position((float)topleft.X, (float)topleft.Y, (float)bottomright.Z);
                m.TextureCoord(0, 1);
                m.Position((float)bottomright.X, (float)topleft.Y, (float)bottomright.Z);
                m.TextureCoord(1, 1);
                m.Position((float)bottomright.X, (float)topleft.Y, (float)topleft.Z);
                m.TextureCoord(1, 0);
            }
            else if (topleft.Z == bottomright.Z)
            {
                m.Position((float)topleft.X, (float)bottomright.Y, (float)topleft.Z);
                m.TextureCoord(0, 1);
                m.Position((float)bottomright.X, (float)bottomright.Y, (float)topleft.Z);
                m.TextureCoord(1, 1);
                m.Position((float)bottomright.X, (float)topleft.Y, (float)topleft.Z);
                m.TextureCoord(1, 0);
            }
            else
            {
                throw new Exception("Sie müssen eine Schnittebene angeben!");
            }

            // Both windings are indexed, so the quad shows from either side.
            m.Index(2);
            m.Index(1);
            m.Index(0);
            m.Index(3);
            m.Index(2);
            m.Index(0);

            m.Index(0);
            m.Index(1);
            m.Index(2);
            m.Index(0);
            m.Index(2);
            m.Index(3);

            m.End();
            return m;
        }
        #endregion
    }
}
