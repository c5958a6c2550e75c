using System;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MMDocGUI
{
	/// <summary>
	/// Handler without parameters, used for the closing of the log window.
	/// </summary>
	public delegate void NoPara();

	/// <summary>
	/// The "Building info" window: shows what the documentation build writes to the Console.
	/// </summary>
	public class ProcessForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox rtbOutput;
		private RedirectStream output;

		/// <summary>
		/// Raised when the user closes the window; the window is then hidden, not disposed.
		/// </summary>
		public event NoPara WindowClosed;

		public ProcessForm()
		{
			InitializeComponent();
			output = new RedirectStream(rtbOutput);
		}

		/// <summary>
		/// Writer that appends to the log.
		/// </summary>
		public RedirectStream Output
		{
			get { return output; }
		}

		private void InitializeComponent()
		{
			this.rtbOutput = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// rtbOutput
			// 
			this.rtbOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtbOutput.Name = "rtbOutput";
			this.rtbOutput.ReadOnly = true;
			this.rtbOutput.TabIndex = 0;
			// 
			// ProcessForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 320);
			this.Controls.Add(this.rtbOutput);
			this.Name = "ProcessForm";
			this.ShowInTaskbar = false;
			this.Text = "Building info";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Closing by the user only hides the window, so the log and its handle stay for the next build.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason != CloseReason.UserClosing)
				return;
			e.Cancel = true;
			if (WindowClosed != null)
				WindowClosed();
		}
	}
}
