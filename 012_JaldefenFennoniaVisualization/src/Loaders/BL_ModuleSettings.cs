/*
 * Holds the settings of a binary loader module as plain get/set properties: file paths, header
 * size, grid dimension, type description, endian flags, coordinate and index bounds, and file
 * timestamps. AreSettingsSame decides whether two such snapshots describe the same load. It
 * compares their fields one at a time in a fixed order and stops at the first difference. It
 * compares file timestamps only when both files exist on disk, and any null field it touches gives
 * false instead of an exception.
 */
using System;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// This class stores settings of a BinaryLoader module. The reason of its existence is to allow easy saving and restoring of these settings
    /// </summary>
    public class BL_ModuleSettings
    {
   
        private String dataFilePath; // path to current data file (mandatory)
        private String headerFilePath; // path to current header file
        private Int32 headerSize; // size of all headers
        private Int32 dataDim; // dimension of grid
        private String dataDesc; // types - in lower case
        private bool[] invertEndian; // endians
        private String mins; // minimal coordinates
        private String maxs; // maximal coordinates
        private String sizes; // sizes of elements
        private String minIndeces; // minimal cells
        private String maxIndeces; // maximal cells
        private BinaryLoaderGlobalConstants.PointsOrCells pointOrCells; // indicates the presence of specific size on boundaries

        /// <summary>
        /// AreSettingsSame compares each timestamp pair only when both snapshots' files exist, so a
        /// file rewritten on disk between two snapshots makes otherwise equal settings differ.
        /// </summary>
        private DateTime dataFileCreationTime;
        private DateTime dataFileLastWriteTime;
        private DateTime headerFileCreationTime;
        private DateTime headerFileLastWriteTime;

        public string DataFilePath
        {
            set { this.dataFilePath = value; }
            get { return dataFilePath; }
        }

        public string HeaderFilePath
        {
            set { this.headerFilePath = value; }
            get { return headerFilePath; }
        }

        public Int32 HeaderSize
        {
            set { this.headerSize = value; }
            get { return headerSize; }
        }

        public Int32 DataDim
        {
            set { this.dataDim = value; }
            get { return dataDim; }
        }

        public string DataDesc
        {
            set { this.dataDesc = value; }
            get { return dataDesc; }
        }

        public bool[] InvertEndian
        {
            set { this.invertEndian = value; }
            get { return invertEndian; }
        }

        public string Mins
        {
            set { this.mins = value; }
            get { return mins; }
        }

        public string Maxs
        {
            set { this.maxs = value; }
            get { return maxs; }
        }

        public string Sizes
        {
            set { this.sizes = value; }
            get { return sizes; }
        }

        public string MinIndeces
        {
            set { this.minIndeces = value; }
            get { return minIndeces; }
        }

        public string MaxIndeces
        {
            set { this.maxIndeces = value; }
            get { return maxIndeces; }
        }

        public BinaryLoaderGlobalConstants.PointsOrCells PointOrCells
        {
            set { this.pointOrCells = value; }
            get { return pointOrCells; }
        }

        public DateTime DataFileCreationTime
        {
            set { this.dataFileCreationTime = value; }
            get { return dataFileCreationTime; }
        }

        public DateTime DataFileLastWriteTime
        {
            set { this.dataFileLastWriteTime = value; }
            get { return dataFileLastWriteTime; }
        }

        public DateTime HeaderFileCreationTime
        {
            set { this.headerFileCreationTime = value; }
            get { return headerFileCreationTime; }
        }

        public DateTime HeaderFileLastWriteTime
        {
            set { this.headerFileLastWriteTime = value; }
            get { return headerFileLastWriteTime; }
        }


        /// <summary>
        /// Returns true only when every compared setting matches; the first mismatch returns false,
        /// so the cheap integer and path tests run before the string and array comparisons. Strings
        /// count as equal when CompareTo returns 0.
        /// </summary>
        public static Boolean AreSettingsSame(BL_ModuleSettings first, BL_ModuleSettings second)
        {
            // One try block covers the whole comparison, so a null argument or a null field such
            // as dataDesc, mins or invertEndian ends in the catch and yields false.
            try
            {
                //explicitly defined objects are tested first since there are more likely to be different

                if (first.headerSize != second.headerSize)
                    return false;

                if (first.dataFilePath.CompareTo(second.dataFilePath) != 0)
                    return false;

                // When exactly one header path is null: if first's is null, CompareTo on it throws
                // and the catch returns false; if only second's is null, CompareTo(null) is
                // positive and the method returns false. When both are null the check is skipped.
                if (first.headerFilePath != null || second.headerFilePath != null) //file paths must NOT be null at the same time, but it may occur due to module construction
                    if (first.headerFilePath.CompareTo(second.headerFilePath) != 0)
                        return false;

                // If either data file is missing the timestamps are not compared, so two snapshots
                // of a path that no longer exists can still be equal.
                if (System.IO.File.Exists(first.dataFilePath) && System.IO.File.Exists(second.dataFilePath))
                {
                    if (first.dataFileCreationTime.CompareTo(second.dataFileCreationTime) != 0)
                        return false;

                    if (first.dataFileLastWriteTime.CompareTo(second.dataFileLastWriteTime) != 0)
                        return false;
                }

                // Header timestamps follow the same rule and are skipped when either header path
                // is null or either header file is missing.
                if (first.headerFilePath != null && second.headerFilePath != null && System.IO.File.Exists(first.headerFilePath) && System.IO.File.Exists(second.headerFilePath))
                {
                    if (first.headerFileCreationTime.CompareTo(second.headerFileCreationTime) != 0)
                        return false;

                    if (first.headerFileLastWriteTime.CompareTo(second.headerFileLastWriteTime) != 0)
                        return false;
                }

                if (first.dataDim != second.dataDim)
                    return false;

                if (first.dataDesc.CompareTo(second.dataDesc) != 0)
                    return false;

                // Endian flags must match in count and then position by position; for example
                // {true,false} and {true,true} differ at index 1.
                if (first.invertEndian.Length != second.invertEndian.Length)
                    return false;

                for (int i = 0; i < first.invertEndian.Length; i++)
                    if (first.invertEndian[i] != second.invertEndian[i])
                        return false;

                if (first.mins.CompareTo(second.mins) != 0)
                    return false;

                if (first.maxs.CompareTo(second.maxs) != 0)
                    return false;

                if (first.sizes.CompareTo(second.sizes) != 0)
                    return false;

                if (first.pointOrCells != second.pointOrCells)
                    return false;

                // Index bounds must be set in both snapshots or in neither. When all four are
                // non-null they are compared, when all four are null that counts as a match, and
                // any mix, such as only first.minIndeces set, returns false.
                if (first.minIndeces != null && first.maxIndeces != null && second.minIndeces != null && second.maxIndeces != null)
                {
                    if (first.minIndeces.CompareTo(second.minIndeces) != 0)
                        return false;
                    if (first.maxIndeces.CompareTo(second.maxIndeces) != 0)
                        return false;
                }
                else if (first.minIndeces == null && second.minIndeces == null && first.maxIndeces == null && second.maxIndeces == null)
                    return true; // these are allowed to be null at the same time
                else
                    return false;



            }
            catch (NullReferenceException)
            {
                // this is thrown when some setting remained null - but is should be almost always filled up
                return false;
            }

            // Reached only when every check passed with all four index bounds present.
            return true;
        }

    }
}
