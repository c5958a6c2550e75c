using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Examples
{
    /// <summary>
    /// Simple DirectX based renderer for Triangle meshes.
    /// </summary>
    [ModuleInfo("Alex Sample", "Simple DirectX based renderer for Triangle meshes.", IconName = "SimpleDirectXRenderer.ico")]
    [PortInfo("TriangleMesh", "Input triangle mesh. When displaying an animation, then the mesh should be the frame indicated by the value at the MeshIndex port.")]
    [PortInfo("MeshIndex", "Index of the requested mesh.")]
    public class SimpleDirectXRenderer
         : Module
    {
        /// <summary>
        /// Event used to inform background thread that the window has been fully initialized.
        /// </summary>
        ManualResetEvent windowDisplayed;

        bool showHelp;

        bool sameConnectivity;

        bool showColorAttribute;

        /// <summary>
        /// Specifies whether a color attribute should be used when rendering.
        /// </summary>
        [Description("Determines wether an attribute of ColorRGBA type will be used as color source of the object. Set the colorAttributeName to specify which attribute to be used.")]
        public bool ShowColorAttribute
        {
            get { return showColorAttribute; }
            set { showColorAttribute = value; }
        }

        string colorAttributeName = "";

        /// <summary>
        /// Name of a color attribute to be rendered.
        /// </summary>
        [Description("Name of the attribute to be rendered as object color. Must be a point attribute identifier of the ColorRGBA type.")]
        public string ColorAttributeName
        {
            get { return colorAttributeName; }
            set
            {
                // An empty name is allowed; null is rejected so the window always receives a
                // string.
                if (value != null)
                    colorAttributeName = value;
                else
                    throw new FennoniaException(this, "Null passed as color attribute name. Use an empty string when color attributa name is to be determined automatically.");
            }
        }

        int meshCount = 1;

        /// <summary>
        /// Number of meshes to be loaded.
        /// </summary>
        [Description("Number of meshes to be loaded.")]
        public int MeshCount
        {
            get { return meshCount; }
            set
            {
                // Zero or negative counts are rejected, so the loading loop runs at least once and
                // the progress division never divides by zero.
                if (value > 0)
                    meshCount = value;
                else
                    throw new FennoniaException(this, "Mesh count for SimpleDirectXRenderer must be more than zero!");
            }
        }

        /// <summary>
        /// Specifies whether help text should initially be displayed.
        /// </summary>
        /// <example>If true, the help text will be initially visible.</example>
        [Description("Determines whether a help text will be initially displayed or not.")]
        public bool ShowHelp
        {
            get { return showHelp; }
            set { showHelp = value; }
        }

        /// <summary>
        /// Specifies whether only one mesh connectivity should be used.
        /// </summary>
        /// <example>If true, only the connectivity of the first mesh will be loaded (and used for all subsequent meshes). This is more efficient when using dynamic meshes.</example>
        [Description("Determines weher the input meshes have the same connectivity or not. If set to true, the only the connectivity information form the first mesh will be used. All remaining meshes must have the same number of vertices. Memory usage is lower when set to true.")]
        public bool SameConnectivity
        {
            get { return sameConnectivity; }
            set { sameConnectivity = value; }
        }

        /// <summary>
        /// The associated render window.
        /// </summary>
        SimpleDirectXRendererWindow renderWindow;

        /// <summary>
        /// Thread used for graphics.
        /// </summary>
        Thread windowThread;

        Exception windowThreadError;

        /// <summary>
        /// Initialize SimpleDirectXRenderer with one input and one output.
        /// </summary>
        public SimpleDirectXRenderer()
            : base()
        {
            // The mesh input is requested on demand once per frame in ShowRenderWindow.
            this.AddInPort("TriangleMesh", typeof(TriangleMesh), true, false);

            // The index output tells the upstream module which frame to produce next.
            this.AddOutPort("MeshIndex", typeof(Integer), false);

            // Starts unsignalled; Execute resets it before each run so a signal from a previous
            // run cannot release the wait early.
            windowDisplayed = new ManualResetEvent(false);
        }

        /// <summary>
        /// Execute this module.
        /// </summary>
        public override void Execute()
        {
            // create the sub-thread to display the window
            windowThread = new Thread(ShowRenderWindow);
            this.AddRunningThread(windowThread);
            // A background thread does not keep the process alive once the foreground threads end.
            windowThread.IsBackground = true;

            // wait for the window to be fully displayed
            windowDisplayed.Reset();
            windowThreadError = null;
            windowThread.Start();
            // Blocks until the window thread has loaded every mesh and signalled, so Execute
            // returns only once the scene is shown. If the loop throws, the event is set too,
            // and an error other than a thread abort is thrown here.
            windowDisplayed.WaitOne();
            this.RemoveRunningThread(windowThread);

            if (windowThreadError != null)
            {
                throw windowThreadError;
            }
        }

        /// <summary>
        /// Handles DirectX graphics.
        /// </summary>
        private void ShowRenderWindow()
        {
            // The window is built on this thread so its handle and message loop belong here, not
            // to the calling thread.
            renderWindow = new SimpleDirectXRendererWindow(meshCount, sameConnectivity, showColorAttribute, colorAttributeName);

            // Holds the last mesh loaded after the loop; with meshCount at least 1 it is never
            // null when the transforms are set.
            TriangleMesh transformSourceMesh = null;

            try
            {
                for (int meshIndex = 0; meshIndex < meshCount; meshIndex++)
                {
                    // set the requested mesh index on the out port
                    this.SetOutput("MeshIndex", new Integer(meshIndex), false);

                    // get the input mesh
                    this.UpdateInput("TriangleMesh");
                    // The input is pulled after MeshIndex is set, so the upstream module sees the
                    // index of the frame it must supply.
                    transformSourceMesh = (TriangleMesh)GetInput("TriangleMesh");

                    // load the mesh into the buffers
                    renderWindow.SetMesh(meshIndex, transformSourceMesh);
                    // Reports the share done before this mesh, so it reaches
                    // (meshCount-1)/meshCount, e.g. 0.75 for four meshes, never 1.
                    base.ProgressInfo((float)meshIndex / (float)meshCount);
                }

                // zoom so that the complete scene is visible
                renderWindow.SetTransforms(transformSourceMesh);

                // use the module settings for help display
                renderWindow.ShowHelp = showHelp;

                // show up the window
                renderWindow.Show();

                // inform the main thread to continue execution, once the window is open
                windowDisplayed.Set();
            }
            catch (ThreadAbortException)
            {
                // An abort during loading exits before the window is shown; windowDisplayed is
                // set so that Execute stops waiting.
                windowDisplayed.Set();
                return;
            }
            catch (Exception ex)
            {
                windowThreadError = ex;
                windowDisplayed.Set();
                return;
            }

            // loop while the window is open
            while (renderWindow.Created)
            {
                // The sleep limits the loop to roughly one frame per 10 ms so the thread does not
                // spin a core; DoEvents then pumps this thread's messages, as the window has no
                // Application.Run loop.
                System.Threading.Thread.Sleep(10);
                renderWindow.Render();
                Application.DoEvents();
            }
        }
    }
}
