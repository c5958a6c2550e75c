/*
 * Draws a sequence of triangle meshes with Managed Direct3D as a stereo pair, one eye per call to
 * Render, into two separate eye windows. The constructor sizes the per-mesh arrays, creates the
 * device, one extra swap chain and depth surface per eye window, and the input handlers. SetMesh
 * must then fill each mesh index, which builds that index's vertex and index buffers, and
 * SetTransforms fits the view to a bounding box. Render reads the matrices, light angles and
 * toggles that the keyboard and mouse handlers change, then presents to the eye chosen by
 * makingScreenShots and flips it to the other eye.
 */
using System;

using Jaldefen.Fennonia.Visualization;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Windows.Forms;
using System.Drawing;


namespace Examples {
	class SimpleStereoDirectXRendererWindow : System.Windows.Forms.Form {
		/// <summary>
		/// Set when presenting or the cooperative-level test reports a lost device; the next Render
		/// then tries to reset before drawing.
		/// </summary>
		private bool deviceLost;

		/// <summary>
		/// Eye windows: frm1 pairs with sc1 and ss1, frm2 with sc2 and ss2, and Render picks a pair
		/// by makingScreenShots.
		/// </summary>
		private System.Windows.Forms.Form frm1;
		private System.Windows.Forms.Form frm2;
		private Microsoft.DirectX.Direct3D.SwapChain sc1;
		private Microsoft.DirectX.Direct3D.SwapChain sc2;
		private Microsoft.DirectX.Direct3D.Surface ss1;
		private Microsoft.DirectX.Direct3D.Surface ss2;

		private Device device;
		private PresentParameters[] presentParameters;

		/// <summary>
		/// Indexed by mesh number from 0 to meshCount - 1 and filled by SetMesh.
		/// </summary>
		private UniformDataArray[] points;
		private bool autorun = false;
		/// <summary>
		/// When true, only slot 0 of triangles, ibs and nibs is filled, and every mesh is drawn
		/// with that shared connectivity.
		/// </summary>
		private bool sameCon;
		private bool showColor;
		private bool showNormals = false;
		private int meshCount;
		
		/// <summary>
		/// Each vertex buffer holds twice the vertex count: surface vertices first, then the tips
		/// of the normal lines.
		/// </summary>
		private VertexBuffer[] vbs;
		private IndexBuffer[] ibs;
		/// <summary>
		/// Line-list indices that join each vertex to its normal tip in the second half of the
		/// vertex buffer.
		/// </summary>
		private IndexBuffer[] nibs;

		private bool showHelp = true;

		/// <summary>
		/// Radians, changed by mouse movement while 'l' is held and turned into the light direction
		/// in setupDevice.
		/// </summary>
		private float lightAzimuth = 0.0f;
		private float lightElevation = 0.0f;

		private UniformDataArray[] triangles;
		private UniformDataArray[] normals;
		private UniformDataArray[] colors;

		private BoundingBox bb;

		private bool mouseLeft = false;
		private bool mouseRight = false;
		private bool lightMoving = false;

		private Point mousePosition;

		/// <summary>
		/// An empty name makes SetMesh search the mesh for a ColorRGBA point attribute instead of
		/// looking one up by name.
		/// </summary>
		private string colorAttrName = "";
		/// <summary>
		/// A value of -1 means no mesh has been set yet, so Render draws only the help text.
		/// </summary>
		private int currentMesh = -1;
		/// <summary>
		/// Which eye the next Render draws: 1 for frm1 with a +0.04 camera shift, 2 for frm2 with
		/// -0.04.
		/// </summary>
		private int makingScreenShots = 1;

		 Matrix world = Matrix.Identity;
		 /// <summary>
		 /// Render composes the world matrix as toCenter * scale * transformation; SetTransforms
		 /// sets the first two, the wheel also changes scale, and keys and mouse change
		 /// transformation.
		 /// </summary>
		 Matrix toCenter= Matrix.Identity;
		 Matrix transformation = Matrix.Identity;
		 Matrix scale = Matrix.Identity;

