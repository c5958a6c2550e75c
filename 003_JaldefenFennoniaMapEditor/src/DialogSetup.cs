/*
 * Shows the setup control that a module's InvokeSetup returns inside a group box, with OK and
 * Storno buttons below it. The constructor sizes the dialog around that control. For
 * GuifiedModuleSetup or ModuleGroupSetup it becomes a resizable tool window, using the size the
 * module stored or a default. For any other control the group and the window are fitted to the
 * control's own size. On closing, the dialog saves its size and position on the module and lets
 * the setup control accept or refuse OK or Storno. A refusal or an exception keeps the dialog
 * open, and every resize marks the map as modified.
 */
using System;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  //-------------------------------------------------------------------------------------------------
  /// <summary>
  /// <c>DialogSetup</c> - dialog pro nastaven parametr modul.
  /// </summary>
  public class DialogSetup: Form
  {
    //-----------------------------------------------------------------------------------------------
    const int INSETS = 8;
    Button ok;
    GroupBox setupGroup;
    Button storno;
    GModule gModule;
    ModuleSetup moduleSetup;

    //-----------------------------------------------------------------------------------------------
    internal DialogSetup(GModule gModule): base()
    {
      this.gModule=gModule;

      InitializeComponent();

      // InvokeSetup may return null; then the designer layout stays with an empty group, and
      // OnClosing skips all module calls.
      if ((moduleSetup=gModule.Module.InvokeSetup())!=null)
      {
        moduleSetup.Parent=setupGroup;
        setupGroup.Text=gModule.Module.Name;

        // The types are compared exactly, so a subclass of either type falls into the fixed-size
        // branch.
        if (moduleSetup.GetType()==typeof(GuifiedModuleSetup) ||
            moduleSetup.GetType()==typeof(ModuleGroupSetup))
        {
          moduleSetup.Dock=DockStyle.Fill;
          setupGroup.Anchor=AnchorStyles.Top | AnchorStyles.Bottom |
              AnchorStyles.Left | AnchorStyles.Right;
          ok.Anchor=AnchorStyles.Bottom | AnchorStyles.Right;
          storno.Anchor=AnchorStyles.Bottom | AnchorStyles.Right;

          FormBorderStyle=FormBorderStyle.SizableToolWindow;
          this.MinimumSize=GuifiedModuleSetup.minimumSize;

          // Size.Empty means the module has no stored size yet, so the default size is used.
          if (this.gModule.Module.GuifiedSetupSize!=System.Drawing.Size.Empty)
            Size=this.gModule.Module.GuifiedSetupSize;
          else
            Size=GuifiedModuleSetup.defaultSize;
        }
        else
        {
          // The control sits 2 * INSETS from the top so it stays below the group box caption.
          moduleSetup.Location=new System.Drawing.Point(INSETS,2 * INSETS);

          // The group width has a floor of 17 * INSETS = 136. A control 100 wide gives 136, and
          // one 200 wide gives 8 * 2 + 200 = 216.
          if (moduleSetup.Width < 15 * INSETS)
            setupGroup.Width=17 * INSETS;
          else
            setupGroup.Width=2 * INSETS + moduleSetup.Width;

          // The group height has a floor of 6 * INSETS = 48. A control 40 high gives 24 + 40 = 64.
          if (moduleSetup.Height < 3 * INSETS)
            setupGroup.Height=6 * INSETS;
          else
            setupGroup.Height=3 * INSETS + moduleSetup.Height;

          // The extra 6 * INSETS of height leaves room for the buttons below the group. A 216 x 64
          // group gives a 232 x 112 client area.
          ClientSize=new System.Drawing.Size(2 * INSETS + setupGroup.Width,
              6 * INSETS + setupGroup.Height);

          // Storno sits INSETS below the group with its right edge on the group's right edge, and
          // OK sits to its left with an INSETS gap.
          storno.Top=INSETS + setupGroup.Bottom;
          storno.Left=setupGroup.Right - storno.Width;
          ok.Top=storno.Top;
          ok.Left=storno.Left - ok.Width - INSETS;

          FormBorderStyle=FormBorderStyle.FixedToolWindow;
        }
      }

      // The handler is added only after the sizing above, so those size changes do not mark the
      // map modified.
      this.Resize+=new EventHandler(DialogSetup_Resize);
    }

    //-----------------------------------------------------------------------------------------------
    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.ok=new Button();
      this.storno=new Button();
      this.setupGroup=new GroupBox();
      this.SuspendLayout();
      //
      // ok
      //
      this.ok.DialogResult=System.Windows.Forms.DialogResult.OK;
      this.ok.Location=new System.Drawing.Point(112, 176);
      this.ok.Name="ok";
      this.ok.Size=new System.Drawing.Size(64, 23);
      this.ok.TabIndex=0;
      this.ok.Text="OK";
      //
      // storno
      //
      this.storno.CausesValidation=false;
      this.storno.DialogResult=System.Windows.Forms.DialogResult.Cancel;
      this.storno.Location=new System.Drawing.Point(184, 176);
      this.storno.Name="storno";
      this.storno.Size=new System.Drawing.Size(64, 23);
      this.storno.TabIndex=1;
      this.storno.Text="Storno";
      //
      // setupGroup
      //
      this.setupGroup.Location=new System.Drawing.Point(8, 8);
      this.setupGroup.Name="setupGroup";
      this.setupGroup.Size=new System.Drawing.Size(240, 160);
      this.setupGroup.TabIndex=2;
      this.setupGroup.TabStop=false;
      //
      // DialogSetup
      //
      this.AcceptButton=this.ok;
      this.CancelButton=this.storno;
      this.ClientSize=new System.Drawing.Size(258, 208);
      this.Controls.Add(this.setupGroup);
      this.Controls.Add(this.storno);
      this.Controls.Add(this.ok);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="DialogSetup";
      this.StartPosition=FormStartPosition.Manual;
      this.Text=" Setup";
      this.ResumeLayout(false);

    }
    #endregion

    //-----------------------------------------------------------------------------------------------
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      gModule.Module.OnSetupDialogOpened();
    }

    //-----------------------------------------------------------------------------------------------
    protected override void OnClosing(System.ComponentModel.CancelEventArgs evn)
    {
      if (moduleSetup!=null)
      {
        // Only GuifiedModuleSetup saves its size, even though ModuleGroupSetup is resizable too.
        if (moduleSetup.GetType()==typeof(GuifiedModuleSetup))
          gModule.Module.GuifiedSetupSize=Size;

        // The position is saved before the result is checked, so it is kept even when the close is
        // cancelled below.
        gModule.Module.SetupPosition=Location;

        if (DialogResult==DialogResult.OK)
        {
          try
          {
            // When OnOkClick returns false, Cancel is set and the dialog stays open.
            if (moduleSetup.OnOkClick())
            {
              // The map is marked modified only after an accepted OK. The module gets false here
              // and true on Storno.
              gModule.GMap.SetMapModified();
              gModule.Module.OnSetupDialogClosed(false);
            }
            else
            {
              evn.Cancel=true;
            }
          }
          catch (Exception e)
          {
            // An exception keeps the dialog open, and the error is shown with the dialog as owner.
            evn.Cancel=true;
            MapEditor.ErrorDialog(this,e,ExceptionState.Error);
          }
        }
        else if (DialogResult==DialogResult.Cancel)
        {
          try
          {
            if (moduleSetup.OnStornoClick())
            {
              gModule.Module.OnSetupDialogClosed(true);
            }
            else
            {
              evn.Cancel=true;
            }
          }
          catch (Exception e)
          {
            evn.Cancel=true;
            MapEditor.ErrorDialog(this,e,ExceptionState.Error);
          }
        }
      }
    }

    //-----------------------------------------------------------------------------------------------
    void DialogSetup_Resize(object sender,EventArgs e)
    {
      // This covers any resize, including the user dragging a resizable setup window.
      gModule.GMap.SetMapModified();
    }
  }
}
