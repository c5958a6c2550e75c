/*
 * Menu strip whose WndProc, after the base handling, passes every window message to
 * Win32.ClickThroughWndProc; ClickThrough stores a flag shown in the designer.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace Jaldefen.Fennonia.MapEditor
{
	public class MenuStripEx : MenuStrip
	{
		bool clickThrough;
		[DefaultValue(false), 
		Category("Focus"),
		Description("Process mouse click when containing form does not have input focus.")]
		public bool ClickThrough
		{
			get{return clickThrough;}
			set{clickThrough = value;}
		}
		
		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);
			Win32.ClickThroughWndProc(ref m);
		}

		
	}
}