		 bool wireFrame = false;
		 bool lighting = true; 
		 /// <summary>
		 /// Held as an int so the 'c' key can step through the Cull values.
		 /// </summary>
		 int culling = (int) Cull.None;

		 Microsoft.DirectX.Direct3D.Font helpFont;

		 String helpString = "Simple DirectX Renderer\n"+
			"-----------------------\n"+"\n"+
			"Left mouse - rotate object\n"+
			"Right mouse - move object\n"+
			"Mouse wheel - scale object\n"+
			"'l' + mouse move - move light\n"+
			"\n"+
			"    'w'\n"+
			"'a' 's' 'd' - move object\n"+
			"\n"+
			"'r' 'f' - scale object\n"+
			"\n"+
			"'t' 'g' - rotate object elevation\n"+
			"'h' 'j' - rotate obejct azimuth\n"+
			"\n"+
			"'z' - wireframe/solid\n"+
			"'x' - lighting on/off\n"+
			"'c' - culling off/ccw/cw\n"+
			"'n' - show normals on/off\n"+
			"'v' - help on/off\n"+
			"\n"+
			"'<' '>' - previous/next frame\n"+
			"'m' - play 25fps";

		public int MeshCount {
			get { return meshCount; }
		}

		public bool ShowHelp {
			get { return showHelp; }
			set { showHelp = value; }
		}

		/// <summary>
		/// Creates no device and allocates no arrays; only the other constructor prepares the
		/// object for SetMesh and Render.
		/// </summary>
		public SimpleStereoDirectXRendererWindow() {
		}

		/// <summary>
		/// Copies the points, triangles, optional colors and "Normal3D" normals of one mesh into
		/// slot index, builds its Direct3D buffers, then makes it the mesh on screen; index must
		/// lie from 0 to meshCount - 1.
		/// </summary>
		public void SetMesh(int index, TriangleMesh mesh) {
			BoundingBox meshBox = mesh.BoundingBox;
			points[index] = mesh.Points;
			// With shared connectivity only the first mesh supplies triangles; later meshes add
			// positions, normals and colors only.
			if (sameCon) {
				if (index == 0) {
					triangles[index] = mesh.GetCells(typeof(Triangle))[0];
				}
			} else {
				triangles[index] = mesh.GetCells(typeof(Triangle))[0];
			}
			if (showColor) 
			{
				if (colorAttrName == "") 
				{
					// Every point attribute is checked, so when several have ColorRGBA elements
					// the last one enumerated is kept.
					foreach(string attrName in mesh.GetPointAttrsIds()) 
					{
						UniformDataArray tmpColor = mesh.GetPointAttrs(attrName);
						if (tmpColor.ElemType == typeof(ColorRGBA)) 
						{
							colors[index] = tmpColor;
						}
					}
					if (colors[index] == null) 
					{
						throw new Jaldefen.Fennonia.Core.FennoniaException(this, "ColorRGBA attribute not found.");
					}
				} else {
					colors[index] = mesh.GetPointAttrs(colorAttrName);
				}
			}
			// initBuffers reads a normal for every vertex, so the mesh needs this attribute.
			normals[index] = mesh.GetPointAttrs("Normal3D");
			initBuffers(index, meshBox);
			currentMesh = index;
		}

		/// <summary>
		/// Centers the view on the box midpoint and multiplies scale so the box fills the window
		/// height or width. Example: box 4 wide and 2 high in an 800x600 client area gives aspect
		/// 1.333, screenSizeY 0.5 and screenSizeX 0.333, so the factor is 0.5. Because scale is
		/// multiplied rather than replaced, repeated calls compound.
		/// </summary>
		public void SetTransforms(TriangleMesh mesh) {
			this.bb = mesh.BoundingBox;
			toCenter = Matrix.Identity * Matrix.Translation((float) -((PointND) bb.MidPoint)[0], (float) -((PointND) bb.MidPoint)[1], (float) -((PointND) bb.MidPoint)[2]);
			float sizeY = (float) (((PointND) bb.MaxPoint)[1] - ((PointND) bb.MinPoint)[1]);
			float sizeX = (float) (((PointND) bb.MaxPoint)[0] - ((PointND) bb.MinPoint)[0]);
			float aspectRatio = (float) ClientSize.Width / (float) ClientSize.Height;
			float screenSizeY = 1.0f / sizeY;
			float screenSizeX = aspectRatio / sizeX;
			// A zero height makes 1/sizeY infinite in float division, so the width-based factor is
			// used instead, and the reverse holds for a zero width.
			if (sizeY == 0.0f) {
				scale *= Matrix.Scaling(screenSizeX, screenSizeX, screenSizeX);
			} else if (sizeX == 0.0f) {
				scale *= Matrix.Scaling(screenSizeY, screenSizeY, screenSizeY);
			} else if (screenSizeY > screenSizeX) { 
				scale *= Matrix.Scaling(screenSizeY, screenSizeY, screenSizeY);
			} else {
				scale *= Matrix.Scaling(screenSizeX, screenSizeX, screenSizeX);
			}
		}

