using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Allows choosing color with alpha channel;
    /// </summary> 
    public class ColorRGBAEditor : ColorEditor
    {

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Throws if value is not a ColorRGBA, including when it is null.
            ColorRGBA color = (ColorRGBA)value;

            //Converts color from ColorRGB to Color and then to color to its actual type
            value = Color.FromArgb((int)color.Alpha, (int)color.Red, (int)color.Green, (int)color.Blue);

            //Calls editor
            Color colorNew = (Color)base.EditValue(context, provider, value);

            //Converts colors from Color to ColorRGBA and returns edited value
            return new ColorRGBA(colorNew.R, colorNew.G, colorNew.B, colorNew.A);


        }


        public override void PaintValue(PaintValueEventArgs e)
        {
            //if the value of the object has right type 
            if (e.Value is ColorRGBA)
            {
                //conver it to expected type
                ColorRGBA color = (ColorRGBA)e.Value;
                Color colorTemp = Color.FromArgb((int)color.Alpha, (int)color.Red, (int)color.Green, (int)color.Blue);

                // Other value types go to the base painter unchanged.
                e = new PaintValueEventArgs(
                    e.Context,
                    colorTemp,
                    e.Graphics,
                    e.Bounds);
            }
            base.PaintValue(e);
        }
    }
}
