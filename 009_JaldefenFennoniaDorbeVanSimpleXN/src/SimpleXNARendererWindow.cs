using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
    /// <summary>
    /// Window rendering a sequence of unstructured grid meshes using XNA. It opens the control panel
    /// (ControlsWindow) and follows its settings, animation and screenshot commands.
    /// </summary>
    class SimpleXNARendererWindow : Game
    {
        #region Construction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="meshCount">Number of meshes (frames of the animation) to be displayed.</param>
        /// <param name="sameConnectivity">Indicates whether all meshes have the connectivity of the first one.</param>
        /// <param name="showColorAttribute">Indicates whether to show a ColorRGBA point attribute.</param>
        /// <param name="colorAttributeName">Name of the ColorRGBA attribute, empty to find it automatically.</param>
        /// <param name="showVectorAttribute">Indicates whether to show a PointND point attribute as lines.</param>
        /// <param name="vectorAttributeName">Name of the PointND attribute, empty to find it automatically.</param>
        /// <param name="width">Window width.</param>
        /// <param name="height">Window height.</param>
        /// <param name="fullscreen">Indicates whether the window runs in fullscreen.</param>
        /// <param name="backgroundColor">Background color of the window.</param>
        /// <param name="antialiasingType">Antialiasing MultiSample type.</param>
        /// <param name="antialiasingQuality">Antialiasing MultiSample quality.</param>
        public SimpleXNARendererWindow(int meshCount, bool sameConnectivity, bool showColorAttribute, string colorAttributeName, bool showVectorAttribute, string vectorAttributeName, int width, int height, bool fullscreen, Color backgroundColor, MultiSampleType antialiasingType, byte antialiasingQuality)
        {
            this.meshCount = meshCount;
            sameCon = sameConnectivity;
            showColor = showColorAttribute;
            colorAttrName = colorAttributeName;
            showVector = showVectorAttribute;
            vectorAttrName = vectorAttributeName;
            this.backgroundColor = backgroundColor;
            this.antialiasingType = antialiasingType;
            this.antialiasingQuality = antialiasingQuality;

            points = new UniformDataArray[meshCount];
            // With shared connectivity only the first mesh's triangles are kept.
            triangles = new UniformDataArray[sameCon ? 1 : meshCount];
            colors = new UniformDataArray[meshCount];
            vectors = new UniformDataArray[meshCount];
            vertices = new Vector3[meshCount][];
            vertexColors = new Color[meshCount][];
            vectorEnds = new Vector3[meshCount][];
            indices = new int[triangles.Length][];

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            graphics.IsFullScreen = fullscreen;
            graphics.PreferMultiSampling = antialiasingType != MultiSampleType.None;
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            Window.Title = "Simple XNA Renderer for FENNONIA2";
        }

        /// <summary>
        /// Sets the antialiasing of the device to be created.
        /// </summary>
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = antialiasingType;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = antialiasingQuality;
        }
        #endregion
        #region Meshes
        /// <summary>
        /// Sets the centre and the scale of the scene from the mesh's bounding box, so that the mesh fits the window.
        /// </summary>
        /// <param name="mesh">First mesh of the sequence.</param>
        public void SetTransforms(UnstrGrid mesh)
        {
            BoundingBox bb = mesh.BoundingBox;
            toCenter = new Vector3(-(float)bb.MidPoint[0], -(float)bb.MidPoint[1], -(float)bb.MidPoint[2]);

            float height = (float)(bb.MaxPoint[1] - bb.MinPoint[1]);
            float width = (float)(bb.MaxPoint[0] - bb.MinPoint[0]);
            float imageRatio = (float)graphics.PreferredBackBufferWidth / (float)graphics.PreferredBackBufferHeight;
            // The tighter of the two fits wins; a zero extent does not count.
            if (height > 0)
                scale = 1 / height;
            if (width > 0 && (height == 0 || imageRatio / width < scale))
                scale = imageRatio / width;
        }

        /// <summary>
        /// Loads a mesh of the sequence; its buffers are made when the window runs.
        /// </summary>
        /// <param name="index">Index of the mesh (0,1,2,...).</param>
        /// <param name="mesh">Mesh to display.</param>
        public void SetMesh(int index, UnstrGrid mesh)
        {
            points[index] = mesh.Points;
            if (!sameCon || index == 0)
                triangles[index] = mesh.GetCells(typeof(Triangle))[0];
            if (showColor)
                colors[index] = GetPointAttr(mesh, colorAttrName, typeof(ColorRGBA));
            if (showVector)
                vectors[index] = GetPointAttr(mesh, vectorAttrName, typeof(PointND));
        }

        /// <summary>
        /// Gets the point attribute of the name, or for an empty name the last one of the type.
        /// </summary>
        private UniformDataArray GetPointAttr(UnstrGrid mesh, string name, Type type)
        {
            if (name != "")
                return mesh.GetPointAttrs(name);
            UniformDataArray found = null;
            foreach (string key in mesh.GetPointAttrsIds())
                if (mesh.GetPointAttrs(key).ElemType == type)
                    found = mesh.GetPointAttrs(key);
            if (found == null)
                throw new FennoniaException(this, type.Name + " attribute not found.");
            return found;
        }

        /// <summary>
        /// Converts a point to window coordinates.
        /// </summary>
        private Vector3 ToWindow(double x, double y, double z)
        {
            return new Vector3(((float)x + toCenter.X) * scale, ((float)y + toCenter.Y) * scale, ((float)z + toCenter.Z) * scale);
        }

        /// <summary>
        /// Makes the vertex, color, vector and index buffers of all meshes; progress goes from 0 to 1.
        /// </summary>
        protected override void LoadContent()
        {
            for (int i = 0; i < meshCount; i++)
            {
                int count = points[i].Count;
                vertices[i] = new Vector3[count];
                if (showColor)
                    vertexColors[i] = new Color[count];
                if (showVector)
                    vectorEnds[i] = new Vector3[count];
                for (int j = 0; j < count; j++)
                {
                    IPoint p = (IPoint)points[i][j];
                    vertices[i][j] = ToWindow(p[0], p[1], p[2]);
                    if (showColor)
                    {
                        ColorRGBA c = (ColorRGBA)colors[i][j];
                        vertexColors[i][j] = new Color(c.Red, c.Green, c.Blue, c.Alpha);
                    }
                    if (showVector)
                    {
                        PointND v = (PointND)vectors[i][j];
                        vectorEnds[i][j] = ToWindow(p[0] + v[0], p[1] + v[1], p[2] + v[2]);
                    }
                }
                if (i < triangles.Length)
                {
                    indices[i] = new int[3 * triangles[i].Count];
                    for (int j = 0; j < triangles[i].Count; j++)
                    {
                        Triangle t = (Triangle)triangles[i][j];
                        indices[i][3 * j] = t.V1;
                        indices[i][3 * j + 1] = t.V2;
                        indices[i][3 * j + 2] = t.V3;
                    }
                }
                progress = (float)(i + 1) / (float)meshCount;
            }
        }
        #endregion
        #region Window_loop
        /// <summary>
        /// Opens the control panel, set to the loaded meshes.
        /// </summary>
        protected override void Initialize()
        {
            controls = new ControlsWindow();
            CtrlProperty ctrl = controls.ctrlProperty;
            ctrl.meshCount = meshCount;
            // The index intervals end at the largest vertex and triangle counts of the meshes.
            for (int i = 0; i < meshCount; i++)
                ctrl.vIndexEnd = Math.Max(ctrl.vIndexEnd, points[i].Count);
            foreach (UniformDataArray t in triangles)
                ctrl.tIndexEnd = Math.Max(ctrl.tIndexEnd, t.Count);
            ctrl.maxVertexIndex = ctrl.vIndexEnd;
            ctrl.maxTriangleIndex = ctrl.tIndexEnd;
            ctrl.antialiasing = antialiasingType != MultiSampleType.None;
            controls.Show();
            base.Initialize();
        }

        /// <summary>
        /// Follows the control panel: exit, animation (25 frames per second) and the current frame shown.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            CtrlProperty ctrl = controls.ctrlProperty;
            if (controls.exit)
            {
                Exit();
                return;
            }
            if (ctrl.autorun && Environment.TickCount - lastFrameTick >= 40)
            {
                ctrl.currentMesh = (ctrl.currentMesh + 1) % meshCount;
                lastFrameTick = Environment.TickCount;
            }
            if (controls.saveAllFrames)
            {
                controls.saveAllFrames = false;
                savedFrame = 0;
            }
            string frame = (ctrl.currentMesh + 1) + " / " + meshCount;
            if (controls.lFrame.Text != frame)
            {
                controls.lFrame.Text = frame;
                Window.Title = "Simple XNA Renderer for FENNONIA2 - frame " + frame;
            }
        }

        /// <summary>
        /// Renders the current frame with the panel's settings and saves the screenshots asked for.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            CtrlProperty ctrl = controls.ctrlProperty;
            GraphicsDevice.RenderState.FillMode = ctrl.fillmode;
            GraphicsDevice.RenderState.CullMode = ctrl.culling;
            GraphicsDevice.RenderState.MultiSampleAntiAlias = ctrl.antialiasing;
            GraphicsDevice.Clear(backgroundColor);

            // All frames are saved one per Draw, then the label tells how many.
            if (savedFrame >= 0)
            {
                SaveScreenshot(savedFrame);
                savedFrame++;
                if (savedFrame == meshCount)
                {
                    savedFrame = -1;
                    controls.lScreenShot.Text = "Saved " + meshCount + " frames.";
                }
            }
            else if (controls.saveCurFrame)
            {
                controls.saveCurFrame = false;
                controls.lScreenShot.Text = "Saved " + SaveScreenshot(ctrl.currentMesh);
            }
        }

        /// <summary>
        /// Saves the back buffer as frame####.png in the working directory.
        /// </summary>
        /// <returns>Name of the file.</returns>
        private string SaveScreenshot(int frame)
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            ResolveTexture2D texture = new ResolveTexture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Color);
            GraphicsDevice.ResolveBackBuffer(texture);
            string file = "frame" + frame.ToString("0000") + ".png";
            texture.Save(file, ImageFileFormat.Png);
            return file;
        }

        /// <summary>
        /// Closes the control panel with the window.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            if (!controls.IsDisposed)
                controls.Close();
        }
        #endregion
        #region Data_Members
        /// <summary>
        /// Buffering progress (0..1) of the meshes, made when the window runs.
        /// </summary>
        public float progress = 0;

        GraphicsDeviceManager graphics;
        // control panel
        ControlsWindow controls;

        int meshCount;
        bool sameCon;
        bool showColor;
        string colorAttrName;
        bool showVector;
        string vectorAttrName;
        Color backgroundColor;
        MultiSampleType antialiasingType;
        byte antialiasingQuality;

        // meshes as loaded by SetMesh
        UniformDataArray[] points;
        UniformDataArray[] triangles;
        UniformDataArray[] colors;
        UniformDataArray[] vectors;

        // their buffers, in window coordinates
        Vector3[][] vertices;
        Color[][] vertexColors;
        Vector3[][] vectorEnds;
        int[][] indices;

        // scene transformation set by SetTransforms
        Vector3 toCenter;
        float scale = 1;

        // animation and screenshots
        int lastFrameTick = 0;
        int savedFrame = -1;
        #endregion
    }
}