		/// <summary>
		/// Allocates arrays of meshCount slots, or one slot for triangles and index buffers under
		/// shared connectivity, and a colors array only when colors are shown. Event handlers are
		/// attached only if the device is created; success and error report that outcome.
		/// </summary>
		public SimpleStereoDirectXRendererWindow(int meshCount, bool sameConnectivity, bool showColorAttribute, string colorAttributeName, out bool success, out string error) {
			this.showColor = showColorAttribute;
			this.colorAttrName = colorAttributeName;
			this.meshCount = meshCount;
			this.sameCon = sameConnectivity;
			points = new UniformDataArray[meshCount];
			if (sameCon) {
				ibs = new IndexBuffer[1];
				nibs = new IndexBuffer[1];
			} else {
				ibs = new IndexBuffer[meshCount];
				nibs = new IndexBuffer[meshCount];
			}
			vbs = new VertexBuffer[meshCount];
			if (sameCon) {
				triangles = new UniformDataArray[1];
			} else {
				triangles = new UniformDataArray[meshCount];
			}
			normals = new UniformDataArray[meshCount];
			if (showColor) {
				colors = new UniformDataArray[meshCount];
			}

			Width = 800;
			Height = 600;
			Text = "Simple DirectX Renderer for FENNONIA2";

			if (D3DInit()) {
				initFonts();
				Paint += new PaintEventHandler(SimpleDirectXRendererWindow_Paint);
				KeyPress += new KeyPressEventHandler(SimpleDirectXRendererWindow_KeyPress);
				KeyUp += new KeyEventHandler(SimpleDirectXRendererWindow_KeyUp);
				MouseDown += new MouseEventHandler(SimpleDirectXRendererWindow_MouseDown);
				MouseUp += new MouseEventHandler(SimpleDirectXRendererWindow_MouseUp);
				MouseMove += new MouseEventHandler(SimpleDirectXRendererWindow_MouseMove);
				MouseWheel += new MouseEventHandler(SimpleDirectXRendererWindow_MouseWheel);
				Closed += new System.EventHandler(SimpleDirectXRendererWindow_Closed);
				success = true;
				error = "";
			} else {
				success = false;
				error = "Unable to initialize device";
			}
		}

		/// <summary>
		/// Needs the device, so it runs only after D3DInit succeeds.
		/// </summary>
		void initFonts() {
			System.Drawing.Font font = new System.Drawing.Font(FontFamily.GenericMonospace, 10);
			helpFont = new Microsoft.DirectX.Direct3D.Font(device, font);
		}

