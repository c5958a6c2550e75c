using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;

namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
    /// <summary>
    /// This is Window for control of sample, which is done in XNA.
    /// </summary>
    public partial class ControlsWindow : System.Windows.Forms.Form
    {
        #region Components
        /// <summary>
        /// Default consructor.
        /// </summary>
        public ControlsWindow()
        {
            // InitializeComponent has to run first, because ControlGrid does not exist before it.
            InitializeComponent();
            
            ctrlProperty = new CtrlProperty();
            
            // The grid edits ctrlProperty through its properties, so the clamping setters below
            // apply to user input. Code that writes the public fields directly skips that
            // clamping.
            ControlGrid.SelectedObject = ctrlProperty;
        }
        /// <summary>
        /// Free ressoureces.
        /// </summary>
        /// <param name="disposing">True when managed resources should be released.</param>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
        #region Events
        /// <summary>
        /// Form event - window become active.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ControlsWindow_Activated(object sender, System.EventArgs e)
        {
            // This flag and the ones below are only set here. The render loop is expected to poll
            // them, since no event is raised.
            activated = true;
        }
        /// <summary>
        /// Form event - window become deactiva.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ControlsWindow_Deactivate(object sender, System.EventArgs e)
        {
            activated = false;
        }
        /// <summary>
        /// This will inform that window has been closed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ControlsWindow_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Closing is not cancelled. The flag just tells the polling side to finish.
            exit = true;
        }
        /// <summary>
        /// Start animation.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void btnAnim_Click(object sender, System.EventArgs e)
        {
            // Each click toggles autorun and keeps the button caption in step with the new state.
            if (ctrlProperty.autorun)
            {
                ctrlProperty.autorun = false;
                btnAnim.Text = "Play Animation";
            }
            else
            {
                ctrlProperty.autorun = true;
                btnAnim.Text = "Stop Animation";
            }
        }
        /// <summary>
        /// make lower frame index.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void bPrevFrame_Click(object sender, System.EventArgs e)
        {
            // Stepping back from frame 0 wraps to the last frame. If meshCount is 0 the result is
            // -1.
            ctrlProperty.currentMesh--;
            if (ctrlProperty.currentMesh < 0)
                ctrlProperty.currentMesh = ctrlProperty.meshCount-1;
        }
        /// <summary>
        /// make higher frame index.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void bNextFrame_Click(object sender, System.EventArgs e)
        {
            // Stepping forward from the last frame wraps to 0. For example, with meshCount 5,
            // frame 4 goes to 0.
            ctrlProperty.currentMesh++;
            if (ctrlProperty.currentMesh > ctrlProperty.meshCount-1)
                ctrlProperty.currentMesh = 0;
        }
        /// <summary>
        /// set flag that indicate saving frame.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void bSAllFrame_Click(object sender, System.EventArgs e)
        {
            // This only raises a request flag. The renderer side is responsible for doing the save
            // and clearing the flag.
            saveAllFrames = true;
        }
        /// <summary>
        /// set flag that indicate saving frame.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void bSCurrFrame_Click(object sender, System.EventArgs e)
        {
            saveCurFrame = true;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Properties edited in the PropertyGrid.
        /// </summary>
        public CtrlProperty ctrlProperty;
        /// <summary>
        /// indicates that window is active
        /// </summary>
        public bool activated = false;
        /// <summary>
        /// indicates that window is closing - exit
        /// </summary>
        public bool exit = false;
        /// <summary>
        /// flag for reporting that Current Frame will be saved as image
        /// </summary>
        public bool saveCurFrame = false;
        /// <summary>
        /// flag for reporting that All Frames will be saved as image
        /// </summary>
        public bool saveAllFrames = false;
        #endregion
    }
    /// <summary>
    /// Object for editing preperties of window in PropertyGrid control.
    /// </summary>
    public class CtrlProperty
    {
        /// <summary>
        /// Values for editing in Grid.
        /// </summary>
        #region FieldsForControl
        public bool lighting = true;
        /// <summary>
        /// The fields are public so other code can read and write them directly, which bypasses the
        /// range checks in the properties.
        /// </summary>
        public FillMode fillmode = FillMode.Solid;
        public CullMode culling = CullMode.None;
        public bool antialiasing = true;
        public bool autorun = false;
        public bool showNormals = false;
        public bool displayVectors = false;
        public bool displayIndices = false;
        public bool displayTriangleIndices = false;
        /// <summary>
        /// Vertexindices interval end.
        /// </summary>
        public int vIndexEnd = 0;
        /// <summary>
        /// Triangleindices interval end.
        /// </summary>
        public int tIndexEnd = 0;
        /// <summary>
        /// Minimal Vertex indix.
        /// </summary>
        public int minVertexIndex = 0;
        /// <summary>
        /// Maximal Vertex indix.
        /// </summary>
        public int maxVertexIndex = 0;
        /// <summary>
        /// Minimal Triangle indix.
        /// </summary>
        public int minTriangleIndex = 0;
        /// <summary>
        /// Maximal Triangle indix.
        /// </summary>
        public int maxTriangleIndex = 0;
        /// <summary>
        /// Diffuse color of default light.
        /// </summary>
        public Vector3 diffuse = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Specular color of default light.
        /// </summary>
        public Vector3 specular = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Mesh count - length of animation.
        /// </summary>
        public int meshCount = 0;
        /// <summary>
        /// Current mesh.
        /// </summary>
        public int currentMesh = 0;
        #endregion
        #region Properties
        /// <summary>
        /// Diffuse color of default light.
        /// </summary>
        [CategoryAttribute("Light"), DescriptionAttribute("Diffuse color of default light.")]
        public Vector3 Diffuse
        {
            get { return diffuse; }
            set 
            { 
                // Clamping happens in two separate branches. If a value has one component above 1
                // and another below 0, only the upper clamp runs, so the negative component is
                // stored unchanged. For example, (2, -1, 0.5) is stored as (1, -1, 0.5).
                if ((value.X > 1) || (value.Y > 1) || (value.Z > 1))
                {
                    diffuse.X = value.X > 1?1:value.X;
                    diffuse.Y = value.Y > 1?1:value.Y;
                    diffuse.Z = value.Z > 1?1:value.Z;
                }
                else 
                    if ((value.X < 0) || (value.Y < 0) || (value.Z < 0))
                    {
                        // This branch is reached only when no component exceeds 1, so it applies
                        // the lower bound of 0 alone.
                        diffuse.X = value.X < 0?0:value.X;
                        diffuse.Y = value.Y < 0?0:value.Y;
                        diffuse.Z = value.Z < 0?0:value.Z;
                    }
                    else
                        diffuse = value;
            }
        }
        /// <summary>
        /// Specular color of default light.
        /// </summary>
        [CategoryAttribute("Light"), DescriptionAttribute("Specular color of default light.")]
        public Vector3 Specular
        {
            get { return specular; }
            set 
            { 
                // The clamping follows the same two-branch rule as Diffuse: a value above 1
                // prevents the lower clamp on the other components.
                if ((value.X > 1) || (value.Y > 1) || (value.Z > 1))
                {
                    specular.X = value.X > 1?1:value.X;
                    specular.Y = value.Y > 1?1:value.Y;
                    specular.Z = value.Z > 1?1:value.Z;
                }
                else 
                    if ((value.X < 0) || (value.Y < 0) || (value.Z < 0))
                    {
                        specular.X = value.X < 0?0:value.X;
                        specular.Y = value.Y < 0?0:value.Y;
                        specular.Z = value.Z < 0?0:value.Z;
                    }
                    else
                        specular = value;
            }
        }
        /// <summary>
        /// Current mesh displayed.
        /// </summary>
        [CategoryAttribute("Graphic"), DescriptionAttribute("Current mesh displayed.")]
        public int CurrentMesh
        {
            get { return currentMesh; }
            set 
            { 
                // The value is clamped into 0..meshCount-1 without wrapping, unlike the Previous
                // and Next buttons. When meshCount is 0 the upper check yields -1 first.
                if (value > meshCount-1)
                    currentMesh = meshCount-1;
                else
                    if (value < 0)
                        currentMesh = 0;
                    else
                        currentMesh = value;
            }
        }
        
        /// <summary>
        /// Default lighting - turn on/off.
        /// </summary>
        [CategoryAttribute("Graphic"), DescriptionAttribute("Sets default lighting.")]
        public bool Lighting
        {
            get { return lighting; }
            set
            {
                lighting = value;
            }
        }
        /// <summary>
        /// How model elements are filed.
        /// </summary>
        [CategoryAttribute("Graphic"), DescriptionAttribute("Sets fill mode of model.")]
        public FillMode Fillmode
        {
            get { return fillmode; }
            set
            {
                fillmode = value;
            }
        }
        /// <summary>
        /// Indicates culling mode.
        /// </summary>
        [CategoryAttribute("Graphic"), DescriptionAttribute("Witch culling will be used.")]
        public CullMode Culling
        {
            get { return culling; }
            set
            {
                culling = value;
            }
        }
        /// <summary>
        /// Antialiasing of model - anti-alias and antialiGraphicsParameters.MultiSampleTypes properties.
        /// </summary>
        [CategoryAttribute("Antialiasing"), DescriptionAttribute("Sets the antialiasing.")]
        public bool Antialiasing
        {
            get { return antialiasing; }
            set
            {
                antialiasing = value; 
            }
        }
        
        /// <summary>
        /// Indicates whether normals will be rendered.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Shows normals vectors.")]
        public bool ShowNormals
        {
            get { return showNormals; }
            set 
            {
                showNormals = value;
            }
        }
        /// <summary>
        /// Indicates whether vectors will be rendered.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Display vectors (if there is any).")]
        public bool DisplayVectors
        {
            get { return displayVectors; }
            set 
            {
                displayVectors = value;
            }
        }

        /// <summary>
        /// Indicates whether Vertex indices will be rendered.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Display vertex indices")]
        public bool DisplayIndices
        {
            get { return displayIndices; }
            set 
            {
                displayIndices = value;
            }
        }

        /// <summary>
        /// Indicates whether Torisngle indices will be rendered.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Display triangle indices")]
        public bool DisplayTriangleIndices
        {
            get { return displayTriangleIndices; }
            set 
            {
                displayTriangleIndices = value;
            }
        }
        
        /// <summary>
        /// Vertex indices Interval setting.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Interval of vertex indices (min)")]
        public int MinVertexIndex
        {
            get { return minVertexIndex; }
            set 
            {
                // A value past vIndexEnd becomes vIndexEnd-1, which can end up larger than
                // maxVertexIndex. Only in-range values are bounded by the current maximum.
                if (value > vIndexEnd)
                    minVertexIndex = vIndexEnd-1;
                else
                    if (value < 0)
                        minVertexIndex = 0;
                    else
                    {
                        if (value > maxVertexIndex)
                            minVertexIndex = maxVertexIndex;
                        else
                            minVertexIndex = value;
                    }
            }
        }
        /// <summary>
        /// Vertex indices Interval setting.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Interval of vertex indices (max)")]
        public int MaxVertexIndex
        {
            get { return maxVertexIndex; }
            set 
            {
                // The upper limit here is vIndexEnd itself, one more than the minimum's cap. For
                // example, with vIndexEnd 10, setting 50 gives max 10 but min 9.
                if (value > vIndexEnd)
                    maxVertexIndex = vIndexEnd;
                else
                    if (value < 0)
                        maxVertexIndex = 0;
                    else
                    {
                        // This keeps max at or above min for in-range values, mirroring the check
                        // in MinVertexIndex.
                        if (value < minVertexIndex)
                            maxVertexIndex = minVertexIndex;
                        else
                            maxVertexIndex = value;
                    }
            }
        }
        /// <summary>
        /// Vertex indices Interval setting.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Interval of triangle indices (min)")]
        public int MinTriangleIndex
        {
            get { return minTriangleIndex; }
            set 
            {
                // Out-of-range clamping works the same way as for vertices: a value past tIndexEnd
                // becomes tIndexEnd-1 and is not compared with maxTriangleIndex.
                if (value > tIndexEnd)
                    minTriangleIndex = tIndexEnd-1;
                else
                    if (value < 0)
                        minTriangleIndex = 0;
                    else
                    {
                        if (value > maxTriangleIndex)
                            minTriangleIndex = maxTriangleIndex;
                        else
                            minTriangleIndex = value;
                    }
            }
        }
        /// <summary>
        /// Vertex indices Interval setting.
        /// </summary>
        [CategoryAttribute("Display"), DescriptionAttribute("Interval of triangle indices (max)")]
        public int MaxTriangleIndex
        {
            get { return maxTriangleIndex; }
            set 
            {
                // The cap here is tIndexEnd, while the minimum is capped at tIndexEnd-1.
                if (value > tIndexEnd)
                    maxTriangleIndex = tIndexEnd;
                else
                    if (value < 0)
                        maxTriangleIndex = 0;
                    else
                    {
                        // In-range values cannot fall below the current minimum.
                        if (value < minTriangleIndex)
                            maxTriangleIndex = minTriangleIndex;
                        else
                            maxTriangleIndex = value;
                    }
            }
        }
        #endregion
    }
}
