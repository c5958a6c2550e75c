/*
 * Maps a scalar to a color by clamping it to [0, 1] and blending the R, G and B components of the
 * two color properties linearly. The result is sent on the Color port on every Execute.
 */
#region Using directives

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

#endregion

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Color", "Resulting ColorRGBA value")]
    [PortInfo("Value", "Scalar value to be transformed into ColorRGBA")]
    public class PaletteLinear : Module
    {
        private System.Drawing.Color c1 = System.Drawing.Color.Red;
        private System.Drawing.Color c2 = System.Drawing.Color.Green;

        [System.ComponentModel.Description("Color that will be used for values lower than zero, and as a blend for values between zero and one")]
        public System.Drawing.Color C1
        {
            get { return c1; }
            set { c1 = value; }
        }

        [System.ComponentModel.Description("Color that will be used for values greater than one, and as a blend for values between zero and one")]
        public System.Drawing.Color C2
        {
            get { return c2; }
            set { c2 = value; }
        }


        public PaletteLinear()
            : base()
        {
            base.AddInPort("Value", typeof(Scalar));
            base.AddOutPort("Color", typeof(ColorRGBA));

        }

        /// <summary>
        /// Returns a normalized channel in [0, 1]: v1 weighted by w plus v2 weighted by 1 - w. For
        /// example, v1 255, v2 0 and w 0.75 give 0.75.
        /// </summary>
        float lerp(int v1, int v2, float w)
        {
            float res = (v1 / 255.0f) * w + (v2 / 255.0f) * (1.0f - w);
            return res;
        }

        public override void Execute()
        {

            Scalar input = (Scalar)GetInput("Value");

            float scaledValue = (float)input.Value;
            // The clamp makes values below 0 give C1 and values above 1 give C2, matching the
            // property descriptions.
            if (scaledValue < 0.0f) scaledValue = 0.0f;
            if (scaledValue > 1.0f) scaledValue = 1.0f;
            // Flipped so that the weight applies to C1. For example, input 0.25 gives weight 0.75,
            // so the defaults Red (255,0,0) and Green (0,128,0) blend to about (0.75, 0.125, 0).
            scaledValue = 1.0f - scaledValue;
            ColorRGBA C = new ColorRGBA(lerp(c1.R, c2.R, scaledValue),
                                         lerp(c1.G, c2.G, scaledValue),
                                         lerp(c1.B, c2.B, scaledValue));


            this.SetOutput("Color", C);
        }
    }
}
