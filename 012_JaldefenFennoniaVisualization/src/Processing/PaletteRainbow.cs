/*
 * Turns a scalar input into a color by rotating the hue of the configured color C1 around the
 * color wheel, keeping C1's saturation and brightness. Execute reads the Scalar input and clamps
 * it to 0–1. It builds a hue on a 0–255 scale and hands it, with the saturation and brightness, to
 * the nested ColorHandler, which converts HSV to an RGB Color. The 0–255 channels are then divided
 * by 255 for the ColorRGBA output.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Value", "Scalar value to be transformed into ColorRGBA")]
    [PortInfo("Color", "Resulting ColorRGBA value")]
    public class PaletteRainbow : Module
    {
        /// <summary>
        /// Defaults to pure red, so without configuration an input of 0 maps to red.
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

        float lerp(int v1, int v2, float w)
        {
            float v = ((v1 / 255.0f) * w) + ((v2 / 255.0f) * (1 - w));
            return v;
        }

        public override void Execute()
        {
            Scalar s = (Scalar)GetInput("Value");
            float value = (float)s.Value;

            if (value < 0)
                value = 0;
            if (value > 1)
                value = 1;

            Color c = C1;

            // GetHue gives degrees below 360, so the fraction plus value stays below 2 and the
            // scaled hue below 510; one subtraction keeps it under 255. With red as C1, value 1
            // gives 255, which wraps to 0, so both ends of the input range give C1's own hue.
            int hue = (int)((c.GetHue() / 360 + value) * 255);
            if (hue >= 255)
                hue -= 255;
            int max = Math.Max(Math.Max(c.R, c.G), c.B);
            int min = Math.Min(Math.Min(c.R, c.G), c.B);
            // Saturation and brightness follow the HSV definition on 0–255 integers; the max == 0
            // guard avoids dividing by zero for black, which gets saturation 0. For red, max = 255
            // and min = 0 give saturation 255 and brightness 255.
            int saturation = max == 0 ? 0 : (max - min) * 255 / max;
            int brightness = max;

            Color color = ColorHandler.HSVtoColor(hue, saturation, brightness);
            ColorRGBA outputColor = new ColorRGBA((float)(color.R / (double)255), (float)(color.G / (double)255), (float)(color.B / (double)255));
            SetOutput("Color", outputColor);
        }

        /// <summary>
        /// Converts between RGB and an HSV triple whose hue, saturation and value all use integer
        /// 0–255 scales instead of degrees and fractions.
        /// </summary>
        private class ColorHandler
        {
            public struct RGB
            {
                public int Red;
                public int Green;
                public int Blue;

                public RGB(int R, int G, int B)
                {
                    Red = R;
                    Green = G;
                    Blue = B;
                }

                public override string ToString()
                {
                    return string.Format("({0}, {1}, {2})", Red, Green, Blue);
                }
            }

            private struct HSV
            {
                public int Hue;
                public int Saturation;
                public int value;

                public HSV(int H, int S, int V)
                {
                    Hue = H;
                    Saturation = S;
                    value = V;
                }
            }

            private static RGB HSVtoRGB(int H, int S, int V)
            {
                return HSVtoRGB(new HSV(H, S, V));
            }

            private static Color HSVtoColor(HSV hsv)
            {
                RGB rgb = HSVtoRGB(hsv);
                return Color.FromArgb(rgb.Red, rgb.Green, rgb.Blue);
            }

            public static Color HSVtoColor(int H, int S, int V)
            {
                return HSVtoColor(new HSV(H, S, V));
            }

            private static RGB HSVtoRGB(HSV HSV)
            {
                double H, S, V;
                double R = 0, G = 0, B = 0;

                // Maps the 0–255 hue back to degrees and saturation and value to 0–1; the modulo
                // turns hue 255 into 0 degrees.
                H = (((double)HSV.Hue / 255) * (double)360) % 360;
                S = (double)HSV.Saturation / 255;
                V = (double)HSV.value / 255;

                // Zero saturation is a grey, so every channel equals the value and the hue is
                // ignored.
                if (S == 0)
                {
                    R = V;
                    G = V;
                    B = V;
                }
                else
                {
                    double fH, fS, fV, f, p, q, t;

                    int v;

                    // The wheel is split into six 60-degree sectors; v picks the sector and f the
                    // position inside it. For hue 127 (red C1, value 0.5), H is about 179.3
                    // degrees, so v = 2 and f is near 1, giving R = 0, G = 1 and B near 1, close
                    // to cyan.
                    fH = H / 60;
                    v = (int)Math.Floor(fH);
                    f = fH - v;

                    p = V * (1 - S);
                    q = V * (1 - S * f);
                    t = V * (1 - S * (1 - f));

                    switch (v)
                    {
                        case 0:
                            R = V;
                            G = t;
                            B = p;
                            break;
                        case 1:
                            R = q;
                            G = V;
                            B = p;
                            break;
                        case 2:
                            R = p;
                            G = V;
                            B = t;
                            break;
                        case 3:
                            R = p;
                            G = q;
                            B = V;
                            break;
                        case 4:
                            R = t;
                            G = p;
                            B = V;
                            break;
                        case 5:
                            R = V;
                            G = p;
                            B = q;
                            break;
                        // Any sector outside 0–5 leaves all channels at 0, which is black.
                        default:
                            break;
                    }
                }
                // Channels are truncated, not rounded, when scaled back to 0–255.
                return new RGB((int)(R * 255), (int)(G * 255), (int)(B * 255));
            }

            private static HSV RGBtoHSV(RGB RGB)
            {
                double H, S, V, r, g, b, delta;

                r = RGB.Red / (double)255;
                g = RGB.Green / (double)255;
                b = RGB.Blue / (double)255;
                H = Math.Min(Math.Min(r, g), b);
                V = Math.Max(Math.Max(r, g), b);

                delta = V - H;

                if ((V != 0) && (delta != 0))
                {
                    S = delta / V;

                    if (r == V)
                        H = (g - b) / delta;
                    else
                        if (g == V)
                            H = 2 + (b - r) / delta;
                        else
                            H = 4 + (r - g) / delta;
                }
                else
                {
                    S = 0;
                    H = 0;
                }

                H *= 60;
                if (H < 0) H += 360;

                return new HSV((int)(H / (double)360 * 255), (int)(S * 255), (int)(V * 255));
            }
        }
    }
}
