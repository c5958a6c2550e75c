using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Windows.Forms;
using Jaldefen.Fennonia.Visualization.Loaders;
using System.Drawing.Design;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Describes the layout of one raw binary data file: grid sizes, optional extraction window,
    /// attribute list with types, and header size. Arrays are stored by reference, not copied.
    /// </summary>
    public class BL_DataDescription
    {
        private int dataDim;
        private int[] dataSizes;
        private int[] extractionSizes;
        private double[] mins;
        private double[] maxs;
        private int[] minIndeces;
        private int[] maxIndeces;
        private string[] attributesNames;
        private string[] attributeDataTypeNames;
        private int[] attributesDimensions;
        private int sampleSizeInBytes;
        private string dataFilePath;
        private BinaryLoaderGlobalConstants.PointsOrCells pointOrCells;
        private bool[] invertEndian;
        private int headerSize;

        public int DataDim
        {
            get
            {
                return dataDim;
            }
        }

        public int[] DataSizes
        {
            get
            {
                return dataSizes;
            }
        }

        public int[] ExtractionSizes
        {
            get
            {
                return extractionSizes;
            }
        }

        public double[] Mins
        {
            get
            {
                return mins;
            }
        }

        public double[] Maxs
        {
            get
            {
                return maxs;
            }
        }

        public int[] MinIndeces
        {
            get
            {
                return minIndeces;
            }
        }

        public int[] MaxIndeces
        {
            get
            {
                return maxIndeces;
            }
        }

        public string[] AttributesNames
        {
            get
            {
                return attributesNames;
            }
        }

        public string[] AttributeDataTypeNames
        {
            get
            {
                return attributeDataTypeNames;
            }
        }

        public int[] AttributesDimensions
        {
            get
            {
                return attributesDimensions;
            }
        }

        public int SampleSizeInBytes
        {
            get
            {
                return sampleSizeInBytes;
            }
        }

        public string DataFilePath
        {
            get
            {
                return dataFilePath;
            }
            set
            {
                dataFilePath = value;
            }
        }

        public BinaryLoaderGlobalConstants.PointsOrCells PointOrCells
        {
            get
            {
                return pointOrCells;
            }
        }

        public bool[] InvertEndian
        {
            get
            {
                return invertEndian;
            }
        }

        public int HeaderSize
        {
            get
            {
                return headerSize;
            }
        }

        /// <summary>
        /// The attribute arrays (names, type names, dimensions) are walked in parallel and must
        /// have equal length; attributeNames must not be null because the sample size is computed
        /// here.
        /// </summary>
        public BL_DataDescription(string dataFilePath, int dataDim, int headerSize, int[] sizes, double[] mins, double[] maxs, int[] minIndeces, int[] maxIndeces, string[] attributeNames, string[] attributeDataTypeNames, int[] attributeDimensions, bool[] invertEndians, BinaryLoaderGlobalConstants.PointsOrCells pointOrCells)
        {
            this.dataFilePath = dataFilePath;
            this.headerSize = headerSize;
            this.dataDim = dataDim;
            this.dataSizes = sizes;
            this.mins = mins;
            this.maxs = maxs;
            this.minIndeces = minIndeces;
            this.maxIndeces = maxIndeces;
            this.attributesNames = attributeNames;
            this.attributeDataTypeNames = attributeDataTypeNames;
            this.attributesDimensions = attributeDimensions;
            this.invertEndian = invertEndians;

            this.pointOrCells = pointOrCells;

            // Without index bounds the whole grid is extracted, so extractionSizes shares the same
            // array as DataSizes.
            if (this.minIndeces == null)
                this.extractionSizes = sizes;
            else
            {
                // Bounds are inclusive: minIndeces 10 and maxIndeces 19 give an extraction size of
                // 10. Both index arrays must be at least as long as sizes.
                this.extractionSizes = new int[sizes.Length];
                for (int i = 0; i < sizes.Length; i++)
                    this.extractionSizes[i] = maxIndeces[i] - minIndeces[i] + 1;
            }

            ComputeSampleSize();
        }

        /// <summary>
        /// Sums the byte size of one sample over all attributes. Example: a float attribute of
        /// dimension 3 with a 4-byte float adds 12 bytes. A type name not found in dataTypeNames
        /// adds nothing.
        /// </summary>
        private void ComputeSampleSize()
        {
            sampleSizeInBytes = 0;
            for (int i = 0; i < attributesNames.Length; i++)
                for (int j = 0; j < BinaryLoaderGlobalConstants.dataTypeNames.Length; j++)
                    if (attributeDataTypeNames[i].CompareTo(BinaryLoaderGlobalConstants.dataTypeNames[j]) == 0)
                        sampleSizeInBytes += BinaryLoaderGlobalConstants.typesSizesInBytes[j] * attributesDimensions[i];
        }
    }
}
