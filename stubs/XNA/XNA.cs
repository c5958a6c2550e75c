// Stand-in for XNA 3 (Microsoft.Xna.Framework, its Graphics and Content namespaces), which is Windows-only.
// It holds only the types and members 009 SimpleXNARenderer calls. It renders nothing: the game window is a
// WinForms form, the back buffer a bitmap that Clear fills with one colour and that is shown after each Draw.
// Primitives and sprite text are not drawn: the device keeps what each Draw hands it (DeviceCall), with the
// effect's settings, and hands the frame's calls to GraphicsDevice.Presented (not in XNA) when it presents.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
	/// <summary>Two floats (a position on the screen).</summary>
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>Three floats (a position, or a colour as in the light settings).</summary>
	[TypeConverter(typeof(Vector3Converter))]
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public override string ToString()
		{
			return "{X:" + X + " Y:" + Y + " Z:" + Z + "}";
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator *(Vector3 v, float f)
		{
			return new Vector3(v.X * f, v.Y * f, v.Z * f);
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3 Normalize(Vector3 v)
		{
			return v * (1 / (float)Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z));
		}
	}

	/// <summary>Reads and writes a Vector3 as "X, Y, Z" (the list separator of the culture), so a property grid edits it.</summary>
	public class Vector3Converter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (!(value is string))
				return base.ConvertFrom(context, culture, value);
			culture = culture ?? CultureInfo.CurrentCulture;
			string[] parts = ((string)value).Split(new string[] { culture.TextInfo.ListSeparator }, StringSplitOptions.None);
			if (parts.Length != 3)
				throw new ArgumentException("Three numbers are expected: X" + culture.TextInfo.ListSeparator + " Y" + culture.TextInfo.ListSeparator + " Z");
			return new Vector3(float.Parse(parts[0], culture), float.Parse(parts[1], culture), float.Parse(parts[2], culture));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != typeof(string) || !(value is Vector3))
				return base.ConvertTo(context, culture, value, destinationType);
			culture = culture ?? CultureInfo.CurrentCulture;
			Vector3 v = (Vector3)value;
			string separator = culture.TextInfo.ListSeparator + " ";
			return v.X.ToString(culture) + separator + v.Y.ToString(culture) + separator + v.Z.ToString(culture);
		}
	}

	/// <summary>A transformation; only the projection the window sets.</summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
		{
			Matrix m = new Matrix();
			m.M11 = 2 / width;
			m.M22 = 2 / height;
			m.M33 = 1 / (zNearPlane - zFarPlane);
			m.M43 = zNearPlane / (zNearPlane - zFarPlane);
			m.M44 = 1;
			return m;
		}
	}

	/// <summary>Time passed to Update and Draw.</summary>
	public class GameTime
	{
	}

	/// <summary>The game's window.</summary>
	public class GameWindow
	{
		internal Form form = new Form();

		internal GameWindow()
		{
			// The window is open (and counts among the open forms) from the game's construction on.
			form.Show();
		}

		public string Title
		{
			get { return form.Text; }
			set { form.Text = value; }
		}
	}

	/// <summary>A game: Run opens its window and calls Update and Draw until Exit is called or the window closes.</summary>
	public class Game
	{
		private GameWindow window = new GameWindow();
		internal GraphicsDeviceManager graphicsManager;
		private Graphics.GraphicsDevice device;
		private Content.ContentManager content = new Content.ContentManager();
		private bool exiting = false;

		public GameWindow Window
		{
			get { return window; }
		}

		public Content.ContentManager Content
		{
			get { return content; }
		}

		public Graphics.GraphicsDevice GraphicsDevice
		{
			get { return device; }
		}

		public void Run()
		{
			Graphics.PresentationParameters pp = new Graphics.PresentationParameters();
			pp.BackBufferWidth = graphicsManager.PreferredBackBufferWidth;
			pp.BackBufferHeight = graphicsManager.PreferredBackBufferHeight;
			graphicsManager.OnPreparingDeviceSettings(pp);
			Form form = window.form;
			form.ClientSize = new Size(pp.BackBufferWidth, pp.BackBufferHeight);
			if (graphicsManager.IsFullScreen)
			{
				form.FormBorderStyle = FormBorderStyle.None;
				form.WindowState = FormWindowState.Maximized;
			}
			form.FormClosed += delegate { exiting = true; };
			device = new Graphics.GraphicsDevice(pp, form);
			Initialize();
			form.Show();
			GameTime time = new GameTime();
			while (!exiting)
			{
				Application.DoEvents();
				Update(time);
				if (exiting)
					break;
				Draw(time);
				device.Present();
				Thread.Sleep(15);
			}
			OnExiting(this, EventArgs.Empty);
			if (!form.IsDisposed)
				form.Close();
		}

		public void Exit()
		{
			exiting = true;
		}

		protected virtual void Initialize()
		{
			LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void Update(GameTime gameTime)
		{
		}

		protected virtual void Draw(GameTime gameTime)
		{
		}

		protected virtual void OnExiting(object sender, EventArgs args)
		{
		}
	}

	/// <summary>Settings of the graphics device a game creates when it runs.</summary>
	public class GraphicsDeviceManager
	{
		private int width = 800;
		private int height = 600;
		private bool fullScreen = false;
		private bool preferMultiSampling = false;

		public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

		public GraphicsDeviceManager(Game game)
		{
			game.graphicsManager = this;
		}

		public int PreferredBackBufferWidth
		{
			get { return width; }
			set { width = value; }
		}

		public int PreferredBackBufferHeight
		{
			get { return height; }
			set { height = value; }
		}

		public bool IsFullScreen
		{
			get { return fullScreen; }
			set { fullScreen = value; }
		}

		public bool PreferMultiSampling
		{
			get { return preferMultiSampling; }
			set { preferMultiSampling = value; }
		}

		internal void OnPreparingDeviceSettings(Graphics.PresentationParameters pp)
		{
			if (PreparingDeviceSettings != null)
				PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(new GraphicsDeviceInformation(pp)));
		}
	}

	public class GraphicsDeviceInformation
	{
		private Graphics.PresentationParameters presentationParameters;

		internal GraphicsDeviceInformation(Graphics.PresentationParameters pp)
		{
			presentationParameters = pp;
		}

		public Graphics.PresentationParameters PresentationParameters
		{
			get { return presentationParameters; }
		}
	}

	public class PreparingDeviceSettingsEventArgs : EventArgs
	{
		private GraphicsDeviceInformation info;

		internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation info)
		{
			this.info = info;
		}

		public GraphicsDeviceInformation GraphicsDeviceInformation
		{
			get { return info; }
		}
	}
}