		/// <summary>
		/// Opens the two eye windows at fixed screen positions and builds one windowed
		/// present-parameter set per window. A back-buffer size of 0 lets Direct3D take each
		/// window's client size. Any DirectXException is written to the console and turned into a
		/// false result.
		/// </summary>
		private bool D3DInit() {
			try {

				this.frm1 = new Form();
				this.frm2 = new Form();
				frm1.Visible = true;
				frm2.Visible = true;
				frm1.Top = 100; frm1.Left = 100; 
				frm2.Top = 100; frm2.Left = 500;
				frm1.Text = "frm1";
				frm2.Text = "frm2";

				DisplayMode mode = Manager.Adapters[Manager.Adapters.Default.Adapter].CurrentDisplayMode;
				
				// create parameters
				presentParameters = new PresentParameters[2];
				presentParameters[0] = new PresentParameters();
				presentParameters[0].Windowed = true;
				presentParameters[0].BackBufferCount = 1;
				presentParameters[0].BackBufferFormat = mode.Format;
				presentParameters[0].BackBufferWidth = 0;
				presentParameters[0].BackBufferHeight = 0;
				presentParameters[0].SwapEffect = SwapEffect.Flip;
				presentParameters[0].EnableAutoDepthStencil = true;
				presentParameters[0].AutoDepthStencilFormat = DepthFormat.D16;
				presentParameters[0].DeviceWindow = frm1;

				presentParameters[1] = new PresentParameters();
				presentParameters[1].Windowed = true;
				presentParameters[1].BackBufferCount = 1;
				presentParameters[1].BackBufferFormat = mode.Format;
				presentParameters[1].BackBufferWidth = 0;
				presentParameters[1].BackBufferHeight = 0;
				presentParameters[1].SwapEffect = SwapEffect.Flip;
				presentParameters[1].EnableAutoDepthStencil = true;
				presentParameters[1].AutoDepthStencilFormat = DepthFormat.D16;
				presentParameters[1].DeviceWindow = frm2;

				// create the device
				device = new Device(0, DeviceType.Hardware, frm1, CreateFlags.HardwareVertexProcessing | CreateFlags.PureDevice, presentParameters);

				// Lets the library decide whether to reset the device automatically when the
				// window size changes.
				device.DeviceResizing += new System.ComponentModel.CancelEventHandler(this.DoDeviceResizing);

				// Each eye window gets its own extra swap chain; Render draws into the back buffer
				// of one of them.
				sc1 = new SwapChain(device, presentParameters[0]);
				sc2 = new SwapChain(device, presentParameters[1]);
					// The depth surfaces are sized from the whole form Width and Height, not the
					// client size.
					ss1 = device.CreateDepthStencilSurface(frm1.Width,frm1.Height,DepthFormat.D16,MultiSampleType.None,1,false);
					ss2 = device.CreateDepthStencilSurface(frm2.Width,frm2.Height,DepthFormat.D16,MultiSampleType.None,1,false);

				// The resize handlers rebuild the chain and depth surface so they follow the new
				// window size.
				this.frm1.Resize += new System.EventHandler(this.frm1_Resize);
				this.frm2.Resize += new System.EventHandler(this.frm2_Resize);

			} catch (Microsoft.DirectX.DirectXException e) {
				System.Console.WriteLine(e.Message);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Allows the automatic resize handling in windowed mode and cancels it otherwise; only the
		/// first parameter set is checked.
		/// </summary>
		protected virtual void DoDeviceResizing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (presentParameters[0].Windowed == true)
				e.Cancel = false;
			else
				e.Cancel = true;
		}
		/// <summary>
		/// The old chain and depth surface are disposed before new ones are made from the same
		/// parameters. Render skips an eye whose chain reports Disposed.
		/// </summary>
		protected void frm1_Resize(object sender, System.EventArgs e) {
			sc1.Dispose();
			ss1.Dispose();
			sc1 = new SwapChain(device, presentParameters[0]);
			ss1 = device.CreateDepthStencilSurface(frm1.Width,frm1.Height,DepthFormat.D16,MultiSampleType.None,1,false);
		}

		protected void frm2_Resize(object sender, System.EventArgs e) {
			sc2.Dispose();
			ss2.Dispose();
			sc2 = new SwapChain(device, presentParameters[1]);
			ss2 = device.CreateDepthStencilSurface(frm2.Width,frm2.Height,DepthFormat.D16,MultiSampleType.None,1,false);
		}

		/// <summary>
		/// Fills the buffers for one mesh slot. Normal lines are 5% of the bounding-box diagonal: a
		/// 3 x 4 x 0 box has diagonal 5, so each line is 0.25 long.
		/// </summary>
		private void initBuffers(int index, BoundingBox bb) {

			PointND v = (PointND) bb.MaxPoint - (PointND) bb.MinPoint;
			double diameter = System.Math.Sqrt((double) v.dotProduct(v));
			double normalLength = diameter * 0.05;

			int numVertices = points[index].Count;
			if (showColor) {
				vbs[index] = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), numVertices * 2, device, Usage.WriteOnly, VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Position, Pool.Managed);
				// Locking maps the buffer to an array; writes go into the buffer until Unlock.
				CustomVertex.PositionNormalColored[] data = (CustomVertex.PositionNormalColored[]) vbs[index].Lock(0, LockFlags.None);
				for (int i = 0; i < numVertices; i++) {
					Point3D pv = (Point3D) points[index][i];
					Normal3D nv = (Normal3D) normals[index][i];
					data[i].Position = new Vector3((float) pv.X, (float) pv.Y, (float) pv.Z);
					// The stored lighting normal is the negated mesh normal, while the normal-line
					// tips below are offset along the unnegated one.
					data[i].Nx = (float) (-nv.Nx);
					data[i].Ny = (float) (-nv.Ny);
					data[i].Nz = (float) (-nv.Nz);
					// Each vertex and its tip copy get the same color, packed by GetInt.
					data[i].Color = ((ColorRGBA) colors[index][i]).GetInt();
				}
				for (int i = 0; i < numVertices; i++) {
					Point3D pv = (Point3D) points[index][i];
					Normal3D nv = (Normal3D) normals[index][i];
					data[i + numVertices].Position = new Vector3((float) (pv.X + nv.Nx * normalLength), (float) (pv.Y + nv.Ny * normalLength), (float) (pv.Z + nv.Nz * normalLength));
					data[i + numVertices].Nx = (float) (-nv.Nx);
					data[i + numVertices].Ny = (float) (-nv.Ny);
					data[i + numVertices].Nz = (float) (-nv.Nz);
					data[i + numVertices].Color = ((ColorRGBA) colors[index][i]).GetInt();
				}
				vbs[index].Unlock();
			} else {
				vbs[index] = new VertexBuffer(typeof(CustomVertex.PositionNormal), 2 * numVertices, device, Usage.WriteOnly, VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1, Pool.Managed);
				CustomVertex.PositionNormal[] data = (CustomVertex.PositionNormal[]) vbs[index].Lock(0, LockFlags.None);
				for (int i = 0; i < numVertices; i++) {
					Point3D pv = (Point3D) points[index][i];
					Normal3D nv = (Normal3D) normals[index][i];
					data[i].Position = new Vector3((float) pv.X, (float) pv.Y, (float) pv.Z);
					data[i].Nx = (float) (-nv.Nx);
					data[i].Ny = (float) (-nv.Ny);
					data[i].Nz = (float) (-nv.Nz);
				}
				for (int i = 0; i < numVertices; i++) {
					Point3D pv = (Point3D) points[index][i];
					Normal3D nv = (Normal3D) normals[index][i];
					data[i + numVertices].Position = new Vector3((float) (pv.X + nv.Nx * normalLength), (float) (pv.Y + nv.Ny * normalLength), (float) (pv.Z + nv.Nz * normalLength));
					data[i + numVertices].Nx = (float) (-nv.Nx);
					data[i + numVertices].Ny = (float) (-nv.Ny);
					data[i + numVertices].Nz = (float) (-nv.Nz);
				}
				vbs[index].Unlock();
			}
			// Under shared connectivity only slot 0 gets index buffers, and Render always reads
			// slot 0 in that case.
			if ((sameCon && index == 0) || !sameCon) {
				int numTris = triangles[index].Count;
				ibs[index] = new IndexBuffer(typeof(ushort), numTris * 3, device, Usage.WriteOnly, Pool.Managed);
				ushort[] triData = (ushort[]) ibs[index].Lock(0, LockFlags.None);
				// Indices are 16-bit, so vertex numbers are cast to ushort, and the ushort counter
				// stops the loop at ushort.MaxValue triangles.
				for (ushort i = 0; i < triangles[index].Count && i < ushort.MaxValue; i++) {
					Triangle t = (Triangle) triangles[index][i];
					triData[3 * i] = (ushort) t.V1;
					triData[3 * i+1] = (ushort) t.V2;
					triData[3 * i+2] = (ushort) t.V3;
				}

				ibs[index].Unlock();
			
				// Holds pairs (i, i + numVertices); with 100 vertices the entries run 0,100,
				// 1,101, and so on, one line per vertex.
				nibs[index] = new IndexBuffer(typeof(ushort), numVertices * 2, device, Usage.WriteOnly, Pool.Managed);
				triData = (ushort[]) nibs[index].Lock(0, LockFlags.None);
				for (ushort i = 0; i < numVertices && i < ushort.MaxValue; i++) {
					triData[2 * i] = i;
					triData[2 * i+1] = (ushort) (i+numVertices);
				}
				nibs[index].Unlock();
			}
		}

