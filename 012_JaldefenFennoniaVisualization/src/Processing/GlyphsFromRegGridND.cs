/*
 * Turns a three-dimensional regular grid into an unstructured triangle grid by placing a copy of a
 * glyph at sampled grid points, using one named point attribute to orient and size each copy.
 * ProccesInput checks the input and finds the attribute whose name and element type match the
 * configured ones. CreateOutputUnstrGridFromRegGridND then sizes the output arrays and hands them
 * to AddGlyphs, which writes cells and dispatches through AddPoints to the method for that element
 * type. Each of those methods walks the grid with GetIndex, either in order with a fractional
 * stride or at random without repeats, using glyph.UsedIndexes to track visited points. The
 * outputGrid and glyph they share come from the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jaldefen.Fennonia.Core;

using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// The port names in these attributes are the same strings passed to AddInPort, AddOutPort,
    /// GetInput and SetOutput below, so renaming a port means changing every one of them.
    /// </summary>
    [PortInfoAttribute("UnstrGridOut", "Output Unstrgrid that contains glyphs")]
    [PortInfoAttribute("UnstrGridGlyphIn", "User defined glyph")]
    [PortInfoAttribute("RegGridNDIn", "RegGridND from which point attributes will be created glyphs ")]
    class GlyphsFromRegGridNd : Glyphs
    {
        /// <summary>
        /// This methods adds ports to module.
        /// </summary>
        protected override void AddPorts()
        {
            // ProccesInput reads the grid under this exact name and
            // CreateOutputUnstrGridFromRegGridND publishes under the output name, so these strings
            // must stay in step with those calls.
            base.AddInPort("RegGridNDIn", typeof(RegGridND));
            base.AddInPort("UnstrGridGlyphIn",typeof(UnstrGrid),false);
            base.AddOutPort("UnstrGridOut", typeof(UnstrGrid));
        }

        /// <summary>
        /// This method is called when module is ready for processing. Chosen glyphs are added and points atributes are tested.
        /// </summary>
        protected override void ProccesInput()
        {
            // A null input passes the cast and is caught by the check below; an object of another
            // type throws InvalidCastException here instead.
            RegGridND gridReg = (RegGridND)base.GetInput("RegGridNDIn");
            string[] atributes;
            if (gridReg == null)
            {
                throw new FennoniaException(this, "Invalid input, only Unstrgrid is needed");
            }

            // Every later read of points and attributes uses exactly three indices, so a grid of
            // any other rank is rejected before any work is done.
            if (gridReg.Dimensions.Length != 3)
            {
                throw new FennoniaException(this, "Incorrect grid Dimension: " + gridReg.Dimensions.Length + ", only 3D grid are allowed");
            }
           // The ids are copied into a string array so they can be walked by position; an empty id
           // set skips the loop and ends in the not-found exception.
           ICollection atributesCollection= gridReg.GetPointAttrIds();
           atributes = new string[atributesCollection.Count];
           atributesCollection.CopyTo(atributes, 0);
            for (int i = 0; i < atributes.Length; i++)
            {
                // Both the id and the element type name must match the configured AttributeName
                // and AttributeType. A name match with the wrong type keeps searching, and only
                // the first full match is used.
                if (atributes[i].Equals(AttributeName))
                {
                    FennoniaArray a = gridReg.GetPointAttrs(atributes[i]);
                    if (a.ElemType.Name.Equals(AttributeType))
                        {
                          this. CreateOutputUnstrGridFromRegGridND(ref gridReg, ref a);
                          return;
                        }
                   
                }
            }
            // Reached when no id matches, or when the matching ids all hold a different element
            // type.
            throw new FennoniaException(this, "Atribute " + AttributeName + " (" + AttributeType + ") wasn't found");
        }

        /// <summary>
        /// This method created output unstrgrid. Transform 3D and color atributes are added.
        /// </summary>
        /// <param name="inputReggridND">Input Reggrid</param>
        /// <param name="attributes">Input atributes</param>
        private void CreateOutputUnstrGridFromRegGridND(ref RegGridND inputReggridND, ref FennoniaArray attributes)
        {
            // The array sizes below read glyph.GlyphPoints and glyph.GlyphCells, so this call has
            // to stay ahead of them.
            GetInputGlyph();
            outputGrid = new UnstrGrid();

            int numPoints;

            // numPoints is the number of glyphs to place. With masking it is capped at MaxGlyphs:
            // a 10×10×10-point grid with MaxGlyphs 300 gives 300 glyphs, without masking 1000. The
            // AddPointsWith methods derive the same count on their own, so both calculations must
            // change together.
            if(MaskPoints)
            {
                numPoints=Math.Min(MaxGlyphs,GetNumOFPoints(ref inputReggridND));
            }
            else
            {
                numPoints=GetNumOFPoints(ref inputReggridND);
            }
             // One output point per glyph vertex per placed glyph: 300 glyphs of a 12-vertex glyph
             // need 3600 points. Cells scale the same way with the glyph's triangle count.
             UniformDataArray pointsParameter=new UniformDataArray(typeof(Point3D), numPoints*glyph.GlyphPoints.Count);
             UniformDataArray cellsParameter=new UniformDataArray(typeof(Triangle),numPoints*glyph.GlyphCells.Count);
             // indexParameter stays null. AddGlyphs and AddPoints only pass it along, and none of
             // the point methods here writes to it.
             UniformDataArray indexParameter=null;
             UniformDataArray atributesParameter=null;
             // The attribute array takes the input attribute's element type and one entry per
             // output point, so each glyph vertex can carry the value of the grid point it was
             // placed at.
             if(KeepAtributes)
             {
                 atributesParameter= new UniformDataArray(attributes.ElemType, numPoints * glyph.GlyphPoints.Count);
             }      
            AddGlyphs(ref pointsParameter, ref cellsParameter, ref inputReggridND, ref attributes, ref glyph, ref indexParameter, ref atributesParameter);
            
            outputGrid.AddCells("Triangle", cellsParameter);
            outputGrid.Points = pointsParameter;
            // The attribute array is attached only when both AddIndexes and KeepAtributes are set.
            // With KeepAtributes alone it is filled but not attached, and without KeepAtributes it
            // is null and this branch is skipped.
            if (AddIndexes && KeepAtributes)
            {
                outputGrid.AddPointAttrs(OriginalAttributeName, atributesParameter);
            }
            
                // The assembled grid is checked before it is published, so an inconsistent grid
                // raises an exception instead of reaching the output port.
                if (!outputGrid.CheckConsistence())
                {
                    throw new FennoniaException(this, "");
                }
                
            SetOutput("UnstrGridOut", outputGrid);
        }

        /// <summary>
        /// This method returns next index for array indexing.
        /// </summary>
        /// <param name="step">Step size</param>
        /// <param name="rand">Random number generator</param>
        /// <param name="xTmp">Current index in X axis</param>
        /// <param name="yTmp">Current index in Y axis</param>
        /// <param name="zTmp">Current index in Z axis</param>
        /// <param name="xMax">Dimension in X axis</param>
        /// <param name="yMax">Dimensio in Y axis</param>
        /// <param name="zMax">Dimensio in Z axis</param>
        private void GetIndex(float step,ref Random rand,ref float xTmp,ref float yTmp,ref float zTmp,int xMax,int yMax,int zMax)
        {
            // Random sampling applies only when masking actually thins the grid. With a step of 1
            // every point gets a glyph anyway, so the sequential walk below is used even in
            // RandomMode.
            if (RandomMode && step != 1)
            {
                int index;
                // Draws whole coordinates until one hits a point not yet marked in
                // glyph.UsedIndexes, so no point receives two glyphs. The flat index z + y·zMax +
                // x·yMax·zMax runs from 0 to xMax·yMax·zMax − 1, which matches the array AddGlyphs
                // allocates. Because the draws are whole numbers, the callers' floors leave them
                // unchanged.
                do
                {
                    xTmp = rand.Next(xMax);
                    yTmp = rand.Next(yMax);
                    zTmp = rand.Next(zMax);
                    index = (int)(zTmp + yTmp * zMax + xTmp * yMax * zMax);
                } while (glyph.UsedIndexes[index]);
                glyph.UsedIndexes[index] = true;
                return;
            }
            // Sequential walk: x advances by the fractional stride, its overflow carries into z,
            // and z's overflow carries into y, so x varies fastest and y slowest. With xMax 10 and
            // step 3.5, x goes 0, 3.5, 7, then 10.5 becomes x 0.5 with z + 1. Keeping the fraction
            // spreads glyphs evenly instead of rounding every step.
            xTmp += step;
            if (xTmp >= xMax)
            {
                // tmp counts whole wraps, so a stride longer than the axis still lands in range: x
                // 25 with xMax 10 gives tmp 2, x 5 and z + 2.
                int tmp = (int)(xTmp / xMax);
                xTmp -= tmp * xMax;
                zTmp += tmp;
                if (zTmp >= zMax)
                {
                    tmp = (int)(zTmp / zMax);
                    zTmp -= tmp * zMax;
                    yTmp += tmp;
                }
            }
        }

        /// <summary>
        /// This method adds points.
        /// </summary>
        /// <param name="outputPoints">Output points of Unstrgrid</param>
        /// <param name="outputIndexes">Output indexes are unused yet</param>
        /// <param name="inputGrid">Input RegGrid</param>
        /// <param name="inputAttributes">Input attributes</param>
        /// <param name="glyph">Chosen Glyph</param>
        /// <param name="outputAttributes">Output attributes</param>
        private void AddPoints(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref RegGridND inputGrid, ref FennoniaArray inputAttributes,ref Glyph3D glyph, ref UniformDataArray outputAttributes)
        {
            // Dispatches on the element type name, and any name other than the four handled here
            // throws. ProccesInput already required this name to equal AttributeType, so
            // AttributeType must be one of these four for any output to be built.
            if (inputAttributes.ElemType.Name.Equals("Normal3D"))
            {
                AddPointsWithNomalAtr(ref outputPoints, ref outputIndexes, ref inputGrid, ref inputAttributes, ref glyph,ref outputAttributes);
                return;
            }
            if (inputAttributes.ElemType.Name.Equals("Vector3D"))
            {
                AddPointsWithVectorAtr(ref outputPoints, ref outputIndexes, ref inputGrid, ref inputAttributes, ref glyph, ref outputAttributes);
                return;
            }
            if (inputAttributes.ElemType.Name.Equals("Scalar"))
            {
                AddPointsWithScalarAtr(ref outputPoints, ref outputIndexes, ref inputGrid, ref inputAttributes, ref glyph, ref outputAttributes);
                return;
            }
            if (inputAttributes.ElemType.Name.Equals("Integer"))
            {
                AddPointsWithIntegerAtr(ref outputPoints, ref outputIndexes, ref inputGrid, ref inputAttributes, ref glyph, ref outputAttributes);
                return;
            }
            throw new FennoniaException(this,"Invalid atribute type: "+ inputAttributes.ElemType.Name);
           
        }

        /// <summary>
        /// This method adds points and attributes for Normal 3D atributes in point of reggridnd
        /// </summary>
        /// <param name="outputPoints">Output points</param>
        /// <param name="outputIndexes">Output indexes are not used yet</param>
        /// <param name="inputGrid">Input RegGridND</param>
        /// <param name="inputAttributes">Input atributes</param>
        /// <param name="glyph">Chosen glyph</param>
        /// <param name="outputAttributes">Otuput attributes</param>
        private void AddPointsWithNomalAtr(ref UniformDataArray outputPoints,ref UniformDataArray outputIndexes, ref RegGridND inputGrid, ref FennoniaArray inputAttributes, ref Glyph3D glyph,  ref UniformDataArray outputAttributes)
        {
            Point3D pTmp;
            Transform3D m = new Transform3D();
            Normal3D n;
            float min = 0.0f;
            float max = 1.0f;
            float range;
            float step;
            // Seeded from the tick count, so random placement differs between runs; GetIndex uses
            // it only in random mode.
            Random r = new Random(Environment.TickCount);
            float currentStep;
            float progressTmp = 0f;
            float progress;
            int n1;
            int numPoints = GetNumOFPoints(ref inputGrid);
            // Derives the same glyph count as CreateOutputUnstrGridFromRegGridND, so the loop
            // fills those arrays exactly. currentStep is the average spacing between sampled
            // points in walk order: 1000 points with MaxGlyphs 300 give n1 300 and a step of about
            // 3.33.
            if (MaxGlyphs < numPoints && MaskPoints)
            {
                n1 = MaxGlyphs;
                currentStep = (float)numPoints / (float)MaxGlyphs;
            }
            else
            {
                n1 = numPoints;
                currentStep = 1.0f;
            }
            // progressTmp rises by 1/n1 per placed glyph, going from 0 toward 1 across the loop.
            progress = 1.0f / n1;
            float pomin;
            // Finds the smallest and largest normal length over the whole attribute for relative
            // sizing. Without UseScale, min 0 and max 1 are kept but never read, because the
            // sizing branch below also requires UseScale. The else-if is enough because min and
            // max start out equal.
            if (UseScale)
            {
                n = (Normal3D)inputAttributes[0, 0, 0];
                min = max = (float)n.Abs();
                // The value at (0, 0, 0) seeds min and max above; the loops then run over all points.
                for (int i = 0; i < inputAttributes.Lengths[0]; i++)
                for (int j = 0; j < inputAttributes.Lengths[1]; j++)
                for (int k = 0; k < inputAttributes.Lengths[2]; k++)
                {
                    pomin = (float)((Normal3D)inputAttributes[i, j, k]).Abs();

                    if (pomin < min)
                    {
                        min = pomin;
                    }
                    else
                    if (pomin > max)
                    {
                        max = pomin;
                    }
                }
            }
            // A range of 0, where every magnitude is the same, turns relative sizing off below and
            // so avoids dividing by zero.
            range = max - min;

            float x = 0;
            float y = 0;
            float z = 0;
            // Point counts per axis are one more than Dimensions, as in GetNumOFPoints. They bound
            // GetIndex and every point and attribute lookup.
            int xMax = inputGrid.Dimensions[0] + 1;
            int yMax = inputGrid.Dimensions[1] + 1;
            int zMax = inputGrid.Dimensions[2] + 1;
            int xi = 0;
            int yi = 0;
            int zi= 0;
            int pointIndexTmp = 0;
            for (int n4 = 0; n4 < n1; n4++)
            {
                // The position is floored to grid indices before GetIndex moves it, so each
                // iteration uses the position chosen in the previous one and the first glyph
                // always sits at (0, 0, 0).
                xi = (int)Math.Floor(x);
                zi = (int)Math.Floor(z);
                yi = (int)Math.Floor(y);
                GetIndex(currentStep,ref r,ref x, ref y, ref z,xMax,yMax,zMax);

                n = (Normal3D)inputAttributes[xi, yi, zi];
                   pTmp=(Point3D)inputGrid.GetPoint(xi, yi, zi);
                // One transform object is reused for every glyph; each iteration sets its
                // translation to the current grid point before rotation and scaling are applied.
                m.SetTranslation((float)pTmp.X, (float)pTmp.Y, (float)pTmp.Z);
                // A zero-length normal has no direction, so that glyph is left unrotated and
                // AddRotation only ever receives nonzero normals.
                if (Orient && n.Abs() > 0)
                {
                    Transform3D ttmp=AddRotation(n);
                    m = m * ttmp;
                }
                // Maps magnitude linearly from [min, max] to [0.1, 1.1], so the smallest value
                // still shows. With min 2, max 6 and magnitude 4: (4 − 2) / 4 = 0.5, plus 0.1
                // gives 0.6.
                if (UseScale && range != 0)
                {
                   step = (float)(n.Abs() - min) / range;
                    step = step + 0.1f;
                    m.AddScale(step, step, step);
                }
                // The global factor is added after any relative scale and is the same for every
                // glyph.
                if (UseGlobalScale)
                {
                    m.AddScale( (float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
                }
                // Glyph g fills output points g·GlyphPoints.Count onward, in glyph vertex order,
                // and with KeepAtributes every one of those points stores the same source normal.
                for (int n3 = 0; n3 < glyph.GlyphPoints.Count; n3++)
                {
                    outputPoints[pointIndexTmp] = m.Transform(glyph.GlyphPoints[n3]);
                    if (KeepAtributes)
                    {
                        outputAttributes[pointIndexTmp] = n;
                    }
                    pointIndexTmp++;
                }
                base.ProgressInfo( progressTmp,1,2);
                progressTmp += progress;
            }
        }

        /// <summary>
        /// This method adds points and attributes for Vector 3D atributes in point of reggridnd
        /// </summary>
        /// <param name="outputPoints">Output points</param>
        /// <param name="outputIndexes">Output indexes are not used yet</param>
        /// <param name="inputGrid">Input RegGridND</param>
        /// <param name="inputAttributes">Input atributes</param>
        /// <param name="glyph">Chosen glyph</param>
        /// <param name="outputAttributes">Output attributes</param>
        private void AddPointsWithVectorAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref RegGridND inputGrid, ref FennoniaArray inputAttributes, ref Glyph3D glyph, ref UniformDataArray outputAttributes)
        {
            Point3D pTmp;
            Transform3D m = new Transform3D();
            Vector3D n;
            float min = 0.0f;
            float max = 1.0f;
            float range;
            float step;
            Random r = new Random(Environment.TickCount);
            float currentStep;
            float progressTmp = 0f;
            float progress;
            int n1;

            int numPoints = GetNumOFPoints(ref inputGrid);
            if (MaxGlyphs < numPoints && MaskPoints)
            {
                n1 = MaxGlyphs;
                currentStep = (float)numPoints / (float)MaxGlyphs;
            }
            else
            {
                n1 = numPoints;
                currentStep = 1.0f;
            }
            progress = 1.0f / n1;
            float pomin;
            if (UseScale)
            {
                // Sizing uses the vector's length, so magnitude controls glyph size while
                // direction controls orientation.
                n = (Vector3D)inputAttributes[0, 0, 0];
                min = max = (float)n.Abs();
                for (int i = 0; i < inputAttributes.Lengths[0]; i++)
                for (int j = 0; j < inputAttributes.Lengths[1]; j++)
                for (int k = 0; k < inputAttributes.Lengths[2]; k++)
                {
                    pomin = (float)((Vector3D)inputAttributes[i, j, k]).Abs();

                    if (pomin < min)
                    {
                        min = pomin;
                    }
                    else
                    if (pomin > max)
                    {
                        max = pomin;
                    }
                }
            }
            range = max - min;
            float x = 0;
            float y = 0;
            float z = 0;
            int xMax = inputGrid.Dimensions[0] + 1;
            int yMax = inputGrid.Dimensions[1] + 1;
            int zMax = inputGrid.Dimensions[2] + 1;
            int xi = 0;
            int yi = 0;
            int zi = 0;
            int pointIndexTmp = 0;
            for (int n4 = 0; n4 < n1; n4++)
            {
                
                xi = (int)Math.Floor(x);
                zi = (int)Math.Floor(z);
                yi = (int)Math.Floor(y);
                GetIndex(currentStep,ref r, ref x, ref y, ref z,xMax,yMax,zMax);

                n = (Vector3D)inputAttributes[xi, yi, zi];
                pTmp=(Point3D)inputGrid.GetPoint(xi, yi, zi);

                m.SetTranslation((float)pTmp.X, (float)pTmp.Y, (float)pTmp.Z);
                if (Orient && n.Abs() > 0)
                {
                    // AddRotation takes a Normal3D, so the vector's components are copied into
                    // one, and only nonzero vectors get here.
                    Transform3D ttmp=AddRotation(new Normal3D(n.X,n.Y,n.Z));
                    m = m * ttmp;
                }
                if (UseScale && range != 0)
                {
                    step = (float)(n.Abs() - min) / range;
                    step = step + 0.1f;
                    m.AddScale(step, step, step);
                }
                if (UseGlobalScale)
                {
                    m.AddScale( (float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
                }
                for (int n3 = 0; n3 < glyph.GlyphPoints.Count; n3++)
                {
                    outputPoints[pointIndexTmp] = m.Transform(glyph.GlyphPoints[n3]);
                    if (KeepAtributes)
                    {
                        // The original Vector3D is stored, matching the attribute array, which was
                        // created with the input's element type.
                        outputAttributes[pointIndexTmp] = n;
                    }
                    pointIndexTmp++;
                }
                base.ProgressInfo(progressTmp, 1, 2);
                progressTmp += progress;
            }
        }

        /// <summary>
        /// This method adds points and attributes for Scalar atributes in point of reggridnd
        /// </summary>
        /// <param name="outputPoints">Output points</param>
        /// <param name="outputIndexes">Output indexes are not used yet</param>
        /// <param name="inputGrid">Input RegGridND</param>
        /// <param name="inputAttributes">Input atributes</param>
        /// <param name="glyph">Chosen glyph</param>
        /// <param name="outputAttributes">Output attributes</param>
        private void AddPointsWithScalarAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref RegGridND inputGrid, ref FennoniaArray inputAttributes, ref Glyph3D glyph, ref UniformDataArray outputAttributes)
        {
            Point3D pTmp;
            Transform3D m = new Transform3D();
            Scalar n;
            float min = 0.0f;
            float max = 1.0f;
            float range;
            float step;
            Random r = new Random(Environment.TickCount);
            float currentStep;
            float progressTmp = 0f;
            float progress;
            int n1;

            int numPoints = GetNumOFPoints(ref inputGrid);
            if (MaxGlyphs < numPoints && MaskPoints)
            {
                n1 = MaxGlyphs;
                currentStep = (float)numPoints / (float)MaxGlyphs;
            }
            else
            {
                n1 = numPoints;
                currentStep = 1.0f;
            }
            progress = 1.0f / n1;
            float pomin;
            if (UseScale)
            {
                // Scalars are compared by their signed value rather than by absolute value, so
                // with values from −5 to 5 a value of 0 sizes to 0.5 + 0.1 = 0.6.
                n = (Scalar)inputAttributes[0, 0, 0];
                min = max = (float)n;
                for (int i = 0; i < inputAttributes.Lengths[0]; i++)
                for (int j = 0; j < inputAttributes.Lengths[1]; j++)
                for (int k = 0; k < inputAttributes.Lengths[2]; k++)
                {
                    pomin = (float)(Scalar)inputAttributes[i, j, k];

                    if (pomin < min)
                    {
                        min = pomin;
                    }
                    else
                    if (pomin > max)
                    {
                        max = pomin;
                    }
                }
            }
            range = max - min;
            float x = 0;
            float y = 0;
            float z = 0;
            int xMax = inputGrid.Dimensions[0] + 1;
            int yMax = inputGrid.Dimensions[1] + 1;
            int zMax = inputGrid.Dimensions[2] + 1;
            int xi = 0;
            int yi = 0;
            int zi = 0;
            int pointIndexTmp = 0;
            for (int n4 = 0; n4 < n1; n4++)
            {

                xi = (int)Math.Floor(x);
                zi = (int)Math.Floor(z);
                yi = (int)Math.Floor(y);
                GetIndex(currentStep,ref r, ref x, ref y, ref z, xMax, yMax, zMax);

                n = (Scalar)inputAttributes[xi, yi, zi];
                pTmp=(Point3D)inputGrid.GetPoint(xi, yi, zi);
              
                m.SetTranslation((float)pTmp.X, (float)pTmp.Y, (float)pTmp.Z);
                
                // A scalar has no direction, so this variant never rotates, whatever Orient says.
                if (UseScale && range != 0)
                {
                    step = (float)(n.Value - min) / range;
                    step = step + 0.1f;
                    m.AddScale(step, step, step);
                }
                if (UseGlobalScale)
                {
                    m.AddScale( (float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
                }
                for (int n3 = 0; n3 < glyph.GlyphPoints.Count; n3++)
                {
                    outputPoints[pointIndexTmp] = m.Transform(glyph.GlyphPoints[n3 ]);
                    if (KeepAtributes)
                    {
                        // The Scalar itself is stored, one copy per glyph vertex, keeping the
                        // attribute array parallel to the points.
                        outputAttributes[pointIndexTmp] = n;
                    }
                    pointIndexTmp++;
                }
                base.ProgressInfo(progressTmp, 1, 2);
                progressTmp += progress;
            }
        }

        /// <summary>
        /// This method adds points and attributes for Integer atributes in point of reggridnd
        /// </summary>
        /// <param name="outputPoints">Output points</param>
        /// <param name="outputIndexes">Output indexes are not used yet</param>
        /// <param name="inputGrid">Input RegGridND</param>
        /// <param name="inputAttributes">Input atributes</param>
        /// <param name="glyph">Chosen glyph</param>
        /// <param name="outputAttributes">Output attributes</param>
        private void AddPointsWithIntegerAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref RegGridND inputGrid, ref FennoniaArray inputAttributes, ref Glyph3D glyph, ref UniformDataArray outputAttributes)
        {
            Point3D pTmp;
            Transform3D m = new Transform3D();
            Integer n;
            // min, max and range are integers here; they become float only at the division below.
            int min = 0;
            int max = 1;
            int range;
            float step;
            Random r = new Random(Environment.TickCount);
            float currentStep;
            float progressTmp = 0f;
            float progress;
            int n1;

            int numPoints = GetNumOFPoints(ref inputGrid);
            if (MaxGlyphs < numPoints && MaskPoints)
            {
                n1 = MaxGlyphs;
                currentStep = (float)numPoints / (float)MaxGlyphs;
            }
            else
            {
                n1 = numPoints;
                currentStep = 1.0f;
            }
            progress = 1.0f / n1;
            int pomin;
            if (UseScale)
            {
                // An index array of three zeros addresses point (0, 0, 0); this variant indexes
                // the attribute with int arrays instead of three arguments.
                n = (Integer)inputAttributes[new int[3]];
                min = max = (int)n;
                for (int i = 0; i < inputAttributes.Lengths[0]; i++)
                for (int j = 0; j < inputAttributes.Lengths[1]; j++)
                for (int k = 0; k < inputAttributes.Lengths[2]; k++)
                {
                    pomin = (int)(Integer)inputAttributes[new int[3] { i, j, k }];

                    if (pomin < min)
                    {
                        min = pomin;
                    }
                    else
                    if (pomin > max)
                    {
                        max = pomin;
                    }
                }
            }
            range = max - min;
            float x = 0;
            float y = 0;
            float z = 0;
            int xMax = inputGrid.Dimensions[0] + 1;
            int yMax = inputGrid.Dimensions[1] + 1;
            int zMax = inputGrid.Dimensions[2] + 1;
            int xi = 0;
            int yi = 0;
            int zi = 0;
            int pointIndexTmp = 0;
            for (int n4 = 0; n4 < n1; n4++)
            {
                xi = (int)Math.Floor(x);
                zi = (int)Math.Floor(z);
                yi = (int)Math.Floor(y);
                GetIndex(currentStep,ref r, ref x, ref y, ref z, xMax, yMax, zMax);

                // The same floored indices select both the attribute value and the grid point, so
                // every glyph is sized by the value at its own location.
                n = (Integer)inputAttributes[new int[3] { xi, yi, zi }];
                pTmp = (Point3D)inputGrid.GetPoint(xi, yi, zi);

                m.SetTranslation((float)pTmp.X, (float)pTmp.Y, (float)pTmp.Z);

                if (UseScale && range != 0)
                {
                    // Casting range to float keeps the fraction. With min 1, max 5 and value 2,
                    // the step is 1 / 4 = 0.25 plus 0.1, giving 0.35, where integer division would
                    // have given 0.
                    step = (float)(n.Value - min) / (float)range;
                    step = step + 0.1f;
                    m.AddScale(step, step, step);
                }
                if (UseGlobalScale)
                {
                    m.AddScale( (float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
                }
                for (int n3 = 0; n3 < glyph.GlyphPoints.Count; n3++)
                {
                    outputPoints[pointIndexTmp] = m.Transform(glyph.GlyphPoints[n3]);
                    if (KeepAtributes)
                    {
                        outputAttributes[pointIndexTmp] = n;
                    }
                    pointIndexTmp++;
                }
                base.ProgressInfo(progressTmp, 1, 2);
                progressTmp += progress;
            }
        }

        /// <summary>
        /// This method adds cells and calls method to add points and attributes
        /// </summary>
        /// <param name="outputPoints">Output points</param>
        /// <param name="outputCells">Output cells</param>
        /// <param name="inputGrid">Input RegGridND</param>
        /// <param name="inputAtributes">Input atributes</param>
        /// <param name="glyph">Chosen glyph</param>
        /// <param name="outputIndexes">Output indexes are not used yet</param>
        /// <param name="outputAttributes">Output attributes</param>
        private void AddGlyphs(ref UniformDataArray outputPoints, ref UniformDataArray outputCells, ref RegGridND inputGrid, ref FennoniaArray inputAtributes, ref Glyph3D glyph, ref UniformDataArray outputIndexes, ref UniformDataArray outputAttributes)
        {
            // UsedIndexes gets one flag per grid point, addressed by GetIndex's flat index. A
            // fresh array on each run keeps marks from a previous run from blocking points; it is
            // only allocated when RandomMode is on, the only case where GetIndex reads it.
            int numPoints = GetNumOFPoints(ref inputGrid);
            if (RandomMode)
            {
                glyph.UsedIndexes = new bool[numPoints];
            }
            // Cells are written before points. AddCells receives the grid's full point count, not
            // the masked glyph count the arrays were sized with.
            AddCells(ref outputCells, numPoints, ref glyph);
            AddPoints(ref outputPoints, ref outputIndexes, ref inputGrid, ref inputAtributes, ref glyph, ref outputAttributes);
        }

        /// <summary>
        /// This method returns number of points in RegGridND.
        /// </summary>
        /// <param name="inputGrid">Input grid</param>
        private int GetNumOFPoints(ref RegGridND inputGrid)
        {
            // Multiplies the per-axis point counts, each one more than Dimensions: Dimensions {4,
            // 5, 6} gives 5·6·7 = 210. Starting from 1 means an empty Dimensions array yields 1.
            int p =1;
            for (int i = 0; i < inputGrid.Dimensions.Length; i++)
            {
                p *=(inputGrid.Dimensions[i]+1);
            }
            return p;
        }
    }
}
