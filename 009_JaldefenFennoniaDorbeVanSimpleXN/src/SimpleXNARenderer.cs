using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System;
using System.ComponentModel;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Jaldefen.Fennonia.Numerics;


namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
    /// <summary>
    /// Simple viewer for unstructured grid data using XNA.
    /// </summary>
    [PortInfo("UnstrGrid", "Input UnstrGrid mesh. When displaying an animation, then the mesh should be the frame indicated by the value at the MeshIndex port.")]
    [PortInfo("MeshCount", "The number of meshes in the animation. (optional)")]
    [PortInfo("MeshIndex", "Index of the requested mesh.")]
    public class SimpleXNARenderer : Module
    {
        #region Basic_module_Operation
        /// <summary>
        /// Connect Ports, that takes part in module operation.
        /// </summary>
        public SimpleXNARenderer() :
            base()
        {
            // Add ports.
            AddInPort("UnstrGrid", typeof(UnstrGrid), true, false);
            // MeshCount is optional. When it is unlinked, Execute falls back to the MeshCount
            // parameter instead.
            AddInPort("MeshCount", typeof(Integer), false);
            // MeshIndex is an output. The module drives it before each UpdateInput("UnstrGrid"),
            // so the upstream module produces the frame with that index.
            AddOutPort("MeshIndex", typeof(Integer), false);
            
            // Manual reset event, helps to synchronize process.
            windowDisplayed = new ManualResetEvent(false);
        }
        
        /// <summary>
        /// Execute all of the Operations of Module - this is a module entry.
        /// </summary>
        public override void Execute()
        {
            // Determine mesh count, in case that there is a need of for loop.
            if (GetInPort("MeshCount").Link == null)
                meshCount = userMeshCount;
            else
            {
                // The input must be refreshed before GetInput, otherwise the value read may be
                // left over from an earlier run.
                UpdateInput("MeshCount");
                meshCount = (int)((Integer)GetInput("MeshCount"));
            }
            
            // Jaldefen.FENNONIA asks user to create other thread if any time consuming operations take place.
            windowThread = new Thread(new ThreadStart(ShowRenderWindow));
            // The thread is registered only while the window is being set up. It is removed again
            // as soon as windowDisplayed is signalled, so the render loop keeps running after
            // Execute returns.
            AddRunningThread( windowThread );
            windowThread.IsBackground = true;
            // Reset is needed because the event is manual-reset. A Set left over from a previous
            // Execute would otherwise let WaitOne return at once, before the new window's meshes
            // are loaded.
            windowDisplayed.Reset(); // synchronization
            loadError = null;
            windowThread.Start();
            // This blocks until ShowRenderWindow has loaded every frame and set windowDisplayed.
            // If loading fails, the event is still set and the failure is reported here.
            windowDisplayed.WaitOne(); // synchronization
            RemoveRunningThread( windowThread );
            if (loadError != null)
                throw new FennoniaException(this, loadError.Message);
        }
        
        #endregion
        #region Parameters
        [Description("Determines wether an width of Window. Set the width to specify window width.")]
        public int Width
        {
            set 
            {
                // Zero and negative widths are rejected with an exception rather than clamped.
                if (value > 0)
                    width = value;
                else
                    throw new FennoniaException(this, "Window width must be more than zero!");
            }
            get { return width; }
        }
        [Description("Determines wether an height of Window. Set the width to specify window height.")]
        public int Height
        {
            set 
            {
                // The same rule applies as for Width: the value must be strictly positive.
                if (value > 0)
                    height = value;
                else
                    throw new FennoniaException(this, "Window height must be more than zero!");
            }
            get { return height; }
        }
        [Description("Determines if the window will run in fullscreen.")]
        public bool Fullscreen
        {
            set 
            {
                fullscreen = value;
            }
            get { return fullscreen; }
        }
        [Description("Determines Antialiasing MultiSample type.")]
        public MultiSampleType AntialiasingType
        {
            set 
            {
                antialiasingType = value;
            }
            get { return antialiasingType; }
        }
        [Description("Determines Antialiasing MultiSample quality.")]
        public byte AntialiasingQuality
        {
            set 
            {
                antialiasingQuality = value;
            }
            get { return antialiasingQuality; }
        }
        
        [Description("Determines color of Window.")]
        public Color BackgroundColor
        {
            set 
            {
                backgroundColor = value;
            }
            get { return backgroundColor; }
        }
        
        [Description("Number of meshes to be loaded.")]
        public int MeshCount
        {
            set
            {
                // At least one frame is required. The frame loop and the progress ratio in
                // ShowRenderWindow both depend on this value.
                if (value > 0)
                    userMeshCount = value;
                else
                    throw new FennoniaException(this, "Mesh count for SimpleDirectXRenderer must be more than zero!");
            }
            get { return userMeshCount; }
        }
        
        [Description("Determines weher the input meshes have the same connectivity or not. If set to true, the only the connectivity information form the first mesh will be used. All remaining meshes must have the same number of vertices. Memory usage is lower when set to true.")]
        public bool SameConnectivity
        {
            set
            {
                sameConnectivity = value;
            }
            get { return sameConnectivity; }
        }
        
        [Description("Name of the attribute to be rendered as object color. Must be a point attribute identifier of the ColorRGBA type.")]
        public string ColorAttributeName
        {
            set
            {
                // Null is refused. An empty string is the documented way to request automatic
                // selection of the attribute.
                if (value != null)
                    colorAttributeName = value;
                else
                    throw new FennoniaException(this, "Null passed as color attribute name. Use an empty string when color attributa name is to be determined automatically.");
            }
            get { return colorAttributeName; }
        }
        
        [Description("Determines wether an attribute of ColorRGBA type will be used as color source of the object. Set the colorAttributeName to specify which attribute to be used.")]
        public bool ShowColorAttribute
        {
            set
            {
                showColorAttribute = value;
            }
            get { return showColorAttribute; }
        }
        
        [Description("Name of the attribute to be rendered as lines. Must be a point attribute identifier of the PointND type.")]
        public string VectorAttributeName
        {
            set
            {
                // Null is refused here too, and an empty string again means automatic selection.
                if (value != null)
                    vectorAttributeName = value;
                else
                    throw new FennoniaException(this, "Null passed as vector attribute name. Use an empty string when vector attribute name is to be determined automatically.");
            }
            get { return vectorAttributeName; }
        }
        
        [Description("Determines wether an attribute of PointND type will be displayed. Set the vectorAttributeName to specify which attribute to be used.")]
        public bool ShowVectorAttribute
        {
            set
            {
                showVectorAttribute = value;
            }
            get { return showVectorAttribute; }
        }
        /// <summary>
        /// Some parameters outer window.
        /// </summary>
        #region Data_Members
        // Window properties
        int width = 800;
        int height = 600;
        bool fullscreen = false;
        Color backgroundColor = Color.Black;
        
        // Antialiasing and properties
        MultiSampleType antialiasingType = MultiSampleType.None;
        byte antialiasingQuality = 2;
        
        bool sameConnectivity = false;
        bool showColorAttribute = false;
        bool showVectorAttribute = false;
        string colorAttributeName = "";
        string vectorAttributeName = "";
        // Mesh count
        int userMeshCount = 1;
        #endregion
        #endregion
        #region Algorithm
        /// <summary>
        /// This method open window and all logic is done here.
        /// </summary>
        private void ShowRenderWindow()
        {
            // Create render window.
            renderWindow = new SimpleXNARendererWindow(meshCount, sameConnectivity, showColorAttribute, colorAttributeName, showVectorAttribute, vectorAttributeName, width, height, fullscreen, backgroundColor, antialiasingType, antialiasingQuality);
            // A loading failure is recorded and windowDisplayed is always set, so Execute stops waiting.
            try
            { 
                // lets load first mesh to set scene dimensions.
                SetOutput("MeshIndex", new Integer(0), false);
                // Frame 0 is fetched first so that SetTransforms can fix the scene dimensions
                // before any frame is converted. Frame 0 is then loaded a second time inside the
                // loop.
                UpdateInput("UnstrGrid");
                UnstrGrid mesh = (UnstrGrid)GetInput("UnstrGrid");
                
                // set coordinate transformation and dimension of scene.
                renderWindow.SetTransforms(mesh);
                
                // Each pass sets MeshIndex before UpdateInput, so upstream produces frame i.
                // Reversing this order would load the previous frame again.
                for (int i = 0; i < meshCount; i++)
                {
                    // connect mesh.
                    SetOutput("MeshIndex", new Integer(i), false);
                    UpdateInput("UnstrGrid");
                    mesh = (UnstrGrid)GetInput("UnstrGrid");
                    //load and translate to render window coordinates
                    renderWindow.SetMesh(i, mesh);
                    // The reported progress runs from 0 up to (meshCount-1)/meshCount and never
                    // reaches 1 here. For example, with 4 frames the values are 0, 0.25, 0.5 and
                    // 0.75.
                    ProgressInfo((double)(((float)i)/((float)meshCount))); 
                }

                // create thread for displaying progress.
                Thread bufferThread = new Thread(new ThreadStart(ShowBufferProgress));
                AddRunningThread( bufferThread );
                bufferThread.IsBackground = true;
                bufferThread.Start();
                // The buffer thread is removed from the running list right after Start, so it
                // keeps polling renderWindow.progress on its own.
                RemoveRunningThread( bufferThread );

                // indicates that window was initialized - not two windows so work fine.
                windowDisplayed.Set(); 
                
                // Infinite loop listening for events from User and draw in case of movement Sprites
                renderWindow.Run();
                
                // Free some memory.
                GC.Collect();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                if (windowDisplayed.WaitOne(0))
                    throw;
                loadError = e;
                // The window, open since its construction, closes with this thread's other forms.
                foreach (System.Windows.Forms.Form form in new System.Collections.ArrayList(System.Windows.Forms.Application.OpenForms))
                    if (!form.InvokeRequired)
                        form.Close();
            }
            finally
            {
                windowDisplayed.Set();
            }
        }

        /// <summary>
        /// This spins without sleeping until renderWindow.progress reaches 1.0, then resets the
        /// displayed progress to 0.
        /// </summary>
        private void ShowBufferProgress()
        {
            try
            { 
                do
                {
                    ProgressInfo((double)renderWindow.progress); 
                }
                while (renderWindow.progress < 1.0f);
                ProgressInfo(0);
            }
            catch (ThreadAbortException)
            {
            }
        }
        
        // There is need to load mesh at first to initialize render window.
        #region Algorithm_tools
        
        // Declarations for using XNA
        SimpleXNARendererWindow renderWindow; // window, in which is the rendering done
        
        // Thread in which this via GDI class window is opened
        Thread windowThread;
        // Signal that window is beeing opened - one Window 
        ManualResetEvent windowDisplayed;
        
        //The number of meshes in the animation.
        int meshCount;
        
        // Failure raised while the window thread loads the meshes.
        volatile Exception loadError;
        #endregion
        #endregion
    }
}
