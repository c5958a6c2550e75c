using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
	/// <summary>
	/// Simple DirectX based renderer for Triangle meshes.
	/// </summary>
	[ModuleInfo("Brivirex Alrenor", "Simple DirectX based renderer for Triangle meshes.", IconName = "SimpleDirectXRenderer.ico")]
	
	/// <summary>
	/// Index of the requested mesh.
	/// </summary>
	[PortInfo("MeshIndex", "Index of the requested mesh.")]
	
	/// <summary>
	/// Input triangle mesh. When displaying an animation, then the mesh should be the frame indicated by the value at the MeshIndex port.
	/// </summary>
	[PortInfo("TriangleMesh", "Input triangle mesh. When displaying an animation, then the mesh should be the frame indicated by the value at the MeshIndex port.")]
	
	public class SimpleStereoDirectXRenderer : Module
	{
		/// <summary>
		/// Lets Execute wait until the window thread has loaded every mesh.
		/// </summary>
		ManualResetEvent windowDisplayed;

		bool showHelp = false;

		bool sameConnectivity = false;

		SimpleStereoDirectXRendererWindow renderWindow;

		/// <summary>
		/// Determines whether a help text will be initially displayed or not.
		/// </summary>
		[Description("Determines whether a help text will be initially displayed or not.")]
		public bool ShowHelp
		{
			get { return this.showHelp; }
			set { this.showHelp = value; }
		}
		/// <summary>
		/// Determines weher the input meshes have the same connectivity or not. If set to true, the only the connectivity information form the first mesh will be used. All remaining meshes must have the same number of vertices. Memory usage is lower when set to true.
		/// </summary>
		[Description("Determines weher the input meshes have the same connectivity or not. If set to true, the only the connectivity information form the first mesh will be used. All remaining meshes must have the same number of vertices. Memory usage is lower when set to true.")]
		public bool SameConnectivity
		{
			get { return this.sameConnectivity; }
			set { this.sameConnectivity = value; }
		}

		bool showColorAttribute = false;

		/// <summary>
		/// Determines wether an attribute of ColorRGBA type will be used as color source of the object. Set the colorAttributeName to specify which attribute to be used.
		/// </summary>
		[Description("Determines wether an attribute of ColorRGBA type will be used as color source of the object. Set the colorAttributeName to specify which attribute to be used.")]
		public bool ShowColorAttribute
		{
			get { return this.showColorAttribute; }
			set { this.showColorAttribute = value; }
		}

		string colorAttributeName = "";

		/// <summary>
		/// Name of the attribute to be rendered as object color. Must be a point attribute identifier of the ColorRGBA type.
		/// </summary>
		[Description("Name of the attribute to be rendered as object color. Must be a point attribute identifier of the ColorRGBA type.")]
		public string ColorAttributeName
		{
			get { return this.colorAttributeName; }
			set 
			{
				if (value != null)
				{
					this.colorAttributeName = value; 
				}
				else
				{
					throw new FennoniaException(this, "Null passed as color attribute name. Use an empty string when color attributa name is to be determined automatically.");
				}
			}
		}

		private int meshCount = 1;

		/// <summary>
		/// Number of meshes to be loaded.
		/// </summary>
		[Description("Number of meshes to be loaded.")]
		public int MeshCount
		{
			get { return this.meshCount; }
			set 
			{ 
				if (value > 0)
				{
					this.meshCount = value; 
				}
				else
				{
					throw new FennoniaException(this, "Mesh count for SimpleDirectXRenderer must be more than zero!");
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the SimpleStereoDirectXRenderer class with empty renderer window.
		/// </summary>
		public SimpleStereoDirectXRenderer() 
		{
			// add ingoing ports
			this.AddInPort("TriangleMesh", typeof(TriangleMesh), true, false);

			// add outgoing ports
			this.AddOutPort("MeshIndex", typeof(Integer), false);

			// initialize synchronization
			this.windowDisplayed = new ManualResetEvent(false);
		}		

		Thread windowThread;

		Exception windowThreadError;

		/// <summary>
		/// Executes the module.
		/// </summary>
		public override void Execute()
		{
			// initialize rendering thread
			this.windowThread = new Thread(new ThreadStart(ShowRenderWindow));
			// Registered only while Execute waits. After the window is shown the thread keeps
			// running the render loop on its own.
			this.AddRunningThread(this.windowThread);

			// set the thread to background mode / automatically ends when main thread is closed
			this.windowThread.IsBackground = true;

			// Reset before each start, so a signal left from an earlier run cannot release the
			// wait at once.
			this.windowDisplayed.Reset();
			this.windowThreadError = null;

			// start the rendering thread
			this.windowThread.Start();

			// Blocks the pipeline until all frames are loaded. Without this, the MeshIndex port
			// would be driven by the window thread while the pipeline runs on.
			this.windowDisplayed.WaitOne();

			this.RemoveRunningThread(this.windowThread);

			if (this.windowThreadError != null)
			{
				throw this.windowThreadError;
			}
		}

		void ShowRenderWindow()
		{
			bool deviceOK;
			string errString;
			// The window is created on this thread, so its messages must also be pumped here,
			// which the loop below does.
			this.renderWindow = new SimpleStereoDirectXRendererWindow(this.meshCount, 
				this.sameConnectivity, this.showColorAttribute, this.colorAttributeName, out deviceOK, out errString);

			if (!deviceOK)
			{
				this.windowThreadError = new FennoniaException(this, "Unable to initialize stereo rendering D3D device.");
				this.windowDisplayed.Set();
				return;
			}

			// cycle throu the temporal domain and load all meshes
			TriangleMesh mesh = null;

			// catch possible ThreadAbortExceptions for comfortable closing of the instance
			try
			{
				for (int iMesh = 0; iMesh < this.meshCount; iMesh++)
				{
					// set the MeshIndex port to indicate which mesh we want to load
					this.SetOutput("MeshIndex", new Integer(iMesh), false);
					// Each frame is pulled by first writing its index to MeshIndex, mirroring how
					// the composer requests frames.
					this.UpdateInput("TriangleMesh");
					mesh = (TriangleMesh) this.GetInput("TriangleMesh");
					// direct3d must manage the data
					this.renderWindow.SetMesh(iMesh, mesh);
					// Progress goes from 0 in steps of 1/meshCount and never reaches 1 here. For
					// example, 4 meshes give 0, 0.25, 0.5 and 0.75.
					this.ProgressInfo(((float) iMesh)/this.meshCount);
				}
				// initialize transform matrices with the last mesh - should be the same bounding dimensions as for the rest of the meshes
				this.renderWindow.SetTransforms(mesh);
				this.renderWindow.ShowHelp = this.showHelp;
				//show the window
				this.renderWindow.Show();
				this.windowDisplayed.Set();
			}
			catch (ThreadAbortException) 
			{
				// An abort during loading ends the thread without showing the window; the eye
				// windows close with this thread's other forms, and Execute stops waiting. Mono
				// raises the abort again inside this block unless it is reset.
				Thread.ResetAbort();
				foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
					if (!form.InvokeRequired)
						form.Close();
				this.windowDisplayed.Set();
				return;
			}
			catch (Exception ex)
			{
				this.windowThreadError = ex;
				// The eye windows, open since the window's construction, close with this thread's other forms.
				foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
					if (!form.InvokeRequired)
						form.Close();
				this.windowDisplayed.Set();
				return;
			}

			//render loop
			while(this.renderWindow.Created) 
			{
				// Runs until the window is closed. DoEvents keeps the window responsive because
				// this thread has no other message loop.
				this.renderWindow.Render();
				Application.DoEvents();
			}
		}
	}
}
