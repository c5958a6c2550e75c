/*
 * Maps a scalar input to a color through a palette of control points that a PaletteGUI edits. The
 * points form a doubly linked list ordered by x and walked through right links. WriteConfig stores
 * each point as "x, y, R, G, B" text, and ReadConfig rebuilds the list from such elements.
 * InvokeSetup clears the actual flag, so the next Execute takes the GUI's current list before
 * mapping. Each point's color gives the RGB, its y gives the alpha, and both are blended across
 * the segment that holds the input.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.Xml;

using Jaldefen.Fennonia.Numerics;
using System.Drawing;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Value", "Scalar value to be transformed into ColorRGBA")]
    [PortInfo("Color", "Resulting ColorRGBA value")]
    public class EditablePalette : Module
    {
        /// <summary>
        /// Editor that owns the point list and supplies the width and the blend mode read in
        /// ExecuteScalarToColor.
        /// </summary>
        private PaletteGUI gui;
        /// <summary>
        /// List reference taken from the GUI by GetPalet; the mapping reads this, not the GUI's
        /// list directly.
        /// </summary>
        private ColorPointList list;
        /// <summary>
        /// Loop flag for the segment search; it is set when a segment is found and reset to false
        /// after each search, so the next call searches again.
        /// </summary>
        private bool stop;
        /// <summary>
        /// True once list has been taken from the GUI since the last InvokeSetup.
        /// </summary>
        private bool actual;

        public EditablePalette()
        {
            AddInPort("Value", typeof(Scalar));
            AddOutPort("Color", typeof(ColorRGBA));

            gui = new PaletteGUI();
        }

        public override void WriteConfig(XmlElement config)
        {
            ColorPoint pom = gui.colorPointList.First;
            while (pom != null)
            {
                XmlElement Point = config.OwnerDocument.CreateElement("Point");
                Point.InnerText += pom.x + ", " + pom.y + ", " + pom.color.R + ", " + pom.color.G
                    + ", " + pom.color.B;
                config.AppendChild(Point);
                pom = pom.right;
            }
        }

        public override void ReadConfig(XmlElement config)
        {
            XmlNodeList listPoints = config.GetElementsByTagName("Point");
            // With fewer than two Point elements the current list is left unchanged, since the
            // mapping needs a segment with both ends.
            if (listPoints.Count >= 2)
            {
                ColorPoint left = null;
                ColorPoint right = null;
                for (int i = 0; i < listPoints.Count; i++)
                {
                    XmlNode point = listPoints[i];
                    string[] numbers = point.InnerText.Split(',');
                    Color temp = Color.FromArgb(int.Parse(numbers[2]), int.Parse(numbers[3]), int.Parse(numbers[4]));
                    // Fields are split on commas in the order WriteConfig writes them; int.Parse
                    // accepts the space that follows each comma.
                    ColorPoint pomPoint = new ColorPoint(int.Parse(numbers[0]), int.Parse(numbers[1]), temp, null, null);
                    if (i != 0)
                    {
                        pomPoint.left = left;
                        left.right = pomPoint;
                    }
                    else right = pomPoint;
                    left = pomPoint;
                }
                // right holds the first point read and left holds the last, so the list gets its
                // head and tail in that order.
                gui.colorPointList = new ColorPointList(right ,left);
            }
        }





        public override void Execute()
        {
            // The list is taken again only after InvokeSetup has cleared actual; otherwise the
            // earlier reference is reused.
            if (actual == false)
            {
                GetPalet();
            }
            ExecuteScalarToColor();
            
        }

        private void GetPalet()
        {
            list = gui.colorPointList;
            actual = true;
        }

        private void ExecuteScalarToColor()
        {
            Scalar input = (Scalar)GetInput("Value");
            float x = (float)input.Value;
            ColorPoint pom = list.First;
            if (x < 0) x = 0;
            if (x > 1) x = 1;
            // The clamped x in 0..1 becomes a column in 0..width-1; with a width of 300, x = 0.5
            // gives (int)149.5 = 149.
            int pos = (int)(((x) * (gui.width - 1)));
            
            if (gui.function == 0) // linear
            {
                // Walks right from the first point until pos lies at or before the right end of
                // the current segment.
                while (stop == false)
                {
                    if (pos <= pom.right.x)
                    {
                        float yA, yB;
                        float zA,zB;
                        // zA and zB weight the left and right colors by distance from the opposite
                        // end: with pom.x 0, right.x 100 and pos 25, zA is 0.75 and zB is 0.25.
                        int ctyri = (pom.right.x-pom.x);
                        yA = 1.0f / (ctyri);
                        yB = -1 * ((float)(pom.right.y - pom.y) / (float)(pom.right.x - pom.x));
                        zA = yA * (pom.right.x - pos);
                        zB = yA * (pos - pom.x);
                        // yB is minus the segment's y slope, so this term interpolates y at pos; y
                        // = 0 maps to alpha 255 and y = 59 maps to alpha 0.
                        int alpha = (int)(255.0f - pom.y / 59.0f * 255.0f + (pos - pom.x) * yB / 59.0f * 255.0f);
                        int red = (int)(zA * pom.color.R + zB * pom.right.color.R);
                        int green = (int)(zA * pom.color.G + zB * pom.right.color.G);
                        int blue = (int)(zA * pom.color.B + zB * pom.right.color.B);
                        Color result = Color.FromArgb(alpha, red, green, blue);
                        ColorRGBA temp = (ColorRGBA)result;
                        SetOutput("Color", temp);
                        stop = true;
                    }
                    else pom = pom.right;
                }
                stop = false;
            }
            else if (gui.function == 1) // other
            {
                while (stop == false)
                {
                    if (pos <= pom.right.x)
                    {
                        double first;
                        double second;
                        double range = pom.right.x - pom.x;
                        float aplhaA = -1 * ((float)(pom.right.y - pom.y) / (float)(pom.right.x - pom.x));
                        int alpha = (int)(255.0f - pom.y / 59.0f * 255.0f + (pos - pom.x) * aplhaA / 59.0f * 255.0f);
                        // Cosine weight: first is 1 at pom.x, 0.5 at mid-segment and 0 at right.x,
                        // giving a smooth blend, with second as its complement.
                        first = 0.5 + 0.5 * Math.Cos((Math.PI * (pos - pom.x)) / range);
                        second = 1 - (first);
                        Color temp = Color.FromArgb(alpha, (int)((pom.color.R * first) + (pom.right.color.R * second))
                            , (int)((pom.color.G * first) + (pom.right.color.G * second)),
                            (int)((pom.color.B * first) + (pom.right.color.B * second)));
                        ColorRGBA result = (ColorRGBA)temp;
                        SetOutput("Color", result);
                        stop = true;
                    }
                    else pom = pom.right;
                }
                stop = false;
            }
        }

        public override ModuleSetup InvokeSetup()
        {
            // Clearing actual makes the next Execute take the list from the GUI again after the
            // user has edited it.
            actual = false;
            return gui;
        }
    }
}
