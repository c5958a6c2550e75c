/*
 * StringWriter subclass that sends console-style text to a RichTextBox from any thread. Write and
 * WriteLine queue AppendText on the box's UI thread without waiting. Clear runs synchronously
 * through Invoke. The delegates are built once in the constructor, and every call locks on the box
 * so that callers on different threads queue their text one at a time.
 */
using System.IO;
using System.Windows.Forms;
namespace Jaldefen.Fennonia.MMDocGUI
{
    public class RedirectStream : StringWriter
    {
        private RichTextBox richTextBox;
        private delegate void SetTextCallback(string text);
        private delegate void ClearTextCallback();
        SetTextCallback setText;
        ClearTextCallback clearText;
        internal RedirectStream(RichTextBox richTextBox)
        {
            this.richTextBox = richTextBox;
            setText = new SetTextCallback(this.richTextBox.AppendText);
            clearText = new ClearTextCallback(this.richTextBox.Clear);
        }
        public override void Write(string text)
        {
            
            lock(richTextBox)
            {
                // BeginInvoke queues AppendText on the box's UI thread without waiting. It needs
                // the window handle to exist.
                richTextBox.BeginInvoke(setText, new object[] { text });
            }
        }

        public override void WriteLine()
        {lock(richTextBox)
            {
                // The parameterless WriteLine appends only "\n".
                richTextBox.BeginInvoke(setText,new object []{"\n"});
            }
        }
        public override void WriteLine(string text)
        {lock(richTextBox)
            {
                richTextBox.BeginInvoke(setText,new object []{text+"\n"});
            }
        }
        public void Clear()
        {lock(richTextBox)
            {
                // Invoke waits until the box is cleared, so text written afterwards is not wiped
                // by a clear still waiting in the queue.
                richTextBox.Invoke(clearText, null);
            }
        }

    }//RedirectStream
}
