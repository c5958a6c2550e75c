/*
 * Shows text written through a StringRedirect in a read-only rich text box, with toolbar buttons
 * to save it as plain text, clear it and change the font size. The auto-scroll flag and font size
 * are read from MEConfig under keys prefixed by configName when the window is built, and are
 * written back whenever they change, together with the window's position and size. Closing the
 * window only hides it by clicking the linked menu item, and base disposal is run on the thread
 * that owns the window handle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  /// <summary>
  /// Tool window displaying redirected text output.
  /// </summary>
  public class TextConsole : ToolForm
  {
    private IContainer components;

    private RichTextBox richTextBox;
    private ImageList imageList;
    private SaveFileDialog saveFileDialog;
    private ToolTip toolTip;

    private ToolBar toolBar;
    private ToolBarButton save;
    private ToolBarButton separator1;
    private ToolBarButton clear;
    private ToolBarButton separator2;
    private ToolBarButton fontSizeUp;
    private ToolBarButton fontSizeDown;
    private CheckBox chAutoScroll;

    /// <summary>
    /// Default size in points, kept when there is no map editor or no saved FontSize entry.
    /// </summary>
    private float fontSize = 7.5f;
    private StringRedirect stringRedirect;

    /// <summary>
    /// Prefix for every config key and window setting of this console, e.g. configName +
    /// ".AutoScroll".
    /// </summary>
    private string configName;

    private MapEditor mapEditor = null;
    
    // menu item related with this output
    private System.Windows.Forms.ToolStripMenuItem item = null;

    internal TextConsole(MapEditor mapEditor, string title, string configName)
    {
      InitializeComponent();

      this.Text = title;
      this.TabStop = false;
      this.mapEditor = mapEditor;
      this.configName = configName;
      
      stringRedirect = new StringRedirect( richTextBox );

      // With a null map editor the defaults stay in place and no setting is ever persisted.
      if (this.mapEditor != null)
      {
        chAutoScroll.Checked = this.mapEditor.MEConfig.GetAppSettingsBoolValue(this.configName + ".AutoScroll", false);

        string s;
        s = this.mapEditor.MEConfig.GetAppSettingsEntry(this.configName + ".FontSize");
        // Parsed with Globals.nfi, the same format ChangeFontSize uses to write it, so the saved
        // value reads back unchanged.
        if (s != null)
          this.fontSize = float.Parse(s, Globals.nfi);
      }
      this.richTextBox.Font = new Font("Lucida Console", this.fontSize, FontStyle.Regular, GraphicsUnit.Point);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextConsole));
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.toolBar = new System.Windows.Forms.ToolBar();
      this.save = new System.Windows.Forms.ToolBarButton();
      this.separator1 = new System.Windows.Forms.ToolBarButton();
      this.clear = new System.Windows.Forms.ToolBarButton();
      this.separator2 = new System.Windows.Forms.ToolBarButton();
      this.fontSizeUp = new System.Windows.Forms.ToolBarButton();
      this.fontSizeDown = new System.Windows.Forms.ToolBarButton();
      this.richTextBox = new System.Windows.Forms.RichTextBox();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.chAutoScroll = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // imageList
      // 
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Magenta;
      this.imageList.Images.SetKeyName(0, "save.bmp");
      this.imageList.Images.SetKeyName(1, "delete.bmp");
      this.imageList.Images.SetKeyName(2, "fontplus.png");
      this.imageList.Images.SetKeyName(3, "fontminus.png");
      // 
      // toolBar
      // 
      this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
      this.toolBar.AutoSize = false;
      this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.save,
            this.separator1,
            this.clear,
            this.separator2,
            this.fontSizeUp,
            this.fontSizeDown});
      this.toolBar.ButtonSize = new System.Drawing.Size(18, 18);
      this.toolBar.DropDownArrows = true;
      this.toolBar.ImageList = this.imageList;
      this.toolBar.Location = new System.Drawing.Point(0, 0);
      this.toolBar.Name = "toolBar";
      this.toolBar.ShowToolTips = true;
      this.toolBar.Size = new System.Drawing.Size(224, 23);
      this.toolBar.TabIndex = 2;
      this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
      // 
      // save
      // 
      this.save.ImageIndex = 0;
      this.save.Name = "save";
      this.save.ToolTipText = "Save";
      // 
      // separator1
      // 
      this.separator1.Name = "separator1";
      this.separator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // clear
      // 
      this.clear.ImageIndex = 1;
      this.clear.Name = "clear";
      this.clear.ToolTipText = "Clear";
      // 
      // separator2
      // 
      this.separator2.Name = "separator2";
      this.separator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // fontSizeUp
      // 
      this.fontSizeUp.ImageIndex = 2;
      this.fontSizeUp.Name = "fontSizeUp";
      this.fontSizeUp.ToolTipText = "Increase font size";
      // 
      // fontSizeDown
      // 
      this.fontSizeDown.ImageIndex = 3;
      this.fontSizeDown.Name = "fontSizeDown";
      this.fontSizeDown.ToolTipText = "Decrease font size";
      // 
      // richTextBox
      // 
      this.richTextBox.BackColor = System.Drawing.Color.Black;
      this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.richTextBox.ForeColor = System.Drawing.Color.LightGray;
      this.richTextBox.Location = new System.Drawing.Point(0, 23);
      this.richTextBox.Name = "richTextBox";
      this.richTextBox.ReadOnly = true;
      this.richTextBox.Size = new System.Drawing.Size(224, 165);
      this.richTextBox.TabIndex = 3; 
      this.richTextBox.TabStop = false;
      this.richTextBox.Text = "";
      this.richTextBox.WordWrap = false;
      // 
      // saveFileDialog
      // 
      this.saveFileDialog.DefaultExt = "txt";
      this.saveFileDialog.Filter = "Text files|*.txt|All files|*.*";
      // 
      // chAutoScroll
      // 
      this.chAutoScroll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chAutoScroll.Location = new System.Drawing.Point(136, 5);
      this.chAutoScroll.Name = "chAutoScroll";
      this.chAutoScroll.Size = new System.Drawing.Size(88, 16);
      this.chAutoScroll.TabIndex = 4;
      this.chAutoScroll.Text = "Scroll to End";
      this.chAutoScroll.UseVisualStyleBackColor = true;
      this.chAutoScroll.CheckedChanged += new System.EventHandler(this.AutoScrollChanged);
      // 
      // TextConsole
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(224, 188);
      this.Controls.Add(this.richTextBox);
      this.Controls.Add(this.chAutoScroll);
      this.Controls.Add(this.toolBar);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(240, 136);
      this.Name = "TextConsole";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.ResumeLayout(false);
    }

    protected override void OnLocationChanged(EventArgs evn)
    {
      base.OnLocationChanged(evn);
      if (this.mapEditor != null) this.mapEditor.MEConfig.SetWindowPosition(configName, this.Location);
    }

    protected override void OnSizeChanged(EventArgs evn)
    {
      base.OnSizeChanged(evn);
      if (this.mapEditor != null) this.mapEditor.MEConfig.SetWindowSize(configName, this.Size);
    }

    /// <summary>
    /// Relies on Item having been set, because the close is turned into a click on that menu item.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs evn)
    {
      // don't allow disposing; just hide output window instead
      evn.Cancel = true;

      // same action as if the menu item was clicked
      this.item.PerformClick();
    }

    private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
    {
      if (e.Button == save)
      {
        // The window title is offered as the default file name.
        saveFileDialog.FileName = this.Text;

        if (saveFileDialog.ShowDialog() == DialogResult.OK)
          try
          {
            richTextBox.SaveFile(saveFileDialog.FileName, RichTextBoxStreamType.PlainText);
          }
          catch (Exception ex)
          {
            MapEditor.ErrorDialog(this, ex, ExceptionState.Error);
          }
      }
      else if (e.Button == clear)
      {
        this.richTextBox.Clear();
      }
      else if (e.Button == fontSizeUp)
      {
        // The step is max(0.5, size/40): at 7.5 it is 0.5, giving 8.0; at 40 it is 1.0, giving 41.
        ChangeFontSize( this.fontSize + Math.Max( 0.5f, this.fontSize/ 40));
      }
      else if (e.Button == fontSizeDown)
      {
        // Dividing by 41 lets a decrease undo an increase: from 41 the step is 1.0, back to 40.
        ChangeFontSize( this.fontSize - Math.Max( 0.5f, this.fontSize/ 41));
      }
    }

    private void AutoScrollChanged(object sender, EventArgs e)
    {
      // The redirect is told first, then the flag is persisted under configName + ".AutoScroll".
      stringRedirect.AutoScroll = chAutoScroll.Checked;
      if (this.mapEditor != null) this.mapEditor.MEConfig.SetAppSettingsEntry(configName+".AutoScroll", stringRedirect.AutoScroll);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) components.Dispose();
      }

      // Base disposal is invoked on the thread that owns the window handle,
      // so that Dispose can be called from another thread.
      if (this.Created)
      {
        // Invoke runs the base disposal on the owning thread and waits for it to finish.
        if (disposing)
          this.Invoke(new VoidDelegate(this.BaseDisposeTrue));
        else
          this.Invoke(new VoidDelegate(this.BaseDisposeFalse));
      }
    }
    private void BaseDisposeTrue()
    {
      base.Dispose(true);
    }
    private void BaseDisposeFalse()
    {
      base.Dispose(false);
    }


    private void ChangeFontSize( float newSize )
    {
      // Unchanged or non-positive sizes are ignored, so stepping down from 0.5 to 0 leaves the
      // font at 0.5.
      if ( this.fontSize != newSize && newSize > 0 )
      {
        this.fontSize = newSize;

        Font oldFont = this.richTextBox.Font;
        // Keeps the old font's family, style and unit, changing only its size.
        this.richTextBox.Font = new Font(oldFont.FontFamily, this.fontSize, oldFont.Style, oldFont.Unit);

        if (this.mapEditor != null) this.mapEditor.MEConfig.SetAppSettingsEntry(configName + ".FontSize", this.fontSize.ToString(Globals.nfi));
      }
    }

    internal StringRedirect StringOut
    {
      get
      {
        return stringRedirect;
      }
    }
    
    /// <summary>
    /// Menu item that OnClosing clicks to hide this console.
    /// </summary>
    internal System.Windows.Forms.ToolStripMenuItem Item
    {
      get
      {
        return item;
      }
      set
      {
        item = value;
      }
    }
  }
}
