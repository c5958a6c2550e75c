using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// My base class for creating own graphical toolkit how add own parameters to glyph.
    /// 
    /// It is belongs to my visualization part of field interface.
    /// </summary>
    public abstract class GlyphGui : UserControl
    {
        /// <summary>
        /// Identifies that glyph parameters has been changed.
        /// </summary>
        protected Boolean glyphParametrsChanged;

        /// <summary>
        /// Returns list of parameters.
        /// </summary>
        /// <returns></returns>
        public abstract List<String> GetParametrs();

        /// <summary>
        /// Put new list of parameters.
        /// </summary>
        /// <param name="parametrs">list of parameters</param>
        public abstract void SetParametrs(List<String> parametrs);

        /// <summary>
        /// Known about change of glyph parameters.
        /// </summary>
        public Boolean GlyphParametrsChanged
        {
            get
            {
                return glyphParametrsChanged;
            }
            set
            {
                glyphParametrsChanged = value;
            }
        }

        /// <summary>
        /// Check if given text is Int value greater or equal than zero.
        /// </summary>
        /// <param name="value">result of parse</param>
        /// <param name="text">text of checking</param>
        /// <param name="errorMessage">message which is poping in case of exception</param>
        /// <returns>flag identificates successsful parsing</returns>
        protected Boolean ParseInt(ref Int32 value, String text, String errorMessage)
        {
            // Accepts zero and above. Negative numbers and text that cannot be parsed show
            // errorMessage and return false, leaving value unchanged.
            try
            {
                // Uses the current culture, unlike the Globals.nfi parsing in subclasses.
                Int32 res = Int32.Parse(text);
                if (res >= 0)
                {
                    value = res;
                    return true;
                }
                else
                {
                    MessageBox.Show(errorMessage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(errorMessage + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Check if given text is double value greater or equal than zero.
        /// </summary>
        /// <param name="value">result of parse</param>
        /// <param name="text">text of checking</param>
        /// <param name="errorMessage">message which is poping in case of exception</param>
        /// <param name="minus">identificator that negative values are enable</param>
        /// <returns>flag identificates successsful parsing</returns>
        protected Boolean ParseDouble(ref Double value, String text, String errorMessage, Boolean minus)
        {
            // When minus is true any parsed double is accepted. Otherwise negatives are rejected.
            // value is assigned only on success.
            try
            {
                Double res = Double.Parse(text);
                // Zero passes even though the messages say "positive".
                if (minus || res >= 0)
                {
                    value = res;
                    return true;
                }
                else
                {
                    MessageBox.Show(errorMessage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(errorMessage + ex.Message);
            }
            return false;
        }
    }
}