		/// <summary>
		/// Reapplies the toggles before each frame. The light direction comes from the two angles:
		/// azimuth 0 and elevation 0 give (1, 0, 0); a directional light does not use the position
		/// set here.
		/// </summary>
		private void setupDevice() {
			if (wireFrame) {
				device.RenderState.FillMode = FillMode.WireFrame;
			} else {
				device.RenderState.FillMode = FillMode.Solid;
			}
			if (lighting) {
				device.RenderState.Lighting = true;
			} else {
				device.RenderState.Lighting = false;
			}
						
			device.RenderState.CullMode = (Cull) culling;
			device.RenderState.NormalizeNormals = true;
			device.Lights[0].Type = LightType.Directional;
			device.Lights[0].Position = new Vector3(10, 10, 10);
			device.Lights[0].Direction = new Vector3(
				(float) (Math.Cos(-lightAzimuth)* Math.Cos(lightElevation)), 
				(float) Math.Sin(lightElevation), 
				(float)( Math.Sin(-lightAzimuth)*Math.Cos(lightElevation)));
			device.Lights[0].Diffuse = Color.FromArgb(128,128,128);
			device.Lights[0].Enabled = true;
		}

		/// <summary>
		/// Skipping the base call keeps Windows Forms from erasing the client area over the
		/// Direct3D output.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
		}

		/// <summary>
		/// Draws one eye per call in this order: recover a lost device, bind the eye's back buffer
		/// and depth surface, clear, draw, present, then switch eyes.
		/// </summary>
		public void Render() {
			if (deviceLost) {
				try {
					// Throws DeviceLost while the device is still lost, and DeviceNotReset once a
					// reset can succeed.
					device.TestCooperativeLevel();
				} catch (Microsoft.DirectX.Direct3D.DeviceLostException) {
					deviceLost = true;
					return;
				} catch (Microsoft.DirectX.Direct3D.DeviceNotResetException) {
					// if possible, reset the device
					try {
						device.Reset(presentParameters);
						deviceLost = false;
					} catch (Microsoft.DirectX.Direct3D.DeviceLostException) {
						deviceLost = true;
						return;
					}
				}
			}

			// When neither branch matches, for example when the eye window is closed, the render
			// target set earlier stays bound.
			if (frm1.Created && !sc1.Disposed && makingScreenShots == 1) {
				Surface bb = sc1.GetBackBuffer(0, BackBufferType.Mono);
				device.SetRenderTarget(0, bb);
				device.DepthStencilSurface = ss1;
				bb.ReleaseGraphics();
			// picture 2
			} else if (frm2.Created && !sc2.Disposed && makingScreenShots == 2) {
				Surface bb = sc2.GetBackBuffer(0, BackBufferType.Mono);
				device.SetRenderTarget(0, bb);
				device.DepthStencilSurface = ss2;
				bb.ReleaseGraphics();
			} 
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
			device.BeginScene();

			setupDevice();
			// The aspect ratio comes from this main form's client size, not from the eye window.
			device.Transform.Projection = Matrix.PerspectiveFovLH((float) Math.PI / 4, (float) ClientSize.Width / (float) ClientSize.Height, 0.01f, 50.0f);

			// set camera position
			Matrix m1t = Matrix.Identity;
			// Moves the scene 5 units along +z, then shifts it by ±0.04 in x for each eye, so the
			// two eyes are 0.08 apart.
			m1t *= Matrix.Translation(0, 0, 5);

			switch(makingScreenShots) 
			{
				case 1: 
					m1t *= Matrix.Translation(0.04f, 0f, 0f);
					break;
				case 2: 
					m1t *= Matrix.Translation(-0.04f, 0f, 0f);
					break;
			}
			device.Transform.View = m1t;

			// Row-vector order: the leftmost matrix acts first, so the mesh is centered, then
			// fitted, then moved by the user.
			device.Transform.World = toCenter * scale * transformation;
			if (currentMesh > -1) {
				if (autorun) {
					// A new frame every 40 ms, which is 25 per second, wrapping modulo meshCount;
					// a tick count of 1000 gives 25 % meshCount.
					currentMesh = (System.Environment.TickCount / 40) % meshCount;
				}
				device.SetStreamSource(0, vbs[currentMesh], 0);
				if (showColor) {
					device.VertexFormat = VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Position;
				} else {
					device.VertexFormat = CustomVertex.PositionNormal.Format;
				}
				// With shared connectivity, slot 0 supplies the indices and the vertex and
				// triangle counts for every mesh.
				device.Indices = ibs[sameCon ? 0 : currentMesh];
				
				Microsoft.DirectX.Direct3D.Material mat1 = new Microsoft.DirectX.Direct3D.Material();
				mat1.Diffuse = Color.FromArgb(255,255,255);
				device.Material = mat1;
				device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, points[sameCon ? 0 : currentMesh].Count, 0, triangles[sameCon ? 0 : currentMesh].Count);

				if (showNormals) {
					mat1 = new Microsoft.DirectX.Direct3D.Material();
					mat1.Diffuse = Color.FromArgb(255,0,0);
					device.Material = mat1;

					device.Indices = nibs[sameCon ? 0 : currentMesh];
					// Twice the vertex count covers surface vertices plus tips, and one line is
					// drawn per vertex.
					device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, 2* points[sameCon ? 0 : currentMesh].Count,0,points[sameCon ? 0 : currentMesh].Count);
				}	
			}
			if (showHelp) {
				// The counts shown are always those of mesh slot 0, after the index of the current
				// mesh.
				string info  = "\n\n"+points[0].Count+" vertices\n"+triangles[0].Count+" triangles";
				helpFont.DrawText(null, helpString+"\n\n"+currentMesh+info, new Rectangle(10, 10, ClientSize.Width - 10, ClientSize.Height - 10), DrawTextFormat.NoClip, System.Drawing.Color.FromArgb(255, 255, 255));
			}



			device.EndScene();
			try {
				// Only the current eye's chain is presented. On a lost device the method returns
				// before the eye switch, so the same eye is drawn again after recovery.
				if (makingScreenShots == 1) 
				{
					sc1.Present();
				} else
				{
					sc2.Present();
				}
			} catch (Microsoft.DirectX.Direct3D.DeviceLostException) {
						deviceLost = true;
						return;
			}
			// Alternates the eye as 1, 2, 1, …
			switch (makingScreenShots) 
			{
				case 1: makingScreenShots++;
					break;
				
				case 2: makingScreenShots = 1;
					break;
			}
		}

		/// <summary>
		/// Invalidating queues a Paint, and the Paint handler calls Render.
		/// </summary>
		private void Application_Idle(object sender, System.EventArgs e) {
			Invalidate();
		}

		private void SimpleDirectXRendererWindow_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			Render();
		}

		/// <summary>
		/// Each step is multiplied on the right, so it acts after the earlier steps, about axes
		/// through the centered, scaled mesh.
		/// </summary>
		private void SimpleDirectXRendererWindow_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			switch(e.KeyChar) {
				case 'a': transformation *= Matrix.Translation(-0.1f, 0, 0.0f); break;
				case 's': transformation *= Matrix.Translation(0.0f, -0.1f, 0.0f); break;
				case 'd': transformation *= Matrix.Translation(0.1f, 0, 0.0f); break;
				case 'w': transformation *= Matrix.Translation(0, 0.1f, 0.0f); break;
				
				case 'r': transformation *= Matrix.Scaling(1.1f, 1.1f, 1.1f); break;
				case 'f': transformation *= Matrix.Scaling(0.9f, 0.9f, 0.9f); break;
				
				case 't': transformation *= Matrix.RotationX(0.1f); break;
				case 'g': transformation *= Matrix.RotationX(-0.1f); break;
				case 'h': transformation *= Matrix.RotationY(-0.1f); break;
				case 'j': transformation *= Matrix.RotationY(0.1f); break;
				
				case 'z': wireFrame = !wireFrame; break;
				case 'x': lighting = !lighting; break;
				case 'v': showHelp = !showHelp; break;
				// Turns light steering on until KeyUp sees the L key released.
				case 'l': lightMoving = true; break;
				
				// Steps through the Cull values from None to CounterClockwise and then wraps back
				// to None.
				case 'c': culling++; if (culling == ((int) Cull.CounterClockwise)+1) culling = ((int) Cull.None); break;
				// Mesh stepping wraps at both ends of 0 to meshCount - 1.
				case ',': currentMesh--; if (currentMesh < 0) currentMesh = meshCount - 1; break;
				case '.': currentMesh++; if (currentMesh == MeshCount) currentMesh = 0; break;
				case 'm': autorun = !autorun; break;
				case 'n': showNormals = !showNormals; break;
			}
		}

		private void SimpleDirectXRendererWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.Button == MouseButtons.Left)
				mouseLeft = true;
			if(e.Button == MouseButtons.Right)
				mouseRight = true;
		
		}

		private void SimpleDirectXRendererWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.Button == MouseButtons.Left)
				mouseLeft = false;
			if(e.Button == MouseButtons.Right)
				mouseRight = false;
		}

		/// <summary>
		/// Each handled pixel is worth 0.01: a 50-pixel drag rotates or moves by 0.5. The stored
		/// position is updated on every move, with or without a button, so the first drag step is
		/// measured from the last position.
		/// </summary>
		private void SimpleDirectXRendererWindow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(mouseLeft == true) {
				int dx = mousePosition.X - e.X;
				int dy = mousePosition.Y - e.Y;
				transformation *= Matrix.RotationY((float) dx / 100);
				transformation *= Matrix.RotationX((float) dy / 100);
			}
			if(mouseRight == true) {
				int dx = e.X - mousePosition.X;
				int dy = mousePosition.Y - e.Y;
				transformation *= Matrix.Translation((float) dx / 100, (float) dy / 100, 0);
			}
			if(lightMoving) {
				int dx = mousePosition.X - e.X;
				int dy = mousePosition.Y - e.Y;
				lightAzimuth += (float) dx / 100;
				lightElevation += (float) dy / 100;
			}

			mousePosition = new Point(e.X, e.Y);
		}

		private void SimpleDirectXRendererWindow_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
			int delta = e.Delta;
			// The factor is 1.001 raised to the wheel delta; one notch of +120 gives about 1.127
			// and -120 gives about 0.887.
			float ds = (float) System.Math.Pow(1.001, delta);
			scale *= Matrix.Scaling(ds, ds, ds);
		}

		private void SimpleDirectXRendererWindow_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.L) 
				lightMoving = false;
		}

		private void SimpleDirectXRendererWindow_Closed(object sender, System.EventArgs e) {
			// The eye windows go with the main window; nothing handles their messages once the render loop ends.
			frm1.Close();
			frm2.Close();
		}

		/// <summary>
		/// Frees the help font, which must be rebuilt by initFonts before it can draw again.
		/// </summary>
		private void device_DeviceLost(object sender, System.EventArgs e) {
			if(helpFont != null) {
				helpFont.Dispose();
			}
		}

		/// <summary>
		/// Rebuilds the help font on the reset device.
		/// </summary>
		private void device_DeviceReset(object sender, System.EventArgs e) {
			initFonts();
		}

		/// <summary>
		/// Frees the help font; this call does not check it for null.
		/// </summary>
		private void device_Disposing(object sender, System.EventArgs e) {
			helpFont.Dispose();
		}
	} // end of class SimpleStereoDirectXRendererWindow
} // end of namespace Examples
