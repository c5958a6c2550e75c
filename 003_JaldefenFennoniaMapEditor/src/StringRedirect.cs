using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Writer that appends its text to a RichTextBox, from any thread, on the box's own thread.
	/// </summary>
	internal class StringRedirect : TextWriter
	{
		private delegate void AppendCallback(string text);

		private RichTextBox richTextBox;
		private bool autoScroll = false;

		internal StringRedirect(RichTextBox richTextBox)
		{
			this.richTextBox = richTextBox;
		}

		public override Encoding Encoding
		{
			get { return Encoding.Unicode; }
		}

		public override void Write(char value)
		{
			Write(value.ToString());
		}

		public override void Write(char[] buffer, int index, int count)
		{
			Write(new string(buffer, index, count));
		}

		public override void Write(string text)
		{
			if (string.IsNullOrEmpty(text) || richTextBox.IsDisposed) return;
			// Text written before the box has a window, or on its thread, is appended at once; other
			// threads wait for the box, so a running map can't flood the window.
			if (richTextBox.IsHandleCreated && richTextBox.InvokeRequired)
				richTextBox.Invoke(new AppendCallback(Append), new object[] { text });
			else
				Append(text);
		}

		private void Append(string text)
		{
			if (richTextBox.IsDisposed) return;
			richTextBox.AppendText(text);
			if (autoScroll)
			{
				richTextBox.SelectionStart = richTextBox.TextLength;
				richTextBox.ScrollToCaret();
			}
		}

		/// <summary>
		/// Scroll to the end after each write.
		/// </summary>
		internal bool AutoScroll
		{
			get { return autoScroll; }
			set { autoScroll = value; }
		}
	}
}
