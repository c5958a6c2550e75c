/*
 * Displaces every point of an input grid by a sum of PerlinNoise layers, one per frequency. Layer
 * k uses Resolutions doubled k times and Limits multiplied by DecayConstant k times. This lets
 * finer layers add smaller offsets when the constant is below 1. Points are first shifted to the
 * bounding-box minimum and divided by MaxDiag before sampling. Coordinate j of a point takes the
 * noise of coordinate grid j. The output is cached until a property changes, IsAllDataSame reports
 * false, or Seed is 0.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Examples
{
    internal class PositionRandomizer : Module
    {
        /// <summary>
        /// Amplitude per coordinate; it must be at least as long as Resolutions, because the layer
        /// setup indexes both arrays with the same counter.
        /// </summary>
        private double[] limits = new double[] { 0.001, 0.001, 0.001, 0.001 };
        /// <summary>
        /// Zero means an unseeded Random and also forces a rebuild on every Execute, so the output
        /// differs on each run; a nonzero seed reproduces the same noise.
        /// </summary>
        private int seed = 0;
        private bool paramsChanged =true;
        private UnstrGrid result = null;

        private int freqCount = 3;
        public int FrequencyCount
        {
            get { return freqCount; }
            set { freqCount = value; paramsChanged = true; }
        }

        private double decayConst = 0.5;
        public double DecayConstant
        {
            get { return decayConst; }
            set { decayConst = value; paramsChanged = true; }
        }

        public int Seed
        {
            get { return seed; }
            set { seed = value; paramsChanged = true; }
        }

        public double[] Limits
        {
            get { return limits; }
            set { limits = value; paramsChanged = true; }
        }

        /// <summary>
        /// Lattice cells per unit along each coordinate. Its length sets how many noise coordinates
        /// exist, so points may have at most that many components, four by default.
        /// </summary>
        private int[] resolutions = new int[] { 25, 25, 25, 25 };
        public int[] Resolutions
        {
            get { return resolutions; }
            set { resolutions = value; paramsChanged = true; }
        }

        public PositionRandomizer()
        {
            this.AddInPort("Input mesh", typeof(UnstrGrid));
            this.AddOutPort("Output mesh", typeof(UnstrGrid));
        }

        public override void Execute()
        {
            if (paramsChanged ||seed == 0 || !IsAllDataSame())
            {
                Random r;
                if (seed == 0)
                    r = new Random();
                else
                    r = new Random(seed);
                UnstrGrid muh = (UnstrGrid)this.GetInput("Input mesh");
                UniformDataArray bla = muh.Points;
                IPoint point = (IPoint)bla[0];
                // The point dimension is taken from the first point and used for every point.
                int dimension = point.Length;
                double[] pp = new double[dimension];
                for (int i = 0; i < pp.Length; i++)
                {
                    if (i < limits.Length)
                        pp[i] = limits[i];
                    else
                        pp[i] = 0;
                }
                // The output is a shallow copy of the input grid; only its Points is replaced
                // further down.
                result = muh.ShallowCopy();
                BoundingBox bbox = muh.BoundingBox;

                PerlinNoise[] pN = new PerlinNoise[freqCount];

                int[] currRes = new int[resolutions.Length];
                double[] currLim = new double[limits.Length];


                for (int i = 0; i < resolutions.Length; i++)
                {
                    currRes[i] = resolutions[i];
                    currLim[i] = limits[i];
                }

                // With the defaults, the three layers use resolutions 25, 50 and 100 and limits
                // 0.001, 0.0005 and 0.00025.
                for (int i = 0; i < freqCount; i++)
                {
                    // PerlinNoise clones both arrays, so scaling them after this call leaves this
                    // layer unchanged.
                    pN[i] = new PerlinNoise(currRes, currLim, r);
                    for (int j = 0; j < resolutions.Length; j++)
                    {
                        currLim[j] *=decayConst;
                        currRes[j] *= 2;
                    }
                }

                UniformDataArray points = new UniformDataArray(muh.Points.ElemType, muh.Points.Count);
                double[] position = new double[dimension];
                for (int i = 0; i < points.Count; i++)
                {
                    for (int j = 0; j < dimension; j++)
                    {
                        // Every axis is divided by the same MaxDiag, so the grid's proportions are
                        // kept instead of each axis being stretched separately.
                        position[j] = (((IPoint)muh.Points[i])[j] - bbox.MinPoint[j]) / bbox.MaxDiag;
                    }
                    // Each point is copied deeply so the input mesh's points stay unchanged. The noise
                    // goes into the copy, which is stored afterwards: a value-type point read back from
                    // the array would be a new copy.
                    IPoint newPoint = (IPoint)muh.Points[i].DeepCopy();

                    for (int j = 0; j < dimension; j++)
                    {
                        double sum = 0;
                        for (int k = 0; k < freqCount; k++)
                        {
                            // Layer k's grid for coordinate j supplies the offset for coordinate
                            // j; each offset lies within half of that layer's limit.
                            sum += pN[k].getValueAt(position, j);
                        }
                        newPoint[j] += sum;
                    }
                    points[i] = (IDataObject)newPoint;



                }
                result.Points = points;

                // A rebuilt grid is sent with a false flag and a cached one with true, mirroring
                // the two branches.
                this.SetOutput("Output mesh", result, false);
                paramsChanged = false;
            }
            else
            {
                this.SetOutput("Output mesh", result, true);
            }
        }
    }


}