namespace Microsoft.Xna.Framework.Graphics
{
	public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }

	public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }

	public enum MultiSampleType { None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, FiveSamples = 5,
		SixSamples = 6, SevenSamples = 7, EightSamples = 8, NineSamples = 9, TenSamples = 10, ElevenSamples = 11, TwelveSamples = 12,
		ThirteenSamples = 13, FourteenSamples = 14, FifteenSamples = 15, SixteenSamples = 16 }

	public enum SurfaceFormat { Color = 1 }

	public enum ImageFileFormat { Png = 3 }

	public enum PrimitiveType { LineList = 2, TriangleList = 4 }

	public enum VertexElementFormat { Vector3 = 2, Color = 4 }

	public enum VertexElementMethod { Default = 0 }

	public enum VertexElementUsage { Position = 0, Normal = 3, Color = 10 }

	/// <summary>An RGBA colour of bytes.</summary>
	public struct Color
	{
		private byte r, g, b, a;

		public Color(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public byte R { get { return r; } set { r = value; } }
		public byte G { get { return g; } set { g = value; } }
		public byte B { get { return b; } set { b = value; } }
		public byte A { get { return a; } set { a = value; } }

		public static Color Black
		{
			get { return new Color(0, 0, 0, 255); }
		}

		public static Color White
		{
			get { return new Color(255, 255, 255, 255); }
		}

		public override string ToString()
		{
			return "{R:" + r + " G:" + g + " B:" + b + " A:" + a + "}";
		}
	}

	public class PresentationParameters
	{
		public int BackBufferWidth;
		public int BackBufferHeight;
		public MultiSampleType MultiSampleType = MultiSampleType.None;
		public int MultiSampleQuality = 0;
	}

	/// <summary>Render states; kept, not applied (nothing is rasterized).</summary>
	public class RenderState
	{
		public FillMode FillMode = FillMode.Solid;
		public CullMode CullMode = CullMode.CullCounterClockwiseFace;
		public bool MultiSampleAntiAlias = true;
		public bool DepthBufferEnable = true;
	}

	/// <summary>One field of a vertex; the stand-in reads no vertex data, so nothing is kept.</summary>
	public struct VertexElement
	{
		public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
		{
		}
	}

	public class VertexDeclaration
	{
		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
		{
		}
	}

	/// <summary>
	/// Not an XNA type: a call the device (or a sprite batch of it) was handed in a Draw, with the settings of the effect
	/// whose pass was begun; what a test can look at, since nothing is drawn.
	/// </summary>
	public class DeviceCall
	{
		/// <summary>DrawUserIndexedPrimitives, DrawUserPrimitives, DrawString or ResolveBackBuffer.</summary>
		public string Method;
		public PrimitiveType PrimitiveType;
		public Array VertexData;
		public int VertexOffset;
		public int NumVertices;
		public int[] IndexData;
		public int IndexOffset;
		public int PrimitiveCount;
		public bool LightingEnabled;
		public bool VertexColorEnabled;
		public Vector3 DiffuseColor;
		public Vector3 SpecularColor;
		public string Text;
		public Vector2 Position;
		public Color Color;
	}

	/// <summary>The device: its back buffer is a bitmap shown on the game window after each Draw; draw calls are kept.</summary>
	public class GraphicsDevice
	{
		private PresentationParameters pp;
		private RenderState renderState = new RenderState();
		private Bitmap backBuffer;
		private Form form;
		private List<DeviceCall> calls = new List<DeviceCall>();
		internal BasicEffect effect;

		public VertexDeclaration VertexDeclaration;

		/// <summary>Not in XNA: raised when a frame is presented, with the calls its Draw handed the device.</summary>
		public static event Action<DeviceCall[]> Presented;

		internal GraphicsDevice(PresentationParameters pp, Form form)
		{
			this.pp = pp;
			this.form = form;
			backBuffer = new Bitmap(pp.BackBufferWidth, pp.BackBufferHeight);
		}

		public PresentationParameters PresentationParameters
		{
			get { return pp; }
		}

		public RenderState RenderState
		{
			get { return renderState; }
		}

		public void Clear(Color color)
		{
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(backBuffer))
				g.Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
		}

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct
		{
			Record(new DeviceCall { Method = "DrawUserIndexedPrimitives", PrimitiveType = primitiveType, VertexData = vertexData, VertexOffset = vertexOffset,
				NumVertices = numVertices, IndexData = indexData, IndexOffset = indexOffset, PrimitiveCount = primitiveCount });
		}

		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
		{
			Record(new DeviceCall { Method = "DrawUserPrimitives", PrimitiveType = primitiveType, VertexData = vertexData, VertexOffset = vertexOffset, PrimitiveCount = primitiveCount });
		}

		public void ResolveBackBuffer(ResolveTexture2D texture)
		{
			texture.bitmap = new Bitmap(backBuffer);
			Record(new DeviceCall { Method = "ResolveBackBuffer" });
		}

		internal void Record(DeviceCall call)
		{
			if (effect != null)
			{
				call.LightingEnabled = effect.LightingEnabled;
				call.VertexColorEnabled = effect.VertexColorEnabled;
				call.DiffuseColor = effect.DirectionalLight0.DiffuseColor;
				call.SpecularColor = effect.DirectionalLight0.SpecularColor;
			}
			calls.Add(call);
		}

		internal void Present()
		{
			if (Presented != null)
				Presented(calls.ToArray());
			calls.Clear();
			if (!form.IsDisposed && form.Visible)
				using (System.Drawing.Graphics g = form.CreateGraphics())
					g.DrawImage(backBuffer, 0, 0);
		}
	}

	/// <summary>A texture the back buffer is resolved into, so it can be saved.</summary>
	public class ResolveTexture2D
	{
		internal Bitmap bitmap;

		public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
		{
		}

		public void Save(string filename, ImageFileFormat format)
		{
			bitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
		}
	}

	public class EffectPool
	{
	}

	public class BasicDirectionalLight
	{
		public Vector3 DiffuseColor = new Vector3(1, 1, 1);
		public Vector3 SpecularColor = new Vector3(0, 0, 0);
	}

	/// <summary>The effect's settings are only kept; the device hands them on with the calls made while its pass is begun.</summary>
	public class BasicEffect
	{
		private BasicDirectionalLight directionalLight0 = new BasicDirectionalLight();
		private EffectTechnique technique;

		public bool LightingEnabled;
		public bool VertexColorEnabled;
		public Matrix Projection;

		public BasicEffect(GraphicsDevice device, EffectPool effectPool)
		{
			technique = new EffectTechnique(new EffectPass(device, this));
		}

		public BasicDirectionalLight DirectionalLight0
		{
			get { return directionalLight0; }
		}

		public EffectTechnique CurrentTechnique
		{
			get { return technique; }
		}

		public void EnableDefaultLighting()
		{
			LightingEnabled = true;
		}

		public void Begin()
		{
		}

		public void End()
		{
		}
	}

	public class EffectTechnique
	{
		private EffectPass[] passes;

		internal EffectTechnique(EffectPass pass)
		{
			passes = new EffectPass[] { pass };
		}

		public EffectPass[] Passes
		{
			get { return passes; }
		}
	}

	public class EffectPass
	{
		private GraphicsDevice device;
		private BasicEffect effect;

		internal EffectPass(GraphicsDevice device, BasicEffect effect)
		{
			this.device = device;
			this.effect = effect;
		}

		public void Begin()
		{
			device.effect = effect;
		}

		public void End()
		{
			device.effect = null;
		}
	}

	public class SpriteFont
	{
		internal SpriteFont()
		{
		}
	}

	/// <summary>Text is not drawn: each string is kept as a call of the device.</summary>
	public class SpriteBatch
	{
		private GraphicsDevice device;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			device = graphicsDevice;
		}

		public void Begin()
		{
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
		{
			device.Record(new DeviceCall { Method = "DrawString", Text = text, Position = position, Color = color });
		}

		public void End()
		{
		}
	}
}

namespace Microsoft.Xna.Framework.Content
{
	/// <summary>Loads no asset files: a font asked for is a font of the stand-in.</summary>
	public class ContentManager
	{
		internal ContentManager()
		{
		}

		public T Load<T>(string assetName)
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}
}
