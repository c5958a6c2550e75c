/*
 * Holds one random value grid per coordinate over a regular lattice and evaluates it at a position
 * by cosine-blending the values at the surrounding lattice corners. The constructor fills one flat
 * array per coordinate, each sized by the product of the resolutions. multipliers maps an index
 * tuple to a flat offset. getValueAt finds the cell holding the position, gathers its 2^dims
 * corner values through getElementAt, and collapses them one dimension per pass until one value
 * remains.
 */
using System;

namespace Examples
{
    class PerlinNoise
    {
        private int[] resolutions;
        private double[] limits;

        private double[][] array;

        /// <summary>
        /// Row-major strides: resolutions {25,25,25} give {1,25,625}, so indices (2,3,1) map to
        /// 2+75+625=702.
        /// </summary>
        private int[] multipliers;

        private void setElenemtAt(int[] indices, double value,int coord)
        {
            int index = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                index += indices[i] * multipliers[i];
            }

            array[coord][index] = value;
        }

        private double getElementAt(int[] indices, int coord)
        {
            int index = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                index += indices[i] * multipliers[i];
            }

            return array[coord][index];
        }

        public double getValueAt(double[] position, int coord)
        {
            int dims = position.Length;
            int resCount = 1;
            for (int i = 0; i < dims; i++)
                resCount *= 2;         
            double[] values = new double[resCount];
            int[] indices = new int[position.Length];
            for (int i = 0; i < dims; i++)
            {
                // Position divided by the cell width 1/resolution: 0.13 with resolution 25 gives
                // 3.25, which truncates to cell 3.
                indices[i] = (int) (position[i] / (1.0 / resolutions[i]));
            }
            int[] multis = new int[dims];
            multis[0]=1;
            for (int i = 1; i < dims; i++)
            {
                multis[i] = multis[i-1] * 2;
            }
            int[] subindices = new int[dims];
            for(int i=0;i<resCount;i++)
            {


               for(int j=0;j<dims;j++)
                subindices[j] = ((i & multis[j]) == 0?0:1) + indices[j];
               values[i] = getElementAt(subindices,coord);

            }

            for (int i = 0; i < dims; i++)
            {
                // Fraction of the way through the cell: 0.13 at resolution 25 gives 0.25.
                double restValue = (position[i] - indices[i] * (1.0 / resolutions[i])) / (1.0 / resolutions[i]);
                // Cosine easing maps a fraction of 0 to 0, 0.5 to 0.5 and 1 to 1, with a flat
                // slope at the cell edges.
                double mix = (-Math.Cos(restValue * Math.PI) + 1)/2;

                double[] tmp = new double[values.Length / 2];

                for (int j = 0; j < tmp.Length; j++)
                {
                    // Adjacent pairs differ only in the lowest corner bit, and after the earlier
                    // halvings that bit is dimension i, so each pass removes exactly one
                    // dimension.
                    tmp[j] = values[2 * j] * (1-mix) + values[2 * j + 1] * mix;
                }
                values = tmp;
            }

          

            return values[0];
        }


        public PerlinNoise(int[] resolutions,double[] limits,Random r)
        {
            // The arrays are cloned, so a caller can keep changing its own arrays after
            // construction without affecting this grid.
            this.resolutions = (int[])resolutions.Clone();
            this.limits = (double[])limits.Clone();
            multipliers = new int[resolutions.Length];
            for (int i = 0; i < resolutions.Length; i++)
            {
                multipliers[i] = 1;
                for (int j = 0; j < i; j++)
                {
                    multipliers[i] *= resolutions[j];
                }
            }

            int total = 1;
            for (int i = 0; i < resolutions.Length; i++)
            {
                total *= resolutions[i];
            }

            array = new double[resolutions.Length][];
            for (int i = 0; i < resolutions.Length; i++)
            {
                array[i] = new double[total];
            }

            for (int j = 0; j < resolutions.Length; j++)
            {
                for (int i = 0; i < total; i++)
                {
                    // Each value is uniform in [-limit/2, limit/2) for its coordinate.
                    array[j][i] = (r.NextDouble() - 0.5) * limits[j]; 
                }
            }
        }
    }
}
