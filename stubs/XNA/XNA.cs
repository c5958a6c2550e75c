// Stand-in for XNA 3 (Microsoft.Xna.Framework and Microsoft.Xna.Framework.Graphics), which is Windows-only.
// It holds only the types and members 009 SimpleXNARenderer calls. It renders nothing: the game window is a
// WinForms form, the back buffer a bitmap that Clear fills with one colour and that is shown after each Draw.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
	/// <summary>Three floats (a position, or a colour as in the light settings).</summary>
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
		private bool exiting = false;

		public GameWindow Window
		{
			get { return window; }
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
	}

	/// <summary>The device: its back buffer is a bitmap shown on the game window after each Draw.</summary>
	public class GraphicsDevice
	{
		private PresentationParameters pp;
		private RenderState renderState = new RenderState();
		private Bitmap backBuffer;
		private Form form;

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

		public void ResolveBackBuffer(ResolveTexture2D texture)
		{
			texture.bitmap = new Bitmap(backBuffer);
		}

		internal void Present()
		{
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
}
