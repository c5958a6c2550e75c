/*
 * Application exception whose constructor echoes its message to the debug output. The static Show
 * helpers create one only for that echo, then display a warning message box. The Exception
 * overload of Show adds the stack trace to the box.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
namespace Jaldefen.Fennonia.MMDocGUI
{
    public class MMDocGUIException : ApplicationException
    {
        
        public MMDocGUIException(string e)
            : base(e)
        {
            Debug.WriteLine(e);
        }//ctor
           
        public static void Show(Exception e)
        {
           // The new instance is discarded. It is constructed only so its constructor writes the
           // "Message:"-prefixed text to Debug.
           new MMDocGUIException("Message:" + e.Message);
            MessageBox.Show (e.Message+e.StackTrace, "Warning",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);           
        }//Show
        public static void Show(string e)
        {
           new MMDocGUIException("Message:" + e);
          MessageBox.Show (e, "Warning",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
   
        }//Show
    }//class MMDocGUIException

}
