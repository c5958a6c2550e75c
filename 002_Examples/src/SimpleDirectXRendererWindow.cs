/*
 * Shows a sequence of triangle meshes in a Direct3D window and lets the user step through or
 * animate them. The constructor sizes per-frame arrays and creates the device. Each SetMesh call
 * copies one mesh's points, triangles, normals and optional colours into GPU vertex and index
 * buffers. SetTransforms centres and fits the view to one bounding box. Paint events call Render,
 * which draws the current frame with the combined world matrix. Keyboard and mouse handlers only
 * change shared fields (transformation, scale, light angles, toggles, currentMesh), and the next
 * Render picks those changes up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Matrix = Microsoft.DirectX.Matrix;

using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Examples 
{
	/// <summary>
	/// Window rendering a sequence of triangle meshes using Direct3D.
	/// </summary>
	class SimpleDirectXRendererWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Per-frame source data, indexed by frame; triangles, ibs and nibs have one slot only when
		/// connectivity is shared.
		/// </summary>
		private UniformDataArray[] points;
		private bool autorun = false;
		private bool sameCon = false;
		private bool showColor = false;
		private bool showHelp = true;
		private bool showNormals = false;
		private int meshCount;
		private Device device;
		/// <summary>
		/// Each vertex buffer holds 2*pointCount vertices: surface vertices first, then
		/// normal-segment tips.
		/// </summary>
		private VertexBuffer[] vbs;
		private IndexBuffer[] ibs;
		/// <summary>
		/// Index buffers for the normal segments, drawn as a line list.
		/// </summary>
		private IndexBuffer[] nibs;
		/// <summary>
		/// Light angles in radians, changed by mouse movement while 'l' is held.
		/// </summary>
		private float lightAzimuth = 0;
		private float lightElevation = 0;
		private UniformDataArray[] triangles;
		private UniformDataArray[] normals;
		private UniformDataArray[] colors;
		private BoundingBox bb;
		private string colorAttrName = "";

		private bool mouseLeft = false;
		private bool mouseRight = false;
		private bool lightMoving = false;
		private Point mousePosition;
		/// <summary>
		/// -1 means no mesh has been loaded yet; Render draws no geometry until SetMesh sets this.
		/// </summary>
		private int currentMesh = -1;

		private Matrix world = Matrix.Identity;
		/// <summary>
		/// Applied first in the world matrix so the bounding-box midpoint ends up at the origin.
		/// </summary>
		private Matrix toCenter = Matrix.Identity;
		/// <summary>
		/// Accumulates user rotations and translations; each step is post-multiplied.
		/// </summary>
		private Matrix transformation = Matrix.Identity;
		/// <summary>
		/// Fit-to-window factor from SetTransforms times mouse-wheel zoom; both multiply into it,
		/// so it is never reset.
		/// </summary>
		private Matrix scale = Matrix.Identity;
		private bool wireFrame = false;
		private bool lighting = true;
		private int culling = 1; // D3DCULL.NONE

		private string helpString = "Simple DirectX Renderer\n"+
			"-----------------------\n\n" +
			"Left mouse - rotate object\n" +
			"Right mouse - move object\n" +
			"Mouse wheel - scale object\n" +
			"'l' + mouse move - move light\n\n" +
			"    'w'\n'a' 's' 'd' - move object\n"+
			"\n'r' 'f' - scale object\n" +
			"\n't' 'g' - rotate object elevation\n" +
			"'h' 'j' - rotate obejct azimuth\n" +
			"\n'z' - wireframe/solid\n'x' - lighting on/off\n"+
			"'c' - culling off/ccw/cw\n" +
			"'n' - show normals on/off\n" +
			"'v' - help on/off\n" + 
			"\n'<' '>' - previous/next frame\n" +
			"'m' - play 25fps";
		private Microsoft.DirectX.Direct3D.Font helpFont;

		/// <summary>
		/// Gets the number of the meshes (sequences)
		/// </summary>
		public int MeshCount {
			get { return meshCount; }
		}

		/// <summary>
		/// Gets or sets the value indicating whether the help box is displayed
		/// </summary>
		public bool ShowHelp {
			get { return showHelp; }
			set { showHelp = value; }
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public SimpleDirectXRendererWindow() {
		}

		/// <summary>
		/// Sets the mesh (sequence) to display
		/// </summary>
		/// <param name="index">Index of the sequence (0,1,2,...)</param>
		/// <param name="mesh">Mesh to display</param>
		public void SetMesh(int index, TriangleMesh mesh) {
			// The mesh must actually be an UnstrGrid; the casts below assume it.
			BoundingBox bb = (mesh as UnstrGrid).BoundingBox;
			points[index] = ((UnstrGrid)mesh).Points;

			// With shared connectivity only frame 0's triangles are kept, and every frame indexes
			// them.
			if (sameCon) {
				if (index == 0)
					triangles[index] = ((UnstrGrid)mesh).GetCells(typeof(Triangle))[0];

			} else
				triangles[index] = ((UnstrGrid)mesh).GetCells(typeof(Triangle))[0];

			if (this.showColor) {
				// An empty attribute name means "search": every point attribute is scanned and the
				// last one of type ColorRGBA wins.
				if (colorAttrName == "") {
					foreach (string key in ((UnstrGrid)mesh).GetPointAttrsIds()) {
						UniformDataArray attr = ((UnstrGrid)mesh).GetPointAttrs(key);
						if (attr.ElemType == typeof(ColorRGBA))
							colors[index] = attr;
					}
					if (colors[index] == null)
						throw new FennoniaException(this, "ColorRGBA attribute not found.");
				} else
					colors[index] = ((UnstrGrid)mesh).GetPointAttrs(colorAttrName);
			}

			// A "Normal3D" point attribute is required: initBuffers reads it for every vertex.
			normals[index] = ((UnstrGrid)mesh).GetPointAttrs("Normal3D");

			// Builds the GPU buffers for this frame and makes it the displayed one.
			initBuffers(index, bb);
			currentMesh = index;
		}

		/// <summary>
		/// Computes the centering and fitting matrices from one mesh's bounding box; call it before
		/// rendering so the object sits in front of the camera.
		/// </summary>
		public void SetTransforms(TriangleMesh mesh) {
			bb = (mesh as UnstrGrid).BoundingBox;

			toCenter = Matrix.Identity * 
				Matrix.Translation((float)-((IVector)bb.MidPoint)[0], 
				(float)-((IVector)bb.MidPoint)[1], 
				(float)-((IVector)bb.MidPoint)[2]);

			// Extents along y and x of the box.
			float height = (float)(((IVector)bb.MaxPoint)[1]-((IVector)bb.MinPoint)[1]);
			float width = (float)(((IVector)bb.MaxPoint)[0]-((IVector)bb.MinPoint)[0]);
			float imageRatio = (float)ClientSize.Width/(float)ClientSize.Height;

			// A zero extent makes its ratio infinite in float arithmetic rather than throwing, so
			// the branches below avoid scaling by it.
			float vratio = 1/height;
			float oratio = imageRatio/width;
			
			if (height == 0) {
				scale *= Matrix.Scaling(oratio, oratio, oratio);
			} else {
				// Otherwise the larger ratio is used. Example: height 2, width 4, aspect 1.25
				// gives vratio 0.5 and oratio 0.3125, so the scale is 0.5.
				if (width == 0)
					scale *= Matrix.Scaling(vratio, vratio, vratio);
				else
					if (vratio>oratio)
						scale *= Matrix.Scaling(vratio, vratio, vratio);
					else
						scale *= Matrix.Scaling(oratio, oratio, oratio);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="meshCount">Number of sequences (i.e. time instants) to be displayed</param>
		/// <param name="sameConnectivity">Indicates whether all meshed are of the same connectivity</param>
		/// <param name="showColorAttribute">Indicates whether to show ColorRGBA attributes</param>
		/// <param name="colorAttributeName">Name of the attribute containg the ColorRGBA data</param>
		public SimpleDirectXRendererWindow(int meshCount, bool sameConnectivity, bool showColorAttribute, string colorAttributeName)
		{
			showColor = showColorAttribute;
			colorAttrName = colorAttributeName;
			this.meshCount = meshCount;
			this.sameCon = sameConnectivity;
			// Arrays are sized here once; SetMesh must be called with indexes below meshCount.
			points = new UniformDataArray[meshCount];
			if (sameCon) {
				ibs = new IndexBuffer[1];
				nibs = new IndexBuffer[1];
			} else {
				ibs = new IndexBuffer[meshCount];
				nibs = new IndexBuffer[meshCount];
			}
			vbs = new VertexBuffer[meshCount];
			if (sameCon)
				triangles = new UniformDataArray[1];
			else
				triangles = new UniformDataArray[meshCount];
			normals = new UniformDataArray[meshCount];
			if (showColor)
				colors = new UniformDataArray[meshCount];

			this.Width = 1280;
			this.Height = 1024;
			this.Text = "Simple DirectX Renderer for FENNONIA2";

			// If device creation fails, no event handlers or fonts are set up, and the window
			// shows nothing.
			if (D3DInit()) {
				initFonts();
			
				this.Paint += new System.Windows.Forms.PaintEventHandler(this.SimpleDirectXRendererWindow_Paint);
				this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SimpleDirectXRendererWindow_KeyPress);
				this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SimpleDirectXRendererWindow_KeyUp);
				this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SimpleDirectXRendererWindow_MouseDown);
				this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SimpleDirectXRendererWindow_MouseUp);
				this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SimpleDirectXRendererWindow_MouseMove);
				this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.SimpleDirectXRendererWindow_MouseWheel);

				device.Disposing += new System.EventHandler(this.device_Disposing);
			}
		}

		/// <summary>
		/// Wraps a 10pt monospace GDI font in a Direct3D font bound to the current device.
		/// </summary>
		private void initFonts() {
			System.Drawing.Font font = new System.Drawing.Font(FontFamily.GenericMonospace, 10);
			helpFont = new Microsoft.DirectX.Direct3D.Font(device, font);
			
		}

		/// <summary>
		/// Creates a windowed hardware device with a 16-bit depth buffer and software vertex
		/// processing; returns false and logs the message on DirectXException.
		/// </summary>
		private bool D3DInit() {
			try {
				PresentParameters presentParams = new PresentParameters();
				presentParams.Windowed = true;
				presentParams.SwapEffect = SwapEffect.Copy;
				presentParams.EnableAutoDepthStencil = true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;
				device = new Device(0,DeviceType.Hardware,this.Handle,CreateFlags.SoftwareVertexProcessing,presentParams);
			} catch (DirectXException caughtEx) {
				Console.WriteLine(caughtEx.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fills the vertex buffer and, when needed, the triangle and normal-line index buffers for
		/// one frame. The points, normals and (when colour is on) colours for this index must
		/// already be set.
		/// </summary>
		private void initBuffers(int index, BoundingBox bb) {

			// precompute normal vector length
			PointND point = (PointND)bb.MaxPoint - (PointND)bb.MinPoint;
			// Normal segments are 5% of the bounding-box diagonal; for example a diagonal of 10
			// gives segments of length 0.5.
			double bbDiag = Math.Sqrt(point.dotProduct(point));
			double normalLength = bbDiag*0.05;
			
			int pointCount = points[index].Count;

			if (showColor) {
				vbs[index] = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), pointCount*2, device, 
					Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Managed);
				CustomVertex.PositionNormalColored[] verts = 
					(CustomVertex.PositionNormalColored[])vbs[index].Lock(0, 0);
				for (int i = 0; i<pointCount; i++) {
					Point3D p = (Point3D)points[index][i];
					Normal3D n = (Normal3D)normals[index][i];
					verts[i].Position = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
					// The stored normal is the negated mesh normal, which affects lighting only.
					verts[i].Nx = -(float)n.Nx;
					verts[i].Ny = -(float)n.Ny;
					verts[i].Nz = -(float)n.Nz;
					verts[i].Color = ((ColorRGBA)colors[index][i]).GetInt();
				}
				for (int i = 0; i<pointCount; i++) {
					Point3D p = (Point3D)points[index][i];
					Normal3D n = (Normal3D)normals[index][i];
					// The second half of the buffer holds the tip of each normal segment, offset
					// along the un-negated normal.
					verts[i+pointCount].Position = new Vector3((float)(p.X+n.Nx*normalLength), (float)(p.Y+n.Ny*normalLength), (float)(p.Z+n.Nz*normalLength));
					verts[i+pointCount].Nx = -(float)n.Nx;
					verts[i+pointCount].Ny = -(float)n.Ny;
					verts[i+pointCount].Nz = -(float)n.Nz;
					verts[i+pointCount].Color = ((ColorRGBA)colors[index][i]).GetInt();
				}
				vbs[index].Unlock();
			} else {
				vbs[index] = new VertexBuffer(typeof(CustomVertex.PositionNormal), 2*pointCount, device, 
					Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Managed);
				CustomVertex.PositionNormal[] verts = 
					(CustomVertex.PositionNormal[])vbs[index].Lock(0, 0);
				for (int i = 0; i<pointCount; i++) {
					Point3D p = (Point3D)points[index][i];
					Normal3D n = (Normal3D)normals[index][i];
					verts[i].Position = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
					verts[i].Nx = -(float)n.Nx;
					verts[i].Ny = -(float)n.Ny;
					verts[i].Nz = -(float)n.Nz;
				}
				for (int i = 0; i<pointCount; i++) {
					Point3D p = (Point3D)points[index][i];
					Normal3D n = (Normal3D)normals[index][i];
					verts[i+pointCount].Position = new Vector3((float)(p.X+n.Nx*normalLength), (float)(p.Y+n.Ny*normalLength), (float)(p.Z+n.Nz*normalLength));
					verts[i+pointCount].Nx = -(float)n.Nx;
					verts[i+pointCount].Ny = -(float)n.Ny;
					verts[i+pointCount].Nz = -(float)n.Nz;
				}
				vbs[index].Unlock();
			}

			// With shared connectivity, index buffers are built only for frame 0; otherwise they
			// are built for every frame.
			if (sameCon && index == 0 || !sameCon) {
				ibs[index] = new IndexBuffer(typeof(ushort), triangles[index].Count* 3, device, 
					Usage.WriteOnly, Pool.Managed);
				ushort[] indices = (ushort[])ibs[index].Lock(0,0);
				// Indices are 16-bit, so triangle and vertex numbers are cast to ushort and the
				// loops stop at 65535.
				for (ushort i = 0; i < triangles[index].Count && i<65535; i++) {
					Triangle triangle = (Triangle)triangles[index][i];
					indices[3*i] = (ushort)triangle.V1;
					indices[3*i+1] = (ushort)triangle.V2;
					indices[3*i+2] = (ushort)triangle.V3;
				}

				ibs[index].Unlock();


				nibs[index] = new IndexBuffer(typeof(ushort), pointCount*2, device, 
					Usage.WriteOnly, Pool.Managed);
				indices = (ushort[])nibs[index].Lock(0,0);
				for (ushort i = 0; i < pointCount && i<65535; i++) {
					// Each line pairs surface vertex i with its tip at i+pointCount.
					indices[2*i] = (ushort)(i);
					indices[2*i+1] = (ushort)(i+pointCount);
				}

				nibs[index].Unlock();
			}

		}

		/// <summary>
		/// Applies fill, lighting and cull state and a single grey directional light; it runs
		/// inside each Render so toggles take effect next frame.
		/// </summary>
		private void setupDevice() {
			if (this.wireFrame)
				device.RenderState.FillMode = FillMode.WireFrame;
			else
				device.RenderState.FillMode = FillMode.Solid;
			
			if (lighting)
				device.RenderState.Lighting = true;
			else
				device.RenderState.Lighting = false;
			
			// culling holds 1, 2 or 3, cast straight to the Cull enum (none, clockwise,
			// counter-clockwise in Direct3D numbering).
			device.RenderState.CullMode = (Cull)culling;
			device.RenderState.NormalizeNormals = true;
			
			device.Lights[0].Type = LightType.Directional;
			device.Lights[0].Position = new Vector3(10, 10, 10);
			// Spherical direction: azimuth 0 and elevation 0 give (1, 0, 0); elevation rotates
			// toward +y.
			device.Lights[0].Direction = new Vector3((float)(Math.Cos(-lightAzimuth)*Math.Cos(lightElevation)), 
				(float)Math.Sin(lightElevation),
				(float)(Math.Sin(-lightAzimuth)*Math.Cos(lightElevation)));
			device.Lights[0].Diffuse = Color.FromArgb(128,128,128);
			device.Lights[0].Enabled = true;

		}

		protected override void OnPaintBackground(PaintEventArgs pevent) {
			// no background drawing -> no flickering
		}

		/// <summary>
		/// Renders the data set
		/// </summary>
		public void Render() {

			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer,
				Color.Black, 1.0f, 0);

			device.BeginScene();

			setupDevice();
			
			// Update projection matrix
			device.Transform.Projection = Matrix.PerspectiveFovLH(
				(float)Math.PI/4.0f,
				(float)this.ClientSize.Width/(float)this.ClientSize.Height, 0.01f, 50.0f);

			// Set up the view matrix.
			Matrix view = Matrix.Identity;
			// The view matrix moves the scene 5 units along +z, in front of the left-handed
			// camera, within the 0.01–50 clip range.
			view *= Matrix.Translation(0, 0, 5);

			device.Transform.View = view;

			// Managed DirectX uses row vectors, so the order is: centre first, then scale, then
			// user transformation.
			device.Transform.World = toCenter*scale*transformation;

			if (currentMesh > -1) {
				if (autorun)
					currentMesh = (System.Environment.TickCount/40)%this.meshCount;
				device.SetStreamSource (0, vbs[currentMesh], 0);
				if (showColor)
					device.VertexFormat = CustomVertex.PositionNormalColored.Format;
				else
					device.VertexFormat = CustomVertex.PositionNormal.Format;
				// Index buffers and triangle counts come from slot 0 when connectivity is shared.
				device.Indices = ibs[sameCon?0:currentMesh];

				Material material = new Material();
				
				material.Diffuse = Color.FromArgb(255, 255, 255);

				device.Material = material;

				device.DrawIndexedPrimitives
					(PrimitiveType.TriangleList, 0, 0, points[sameCon?0:currentMesh].Count, 0, triangles[sameCon?0:currentMesh].Count);

				if (showNormals) {
					material = new Material();
				
					material.Diffuse = Color.FromArgb(255, 0, 0);
					
					device.Material = material;

					device.Indices = nibs[sameCon?0:currentMesh];
					// Draws pointCount lines over all 2*pointCount vertices of the same vertex
					// buffer.
					device.DrawIndexedPrimitives
						(PrimitiveType.LineList, 0, 0, 2*points[sameCon?0:currentMesh].Count, 0, points[sameCon?0:currentMesh].Count);
				}
			
			}
			string str;
			if (showHelp) {
				// The counts shown are those of frame 0, so SetMesh(0, ...) must have run before
				// help is drawn.
				str = "\n\n"+ points[0].Count + " vertices\n" + triangles[0].Count + " triangles";
				helpFont.DrawText(null, helpString+"\n\n"+currentMesh+str, 
					new Rectangle(10, 10, ClientSize.Width-10, ClientSize.Height-10), 
					DrawTextFormat.NoClip, Color.FromArgb(255,255,255));
			}
			device.EndScene();
		
			device.Present();
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		private void SimpleDirectXRendererWindow_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			Render();
		}

		/// <summary>
		/// Each transform key post-multiplies a small step onto the accumulated transformation, so
		/// moves and rotations act in screen-aligned axes whatever the current orientation.
		/// </summary>
		private void SimpleDirectXRendererWindow_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			switch (e.KeyChar) {
				case 'a':
					transformation *= Matrix.Translation(-0.1f, 0, 0);
					break;
				case 's':
					transformation *= Matrix.Translation(0, -0.1f, 0);
					break;
				case 'd':
					transformation *= Matrix.Translation(0.1f, 0, 0);
					break;
				case 'w':
					transformation *= Matrix.Translation(0, 0.1f, 0);
					break;
				case 'r':
					transformation *= Matrix.Scaling(1.1f, 1.1f, 1.1f);
					break;
				case 'f':
					transformation *= Matrix.Scaling(0.9f, 0.9f, 0.9f);
					break;
				case 't':
					transformation *= Matrix.RotationX(0.1f);
					break;
				case 'g':
					transformation *= Matrix.RotationX(-0.1f);
					break;
				case 'h':
					transformation *= Matrix.RotationY(-0.1f);
					break;
				case 'j':
					transformation *= Matrix.RotationY(0.1f);
					break;
				case 'z':
					this.wireFrame = !this.wireFrame;
					break;
				case 'x':
					this.lighting = !this.lighting;
					break;
				case 'v':
					this.showHelp = !this.showHelp;
					break;
				case 'l':
					this.lightMoving = true;
					break;
				case 'c':
					culling++;
					// Cycles 1 → 2 → 3 → 1, staying within the valid cull values.
					if (culling == 4)
						culling = 1;
					break;
				case ',':
					// ',' and '.' step through frames with wraparound at both ends.
					currentMesh --;
					if (currentMesh < 0)
						currentMesh = meshCount-1;
					break;
				case '.':
					currentMesh ++;
					if (currentMesh == this.MeshCount)
						currentMesh = 0;
					break;
				case 'm':
					autorun = !autorun;
					break;
				case 'n':
					this.showNormals = !showNormals;
					break;

			}
		
		}

		private void SimpleDirectXRendererWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (e.Button == MouseButtons.Left)
				this.mouseLeft = true;
			if (e.Button == MouseButtons.Right)
				this.mouseRight = true;
		}

		private void SimpleDirectXRendererWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (e.Button == MouseButtons.Left)
				this.mouseLeft = false;
			if (e.Button == MouseButtons.Right)
				this.mouseRight = false;
		}

		/// <summary>
		/// Drag deltas are measured from the last stored position; 100 pixels of movement equal one
		/// radian or one unit of translation.
		/// </summary>
		private void SimpleDirectXRendererWindow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (mouseLeft) {
				int dx = this.mousePosition.X-e.X;
				int dy = this.mousePosition.Y-e.Y;
				// Horizontal drag rotates about y and vertical drag about x; the signs come from
				// using previous minus current position.
				this.transformation *= Matrix.RotationY((float)dx/100);
				this.transformation *= Matrix.RotationX((float)dy/100);
			}
			if (mouseRight) {
				int dx = e.X-this.mousePosition.X;
				int dy = this.mousePosition.Y-e.Y;
				this.transformation *= Matrix.Translation((float)dx/100, (float)dy/100, 0);
			}

			if (lightMoving) {
				int dx = this.mousePosition.X-e.X;
				int dy = this.mousePosition.Y-e.Y;
				lightAzimuth += (float)dx/100;
				lightElevation += (float)dy/100;
			}

			// store mouse position
			this.mousePosition = new System.Drawing.Point(e.X, e.Y);
		}

		private void SimpleDirectXRendererWindow_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
			int delta = e.Delta;
			// Zoom is exponential: one wheel notch of 120 gives 1.001^120 ≈ 1.127, and a negative
			// delta shrinks by the reciprocal.
			double magnif = Math.Pow(1.001, delta);
			scale *= Matrix.Scaling((float)magnif, (float)magnif, (float)magnif);
		}

		/// <summary>
		/// Releasing 'l' ends light steering, which the KeyPress 'l' case started.
		/// </summary>
		private void SimpleDirectXRendererWindow_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.L)
				this.lightMoving = false;
		}

		private void device_DeviceLost(object sender, System.EventArgs e) {
			if (helpFont != null)
				helpFont.Dispose();
		}

		private void device_DeviceReset(object sender, System.EventArgs e) {
			initFonts();
		}

		/// <summary>
		/// Releases the Direct3D font together with the device that owns it.
		/// </summary>
		private void device_Disposing(object sender, System.EventArgs e) {
			helpFont.Dispose();
		}
	}
}
