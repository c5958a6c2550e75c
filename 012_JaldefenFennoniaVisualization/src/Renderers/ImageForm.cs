/*
 * Shows image slices in a window, either as one fixed bitmap or as an interactive browser over a
 * VolumeSliceViewer's volume. In viewer mode the constructor builds a slice trackbar, a plane
 * selector, an invert checkbox, zoom buttons and a status bar beneath the bitmap. Each handler
 * changes the viewer's plane, imageIndex, invert or scale and regenerates viewer.bmp with
 * RegGridNDtoBitmap. It then repaints, or calls ResizeForm when the bitmap size may change. The
 * handlers that change index, plane or scale call UpdateWindowTitle, which also recomputes
 * viewer.zoom, before regenerating. In bitmap mode the form only paints the given image and steps
 * DICOM_Viewer's static state on key presses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Visualization.Renderers {
  class ImageForm : Form {

    private StatusBar statusBar1;
    private StatusBarPanel panel1;
    private TrackBar trackBarSlice;
    private Label labelPlane;
    private ComboBox comboBoxPlane;
    private CheckBox checkBoxInvert;
    private Button buttonZoomIn;
    private Button buttonZoomOut;
    /// <summary>
    /// viewer stays null in single-bitmap mode, where image holds the picture; OnPaint picks
    /// whichever one applies.
    /// </summary>
    private VolumeSliceViewer viewer;
    private Bitmap image;

    /// <summary>
    /// Shows one ready bitmap under the given title, as DICOM_Viewer opens it.
    /// </summary>
    public ImageForm(Bitmap bmp, string text) {
      this.image = bmp;
      this.Text = text;
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      // The client area matches the bitmap exactly; this mode adds no controls, and only this
      // constructor listens for keys.
      this.ClientSize = bmp.Size;
      this.KeyDown += new KeyEventHandler(ImageForm_KeyDown);
    }

    public ImageForm(VolumeSliceViewer viewer) {
      this.viewer = viewer;
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      UpdateWindowTitle();
      this.MouseWheel += new MouseEventHandler(ImageForm_MouseWheel);

      // Create Slice trackBar
      this.trackBarSlice = new TrackBar();
      // The trackbar sits right under the bitmap and is 1-based (Value = imageIndex + 1). Its
      // Maximum is the count along the axis normal to the plane: width for YZ, height for XZ,
      // slices for XY.
      trackBarSlice.Location = new Point(0, (int)viewer.bmp.Height);
      trackBarSlice.Minimum = 1;
      if (viewer.plane == Plane.YZ) {
        trackBarSlice.Maximum = (int)viewer.width;
      } else if (viewer.plane == Plane.XZ) {
        trackBarSlice.Maximum = (int)viewer.height;
      } else if (viewer.plane == Plane.XY) {
        trackBarSlice.Maximum = (int)viewer.slices;
      }
      trackBarSlice.Size = new Size(200, 20);
      trackBarSlice.TabIndex = 0;
      trackBarSlice.TickStyle = TickStyle.None;
      trackBarSlice.Value = viewer.imageIndex + 1;
      trackBarSlice.SmallChange = 1;
      trackBarSlice.LargeChange = 10;
      // Value is set before the handler is attached, so the initial assignment does not regenerate
      // the image.
      trackBarSlice.ValueChanged += new EventHandler(trackBar_ValueChanged);
      this.Controls.Add(trackBarSlice);

      // Create labelPlane
      this.labelPlane = new Label();
      labelPlane.AutoSize = true;
      this.labelPlane.Location = new Point(trackBarSlice.Location.X + trackBarSlice.Width + 5, trackBarSlice.Location.Y + 10);
      this.labelPlane.Size = new Size(10, 13);
      this.labelPlane.TabIndex = 1;
      this.labelPlane.Text = "Plane ";
      this.Controls.Add(this.labelPlane);

      // Create selector comboBoxPlane
      this.comboBoxPlane = new ComboBox();
      this.comboBoxPlane.FormattingEnabled = true;
      this.comboBoxPlane.Location = new Point(this.labelPlane.Location.X + this.labelPlane.Width + 5, trackBarSlice.Location.Y + 5);
      this.comboBoxPlane.Size = new Size(40,10);
      this.comboBoxPlane.TabIndex = 2;
      this.comboBoxPlane.Items.Add("YZ");
      this.comboBoxPlane.Items.Add("XZ");
      this.comboBoxPlane.Items.Add("XY");
      // Items are added in the order YZ, XZ, XY so the list index and the Plane value convert into
      // each other here and in comboBoxPlane_SelectedIndexChanged.
      comboBoxPlane.SelectedIndex = (int)viewer.plane;
      this.comboBoxPlane.SelectedIndexChanged += new EventHandler(comboBoxPlane_SelectedIndexChanged);
      this.Controls.Add(this.comboBoxPlane);

      // Create checkBoxInvert
      this.checkBoxInvert = new CheckBox();
      checkBoxInvert.AutoSize = true;
      checkBoxInvert.Location = new Point(this.labelPlane.Location.X, this.comboBoxPlane.Location.Y + this.comboBoxPlane.Height + 5);
      checkBoxInvert.Size = new Size(80, 17);
      checkBoxInvert.TabIndex = 3;
      checkBoxInvert.Text = "Invert ";
      // The handler toggles viewer.invert instead of reading Checked, so box and flag stay matched
      // only because they start equal here, before the handler is attached.
      checkBoxInvert.Checked = viewer.invert;
      checkBoxInvert.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxInvert.CheckedChanged += new EventHandler(checkBoxInvert_CheckedChanged);
      this.Controls.Add(checkBoxInvert);

      // Create zoomIn button
      this.buttonZoomIn = new Button();
      buttonZoomIn.Location = new Point(comboBoxPlane.Location.X + comboBoxPlane.Width + 5, trackBarSlice.Location.Y + 5);
      buttonZoomIn.Text = "Zoom in";
      buttonZoomIn.AutoSize = true;
      buttonZoomIn.TabIndex = 4;
      buttonZoomIn.Click += new EventHandler(buttonZoomIn_Click);
      this.Controls.Add(buttonZoomIn);

      // Create zoomOut button
      this.buttonZoomOut = new Button();
      buttonZoomOut.Location = new Point(buttonZoomIn.Location.X, buttonZoomIn.Location.Y + buttonZoomIn.Height + 5);
      buttonZoomOut.Text = "Zoom out";
      buttonZoomOut.AutoSize = true;
      buttonZoomOut.TabIndex = 5;
      buttonZoomOut.Click += new EventHandler(buttonZoomOut_Click);
      this.Controls.Add(buttonZoomOut);

      // Create StatusBar
      this.panel1 = new StatusBarPanel();
      panel1.AutoSize = StatusBarPanelAutoSize.Spring;
      panel1.BorderStyle = StatusBarPanelBorderStyle.None;
      // This first text shows the bitmap's pixel size; SwitchCamera later rewrites it from the
      // volume dimensions of the chosen plane.
      this.panel1.Text = " Resolution:  " + (int)viewer.bmp.Width + " x " + (int)viewer.bmp.Height + "   Dataset:  " + viewer.datasetName;
      panel1.AutoSize = StatusBarPanelAutoSize.Contents;
      this.statusBar1 = new StatusBar();
      statusBar1.Dock = DockStyle.Bottom;
      statusBar1.ShowPanels = true;
      statusBar1.Panels.Add(this.panel1);
      this.Controls.Add(statusBar1);
      // Set size of the form
      ResizeForm();
    }

    void SwitchCamera() {
      if (viewer.plane == Plane.YZ) {
        // The index is clamped before the trackbar maximum changes, e.g. index 200 on a switch to
        // an axis of 128 becomes 127, which is trackbar position 128.
        if (viewer.imageIndex >= viewer.width)
          viewer.imageIndex = (int)viewer.width - 1;
        trackBarSlice.Maximum = (int)viewer.width;
        // The in-plane resolution is given by the two dimensions other than the stepping axis.
        this.panel1.Text = " Resolution:  " + (int)viewer.height + " x " + (int)viewer.slices + "   Dataset:  " + viewer.datasetName;
      } else if (viewer.plane == Plane.XZ) {
        if (viewer.imageIndex >= viewer.height)
          viewer.imageIndex = (int)viewer.height - 1;
        trackBarSlice.Maximum = (int)viewer.height;
        this.panel1.Text = " Resolution:  " + (int)viewer.width + " x " + (int)viewer.slices + "   Dataset:  " + viewer.datasetName;
      } else if (viewer.plane == Plane.XY) {
        if (viewer.imageIndex >= viewer.slices)
          viewer.imageIndex = (int)viewer.slices - 1;
        trackBarSlice.Maximum = (int)viewer.slices;
        this.panel1.Text = " Resolution:  " + (int)viewer.width + " x " + (int)viewer.height + "   Dataset:  " + viewer.datasetName;
      }
      UpdateWindowTitle();
      // The bitmap's dimensions change with the plane, so this path resizes the form instead of
      // only invalidating it.
      viewer.bmp = viewer.RegGridNDtoBitmap();
      ResizeForm();
    }

    void TraverseForward() {
      if (viewer.plane == Plane.YZ) {
        // Steps one slice forward and holds at the last index (count − 1); the bitmap size is
        // unchanged, so Invalidate is enough.
        if (viewer.imageIndex < viewer.width - 1) {
          viewer.imageIndex++;
        } else {
          viewer.imageIndex = (int)viewer.width - 1;
        }
      } else if (viewer.plane == Plane.XZ) {
        if (viewer.imageIndex < viewer.height - 1) {
          viewer.imageIndex++;
        } else {
          viewer.imageIndex = (int)viewer.height - 1;
        }
      } else if (viewer.plane == Plane.XY) {
        if (viewer.imageIndex < viewer.slices - 1) {
          viewer.imageIndex++;
        } else {
          viewer.imageIndex = (int)viewer.slices - 1;
        }
      }
      UpdateWindowTitle();
      viewer.bmp = viewer.RegGridNDtoBitmap();
      this.Invalidate();
    }

    void TraverseBackward() {
      if (viewer.plane == Plane.YZ) {
        // Every plane uses the same floor of index 0.
        if (viewer.imageIndex > 0) {
          viewer.imageIndex--;
        } else {
          viewer.imageIndex = 0;
        }
      } else if (viewer.plane == Plane.XZ) {
        if (viewer.imageIndex > 0) {
          viewer.imageIndex--;
        } else {
          viewer.imageIndex = 0;
        }
      } else if (viewer.plane == Plane.XY) {
        if (viewer.imageIndex > 0) {
          viewer.imageIndex--;
        } else {
          viewer.imageIndex = 0;
        }
      }
      UpdateWindowTitle();
      viewer.bmp = viewer.RegGridNDtoBitmap();
      this.Invalidate();
    }

    // Update the title bar according to the plane and index
    void UpdateWindowTitle() {
      // Scale maps to a percentage: 2 → 200, −2 → 50, −4 → 25; a scale of 0 leaves the previous
      // zoom value in place.
      if (viewer.scale > 0) {
        viewer.zoom = viewer.scale * 100;
      } else if (viewer.scale < 0) {
        viewer.zoom = (1.0f / -viewer.scale) * 100.0f;
      }
      if (viewer.plane == Plane.YZ) {
        // The title shows the viewer name, the 1-based position over the count along the stepping
        // axis, and the zoom.
        this.Text = viewer.Name + "   " + (viewer.imageIndex + 1).ToString() + " / " + (int)viewer.width + " (" + viewer.zoom + "%)";
      }
      else if (viewer.plane == Plane.XZ) {
        this.Text = viewer.Name + "   " + (viewer.imageIndex + 1).ToString() + " / " + (int)viewer.height + " (" + viewer.zoom + "%)";
      }
      else if (viewer.plane == Plane.XY) {
        this.Text = viewer.Name + "   " + (viewer.imageIndex + 1).ToString() + " / " + (int)viewer.slices + " (" + viewer.zoom + "%)";
      }
    }

    void ResizeForm() {
      this.panel1.AutoSize = StatusBarPanelAutoSize.Contents;
      trackBarSlice.Location = new Point(0, (int)viewer.bmp.Height);
      labelPlane.Location = new Point(trackBarSlice.Location.X + trackBarSlice.Width + 5, trackBarSlice.Location.Y + 10);
      comboBoxPlane.Location = new Point(this.labelPlane.Location.X + this.labelPlane.Width + 5, trackBarSlice.Location.Y + 5);
      checkBoxInvert.Location = new Point(this.labelPlane.Location.X, this.comboBoxPlane.Location.Y + this.comboBoxPlane.Height + 5);
      buttonZoomIn.Location = new Point(comboBoxPlane.Location.X + comboBoxPlane.Width + 5, trackBarSlice.Location.Y + 5);
      buttonZoomOut.Location = new Point(buttonZoomIn.Location.X, buttonZoomIn.Location.Y + buttonZoomIn.Height + 5);
      // The width is the larger of the bitmap width and the zoom button's right edge plus 10 px,
      // so a small zoomed-out slice still leaves room for the controls. The height adds the
      // trackbar and a further 40 px below the bitmap.
      this.ClientSize = new System.Drawing.Size(Math.Max(viewer.bmp.Width, buttonZoomIn.Location.X + buttonZoomIn.Width + 10), viewer.bmp.Height + trackBarSlice.Height + 40);
      this.Invalidate();
    }

    protected override void OnLoad(EventArgs e) {
      // User painting with all painting in WM_PAINT and double buffering avoids flicker when the
      // bitmap is redrawn at every step.
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
      this.UpdateStyles();
    }

    protected override void OnPaint(PaintEventArgs e) {
      Graphics g = e.Graphics;
      // The bitmap is drawn at natural size from the top-left corner, which is why ResizeForm
      // places the controls at the bitmap's height.
      Bitmap b = viewer != null ? viewer.bmp : image;
      g.DrawImage(b, 0, 0, b.Width, b.Height);
      base.OnPaint(e);
    }

    // Triggered by changing the plane in comboBox
    private void comboBoxPlane_SelectedIndexChanged(object sender, EventArgs e) {
      viewer.plane = (Plane)comboBoxPlane.SelectedIndex;
      SwitchCamera();
    }

    // Triggered by changing the "invert" checkbox
    private void checkBoxInvert_CheckedChanged(object sender, EventArgs e) {
        viewer.invert = !viewer.invert;
        viewer.bmp = viewer.RegGridNDtoBitmap();
        this.Invalidate();            
    }
    
    // Triggered by zoomIn button
    private void buttonZoomIn_Click(object sender, EventArgs e) {
      // Scale skips −1 and 0: zooming in from −2 (50%) jumps to 1 (100%), otherwise it moves one
      // step, e.g. 1 → 2 (200%) or −4 → −3 (about 33%).
      if (viewer.scale == -2) {
        viewer.scale = 1;
      } else {
        viewer.scale++;
      }
      UpdateWindowTitle();
      viewer.bmp = viewer.RegGridNDtoBitmap();
      ResizeForm();
    }
    // Triggered by using ZoomOut button
    private void buttonZoomOut_Click(object sender, EventArgs e) {
      // This mirrors zoom in: from 1 (100%) it goes straight to −2 (50%), so these buttons never
      // produce 0 or −1.
      if (viewer.scale == 1) {
        viewer.scale = -2;
      } else {
        viewer.scale--;
      }
      UpdateWindowTitle();
      viewer.bmp = viewer.RegGridNDtoBitmap();
      ResizeForm();
    }

    // Triggered by using TrackBar for image index
    private void trackBar_ValueChanged(object sender, EventArgs e) {
      // Converts the 1-based trackbar position back to the 0-based slice index.
      viewer.imageIndex = trackBarSlice.Value - 1;
      UpdateWindowTitle();
      viewer.bmp = viewer.RegGridNDtoBitmap();
      this.Invalidate();
    }

    // Triggered by using mouse wheel
    private void ImageForm_MouseWheel(object sender, MouseEventArgs e) {
      // The current index is written into the trackbar first, and if it differs
      // trackBar_ValueChanged runs before the step; a positive delta (wheel up) moves forward.
      trackBarSlice.Value = viewer.imageIndex + 1;
      if (e.Delta > 0) {
        TraverseForward();
      } else if (e.Delta < 0) {
        TraverseBackward();
      }
    }

    // Triggered by a key in DICOM_Viewer's window: I inverts, Left/Down and Right/Up step through
    // its slices.
    private void ImageForm_KeyDown(object sender, KeyEventArgs e) {
      // Only these three key groups act, and any other key returns before the title and image are
      // touched; the index stays between 0 and slices − 1.
      if (e.KeyCode == Keys.I) {
        DICOM_Viewer.invert = !DICOM_Viewer.invert;
      } else if ((e.KeyCode == Keys.Left || e.KeyCode == Keys.Down) && DICOM_Viewer.imageIndex > 0) {
        DICOM_Viewer.imageIndex--;
      } else if ((e.KeyCode == Keys.Right || e.KeyCode == Keys.Up) && DICOM_Viewer.imageIndex < DICOM_Viewer.slices - 1) {
        DICOM_Viewer.imageIndex++;
      } else {
        return;
      }
      // In this mode the title holds only position over count, with no name or zoom.
      this.Text = DICOM_Viewer.imageIndex + 1 + " / " + DICOM_Viewer.slices;
      // The new bitmap replaces the image field, which OnPaint draws because viewer is null in
      // this mode.
      image = DICOM_Viewer.RegGridNDtoBitmap();
      this.Invalidate();
    }

    private void InitializeComponent() {
      // 
      // ImageForm
      // 
      this.SuspendLayout();
      this.ClientSize = new System.Drawing.Size(284, 264);
      this.Name = "ImageForm";
      this.ResumeLayout(false);
    }
  }
}
