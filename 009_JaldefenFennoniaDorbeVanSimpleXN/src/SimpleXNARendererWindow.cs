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
            vertices = new VertexPositionNormalColor[meshCount][];
            vectorEnds = new VertexPositionNormalColor[meshCount][];
            normalEnds = new VertexPositionNormalColor[meshCount][];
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
        /// Converts window coordinates to pixels of the back buffer, as the projection set in LoadContent shows them.
        /// </summary>
        private Vector2 ToScreen(Vector3 v)
        {
            int width = graphics.PreferredBackBufferWidth;
            int height = graphics.PreferredBackBufferHeight;
            return new Vector2(width / 2 + v.X * height, height / 2 - v.Y * height);
        }

        /// <summary>
        /// Makes the effect, and the vertex (with colors and normals), vector, normal and index buffers of all meshes;
        /// progress goes from 0 to 1.
        /// </summary>
        protected override void LoadContent()
        {
            effect = new BasicEffect(GraphicsDevice, null);
            effect.EnableDefaultLighting();
            // Seen from the front: SetTransforms fits the scene into 1 by the window's ratio.
            effect.Projection = Matrix.CreateOrthographic((float)graphics.PreferredBackBufferWidth / (float)graphics.PreferredBackBufferHeight, 1, -10, 10);
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionNormalColor.VertexElements);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("IndexFont");
            for (int i = 0; i < meshCount; i++)
            {
                int count = points[i].Count;
                vertices[i] = new VertexPositionNormalColor[count];
                // Lines are pairs of vertices: the point and the end of its vector or normal.
                if (showVector)
                    vectorEnds[i] = new VertexPositionNormalColor[2 * count];
                normalEnds[i] = new VertexPositionNormalColor[2 * count];
                for (int j = 0; j < count; j++)
                {
                    IPoint p = (IPoint)points[i][j];
                    vertices[i][j].Position = ToWindow(p[0], p[1], p[2]);
                    if (showColor)
                    {
                        ColorRGBA c = (ColorRGBA)colors[i][j];
                        vertices[i][j].Color = new Color(c.Red, c.Green, c.Blue, c.Alpha);
                    }
                    if (showVector)
                    {
                        PointND v = (PointND)vectors[i][j];
                        vectorEnds[i][2 * j] = new VertexPositionNormalColor(vertices[i][j].Position, vectorColor);
                        vectorEnds[i][2 * j + 1] = new VertexPositionNormalColor(ToWindow(p[0] + v[0], p[1] + v[1], p[2] + v[2]), vectorColor);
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
                // A vertex's normal is the mean of the normals of its triangles.
                int[] meshIndices = indices[sameCon ? 0 : i];
                for (int j = 0; j < meshIndices.Length; j += 3)
                {
                    Vector3 a = vertices[i][meshIndices[j]].Position;
                    Vector3 n = Vector3.Cross(vertices[i][meshIndices[j + 1]].Position - a, vertices[i][meshIndices[j + 2]].Position - a);
                    for (int k = j; k < j + 3; k++)
                        vertices[i][meshIndices[k]].Normal += n;
                }
                for (int j = 0; j < count; j++)
                {
                    vertices[i][j].Normal = Vector3.Normalize(vertices[i][j].Normal);
                    normalEnds[i][2 * j] = new VertexPositionNormalColor(vertices[i][j].Position, normalColor);
                    normalEnds[i][2 * j + 1] = new VertexPositionNormalColor(vertices[i][j].Position + vertices[i][j].Normal * normalLength, normalColor);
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
        /// Renders the current frame (while all frames are saved, the one saved next) with the panel's settings and saves
        /// the screenshots asked for.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            CtrlProperty ctrl = controls.ctrlProperty;
            int frame = savedFrame >= 0 ? savedFrame : ctrl.currentMesh;
            GraphicsDevice.RenderState.FillMode = ctrl.fillmode;
            GraphicsDevice.RenderState.CullMode = ctrl.culling;
            GraphicsDevice.RenderState.MultiSampleAntiAlias = ctrl.antialiasing;
            // The sprite batch of the indices turns the depth buffer off.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.VertexDeclaration = vertexDeclaration;
            GraphicsDevice.Clear(backgroundColor);

            // The panel's index ranges end past their last index; a frame may have fewer vertices or triangles.
            VertexPositionNormalColor[] frameVertices = vertices[frame];
            int[] frameIndices = indices[sameCon ? 0 : frame];
            int minV = ctrl.minVertexIndex;
            int maxV = Math.Min(ctrl.maxVertexIndex, frameVertices.Length);
            int minT = ctrl.minTriangleIndex;
            int maxT = Math.Min(ctrl.maxTriangleIndex, frameIndices.Length / 3);

            // The triangles, lit by the default light with the panel's colors.
            effect.LightingEnabled = ctrl.lighting;
            effect.VertexColorEnabled = showColor;
            effect.DirectionalLight0.DiffuseColor = ctrl.diffuse;
            effect.DirectionalLight0.SpecularColor = ctrl.specular;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                if (maxT > minT)
                    GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, frameVertices, 0, frameVertices.Length, frameIndices, 3 * minT, maxT - minT);
                pass.End();
            }
            effect.End();

            // Vectors and normals of the vertices in range, as unlit lines in their colors.
            if (maxV > minV && (ctrl.displayVectors && showVector || ctrl.showNormals))
            {
                effect.LightingEnabled = false;
                effect.VertexColorEnabled = true;
                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    if (ctrl.displayVectors && showVector)
                        GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vectorEnds[frame], 2 * minV, maxV - minV);
                    if (ctrl.showNormals)
                        GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, normalEnds[frame], 2 * minV, maxV - minV);
                    pass.End();
                }
                effect.End();
            }

            // Vertex indices at their vertices, triangle indices at the triangles' centres.
            if (ctrl.displayIndices || ctrl.displayTriangleIndices)
            {
                spriteBatch.Begin();
                if (ctrl.displayIndices)
                    for (int j = minV; j < maxV; j++)
                        spriteBatch.DrawString(font, j.ToString(), ToScreen(frameVertices[j].Position), Color.White);
                if (ctrl.displayTriangleIndices)
                    for (int j = minT; j < maxT; j++)
                    {
                        Vector3 centre = frameVertices[frameIndices[3 * j]].Position + frameVertices[frameIndices[3 * j + 1]].Position + frameVertices[frameIndices[3 * j + 2]].Position;
                        spriteBatch.DrawString(font, j.ToString(), ToScreen(centre * (1f / 3)), triangleIndexColor);
                    }
                spriteBatch.End();
            }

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
        BasicEffect effect;
        VertexDeclaration vertexDeclaration;
        SpriteBatch spriteBatch;
        SpriteFont font;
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
        VertexPositionNormalColor[][] vertices;
        VertexPositionNormalColor[][] vectorEnds;
        VertexPositionNormalColor[][] normalEnds;
        int[][] indices;

        // lines and indices: colors, and the length of the normals in window coordinates (the scene is 1 high)
        static readonly Color vectorColor = new Color(0, 255, 0, 255);
        static readonly Color normalColor = new Color(255, 0, 0, 255);
        static readonly Color triangleIndexColor = new Color(255, 255, 0, 255);
        const float normalLength = 0.05f;

        // scene transformation set by SetTransforms
        Vector3 toCenter;
        float scale = 1;

        // animation and screenshots
        int lastFrameTick = 0;
        int savedFrame = -1;
        #endregion
    }

    /// <summary>
    /// Vertex of the window's buffers: position, normal and color.
    /// </summary>
    public struct VertexPositionNormalColor
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Color Color;

        public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0) };

        public VertexPositionNormalColor(Vector3 position, Color color)
        {
            Position = position;
            Normal = new Vector3();
            Color = color;
        }
    }
}
