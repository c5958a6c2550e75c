/*
 * Edits the parameters of a cone glyph through text boxes, a slider and a check box, keeping them
 * in private fields seeded from the Cone defaults. Each edit handler parses its control with the
 * base-class helpers and writes the field on success, marking the glyph parameters as changed. On
 * failure it puts the last valid value back into the control. GetParametrs and SetParametrs move
 * the same seven values as strings in a fixed order, and SetParametrs then pushes the new values
 * back into the controls through InitGuiValues.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Grafical user for Cone glyph
    /// </summary>
    public partial class ConeGui : GlyphGui
    {
        /// <summary>
        /// The parameters of Cone.
        /// </summary>
        private Boolean capping = Cone.DefCapping;
        /// <summary>
        /// The handlers pass these fields by ref into ParseDouble and ParseInt, so a field changes
        /// only when the text parses and passes the range check.
        /// </summary>
        private Double radius = Cone.DefRadius;
        private Double heigth = Cone.DefHeigth;
        private Int32 resolution = Cone.DefResolution;
        private Center center = Cone.DefCenter;

        /// <summary>
        /// The accesor to parameters of Cone.
        /// </summary>
        #region accesors
        public Boolean Capping
        {
            get
            {
                return capping;
            }
        }

        public Double Radius
        {
            get
            {
                return radius;
            }
        }

        public Double Heigth
        {
            get
            {
                return heigth;
            }
        }

        public Int32 Resolution
        {
            get
            {
                return resolution;
            }
        }

        public Center Center
        {
            get
            {
                return center;
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConeGui()
        {
            // InitGuiValues needs the controls created by InitializeComponent, so the order
            // matters; setting the check box there raises CheckedChanged if the default capping is
            // true, which marks the parameters as changed.
            InitializeComponent();
            InitGuiValues();

        }

        #region public methods
        /// <summary>
        /// Returns list of parameters of Cone.
        /// </summary>
        /// <returns>List of parameters of Cone</returns>
        public override List<String> GetParametrs()
        {
            // The order is resolution, radius, height, centre x, y, z, capping; SetParametrs reads
            // the same positions, so both must change together.
            List<String> list = new List<String>();
            list.Add(resolution.ToString());
            list.Add(radius.ToString(Globals.nfi));
            list.Add(heigth.ToString(Globals.nfi));
            list.Add(center.x.ToString(Globals.nfi));
            list.Add(center.y.ToString(Globals.nfi));
            list.Add(center.z.ToString(Globals.nfi));
            list.Add(capping.ToString());
            return list;
        }

        /// <summary>
        /// Put new list of parameters of Cone.
        /// </summary>
        /// <param name="paramets">list of parameters</param>
        public override void SetParametrs(List<String> paramets)
        {
            // Fields are assigned one by one, so a value that fails to parse throws and leaves the
            // fields before it already updated, without refreshing the controls.
            resolution = Int32.Parse(paramets[0], Globals.nfi);
            radius = Double.Parse(paramets[1], Globals.nfi);
            heigth = Double.Parse(paramets[2], Globals.nfi);
            center.x = Double.Parse(paramets[3], Globals.nfi);
            center.y = Double.Parse(paramets[4], Globals.nfi);
            center.z = Double.Parse(paramets[5], Globals.nfi);
            capping = Boolean.Parse(paramets[6]);
            InitGuiValues();
        }

        /// <summary>
        /// Init values of Cone in Gui elements.
        /// </summary>
        private void InitGuiValues()
        {
            // The slider keeps to its own range, whose upper bound of 512 is set in the designer,
            // so a stored resolution of 600 shows as 512 on the slider and 600 in the text box.
            resolutionTBar.Value = Math.Min(Math.Max(resolution, resolutionTBar.Minimum), resolutionTBar.Maximum);
            resolutionTBox.Text = resolution.ToString(Globals.nfi);
            radiusTBox.Text = radius.ToString(Globals.nfi);
            heightTBox.Text = heigth.ToString(Globals.nfi);
            centerXTBox.Text = center.x.ToString(Globals.nfi);
            centerYTBox.Text = center.y.ToString(Globals.nfi);
            centerZTBox.Text = center.z.ToString(Globals.nfi);
            cappingChBox.Checked = capping;
        }
        #endregion 

        #region gui elements events

        private void resolutionTBar_Scroll(object sender, EventArgs e)
        {
            // Copies the slider value into the text box and reuses its LostFocus handler to
            // validate and store it; that handler does not use the null sender and arguments.
            resolutionTBox.Text = resolutionTBar.Value.ToString();
            resolutionTBox_LostFocus(null, null);
        }

        private void radiusTBox_LostFocus(object sender, EventArgs e)
        {
            // Negatives are disallowed here: "-2" shows the message and fails, while "0" is
            // accepted because the check is greater than or equal to zero.
            Boolean parse = ParseDouble(ref radius, radiusTBox.Text, "Radius must be positive double", false);
            if (!parse)
            {
                // On failure the text box is reset to the field, which keeps its last valid
                // value.
                radiusTBox.Text = radius.ToString(Globals.nfi);
            }
            else
            {
                // Only a successful parse raises the flag; the GlyphParametrsChanged setter in the
                // base class can reset it.
                glyphParametrsChanged = true;
            }
        }

        private void heightTBox_LostFocus(object sender, EventArgs e)
        {
            Boolean parse = ParseDouble(ref heigth, heightTBox.Text, "Height must be positive double", false);
            if (!parse)
            {
                heightTBox.Text = heigth.ToString(Globals.nfi);
            }
            else
            {
                glyphParametrsChanged = true;
            }
        }

        private void centerXTBox_LostFocus(object sender, EventArgs e)
        {
            // Centre coordinates pass true for negatives, so any number that parses is accepted,
            // e.g. "-1.5".
            Boolean parse = ParseDouble(ref center.x, centerXTBox.Text, "Coordinates must be positive integers", true);
            if (!parse)
            {
                centerXTBox.Text = center.x.ToString(Globals.nfi);
            }
            else
            {
                glyphParametrsChanged = true;
            }
        }

        private void centerYTBox_LostFocus(object sender, EventArgs e)
        {
            Boolean parse = ParseDouble(ref center.y, centerYTBox.Text, "Coordinates must be positive integers", true);
            if (!parse)
            {
                centerYTBox.Text = center.y.ToString(Globals.nfi);
            }
            else
            {
                glyphParametrsChanged = true;
            }
        }

        private void centerZTBox_LostFocus(object sender, EventArgs e)
        {
            Boolean parse = ParseDouble(ref center.z, centerZTBox.Text, "Coordinates must be positive integers", true);
            if (!parse)
            {
                centerZTBox.Text = center.z.ToString(Globals.nfi);
            }
            else
            {
                glyphParametrsChanged = true;
            }
        }

        private void cappingChBox_CheckedChanged(object sender, EventArgs e)
        {
            // Capping needs no parsing, so every toggle, including one made by InitGuiValues,
            // stores the state and marks a change.
            capping = cappingChBox.Checked;
            glyphParametrsChanged = true;
        }

        private void resolutionTBox_LostFocus(object sender, EventArgs e)
        {
            // Typed values are not capped at the slider Maximum. A value above 512 is stored and
            // InitGuiValues keeps the slider within its range.
            Boolean parse = ParseInt(ref resolution, resolutionTBox.Text, "Coordinates must be positive integers");
            if (!parse)
            {
                resolutionTBox.Text = resolution.ToString(Globals.nfi);
            }
            else
            {
                glyphParametrsChanged = true;
            }
        }
        #endregion
    }
}
