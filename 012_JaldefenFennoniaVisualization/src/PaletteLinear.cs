/*
 * Converts a Scalar into a ColorRGBA. The value is clamped to [0, 1] and blends linearly from C1
 * at 0 to C2 at 1, with each channel scaled from 0-255 to 0-1. Both colours are saved as "R, G, B"
 * text in the module config and parsed back on load; alpha is not stored.
 */
using System;

namespace Jaldefen.Fennonia.Visualization
{
    using Core;
    using Numerics;
    using System.Xml;
    using System.ComponentModel;
    using System.Drawing;

    [ModuleInfo("John Doe", "A module that transforms a Scalar value into a ColorRGBA. Values lower or equal to zero will become C1, values greater or equal to one will " +
        "become C2, values in between will become linear interpolations of C1 and C2. This module can be used with the ScalarAttr2ColorRGBA module as a palette.",
        IconName = "PaletteLinear.ico")]
    [PortInfo("Value", "Scalar value to be transformed into ColorRGBA")]
    [PortInfo("Color", "Resulting ColorRGBA value")]
    public class PaletteLinear : Module
    {
        private System.Drawing.Color c1 = System.Drawing.Color.Red;
        [Description("Color that will be used for values lower than zero, and as a blend for values between zero and one")]
        public System.Drawing.Color C1
        {
            get { return c1; }
            set { c1 = value; }
        }
        private System.Drawing.Color c2 = System.Drawing.Color.Green;
        [Description("Color that will be used for values greater than one, and as a blend for values between zero and one")]
        public System.Drawing.Color C2
        {
            get { return c2; }
            set { c2 = value; }
        }

        public PaletteLinear() {
            this.AddInPort("Value", typeof(Scalar));
            this.AddOutPort("Color", typeof(ColorRGBA));
        }

        /// <summary>
        /// Scales both byte channels to 0-1 and mixes them by weight w, so w = 0 returns v1/255 and
        /// w = 1 returns v2/255.
        /// </summary>
        private float lerp(int v1, int v2, float w) {
            float res = ((float)v1 / 255.0f) * (1 - w) + ((float)v2 / 255.0f) * w;
            return res;
        }

        public override void Execute() {
            Scalar value = (Jaldefen.Fennonia.Numerics.Scalar)GetInput("Value");
			float d = (float)value.Value;
			// Clamping keeps the weight in [0, 1], so out-of-range values give exactly C1 or C2.
			if ( d < 0 )
				d = 0;
			if ( d > 1 )
				d = 1;

            // Example: C1 red (255, 0, 0), C2 green (0, 128, 0) and a value of 0.25 give R 0.75, G
            // about 0.125 and B 0.
            ColorRGBA color = new ColorRGBA(lerp(c1.R, c2.R, d), lerp(c1.G, c2.G, d), lerp(c1.B, c2.B, d));

            SetOutput("Color", color);
        }

        public override void WriteConfig(XmlElement config) {
            XmlElement c1el = config.OwnerDocument.CreateElement("C1");
			c1el.InnerText = "" + c1.R + ", " + c1.G + ", " + c1.B;
            XmlElement c2el = config.OwnerDocument.CreateElement("C2");
			c2el.InnerText = "" + c2.R + ", " + c2.G + ", " + c2.B;
            config.AppendChild(c1el);
            config.AppendChild(c2el);
        }

        public override void ReadConfig(XmlElement config) {
            var list = config.GetElementsByTagName("C1");
            // A missing element falls back to a fixed colour: (0, 255, 0) for C1 and (255, 0, 0)
            // for C2. Text that is present must hold three comma-separated integers, the form
            // WriteConfig writes.
            if (list.Count == 0)
                c1 = Color.FromArgb(0, 255, 0);
            else {
                var el = list[0];
                var data = el.InnerText.Split(',');
                c1 = Color.FromArgb(int.Parse(data[0]),int.Parse(data[1]),int.Parse(data[2]));
            }
            list = config.GetElementsByTagName("C2");
            if (list.Count == 0)
                c2 = Color.FromArgb(255, 0, 0);
            else {
                var el = list[0];
                var data = el.InnerText.Split(',');
                c2 = Color.FromArgb(int.Parse(data[0]), int.Parse(data[1]), int.Parse(data[2]));
            }
        }
    }
}
