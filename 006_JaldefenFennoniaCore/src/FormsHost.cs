using System;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Hidden form whose message loop hosts the modules' windows when no editor runs them (RunMap).
	/// </summary>
	public class FormsHost : Form
	{
		private bool closeWithLastForm = false;

		private bool formsSeen = false;

		// A thread timer: under Mono the WinForms timer of this never shown form ticks only while another
		// thread handles messages, so it stopped once the modules' window threads had ended.
		private System.Threading.Timer watch;

		public FormsHost()
		{
			ShowInTaskbar = false;
			CreateHandle();
			watch = new System.Threading.Timer(new System.Threading.TimerCallback(watch_Tick), null, 200, 200);
		}

		/// <summary>
		/// Close the host, and so end its message loop, when the last of the modules' forms closes.
		/// </summary>
		public bool CloseWithLastForm
		{
			get { return closeWithLastForm; }
			set { closeWithLastForm = value; }
		}

		/// <summary>
		/// Number of open forms other than the host.
		/// </summary>
		public int ActiveFormsCount
		{
			get
			{
				int count = 0;
				foreach (Form form in Application.OpenForms)
					if (form != this) count++;
				return count;
			}
		}

		/// <summary>
		/// Watches the open forms; once one has been open and all are closed, the host closes if it should.
		/// </summary>
		private void watch_Tick(object state)
		{
			int count = ActiveFormsCount;
			if (count > 0)
				formsSeen = true;
			else if (formsSeen && closeWithLastForm)
				Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			watch.Dispose();
			base.OnClosed(e);
		}

		protected override void SetVisibleCore(bool value)
		{
			base.SetVisibleCore(false);
		}
	}
}
