using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  //-------------------------------------------------------------------------------------------------
  /// <summary>
  /// <c>DialogInfo</c> - reprezentuje dialog pro zobrazen informac o modulu.
  /// </summary>
  public class DialogInfo : System.Windows.Forms.Form
  {
    //-----------------------------------------------------------------------------------------------
    ModuleInfo moduleInfo;
    /// <summary>
    /// This button is both the accept and the cancel button, so Enter and Esc both close the
    /// dialog.
    /// </summary>
    Button ok;

    //-----------------------------------------------------------------------------------------------
    /// <summary>
    /// <c>DialogInfo</c> - konstruktor pro datov typ modulu.
    /// </summary>
    internal DialogInfo(System.Type type, string name)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // The moduleInfo control is created in InitializeComponent, so it can only be filled after
      // that call.
      moduleInfo.UpdateInfo(type,name);
    }

    //-----------------------------------------------------------------------------------------------
    /// <summary>
    /// <c>DialogInfo</c> - konstruktor pro instanci <see cref="Module"/>.
    /// </summary>
    internal DialogInfo(Module module,string name)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // This fills the same control as the type constructor, but from a module instance.
      moduleInfo.UpdateInfo(module,name);
    }

    //-----------------------------------------------------------------------------------------------
    #region Windows Form Designer generated code
    /// <summary>
    ///Required method for Designer support - do not modify
    ///the contents of this method with the code editor.
    ///</summary>
    private void InitializeComponent()
    {
      this.ok=new Button();
      this.moduleInfo=new ModuleInfo();
      this.SuspendLayout();
      //
      // ok
      //
      this.ok.DialogResult=System.Windows.Forms.DialogResult.OK;
      this.ok.Location=new System.Drawing.Point(77, 232);
      this.ok.Name="ok";
      this.ok.Size=new System.Drawing.Size(64, 23);
      this.ok.TabIndex=1;
      this.ok.Text="OK";
      //
      // moduleInfo
      //
      this.moduleInfo.Location=new System.Drawing.Point(0, 0);
      this.moduleInfo.Name="moduleInfo";
      this.moduleInfo.Size=new System.Drawing.Size(216, 232);
      this.moduleInfo.TabIndex=2;
      //
      // DialogInfo
      //
      this.AcceptButton=this.ok;
      this.AutoScaleBaseSize=new System.Drawing.Size(5, 13);
      this.CancelButton=this.ok;
      this.ClientSize=new System.Drawing.Size(218, 264);
      this.Controls.Add(this.moduleInfo);
      this.Controls.Add(this.ok);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="DialogInfo";
      this.StartPosition=FormStartPosition.Manual;
      this.Text="Module info";
      this.ResumeLayout(false);

    }
    #endregion
  }
}
