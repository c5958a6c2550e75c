using System;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.RunMap
{
	class RMApplicationContext : ApplicationContext
	{
		public RMApplicationContext(System.Windows.Forms.Form form)
		{
			MainForm = form;
		}

		protected override void OnMainFormClosed(Object sender, EventArgs e)
		{
			// While another form is still active, it becomes the main form so the message loop
			// keeps running instead of exiting.
			if (Form.ActiveForm != null) {
				// someone left open the modal file save dialog, get it's parent
				MainForm = Form.ActiveForm;
			} else {
				base.OnMainFormClosed(sender, e);
			}
		}
	}
}
