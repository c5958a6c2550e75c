/*
 * A fixed-size tile that shows one map module on the editor's map: its name, icon, a state button,
 * a setup button and a progress strip, with a context menu for module actions. All changes go
 * through the owning GModule and its GMap, which holds the selection group, the Blocked flag, the
 * module map and the editor window. A left press records the press point in map coordinates,
 * updates the selection and arms a drag of the whole selected group. The first mouse move after
 * that starts the drag. Double-clicking the name sets Blocked and swaps the label for a text box,
 * and most actions do nothing until the rename is confirmed or cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    public class GContent : UserControl
    {
        //=============//
        // Const Block //
        //=============//
        internal const int WIDTH = 95;
        internal const int HEIGHT = 83;

        /// <summary>
        /// Placement of the progress strip: x 3..92, y 28..32, just under the name label (top 3,
        /// height 25).
        /// </summary>
        internal const int PROGRESS_LEFT = 3;
        internal const int PROGRESS_TOP = 28;
        internal const int PROGRESS_WIDTH = 89;
        internal const int PROGRESS_HEIGHT = 4;

        /// <summary>
        /// Font size bounds passed to OptimalSizeText when fitting the module name into the label.
        /// </summary>
        internal const double MIN_EM_SIZE = 6.5;
        internal const double MAX_EM_SIZE = 8;



        //==============//
        // Private Data //
        //==============//
        private IContainer components;
        private ToolTip toolTip;
        private ImageList imageList;
        private Label name;
        private TextBox edit;
        private Button setup;
        private Button info;
        private Button state;
        private PictureBox picture;

        private ContextMenu menu;
        private MenuItem itemState;
        private MenuItem itemSetup;
        private MenuItem itemSeparator1;
        private MenuItem itemSeparator2;
        private MenuItem itemRotate;
        private MenuItem itemDelete;
        private MenuItem itemInfo;
        private MenuItem itemSeparator3;
        private MenuItem itemGroupSetup;
        private MenuItem itemUngroup;
        private GModule gModule;
        private MenuItem itemGroupSave;

        /// <summary>
        /// Bevel outlines drawn by OnPaint: L and LL trace the left and top edges (inner and
        /// outermost pixel), D and DD trace the bottom and right edges. The outermost ones reach x
        /// 94 and y 82, the last pixel of a 95 x 83 tile.
        /// </summary>
        private Point[] pointsL = { new Point(1, 80), new Point(1, 1), new Point(92, 1) };
        private Point[] pointsLL = { new Point(0, 81), new Point(0, 0), new Point(93, 0) };
        private Point[] pointsD = { new Point(1, 81), new Point(93, 81), new Point(93, 1) };
        private Point[] pointsDD = { new Point(0, 82), new Point(94, 82), new Point(94, 0) };

        /// <summary>
        /// Set by a left press and cleared by mouse up or by the first move, so one press starts at
        /// most one drag.
        /// </summary>
        private bool allowDrop = false;

        /// <summary>
        /// Fraction from 0 to 1, clamped by the ProgressBar setter; 0 hides the strip.
        /// </summary>
        private double progressBar = 0.00;



        //=============//
        // Static Data //
        //=============//
        private static Brush brushC = new System.Drawing.Drawing2D.LinearGradientBrush(
            new Rectangle(0, 0, 118, 88), SystemColors.ControlLight, SystemColors.Control, 90f);

        /// <summary>
        /// Static, so every tile shares the same brushes, pens and colours; the static getters
        /// below also hand them to other classes.
        /// </summary>
        private static Brush progressBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
            new Point(0, 0), new Point(100, 0), Color.FromArgb(16, 80, 144), Color.FromArgb(32, 160, 255));

        private static Pen penL = new Pen(SystemColors.ControlLightLight);
        private static Pen penLL = new Pen(SystemColors.ControlDark);
        private static Pen penD = new Pen(SystemColors.Control);
        private static Pen penDD = new Pen(SystemColors.ControlDarkDark);
        private static Pen penO = new Pen(Color.Black);

        /// <summary>
        /// Selected names use the system highlight colours, unselected names use the active caption
        /// colours.
        /// </summary>
        private static Color selectBackground = SystemColors.Highlight;
        private static Color selectGradient = SystemColors.Highlight;
        private static Color selectText = SystemColors.HighlightText;
        private static Color unselectBackground = SystemColors.ActiveCaption;
        private static Color unselectGradient = SystemColors.GradientActiveCaption;
        private static Color unselectText = SystemColors.ActiveCaptionText;



        //====================//
        // Constructors fn.'s //
        //====================//
        internal GContent(GModule gModule)
        {
            //---------------//
            // Control setup //
            //---------------//
            TabStop = false;
            // Double buffering with all painting in WM_PAINT keeps the gradient and bevel from
            // flickering when the map refreshes often, for example during drags.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);
            // The child controls must exist before the code below sets their text, fonts and
            // tooltips.
            InitializeComponent();


            //---------------//
            // GModule setup //
            //---------------//
            this.gModule = gModule;


            //-------------------------//
            // Module text propertise. //
            //-------------------------//
            name.Text = gModule.Module.Name;
            // Tiles start unselected; OnPaint switches the colours when selection changes.
            name.BackColor = unselectBackground;
            name.ForeColor = unselectText;

            // Runs after name.Text is set, because the fit is measured for that text. The text box
            // gets the same font so the name keeps its size while being edited.
            name.Font = OptimalSizeText
                (name.Text, name.Font, name.ClientSize, MIN_EM_SIZE, MAX_EM_SIZE);
            edit.Font = name.Font;


            //------------------------//
            // Module always to setup //
            //------------------------//
            setup.Enabled = itemSetup.Enabled = (gModule.Module.InvokeSetup() != null);
            // Group-only menu items start hidden here; menu_Popup shows or hides them again each
            // time the menu opens.
            itemGroupSetup.Visible = false;
            itemUngroup.Visible = (gModule.Module is ModuleGroup);


            //------------------------------//
            // Module image configurations  //
            //------------------------------//
            picture.Image = ModuleInfoAttribute.GetIcon(gModule.Module.GetType()).ToBitmap();
            // One tooltip text of the form "Name (full type name)" is put on the tile, the label
            // and the icon, so it shows wherever the pointer rests.
            string info = gModule.Module.Name + " (" + gModule.Module.GetType().ToString() + ")";
            toolTip.SetToolTip(this, info);
            toolTip.SetToolTip(name, info);
            toolTip.SetToolTip(picture, info);
        }



        /// <summary>
        /// Designer layout. The name label and the icon forward their mouse events to the same
        /// handlers as the tile, so pressing anywhere selects and drags. The hidden text box sits
        /// over the label for renaming.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GContent));
            this.setup = new System.Windows.Forms.Button();
            this.picture = new System.Windows.Forms.PictureBox();
            this.info = new System.Windows.Forms.Button();
            this.state = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.menu = new System.Windows.Forms.ContextMenu();
            this.itemState = new System.Windows.Forms.MenuItem();
            this.itemSeparator3 = new System.Windows.Forms.MenuItem();
            this.itemSetup = new System.Windows.Forms.MenuItem();
            this.itemGroupSetup = new System.Windows.Forms.MenuItem();
            this.itemGroupSave = new System.Windows.Forms.MenuItem();
            this.itemSeparator1 = new System.Windows.Forms.MenuItem();
            this.itemRotate = new System.Windows.Forms.MenuItem();
            this.itemUngroup = new System.Windows.Forms.MenuItem();
            this.itemDelete = new System.Windows.Forms.MenuItem();
            this.itemSeparator2 = new System.Windows.Forms.MenuItem();
            this.itemInfo = new System.Windows.Forms.MenuItem();
            this.edit = new System.Windows.Forms.TextBox();
            this.name = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            this.SuspendLayout();
            // 
            // setup
            // 
            this.setup.BackColor = System.Drawing.SystemColors.Control;
            this.setup.Enabled = false;
            this.setup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.setup.Location = new System.Drawing.Point(49, 35);
            this.setup.Name = "setup";
            this.setup.Size = new System.Drawing.Size(42, 22);
            this.setup.TabIndex = 4;
            this.setup.TabStop = false;
            this.setup.Text = "setup";
            this.setup.UseVisualStyleBackColor = true;
            this.setup.Click += new System.EventHandler(this.itemSetup_Click);
            // 
            // picture
            // 
            this.picture.BackColor = System.Drawing.Color.Transparent;
            this.picture.Location = new System.Drawing.Point(10, 41);
            this.picture.Name = "picture";
            this.picture.Size = new System.Drawing.Size(32, 32);
            this.picture.TabIndex = 3;
            this.picture.TabStop = false;
            this.picture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.picture.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.picture.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // info
            // 
            this.info.BackColor = System.Drawing.SystemColors.Control;
            this.info.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.info.Location = new System.Drawing.Point(49, 59);
            this.info.Name = "info";
            this.info.Size = new System.Drawing.Size(20, 20);
            this.info.TabIndex = 2;
            this.info.TabStop = false;
            this.info.Text = "?";
            this.info.UseVisualStyleBackColor = true;
            this.info.Click += new System.EventHandler(this.itemInfo_Click);
            // 
            // state
            // 
            this.state.BackColor = System.Drawing.SystemColors.Control;
            this.state.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.state.ImageIndex = 2;
            this.state.ImageList = this.imageList;
            this.state.Location = new System.Drawing.Point(71, 59);
            this.state.Name = "state";
            this.state.Size = new System.Drawing.Size(20, 20);
            this.state.TabIndex = 1;
            this.state.TabStop = false;
            this.state.UseVisualStyleBackColor = true;
            this.state.Click += new System.EventHandler(this.state_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            // 
            // menu
            // 
            this.menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.itemState,
            this.itemSetup,
            this.itemGroupSetup,
            this.itemGroupSave,
            this.itemSeparator1,
            this.itemRotate,
            this.itemUngroup,
            this.itemDelete,
            this.itemSeparator2,
            this.itemInfo});
            this.menu.Popup += new System.EventHandler(this.menu_Popup);
            // 
            // itemState
            // 
            this.itemState.Index = 0;
            this.itemState.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.itemSeparator3});
            this.itemState.Text = "State";
            // 
            // itemSeparator3
            // 
            this.itemSeparator3.Index = 0;
            this.itemSeparator3.Text = "-";
            // 
            // itemSetup
            // 
            this.itemSetup.Index = 1;
            this.itemSetup.Text = "Setup";
            this.itemSetup.Click += new System.EventHandler(this.itemSetup_Click);
            // 
            // itemGroupSetup
            // 
            this.itemGroupSetup.Index = 2;
            this.itemGroupSetup.Text = "Group Setup";
            this.itemGroupSetup.Visible = false;
            this.itemGroupSetup.Click += new System.EventHandler(this.itemGroupSetup_Click);
            // 
            // itemGroupSave
            // 
            this.itemGroupSave.Index = 3;
            this.itemGroupSave.Text = "Save Group...";
            this.itemGroupSave.Click += new System.EventHandler(this.itemGroupSave_Click);
            // 
            // itemSeparator1
            // 
            this.itemSeparator1.Index = 4;
            this.itemSeparator1.Text = "-";
            // 
            // itemRotate
            // 
            this.itemRotate.Index = 5;
            this.itemRotate.Text = "Rotate";
            this.itemRotate.Click += new System.EventHandler(this.itemRotate_Click);
            // 
            // itemUngroup
            // 
            this.itemUngroup.Index = 6;
            this.itemUngroup.Text = "Ungroup";
            this.itemUngroup.Visible = false;
            this.itemUngroup.Click += new System.EventHandler(this.itemUngroup_Click);
            // 
            // itemDelete
            // 
            this.itemDelete.Index = 7;
            this.itemDelete.Text = "Delete";
            this.itemDelete.Click += new System.EventHandler(this.itemDelete_Click);
            // 
            // itemSeparator2
            // 
            this.itemSeparator2.Index = 8;
            this.itemSeparator2.Text = "-";
            // 
            // itemInfo
            // 
            this.itemInfo.Index = 9;
            this.itemInfo.Text = "Info";
            this.itemInfo.Click += new System.EventHandler(this.itemInfo_Click);
            // 
            // edit
            // 
            this.edit.AcceptsReturn = true;
            this.edit.BackColor = System.Drawing.SystemColors.Window;
            this.edit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edit.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.edit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.edit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.edit.Location = new System.Drawing.Point(2, 2);
            this.edit.Multiline = true;
            this.edit.Name = "edit";
            this.edit.Size = new System.Drawing.Size(91, 30);
            this.edit.TabIndex = 7;
            this.edit.TabStop = false;
            this.edit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.edit.Visible = false;
            this.edit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edit_KeyPress);
            this.edit.Validating += new System.ComponentModel.CancelEventHandler(this.edit_Validating);
            // 
            // name
            // 
            this.name.BackColor = System.Drawing.SystemColors.Window;
            this.name.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.name.Location = new System.Drawing.Point(3, 3);
            this.name.Name = "name";
            this.name.Size = new System.Drawing.Size(89, 25);
            this.name.TabIndex = 6;
            this.name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.name.DoubleClick += new System.EventHandler(this.name_DoubleClick);
            this.name.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.name.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.name.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // GContent
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ContextMenu = this.menu;
            this.Controls.Add(this.edit);
            this.Controls.Add(this.name);
            this.Controls.Add(this.state);
            this.Controls.Add(this.info);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.setup);
            this.Name = "GContent";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Size = new System.Drawing.Size(95, 83);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }



        //==============//
        // Draw Methods //
        //==============//
        protected override void OnPaint(PaintEventArgs evn)
        {
            Graphics gr = evn.Graphics;

            // Paints the gradient background, then the inner bevel lines, then the outer ones.
            gr.FillRectangle(brushC, 0, 0, Width, Height);
            gr.DrawLines(penL, pointsL);
            gr.DrawLines(penD, pointsD);
            gr.DrawLines(penLL, pointsLL);
            gr.DrawLines(penDD, pointsDD);

            // Selection lives in GMap.SelectedGroup, so the name colours are brought into line on
            // every paint. Each branch writes only when the colour differs.
            if (gModule.GMap.SelectedGroup.GetModules.Contains(this.gModule))
            {
                if (name.BackColor != selectBackground)
                {
                    name.BackColor = selectBackground;
                    name.ForeColor = selectText;
                }
            }
            else
            {
                if (name.BackColor != unselectBackground)
                {
                    name.BackColor = unselectBackground;
                    name.ForeColor = unselectText;
                }
            }

            // Width of the strip in pixels, for example 0.5 * 89 = 44.5, cut to 44.
            if (progressBar > 0)
            {
                gr.FillRectangle(progressBrush, PROGRESS_LEFT, PROGRESS_TOP, (int)(PROGRESS_WIDTH * progressBar), PROGRESS_HEIGHT);
            }
        }



        //==================//
        // Mouse Evn Events //
        //==================//
        private void OnMouseDown(object sender, MouseEventArgs evn)
        {
            // While a rename is in progress (Blocked), presses are ignored.
            if (gModule.GMap.Blocked)
                return;


            if (evn.Button == MouseButtons.Left)
            {
                // Event coordinates are relative to the sender. A child's Location first turns
                // them into tile coordinates, then the tile's and the module's Locations turn them
                // into GMap coordinates. For example, a click at (5, 5) on the icon at (10, 41),
                // with the tile at (0, 0) and the module at (200, 100), gives (215, 146).
                Point locate = new Point(evn.X, evn.Y);

                if (sender != this)
                    locate.Offset(((Control)sender).Location);

                locate.Offset(gModule.Location.X + this.Location.X, gModule.Location.Y + this.Location.Y);

                gModule.GMap.MouseLocation = locate;

                // Child index 0 is the top of the z-order, so the module is brought in front of
                // the others on the map.
                if (gModule.GMap.Controls.GetChildIndex(gModule) > 0)
                    gModule.GMap.Controls.SetChildIndex(gModule, 0);


                // The selection change is left to the selection group; the refresh repaints every
                // tile so their name colours follow.
                gModule.GMap.SelectedGroup.ModifierSelection(gModule);
                gModule.GMap.Refresh();
                // The drag itself starts in OnMouseMove, so a plain click selects without starting
                // a drag.
                allowDrop = true;
            }
            else if (evn.Button == MouseButtons.Right)
            {
                // A right press makes this module the only selected one; the ContextMenu attached
                // to the tile then opens.
                if (gModule.GMap.Controls.GetChildIndex(gModule) > 0)
                    gModule.GMap.Controls.SetChildIndex(gModule, 0);

                gModule.GMap.SelectedGroup.UnselectAll();
                gModule.GMap.SelectedGroup.SelectModule(gModule);
                gModule.GMap.Refresh();
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs evn)
        {
            allowDrop = false;
        }

        private void OnMouseMove(object sender, MouseEventArgs evn)
        {
            if (allowDrop)
            {
                // Cleared before DoDragDrop, which runs a modal drag loop; the data dragged is the
                // whole selected group, not just this module.
                allowDrop = false;
                DoDragDrop(gModule.GMap.SelectedGroup, DragDropEffects.Move);
            }
        }



        //=====================//
        // Control Dispose    //
        //=====================//
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip and the image list.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }



        //=====================//
        // Module Name Methods //
        //=====================//
        private void name_DoubleClick(object sender, EventArgs evn)
        {
            // Entering rename mode sets Blocked so that clicks, drags and most menu actions are
            // ignored until NameValidate or Escape clears it.
            if (!gModule.GMap.Blocked)
            {
                gModule.GMap.Blocked = true;

                gModule.GMap.SelectedGroup.UnselectAll();
                gModule.GMap.Refresh();

                // The text box replaces the label in place and gets focus, so its Validating event
                // fires when focus leaves it.
                edit.Text = name.Text;
                name.Visible = false;
                edit.Visible = true;
                edit.Select();
            }
        }

        private void edit_KeyPress(object sender, KeyPressEventArgs evn)
        {
            // AcceptsReturn lets Enter reach KeyPress as '\r' in the multiline box.
            if (evn.KeyChar == (char)'\r') // Enter Key
                NameValidate(); // Validate
            else if (evn.KeyChar == (char)'\u001b') // Esc Key
            {
                // Escape throws away the typed text, leaves rename mode and selects this module
                // again.
                edit.Text = name.Text; // Reload name
                edit.Visible = false;
                name.Visible = true;
                gModule.GMap.Blocked = false;
                gModule.GMap.SelectedGroup.SelectModule(gModule);
                gModule.GMap.Refresh();
            }
        }

        private void edit_Validating(object sender, CancelEventArgs evn)
        {
            // Only while renaming: Mono validates the hidden box too when the tile loses focus.
            if (edit.Visible && !NameValidate()) // Validate
                evn.Cancel = true;
        }

        /// <summary>
        /// Returns true when rename mode ends, either with no change or with a successful rename.
        /// It returns false and stays in rename mode when the module map rejects the new name.
        /// </summary>
        private bool NameValidate()
        {
            // Leading and trailing spaces are dropped before comparing, so " A " against "A"
            // counts as no change.
            edit.Text = edit.Text.Trim();

            // Nothing changed
            if (name.Text == edit.Text)
            {
                edit.Visible = false;
                name.Visible = true;
                gModule.GMap.Blocked = false;
                gModule.GMap.SelectedGroup.SelectModule(gModule);
                gModule.GMap.Refresh();
                return true;
            }

            // Name changing, validate
            try
            {
                // Rename module
                gModule.GMap.ModuleMap.RenameModule(name.Text, edit.Text);

                // The label is updated only after RenameModule returns without throwing, and the
                // font is refitted for the new text.
                name.Text = edit.Text;
                name.Font = OptimalSizeText(name.Text, name.Font, name.ClientSize, MIN_EM_SIZE, MAX_EM_SIZE);
                edit.Font = name.Font;
                edit.Visible = false;
                name.Visible = true;

                // Only a real rename marks the map as modified; the unchanged branch above does
                // not.
                gModule.GMap.Blocked = false;
                gModule.GMap.SelectedGroup.SelectModule(gModule);
                gModule.GMap.SetMapModified();
                gModule.GMap.Refresh();
                return true;
            }
            catch (FennoniaException ex)
            {
                // A rejected name is shown as a warning. The text stays selected so the user can
                // retype it, and a false result makes edit_Validating cancel the focus change.
                MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Warning);
                edit.SelectAll();
                return false;
            }
        }

        /// <summary>
        /// Steps the font size down from maxEmSize in 0.25 steps until the measured text fits the
        /// given size. If nothing fits, the last font tried is minEmSize. With 8 and 6.5 it tries
        /// 8, 7.75, ... 6.5, at most seven sizes.
        /// </summary>
        internal Font OptimalSizeText(String text, Font font, Size rectangle, double minEmSize, double maxEmSize)
        {
            // Measuring needs a Graphics; it is taken from the editor window and disposed before
            // returning.
            Graphics gr = gModule.GMap.MapEditor.CreateGraphics();
            double emSize = maxEmSize;
            Font optFont;
            bool tooLarge;

            do
            {
                optFont = new Font(font.FontFamily, (float)emSize, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
                // A negative width or height in the difference means the text overflows the
                // rectangle at this size.
                SizeF size = rectangle - gr.MeasureString(text, optFont);
                emSize -= 0.25;
                // The check uses the size after the decrement. After trying 6.75 the next value,
                // 6.5, still passes, so 6.5 is tried; after that 6.25 ends the loop.
                tooLarge = emSize >= minEmSize && (size.Width < 0 || size.Height < 0);
            }
            while (tooLarge);

            gr.Dispose();
            return optFont;
        }



        //==============//
        // Item Methods //
        //==============//
        private void itemSetup_Click(object sender, EventArgs evn)
        {
            if (gModule.GMap.Blocked)
                return;

            try
            {
                DialogSetup dialog = new DialogSetup(gModule);

                // A stored SetupPosition is reused; Point.Empty means none is stored, so the
                // dialog opens at a screen point taken from the tile's Location.
                if (gModule.Module.SetupPosition != Point.Empty)
                    dialog.Location = gModule.Module.SetupPosition;
                else
                    dialog.Location = this.PointToScreen(this.Location);

                dialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the dialog is reported as an error
                // instead of reaching the message loop.
                MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
            }
        }

        /// <summary>
        /// For groups the menu shows "Group Setup" instead of "Setup"; both open the same dialog.
        /// </summary>
        private void itemGroupSetup_Click(object sender, EventArgs evn)
        {
            itemSetup_Click(sender, evn);
        }

        //==============//

        private void menu_Popup(object sender, EventArgs e)
        {
            // Runs each time the menu opens, so the items always match whether the module is
            // currently a group.
            if (gModule.Module is ModuleGroup)
            {
                itemSetup.Visible = false;
                itemGroupSetup.Visible = true;
                itemGroupSave.Visible = true;
            }
            else
            {
                itemSetup.Visible = true;
                itemGroupSetup.Visible = false;
                itemGroupSave.Visible = false;
            }
        }

        //==============//

        private void itemRotate_Click(object sender, EventArgs evn)
        {
            if (gModule.GMap.Blocked)
                return;

            // Cycles the orientation through 0, 1, 2, 3 and back to 0.
            gModule.Orientation = (gModule.Orientation + 1) % 4;
        }

        private void itemUngroup_Click(object sender, EventArgs evn)
        {
            try
            {
                // The group is dissolved by name in the module map. The map is then rebuilt
                // whether or not that threw, so the display follows the model.
                gModule.GMap.ModuleMap.DisposeGroup(gModule.Module.Name);
            }
            catch (Exception ex)
            {
                MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
            }

            gModule.GMap.ReconstructMap();
        }

        private void itemDelete_Click(object sender, EventArgs evn)
        {
            if (gModule.GMap.Blocked)
                return;

            // Deletion asks for confirmation first; only Yes removes the module.
            if (MessageBox.Show("Remove this module?", "Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    gModule.GMap.RemoveModule(gModule);
                    gModule.GMap.Refresh();
                }
                catch (Exception ex)
                {
                    MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
                }
            }
        }

        private void itemInfo_Click(object sender, EventArgs evn)
        {
            if (gModule.GMap.Blocked)
                return;

            try
            {
                // The info dialog opens near the tile, like the setup dialog when no position is
                // stored.
                DialogInfo dialog = new DialogInfo(gModule.Module, gModule.Module.Name);
                dialog.Location = this.PointToScreen(this.Location);
                dialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
            }
        }



        //=================//
        // State Functions //
        //=================//
        internal ModuleState State
        {
            // The module state is kept as the image index of the state button, so setting it also
            // changes the icon. The image list holds three images, indices 0 to 2.
            get { return (ModuleState)state.ImageIndex; }
            set { state.ImageIndex = (int)value; }
        }

        private void state_Click(object sender, EventArgs evn)
        {
        }

        internal double ProgressBar
        {
            set
            {
                // Pixel widths before and after. The strip is invalidated only when the drawn
                // width changes, so small progress steps do not repaint it. For example, 0.50 to
                // 0.505 gives 44 both times.
                int old = (int)(progressBar * PROGRESS_WIDTH);
                int val = (int)(value * PROGRESS_WIDTH);

                // Out-of-range values are clamped into 0..1.
                if (value < 0)
                    progressBar = 0;
                else if (value > 1)
                    progressBar = 1;
                else
                    progressBar = value;

                if (old != val)
                    this.Invalidate(new Rectangle(PROGRESS_LEFT, PROGRESS_TOP, PROGRESS_WIDTH, PROGRESS_HEIGHT));
            }
            get { return progressBar; }
        }



        //================//
        // Static Methods //
        //================//
        internal static Brush BrushC
        {
            // Shared with other map drawing code so tiles and other elements can use the same
            // look.
            get { return brushC; }
        }

        internal static Pen PenL
        {
            get { return penL; }
        }

        internal static Pen PenLL
        {
            get { return penLL; }
        }

        internal static Pen PenD
        {
            get { return penD; }
        }

        internal static Pen PenDD
        {
            get { return penDD; }
        }

        internal static Pen PenO
        {
            get { return penO; }
        }

        private void itemGroupSave_Click(object sender, EventArgs e)
        {
            // Only groups can be saved this way.
            if (!(gModule.Module is ModuleGroup))
                return;

            GroupSaveDialog dialog = new GroupSaveDialog(gModule.Module as ModuleGroup);
            DialogResult result = dialog.ShowDialog(this);

            if (result != DialogResult.OK)
                return;

            ModuleGroup group = gModule.Module as ModuleGroup;

            // The old metadata is kept so it can be put back if the save fails.
            string oldDescription = group.Description;
            string oldAuthor = group.Author;
            string oldCategory = group.Category;
            string oldDate = group.Date;

            group.Description = dialog.GroupDescription;
            group.Author = dialog.GroupAuthor;
            group.Category = dialog.GroupCategory;
            // The date field is set to the current date as a short date string.
            group.Date = DateTime.Now.ToShortDateString();

            // A false result covers an existing target file and a failed XML save; both restore
            // the old metadata.
            if (!SaveGroup(dialog.GroupName, dialog.FullFilename))
            {
                group.Description = oldDescription;
                group.Author = oldAuthor;
                group.Category = oldCategory;
                group.Date = oldDate;
                MessageBox.Show("The group could not be saved. The file may already exist.", "Save Group",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Writes the group to a new XML file and registers it with the module view. It returns
        /// false without writing when the file already exists, so an existing file is never
        /// overwritten.
        /// </summary>
        private bool SaveGroup(String name, String filename)
        {
            ModuleGroup group = gModule.Module as ModuleGroup;

            if (group == null)
                return false;

            FileInfo file = new FileInfo(filename);

            // A missing target folder is created before the existence check.
            if (!file.Directory.Exists)
                file.Directory.Create();

            if (file.Exists)
                return false;

            bool result = group.SaveToXml(file.FullName, name);

            if (!result)
                return false;

            // Loads the new file into the module view and refreshes its tree, so the saved group
            // can be picked in the editor straight away.
            gModule.GMap.MapEditor.ModuleView.LoadModuleGroupFile(file.FullName);
            gModule.GMap.MapEditor.ModuleView.UpdateTreeView();

            return true;
        }
    }
}
