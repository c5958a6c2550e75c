/*
 * Maps a Scalar or Integer point attribute of an unstructured grid onto colors taken from a
 * palette module, and outputs a shallow copy of the grid that carries the colors as a new point
 * attribute. The palette is reached through a round trip of ports: a scalar goes out and the
 * matching color comes back in. Execute either resends the cached result or samples the palette
 * and then runs ExecuteUnstrGrid. The palette is sampled only once, or again when a reload is
 * forced. ExecuteUnstrGrid picks the source attribute and hands it to
 * CreateOutputUnstrGridFromUnstrGrid. That method maps each value, between the attribute's own
 * minimum and maximum, to an index in the 1000-entry color list.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.Collections;

namespace Jaldefen.Fennonia.Visualization.Processing
{

    [PortInfo("UnstrGridIN", "UnstrGrid Input")]
    [PortInfo("ScalarOut", "Output port with scalar values for ColorPalette.")]
    [PortInfo("ColorRGBAIN", "ColorRGBA value returned by palette.")]
    [PortInfo("UnstrGridOut", "UnstrGrid Output - compound of input UnstrGrid + new color attribute.")]
    public class ColorMapingUnstr :  Module
    {
        #region fields

        /// <summary>
        /// Name of the point attribute to color; null or empty means the first Scalar attribute is
        /// used, or failing that the first Integer attribute.
        /// </summary>
        private String atributeName;
        /// <summary>
        /// Name under which the color array is added to the output grid.
        /// </summary>
        private String newatributeName;
        /// <summary>
        /// When set, Execute skips its unchanged-input shortcut and samples the palette again on
        /// every run.
        /// </summary>
        private bool forcedPaletteReload;

        /// <summary>
        /// Result of the last run, sent again while the input grid stays the same.
        /// </summary>
        private UnstrGrid outputGrid;

        /// <summary>
        /// Cached palette of 1000 colors; index k holds the color returned for the scalar k *
        /// 0.001.
        /// </summary>
        private System.Collections.Generic.List<ColorRGBA> polebarev;

#endregion

        public String AtributeName
        {
            get { return atributeName; }
            set { atributeName = value; }
        }
        public String NewAtributeName
        {
            get { return newatributeName; }
            set { newatributeName = value; }
        }
        public bool ForcedPaletteReload
        {
            get { return forcedPaletteReload; }
            set { forcedPaletteReload = value; }
        }

        /// <summary>
        /// ScalarOut and ColorRGBAIN form the round trip to the palette module: SamplePalet writes
        /// a scalar out and reads the matching color back in.
        /// </summary>
        public ColorMapingUnstr()
        {
            AddInPort("ColorRGBAIN", typeof(ColorRGBA), true, false); 
            AddInPort("UnstrGridIN", typeof(UnstrGrid), true);
            AddOutPort("UnstrGridOut", typeof(UnstrGrid));
            AddOutPort("ScalarOut", typeof(Jaldefen.Fennonia.Numerics.Scalar), false);
        }

        public override void Execute ()	
		{

            // With the same input and no forced reload, the stored grid is sent again without
            // being recomputed.
            if (IsDataSame("UnstrGridIN") && !ForcedPaletteReload)
            {
                SetOutput("UnstrGridOut", outputGrid, true);
                return;
            }

            // Sampling happens only on first use or when forced, so later runs reuse the cached
            // colors.
            if (polebarev == null || forcedPaletteReload)
                polebarev = SamplePalet();

            ExecuteUnstrGrid(polebarev);
        }

        private void ExecuteUnstrGrid(System.Collections.Generic.List<ColorRGBA> polebarev)
        {
            UnstrGrid inputGrid = (UnstrGrid)GetInput("UnstrGridIN");

            if (inputGrid == null)
            {
                throw new FennoniaException(this, "Invalid input type or no input");
            }

            UniformDataArray atributes;
            // With no name given, Scalar attributes take precedence over Integer ones and the
            // first of each kind is used; a grid with neither kind throws.
            if (atributeName == "" || atributeName == null)
            {
                UniformDataArray[] scalarAtributes = inputGrid.GetPointAttrs(typeof(Jaldefen.Fennonia.Numerics.Scalar));
                if (scalarAtributes.Length == 0)
                {
                    UniformDataArray[] integerAtributes = inputGrid.GetPointAttrs(typeof(Jaldefen.Fennonia.Numerics.Integer));
                    if (integerAtributes.Length == 0)
                    {
                        throw new FennoniaException(this, "No scalar attribute in the data");
                    }
                    else
                    {
                        atributes = integerAtributes[0];
                        CreateOutputUnstrGridFromUnstrGrid(atributes,inputGrid, polebarev);
                        return;
                    }
                }
                else
                {
                    atributes = scalarAtributes[0];
                    CreateOutputUnstrGridFromUnstrGrid(atributes, inputGrid, polebarev);
                    return;
                }
            }
            else
            {
                // A name that is not among the grid's point attribute ids leaves the outputs unset
                // for this run.
                System.Collections.Generic.ICollection<String> gridAtributes = inputGrid.GetPointAttrsIds();
                if (gridAtributes.Contains(atributeName))
                {
                    atributes = inputGrid.GetPointAttrs(atributeName);
                    CreateOutputUnstrGridFromUnstrGrid(atributes ,inputGrid, polebarev);
                }
            }

        }

        /// <summary>
        /// Steps the scalar through 0.000, 0.001, ... 0.999 on ScalarOut, and after each step
        /// UpdateInput pulls the palette's color for it, so the list ends with exactly 1000 entries
        /// in scalar order.
        /// </summary>
        private System.Collections.Generic.List<ColorRGBA> SamplePalet()
        {       
            Numerics.Scalar krok = 0.001f;
            Numerics.Scalar pozice = 0.0f;
            System.Collections.Generic.List<ColorRGBA> polebarev = new System.Collections.Generic.List<ColorRGBA>();

            for (int i = 0; i < 1000; i++)
            {
                // Each value is sent before it is incremented, so the first sample is 0 and the
                // last is 0.999.
                SetOutput("ScalarOut", pozice);
                pozice += krok;
                UpdateInput("ColorRGBAIN");
                polebarev.Add((ColorRGBA)GetInput("ColorRGBAIN"));
            }
            return polebarev;
        }

        private void CreateOutputUnstrGridFromUnstrGrid(UniformDataArray atributes, UnstrGrid inputUnsterGrid, System.Collections.Generic.List<ColorRGBA> polebarev)
        {

            System.Collections.Generic.List<ColorRGBA> colorList = new System.Collections.Generic.List<ColorRGBA>();
            // The output shares the input's data through a shallow copy and only gains the new
            // color attribute.
            outputGrid = inputUnsterGrid.ShallowCopy();

            // The runtime type of the first element, compared by full type name, decides how every
            // value is read.
            if (atributes[new int[] { 0 }].GetType().ToString() == "Jaldefen.Fennonia.Numerics.Integer")
            {

                // Both bounds start at the first value, and the loop then widens them.
                double min = (int)((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { 0 }]);
                double max = (int)((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { 0 }]);

                for (int i = 0; i < atributes.Count; i++)
                {
                    if (((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { i }]) < min)
                        min = (int)((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { i }]);

                    else if (((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { i }]) > max)
                        max = (int)((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { i }]);

                }

                double newAtributeValue, oldAtributeValue;
                for (int i = 0; i < atributes.Count; i++)
                {
                    oldAtributeValue = (int)((Jaldefen.Fennonia.Numerics.Integer)atributes[new int[] { i }]);

                    // Linear map of [min, max] onto [0, 999]: min 10, max 20 and value 15 give 0.5
                    // * 999 = 499.5. A constant attribute, where max equals min, maps every point
                    // to index 0.
                    if (max - min != 0)
                        newAtributeValue = ((oldAtributeValue - min) / (max - min)) * 999.0;
                    else
                        newAtributeValue = 0;

                    // Math.Round rounds halves to even, so 499.5 becomes 500; the result stays
                    // within the list's indices 0 to 999.
                    newAtributeValue = Math.Round(newAtributeValue);

                    colorList.Add(polebarev[(int)newAtributeValue]);
                }

            }
            else if (atributes[new int[] { 0 }].GetType().ToString() == "Jaldefen.Fennonia.Numerics.Scalar") 
            {
                
                Numerics.Scalar min = (Numerics.Scalar)atributes[new int[] { 0 }];
                Numerics.Scalar max = (Numerics.Scalar)atributes[new int[] { 0 }];

                for (int i = 0; i < atributes.Count; i++)
                {
                    if (((Numerics.Scalar)atributes[new int[] { i }]) < min)
                        min = (Numerics.Scalar)atributes[new int[] { i }];

                    else if (((Numerics.Scalar)atributes[new int[] { i }]) > max)
                        max = (Numerics.Scalar)atributes[new int[] { i }];
                }

                double newAtributeValue;
                double oldAtributeValue;

                for (int i = 0; i < atributes.Count; i++)
                {
                    oldAtributeValue = (double)((Numerics.Scalar)atributes[new int[] { i }]);
            
                    // Same mapping as the Integer branch, computed in double after reading each
                    // Scalar.
                    if (max - min != 0)
                        newAtributeValue = (oldAtributeValue - min) / (max - min) * 999.0;
                    else
                        newAtributeValue = 0;

                    newAtributeValue = Math.Round(newAtributeValue);

                    colorList.Add(polebarev[(int)newAtributeValue]);
                }
            
            }
            
            else
            {
                // Any other element type stops the run with this exception.
                throw new FennoniaException(this, "Invalid atribute type! Supported types are " + typeof(Jaldefen.Fennonia.Numerics.Integer) + " or " + typeof(Numerics.Scalar) + ".");
            }

            // The color list keeps point order, so color i belongs to point i of the grid.
            outputGrid.AddPointAttrs(newatributeName, UniformDataArray.FromList(colorList));
            SetOutput("UnstrGridOut", outputGrid);
        }

    }
}
