/*
 * Turns a Scalar into a colour by rotating the hue of C1 around the colour wheel: the input is
 * clamped to 0-1 and added to C1's hue as a fraction of a full turn, while C1's saturation and
 * value are kept. The nested ColorHandler does the HSV work on a 0-255 scale for every component,
 * so hue 255 means one full turn. Execute converts C1 to HSV, builds the colour with the shifted
 * hue and emits it as a 0-1 ColorRGBA. WriteConfig and ReadConfig store C1 as comma-separated R,
 * G, B text.
 */
using System;
using System.Linq;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Drawing;
using System.ComponentModel;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Execute reads only C1, and inputs 0 and 1 both give back C1's own hue, because a full turn
    /// wraps back to the start.
    /// </summary>
    [ModuleInfo("Alex Sample", "A module that transforms a Scalar value into a ColorRGBA. Values lower or equal to zero will become C1, values greater or equal to one will become C2, values in between will become linear interpolations of C1 and C2. This module can be used with the ScalarAttr2ColorRGBA module as a palette.", IconName = "PaletteLinear.ico")]
    [PortInfo("Value", "Scalar value to be transformed into ColorRGBA")]
    [PortInfo("Color", "Resulting ColorRGBA value")]
    public class PaletteRainbow : Module
    {
        /// <summary>
        /// Default until config is read; ReadConfig sets green instead when no C1 element is saved.
        /// </summary>
        private Color c1 = Color.Red;

        [Description("Color that will be used as start/end color. Should be a saturated colour.")]
        public Color C1
        {
            get { return c1; }
            set { c1 = value; }
        }

        public PaletteRainbow()
        {
            AddInPort("Value", typeof(Scalar));
            AddOutPort("Color", typeof(ColorRGBA));
        }

        /// <summary>
        /// Scales both 0-255 channel values to 0-1 and blends them with w as the weight of v1, so w
        /// = 1 returns v1 / 255 and w = 0 returns v2 / 255.
        /// </summary>
        private float lerp(int v1, int v2, float w)
        {
            float i1 = v1 / 255.0F;
            float i2 = v2 / 255.0F;
            float r = i1 * w + i2 * (1.0F - w);
            return r;
        }

        public override void Execute()
        {
            Scalar input = (Scalar)GetInput("Value");
            float val = (float)input.Value;
            // Out-of-range inputs are clamped, so -3 acts as 0 and 7 acts as 1.
            if (val < 0)
            {
                val = 0;
            }
            
            if (val > 1)
            {
                val = 1;
            }

            Color c = C1;
            // C1's hue (0-360 degrees) becomes a fraction of a turn, the input is added, and the
            // sum is scaled to 0-255 and truncated; for red (hue 0) and input 0.5 this is 0.5 *
            // 255 = 127.5, stored as 127, which ColorHandler reads as about 179 degrees, a cyan.
            int v1 = (int)(((c.GetHue() / 360.0f)+val)*255);
            // The sum can reach just under 510, so one subtraction brings it back to 0-254; input
            // 1 on red gives 255, which wraps to 0 and yields red again.
            if (v1 >= 255)
            {
                v1 -= 255;
            }
            // The HSV saturation and value come from C1 unchanged, so only the hue moves around
            // the wheel.
            ColorHandler.HSV hsv = ColorHandler.RGBtoHSV(new ColorHandler.RGB(c.R, c.G, c.B));
            // The hue passed here is on the 0-255 scale, not in degrees.
            Color c2 = ColorHandler.HSVtoColor(v1, hsv.Saturation, hsv.value);
            
            // Each 0-255 channel is divided by 255 into the 0-1 range ColorRGBA takes.
            ColorRGBA r = new ColorRGBA((float)(c2.R / 255.0), (float)(c2.G / 255.0), (float)(c2.B / 255.0));

            SetOutput("Color", r);
        }

        /// <summary>
        /// Only R, G and B are written, as text such as "255, 0, 0"; alpha is not stored.
        /// </summary>
        public override void WriteConfig(System.Xml.XmlElement config)
        {
            System.Xml.XmlElement child = config.OwnerDocument.CreateElement("C1");
            child.InnerText = "" + c1.R + ", " + c1.G + ", " + c1.B;
            config.AppendChild(child);
        }

        public override void ReadConfig(System.Xml.XmlElement config)
        {
            System.Xml.XmlNodeList c1config = config.GetElementsByTagName("C1");
            if (c1config.Count == 0)
            {
                C1 = Color.FromArgb(0, 255, 0);
                return;
            }
            System.Xml.XmlNode node = c1config[0];
            // Splitting "255, 0, 0" leaves leading spaces, which int.Parse accepts; text with
            // fewer than three parts or non-numeric parts throws, and Color.FromArgb throws for
            // values outside 0-255.
            string[] comps = node.InnerText.Split(',');
            C1 = Color.FromArgb(int.Parse(comps[0]), int.Parse(comps[1]), int.Parse(comps[2]));
        }

        /// <summary>
        /// Conversions between HSV and RGB; all components are in the range 0-255.
        /// </summary>
        private class ColorHandler
        {
            public struct RGB
            {
                public int Red,Green,Blue;
                public RGB(int R,int G,int B)
                {
                    Red=R;
                    Green=G;
                    Blue=B;
                }
                public override string ToString()
                {
                    return string.Format("({0}, {1}, {2})",Red,Green,Blue);
                }
            }

            public struct HSV
            {
                public int Hue;
                public int Saturation;
                public int value;
                public HSV(int H,int S,int V)
                {
                    Hue=H;
                    Saturation=S;
                    value=V;
                }
            }

            private static RGB HSVtoRGB(int H, int S, int V) 
            {
                return (HSVtoRGB(new HSV(H, S, V)));
            }

            private static Color HSVtoColor(HSV hsv) 
            { 
                RGB rgb = HSVtoRGB(hsv);
                return Color.FromArgb(rgb.Red, rgb.Green, rgb.Blue); 
            }

            public static Color HSVtoColor(int H, int S, int V) 
            { 
                return (HSVtoColor(new HSV(H, S, V)));
            }

            /// <summary>
            /// Scales the hue from 0-255 to degrees, with % 360 folding 255 back to 0, then picks
            /// one of six 60-degree sectors; H 127 with full S and V gives about 179.3 degrees,
            /// sector 2 with fraction near 0.99, so red 0, full green and nearly full blue.
            /// </summary>
            private static RGB HSVtoRGB(HSV HSV)
            {
                double h, s, v;
            
                // Temporary variables
                double r=0;
                double g=0;
                double b=0;
                h = (double)HSV.Hue/255.0*360.0%360.0;
                s = (double)HSV.Saturation/255.0;
                v = (double)HSV.value/255.0;
                if (s == 0) {
                    // If s is 0, all colors are the same.
                    // This is some flavor of gray.
                    r = v;
                    g = v;
                    b = v;
                } else {
                    // The color wheel consists of 6 sectors.
                    // Figure out which sector you are in.
                    double sectorPos = h / 60.0;
                    int sectorNumber = (int) (Math.Floor(sectorPos));
                    // get the fractional part of the sector
                    double fractionalSector = sectorPos - sectorNumber;
                
                    // Calculate values for the three axes of the color. 
                    double p = v * (1.0 - s);
                    double q = v * (1.0 - (s * fractionalSector));
                    double t = v * (1.0 - (s * (1.0 - fractionalSector)));
                
                    // Assign the fractional colors to r, g, and b 
                    // based on the sector the angle is in.
                    switch (sectorNumber) {
                        case 0:
                            r = v;
                            g = t;
                            b = p;
                            break;
                        case 1:
                            r = q;
                            g = v;
                            b = p;
                            break;
                        case 2:
                            r = p;
                            g = v;
                            b = t;
                            break;
                        case 3:
                            r = p;
                            g = q;
                            b = v;
                            break;
                        case 4:
                            r = t;
                            g = p;
                            b = v;
                            break;
                        case 5:
                            r = v;
                            g = p;
                            b = q;
                            break;
                    }
                }
                // Components are truncated, not rounded, back to 0-255.
                return new RGB((int)(r*255.0),(int)(g*255.0),(int)(b*255.0));
            }
            
            // Convert RGB to HSV
            public static HSV RGBtoHSV(RGB RGB) 
            {
                double min, max, delta; 
                
                double red = RGB.Red/255.0;
                double green = RGB.Green/255.0;
                double blue = RGB.Blue/255.0;

                min = (Math.Min(Math.Min(red, green), blue)); 
                max = (Math.Max(Math.Max(red, green), blue)); 
                
                double s,v; 
                double h; 
                v = max; 
                delta = max - min; 
                if (max == 0.0 || delta == 0.0) { 
                    s = 0.0; 
                    h = 0.0; 
                } else { 
                    s = delta / max; 
                    if(red == max) { 
                        h = (green - blue) / delta; 
                        // between yellow & magenta
                    } else if (green == max) { 
                        h = 2.0 + (blue - red) / delta; 
                        // between cyan & yellow
                    } else { 
                        h = 4.0 + (red - green) / delta; 
                        // between magenta & cyan
                    }
                } 
                h *= 60.0;
                // A red maximum with blue above green gives a negative angle, so a full turn is
                // added.
                if (h < 0.0) {
                    h += 360.0;
                }
                return new HSV((int)(h/360.0*255),(int)(s*255.0),(int)(v*255.0));
            }
        }
    }
}
