// Stand-in for Managed DirectX 1.1 Direct3D (namespace Microsoft.DirectX.Direct3D), with only the members
// that the example renderers (002 SimpleDirectXRendererWindow, SimpleStereoDirectXRendererWindow) call.
// It is not a renderer: a Surface is a bitmap the size of its window; Device.Clear fills the current
// render target, Font.DrawText writes text into it, and Device.Present / SwapChain.Present copy it onto
// the window. Primitives are not drawn (DrawIndexedPrimitives does nothing); buffers hold the arrays the
// windows fill; render states, lights, transforms and materials are only kept.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D {
	public enum DeviceType { Hardware = 1 }
	[Flags]
	public enum CreateFlags { PureDevice = 0x10, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
	public enum SwapEffect { Flip = 2, Copy = 3 }
	public enum DepthFormat { D16 = 80 }
	public enum Format { X8R8G8B8 = 22 }
	public enum Usage { WriteOnly = 8 }
	public enum Pool { Managed = 1 }
	public enum FillMode { WireFrame = 2, Solid = 3 }
	/// <summary>Culling modes; the windows cycle through the values 1..3.</summary>
	public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
	public enum LightType { Directional = 3 }
	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum PrimitiveType { LineList = 2, TriangleList = 4 }
	public enum DrawTextFormat { NoClip = 0x100 }
	public enum MultiSampleType { None = 0 }
	[Flags]
	public enum VertexFormats { Position = 2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }
	public enum LockFlags { None = 0 }
	public enum BackBufferType { Mono = 0 }

	public class DeviceLostException : DirectXException {
	}

	public class DeviceNotResetException : DirectXException {
	}

	/// <summary>
	/// Presentation settings of a device or swap chain.
	/// </summary>
	public class PresentParameters {
		public bool Windowed;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
		public int BackBufferCount;
		public Format BackBufferFormat;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public Control DeviceWindow;
	}

	/// <summary>
	/// Display mode of an adapter.
	/// </summary>
	public struct DisplayMode {
		public Format Format;
	}

	/// <summary>
	/// Information on the (single) display adapter.
	/// </summary>
	public class AdapterInformation {
		public int Adapter {
			get { return 0; }
		}

		public DisplayMode CurrentDisplayMode {
			get {
				DisplayMode mode = new DisplayMode();
				mode.Format = Format.X8R8G8B8;
				return mode;
			}
		}
	}

	/// <summary>
	/// The adapters of the machine: one.
	/// </summary>
	public class AdapterListCollection {
		private AdapterInformation adapter = new AdapterInformation();

		public AdapterInformation this[int index] {
			get { return adapter; }
		}

		public AdapterInformation Default {
			get { return adapter; }
		}
	}

	public static class Manager {
		private static AdapterListCollection adapters = new AdapterListCollection();

		public static AdapterListCollection Adapters {
			get { return adapters; }
		}
	}

	/// <summary>
	/// An image to render into: a bitmap kept at the client size of its window.
	/// </summary>
	public class Surface {
		private Control window;
		private Bitmap bitmap;

		internal Surface(Control window) {
			this.window = window;
		}

		internal Bitmap Bitmap {
			get {
				Size size = window.ClientSize;
				size = new Size(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
				if (bitmap == null || bitmap.Size != size) {
					if (bitmap != null)
						bitmap.Dispose();
					bitmap = new Bitmap(size.Width, size.Height);
				}
				return bitmap;
			}
		}

		internal void Present() {
			if (window.IsDisposed || !window.IsHandleCreated)
				return;
			using (Graphics g = window.CreateGraphics())
				g.DrawImageUnscaled(Bitmap, 0, 0);
		}

		public void ReleaseGraphics() {
		}

		public void Dispose() {
			if (bitmap != null)
				bitmap.Dispose();
			bitmap = null;
		}
	}

	/// <summary>
	/// A further back buffer shown on its own window.
	/// </summary>
	public class SwapChain {
		private Surface backBuffer;

		public SwapChain(Device device, PresentParameters presentationParameters) {
			backBuffer = new Surface(presentationParameters.DeviceWindow);
		}

		private bool disposed;

		public bool Disposed {
			get { return disposed; }
		}

		public void Dispose() {
			disposed = true;
		}

		public Surface GetBackBuffer(int backBuffer, BackBufferType type) {
			return this.backBuffer;
		}

		public void Present() {
			backBuffer.Present();
		}
	}

	public class RenderStates {
		public FillMode FillMode;
		public bool Lighting;
		public Cull CullMode;
		public bool NormalizeNormals;
	}

	public class Light {
		public LightType Type;
		public Vector3 Position;
		public Vector3 Direction;
		public Color Diffuse;
		public bool Enabled;
	}

	public class Lights {
		private Light[] lights = { new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light() };

		public Light this[int index] {
			get { return lights[index]; }
		}
	}

	public class Transforms {
		public Matrix Projection;
		public Matrix View;
		public Matrix World;
	}

	public struct Material {
		public Color Diffuse;
	}

	/// <summary>
	/// Buffer of vertices, held as an array of the vertex type.
	/// </summary>
	public class VertexBuffer {
		private Array data;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool) {
			data = Array.CreateInstance(typeVertexType, numVerts);
		}

		public Array Lock(int offsetToLock, LockFlags flags) {
			return data;
		}

		public void Unlock() {
		}
	}

	/// <summary>
	/// Buffer of indices, held as an array of the index type.
	/// </summary>
	public class IndexBuffer {
		private Array data;

		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool) {
			data = Array.CreateInstance(typeIndexType, numberIndices);
		}

		public Array Lock(int offsetToLock, LockFlags flags) {
			return data;
		}

		public void Unlock() {
		}
	}

	public static class CustomVertex {
		public struct PositionNormal {
			public Vector3 Position;
			public float Nx, Ny, Nz;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
		}

		public struct PositionNormalColored {
			public Vector3 Position;
			public float Nx, Ny, Nz;
			public int Color;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
		}

		public struct PositionNormalTextured {
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
		}
	}

	public class Sprite {
	}

	/// <summary>
	/// Text drawn into the device's current render target.
	/// </summary>
	public class Font : IDisposable {
		private Device device;
		private System.Drawing.Font font;

		public Font(Device device, System.Drawing.Font font) {
			this.device = device;
			this.font = font;
		}

		public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color) {
			using (Graphics g = Graphics.FromImage(device.RenderTarget.Bitmap))
			using (SolidBrush brush = new SolidBrush(color))
				g.DrawString(text, font, brush, rect);
			return font.Height;
		}

		public void Dispose() {
		}
	}

	/// <summary>
	/// The rendering device of a window.
	/// </summary>
	public class Device {
		private Surface backBuffer;
		private Surface renderTarget;
		private RenderStates renderState = new RenderStates();
		private Lights lights = new Lights();
		private Transforms transform = new Transforms();

		public VertexFormats VertexFormat;
		public IndexBuffer Indices;
		public Material Material;
		public Surface DepthStencilSurface;

		public event EventHandler Disposing;
		public event CancelEventHandler DeviceResizing;

		public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
			: this(adapter, deviceType, Control.FromHandle(renderWindowHandle), behaviorFlags, presentationParameters) {
		}

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters) {
			backBuffer = renderTarget = new Surface(renderWindow);
		}

		public RenderStates RenderState {
			get { return renderState; }
		}

		public Lights Lights {
			get { return lights; }
		}

		public Transforms Transform {
			get { return transform; }
		}

		internal Surface RenderTarget {
			get { return renderTarget; }
		}

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget) {
			this.renderTarget = renderTarget;
		}

		public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int multiSampleQuality, bool discard) {
			return new Surface(null);
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) {
			if ((flags & ClearFlags.Target) != 0)
				using (Graphics g = Graphics.FromImage(renderTarget.Bitmap))
					g.Clear(color);
		}

		public void BeginScene() {
		}

		public void EndScene() {
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) {
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) {
		}

		public void Present() {
			backBuffer.Present();
		}

		public void TestCooperativeLevel() {
		}

		public void Reset(params PresentParameters[] presentationParameters) {
		}
	}
}
