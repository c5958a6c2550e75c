/*
 * Loads a regular N-dimensional grid from a raw binary file whose layout is given by a
 * BL_DataDescription. SetTheReader must be called first. It computes the grid's spatial bounds,
 * creates the output RegGridND with one array per attribute, builds one BL_TypeReader per
 * attribute and subscribes the matching read method of each to the ReadAttributes event. One of
 * the six Read methods then opens the file and points every type reader at a shared BinaryReader
 * and a shared index array. It seeks past the header and walks the samples with x varying fastest,
 * invoking ReadAttributes once per sample. The partial variants read only the index box from
 * MinIndeces to MaxIndeces by seeking over the bytes outside it.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;




namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Implements filter reading binary files.
    /// </summary>
    public class BL_FileReader
    {
        /// <summary>
        /// Parameterless on purpose: a subscribed handler gets its input from the BinaryReader and
        /// its target position from the index array that the read methods give each type reader
        /// before looping.
        /// </summary>
        private delegate void TypeReadHandler();
        /// <summary>
        /// Multicast event: one invocation calls every subscribed handler in subscription order,
        /// which is attribute order, and all of them share one stream. So the bytes of one sample
        /// are consumed attribute after attribute, and the file must store them interleaved in that
        /// order.
        /// </summary>
        private event TypeReadHandler ReadAttributes;
        /// <summary>
        /// Created by SetTheReader and filled in place by the type readers, which hold its
        /// attribute arrays.
        /// </summary>
        private RegGridND           outputGrid;
        /// <summary>
        /// One reader per attribute, at the same index as in AttributesNames. The read methods
        /// rebind each one's stream and index array on every call.
        /// </summary>
        private BL_TypeReader[]     typeReaders;

        /// <summary>
        /// Kept from SetTheReader; every read method takes sizes, index ranges, header size and
        /// sample size from it.
        /// </summary>
        private BL_DataDescription  dataDescription;
        /// <summary>
        /// Opened anew by each read method and closed at the end of a read that completes.
        /// </summary>
        private FileStream          fs;
        private BinaryReader        streamReader;
        private int                 readerBufferSize;
        /// <summary>
        /// SetProgressInfo is called on it once per step of each read method's outermost loop.
        /// </summary>
        private BL_IProgressInfo    ownerModule; // To notify progress

        /// <summary>
        /// The regular grid read from the file.
        /// </summary>
        public RegGridND OutputGrid { get { return this.outputGrid; } }

        /// <summary>
        /// The default constructor.
        /// </summary>
        public BL_FileReader()
        {
        }        
        
        /// <summary>
        /// Sets the Reader so that it knows what to load.
        /// </summary>
        /// <param name="dataDescription">Data description.</param>
        /// <param name="readerBufferSize">The size of the reader buffer.</param>
        /// <param name="ownerModule">The module notified about the progress.</param>
        public void SetTheReader(BL_DataDescription dataDescription, int readerBufferSize, BL_IProgressInfo ownerModule)
        {
            // These assignments make the later read methods depend on this call; calling a Read
            // method before it finds no description and no type readers.
            this.dataDescription    = dataDescription;
            this.readerBufferSize   = readerBufferSize;
            this.ownerModule        = ownerModule;

            // A sub-block spans from its first to its last point, or from the start of its first
            // cell to the end of its last, not the whole grid.
            double[] mins = dataDescription.Mins, maxs = dataDescription.Maxs;
            // Without MinIndeces the whole extent is loaded and the description's own Mins and
            // Maxs arrays are used as the bounds.
            if (dataDescription.MinIndeces != null)
            {
                // A cell flag of 1 makes the divisor count cells rather than gaps between points,
                // and moves the upper bound to the far side of the last cell.
                int cell = dataDescription.PointOrCells == BinaryLoaderGlobalConstants.PointsOrCells.cell ? 1 : 0;
                mins = new double[dataDescription.DataDim];
                maxs = new double[dataDescription.DataDim];
                for (int i = 0; i < mins.Length; i++)
                {
                    // Example: for points with Mins 0, Maxs 10 and DataSizes 11 the step is 10 /
                    // (11 - 1) = 1. For cells with DataSizes 10 over the same range the step is 10
                    // / (10 - 1 + 1) = 1 as well.
                    double step = (dataDescription.Maxs[i] - dataDescription.Mins[i]) / (dataDescription.DataSizes[i] - 1 + cell);
                    mins[i] = dataDescription.Mins[i] + dataDescription.MinIndeces[i] * step;
                    // Example with step 1, MinIndeces 2 and MaxIndeces 5: points give bounds 2 to
                    // 5, while cells give 2 to 0 + (5 + 1) * 1 = 6, the end of cell 5.
                    maxs[i] = dataDescription.Mins[i] + (dataDescription.MaxIndeces[i] + cell) * step;
                }
            }

            // Both branches pass RegGridND a count of cells per axis. For cell data that count is
            // ExtractionSizes itself; for point data it is one less.
            if(dataDescription.PointOrCells == BinaryLoaderGlobalConstants.PointsOrCells.cell)
            {
                // The cell attribute arrays are sized by ExtractionSizes, the same counts given to
                // the grid here.
                this.outputGrid = new RegGridND(mins, maxs, dataDescription.ExtractionSizes);
                this.AddCellAttributes(dataDescription);
            }
            else
            {
                // Example: 5 points along an axis give 4 cells. The point attribute arrays are
                // still sized by the point counts in ExtractionSizes.
                int[] nbOfCells = new int[dataDescription.ExtractionSizes.Length];
                for (int i = 0; i < nbOfCells.Length; i++)
                    nbOfCells[i] = dataDescription.ExtractionSizes[i] - 1;     // Number of cells = number of points - 1

                this.outputGrid = new RegGridND(mins, maxs, nbOfCells);
                this.AddPointAttributes(dataDescription);
            }
            // Must come after the attribute arrays are added, because each type reader is built
            // around the array fetched from the grid by attribute name.
            this.CreateTypeReaders(dataDescription);
        }

        /// <summary>
        /// Kernel function, that does the actual reading of the file when extracting whole 2D data.
        /// </summary>
        public void ReadWhole2DdataFromFile()
        {
            // The whole-data methods loop over the full DataSizes, so every sample in the file
            // after the header is read.
            int i, dimX, dimY, x, y;
            int[] indeces = new int[2];
            dimX = dataDescription.DataSizes[0];
            dimY = dataDescription.DataSizes[1];

            // Set the reader.
            try
            {
                // FileShare.Read lets other readers open the file at the same time; the buffer
                // size comes from BinaryLoaderGlobalConstants.
                fs = new FileStream(dataDescription.DataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BinaryLoaderGlobalConstants.readerBufferSize);
                streamReader = new BinaryReader(fs);

                // The same indeces array object is handed to every reader, so the loop below only
                // changes its entries and each handler sees the current position without being
                // passed it.
                for(i = 0; i < dataDescription.AttributesNames.Length; i++)
                {
                    this.typeReaders[i].SetTheStreamReader(streamReader);
                    this.typeReaders[i].IndecesToWriteTo = indeces;
                }
                // Go to the beginning of the data in the file.
                fs.Seek(dataDescription.HeaderSize, SeekOrigin.Begin);

                // Read the file.
                for (y = 0; y < dimY; y++)
                {
                    // Reports the share of rows already done, before the row is read. With dimY 4
                    // the values are 0, 0.25, 0.5 and 0.75.
                    this.ownerModule.SetProgressInfo((float)y / (float)dimY, 0, 1);
                    // Indices are written in grid order, x first, so the x loop innermost matches
                    // a file in which x varies fastest.
                    indeces[1] = y;
                    for (x = 0; x < dimX; x++)
                    {
                        indeces[0] = x;
                        // Reads every attribute of sample (x, y) from the current stream position.
                        // In the whole 2D case that sample starts at HeaderSize + (x + y *
                        // DataSizes[0]) * SampleSizeInBytes.
                        ReadAttributes();
                    }
                }
                // Close.
                streamReader.Close();
                // Closing happens only on this path; an exception jumps straight to the catch
                // below.
                fs.Close();
            }
            catch (Exception ex)
            {
                // Any I/O or parse error reaches the caller as an FennoniaException, with the cause as
                // inner exception.
                throw new FennoniaException(this, "An error occured during reading the file.", ex);
            }
        }

        /// <summary>
        /// Kernel function, that does the actual reading of the file when extracting whole 3D data.
        /// </summary>
        public void ReadWhole3DdataFromFile()
        {
            // Same scheme as the 2D method with a z loop outside. The sample (x, y, z) starts at
            // HeaderSize + (x + y * DX + z * DX * DY) * SampleSizeInBytes.
            int i, dimX, dimY, dimZ, x, y, z, step;
            int[] indeces = new int[3];
            dimX = dataDescription.DataSizes[0];
            dimY = dataDescription.DataSizes[1];
            dimZ = dataDescription.DataSizes[2];
            step = dataDescription.SampleSizeInBytes;

            // Set the reader.
            try
            {
                // Each call opens its own stream, so this method can run again on the same reader
                // after an earlier call finished.
                fs = new FileStream(dataDescription.DataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BinaryLoaderGlobalConstants.readerBufferSize);
                streamReader = new BinaryReader(fs);

                // Rebinding here makes the readers use this call's stream and this call's index
                // array.
                for (i = 0; i < dataDescription.AttributesNames.Length; i++)
                {
                    this.typeReaders[i].SetTheStreamReader(streamReader);
                    this.typeReaders[i].IndecesToWriteTo = indeces;
                }
                // Go to the beginning of the data in the file.
                fs.Seek(dataDescription.HeaderSize, SeekOrigin.Begin);

                // Read the file.
                for (z = 0; z < dimZ; z++)
                {
                    // Progress advances once per z slice, from 0 up to (dimZ - 1) / dimZ.
                    this.ownerModule.SetProgressInfo((float)z / (float)dimZ, 0, 1);
                    indeces[2] = z;
                    for (y = 0; y < dimY; y++)
                    {
                        indeces[1] = y;
                        for (x = 0; x < dimX; x++)
                        {
                            indeces[0] = x;
                            // No seeks inside the loops: the whole volume is contiguous, so
                            // reading sample after sample follows the file order.
                            ReadAttributes();
                        }
                    }
                }
                // Close.
                streamReader.Close();
                // Both stream and reader are closed; the type readers keep references to a closed
                // reader until the next read rebinds them.
                fs.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including opening a missing file or reading past its end, reaches
                // the caller as a FennoniaException with the cause as inner exception.
                throw new FennoniaException(this, "An error occured during reading the file.", ex);
            }
        }

        /// <summary>
        /// Kernel function, that does the actual reading of the file when extracting whole 4D data.
        /// </summary>
        public void ReadWhole4DdataFromFile()
        {
            // Four nested loops with t outermost and x innermost, matching a file in which t
            // varies slowest.
            int i, dimX, dimY, dimZ, dimT, x, y, z, t;
            int[] indeces = new int[4];
            dimX = dataDescription.DataSizes[0];
            dimY = dataDescription.DataSizes[1];
            dimZ = dataDescription.DataSizes[2];
            dimT = dataDescription.DataSizes[3];

            // Set the reader.
            try
            {
                // Read-only access with FileShare.Read, as in the other read methods.
                fs = new FileStream(dataDescription.DataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BinaryLoaderGlobalConstants.readerBufferSize);
                streamReader = new BinaryReader(fs);

                for (i = 0; i < dataDescription.AttributesNames.Length; i++)
                {
                    this.typeReaders[i].SetTheStreamReader(streamReader);
                    this.typeReaders[i].IndecesToWriteTo = indeces;
                }
                // Go to the beginning of the data in the file.
                fs.Seek(dataDescription.HeaderSize, SeekOrigin.Begin);

                // Read the file.
                for (t = 0; t < dimT; t++)
                {
                    // Progress is reported per time step, from 0 up to (dimT - 1) / dimT.
                    this.ownerModule.SetProgressInfo((float)t / (float)dimT, 0, 1);
                    indeces[3] = t;
                    for (z = 0; z < dimZ; z++)
                    {
                        indeces[2] = z;
                        for (y = 0; y < dimY; y++)
                        {
                            indeces[1] = y;
                            for (x = 0; x < dimX; x++)
                            {
                                indeces[0] = x;
                                // One call per 4D sample; the file is consumed strictly in order
                                // after the header seek.
                                ReadAttributes();
                            }
                        }
                    }
                }
                // Close.
                streamReader.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                // Same wrapping as the other read methods, so callers handle one exception type.
                throw new FennoniaException(this, "An error occured during reading the file.", ex);
            }
        }

        /// <summary>
        /// Reading partial 2D data.
        /// </summary>
        public void ReadPartial2DdataFromFile()
        {
            // The index array is 2 long and holds positions inside the extracted box, starting at
            // 0, not positions in the file's grid.
            int i, dimX, dimY, x, y;
            int[] indeces = new int[2]; // Loop over 2 dimensions!
            // Ranges are inclusive: MinIndeces 2 and MaxIndeces 5 give dimX = 4.
            dimX = dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1;
            dimY = dataDescription.MaxIndeces[1] - dataDescription.MinIndeces[1] + 1;

            // Where to skip.
            long skip = (dataDescription.MinIndeces[0] + dataDescription.MinIndeces[1] * dataDescription.DataSizes[0]) * dataDescription.SampleSizeInBytes;
            // skip is the absolute byte position of the box's first sample. Example: DataSizes[0]
            // 10, sample size 4, MinIndeces (2, 1) give (2 + 1 * 10) * 4 = 48 bytes after the
            // header.
            skip += dataDescription.HeaderSize;

            // Slanting skip.
            long skipOneX = dataDescription.DataSizes[0] * dataDescription.SampleSizeInBytes - (dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1) * dataDescription.SampleSizeInBytes;

            // Set the reader.
            try
            {
                // The stream is opened after the offsets are computed, so they are fixed for the
                // whole read.
                fs = new FileStream(dataDescription.DataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BinaryLoaderGlobalConstants.readerBufferSize);
                streamReader = new BinaryReader(fs);

                // Readers get the same shared index array as in the whole reads, now counting from
                // the box corner.
                for (i = 0; i < dataDescription.AttributesNames.Length; i++)
                {
                    this.typeReaders[i].SetTheStreamReader(streamReader);
                    this.typeReaders[i].IndecesToWriteTo = indeces;
                }
                // Go to the beginning of the partial data in the file.
                fs.Seek(skip, SeekOrigin.Begin);

                // Read the file.
                for (y = 0; y < dimY; y++)
                {
                    // Progress is per row of the box, not per row of the file.
                    this.ownerModule.SetProgressInfo((float)y / (float)dimY, 0, 1);
                    indeces[1] = y;
                    for (x = 0; x < dimX; x++)
                    {
                        indeces[0] = x;
                        ReadAttributes();
                    }
                    // skipOneX is the gap from the end of one box row to the start of the next.
                    // With DataSizes[0] 10, dimX 4 and sample size 4 it is 40 - 16 = 24 bytes.
                    // After the last row no seek is done, which leaves the stream where the 3D
                    // slab jump expects it.
                    if (y != (dimY - 1))
                        fs.Seek(skipOneX, SeekOrigin.Current);  // Skip the excess to extract partial table
                }
                // Close.
                streamReader.Close();
                // The streams are closed only when the loops complete.
                fs.Close();
            }
            catch (Exception ex)
            {
                // Wraps any failure as a FennoniaException with the cause kept.
                throw new FennoniaException(this, "An error occured during reading the file.", ex);
            }
        }

        /// <summary>
        /// Reading partial 3D data.
        /// </summary>
        public void ReadPartial3DdataFromFile()
        {
            // Extends the 2D partial read with a jump between z slices.
            int i, dimX, dimY, dimZ, x, y, z;
            int[] indeces = new int[3]; // Loop over 3 dimensions!
            // Each extent is MaxIndeces - MinIndeces + 1 along its axis.
            dimX = dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1;
            dimY = dataDescription.MaxIndeces[1] - dataDescription.MinIndeces[1] + 1;
            dimZ = dataDescription.MaxIndeces[2] - dataDescription.MinIndeces[2] + 1;

            // Where to skip.
            long skip = (dataDescription.MinIndeces[0] + (long)dataDescription.MinIndeces[1] * dataDescription.DataSizes[0] + (long)dataDescription.MinIndeces[2] * dataDescription.DataSizes[0] * dataDescription.DataSizes[1]) * dataDescription.SampleSizeInBytes;
            // The casts to long make the products for the y and z terms computed in 64 bits before
            // the header size is added.
            skip += dataDescription.HeaderSize;

            // Slanting skips.
            long skipOneX = dataDescription.DataSizes[0] * dataDescription.SampleSizeInBytes - (dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1) * dataDescription.SampleSizeInBytes;
            // Gap from the end of the last box row in one slice to the box corner in the next
            // slice. It subtracts only dimY - 1 rows because the last row got no skipOneX.
            // Example: DX 10, DY 8, sample 4, minX 2, dimX 4, minY 1, dimY 3 give 320 - 80 - 16 =
            // 224. After row y = 3 the position is 144 into the slice, and 144 + 224 = 368 = 320 +
            // 48, the corner of the next slice.
            long skipOneY = dataDescription.DataSizes[0] * dataDescription.DataSizes[1] * dataDescription.SampleSizeInBytes - (dataDescription.MaxIndeces[1] - dataDescription.MinIndeces[1]) * dataDescription.DataSizes[0] * dataDescription.SampleSizeInBytes
                            - (dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1) * dataDescription.SampleSizeInBytes;

            // Set the reader.
            try
            {
                // Opened only after all three offsets are known.
                fs = new FileStream(dataDescription.DataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BinaryLoaderGlobalConstants.readerBufferSize);
                streamReader = new BinaryReader(fs);

                for (i = 0; i < dataDescription.AttributesNames.Length; i++)
                {
                    this.typeReaders[i].SetTheStreamReader(streamReader);
                    this.typeReaders[i].IndecesToWriteTo = indeces;
                }
                // Go to the beginning of the partial data in the file.
                fs.Seek(skip, SeekOrigin.Begin);

                // Read the file.
                for (z = 0; z < dimZ; z++)
                {
                    // Progress advances once per z slice of the box.
                    this.ownerModule.SetProgressInfo((float)z / (float)dimZ, 0, 1);
                    indeces[2] = z;
                    for (y = 0; y < dimY; y++)
                    {
                        indeces[1] = y;
                        for (x = 0; x < dimX; x++)
                        {
                            indeces[0] = x;
                            ReadAttributes();
                        }
                        // Row skip inside a slice, skipped after the slice's last row so that
                        // skipOneY starts from the right place.
                        if (y != (dimY - 1))
                            fs.Seek(skipOneX, SeekOrigin.Current);  // Skip the excess to extract partial table
                    }
                    // Jump to the next slice's box corner; none after the last slice since the
                    // read ends there.
                    if (z != (dimZ - 1))
                        fs.Seek(skipOneY, SeekOrigin.Current);  // Skip the excess to extract partial table
                }
                // Close.
                streamReader.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                throw new FennoniaException(this, "An error occured during reading the file.", ex);
            }
        }

        /// <summary>
        /// Reading partial 4D data.
        /// </summary>
        public void ReadPartial4DdataFromFile()
        {
            // Adds a time loop. Each time step is reached by an absolute seek rather than by a
            // relative gap.
            int i, dimX, dimY, dimZ, dimT, x, y, z, t;
            int[] indeces = new int[4]; // Loop over 4 dimensions!
            // The four extents are inclusive index ranges, as in the other partial reads.
            dimX = dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1;
            dimY = dataDescription.MaxIndeces[1] - dataDescription.MinIndeces[1] + 1;
            dimZ = dataDescription.MaxIndeces[2] - dataDescription.MinIndeces[2] + 1;
            dimT = dataDescription.MaxIndeces[3] - dataDescription.MinIndeces[3] + 1;

            // Where to skip.
            long skip = (dataDescription.MinIndeces[0] + (long)dataDescription.MinIndeces[1] * dataDescription.DataSizes[0] + (long)dataDescription.MinIndeces[2] * dataDescription.DataSizes[1] * dataDescription.DataSizes[0]
                        + (long)dataDescription.MinIndeces[3] * dataDescription.DataSizes[2] * dataDescription.DataSizes[1] * dataDescription.DataSizes[0]) * dataDescription.SampleSizeInBytes;
            // skip is the absolute position of sample (minX, minY, minZ, minT) and also anchors
            // the per-step jumps below.
            skip += dataDescription.HeaderSize;

            // Slanting skips.
            long skipOneX = dataDescription.DataSizes[0] * dataDescription.SampleSizeInBytes - (dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1) * dataDescription.SampleSizeInBytes;
            // Same gaps as in the 3D partial read, used within each time step.
            long skipOneY = dataDescription.DataSizes[0] * dataDescription.DataSizes[1] * dataDescription.SampleSizeInBytes - (dataDescription.MaxIndeces[1] - dataDescription.MinIndeces[1]) * dataDescription.DataSizes[0] * dataDescription.SampleSizeInBytes
                            - (dataDescription.MaxIndeces[0] - dataDescription.MinIndeces[0] + 1) * dataDescription.SampleSizeInBytes;
            // Byte size of one full 3D volume. With DataSizes 10, 8 and 6 and sample size 4 it is
            // 1920.
            long skipOneZ = (long)dataDescription.DataSizes[0] * dataDescription.DataSizes[1] * dataDescription.DataSizes[2] * dataDescription.SampleSizeInBytes;

            // Set the reader.
            try
            {
                // The header offset is already in skip, so one Seek reaches the first box sample.
                fs = new FileStream(dataDescription.DataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BinaryLoaderGlobalConstants.readerBufferSize);
                streamReader = new BinaryReader(fs);

                for (i = 0; i < dataDescription.AttributesNames.Length; i++)
                {
                    this.typeReaders[i].SetTheStreamReader(streamReader);
                    this.typeReaders[i].IndecesToWriteTo = indeces;
                }
                // Go to the beginning of the partial data in the file.
                fs.Seek(skip, SeekOrigin.Begin);

                // Read the file.
                for (t = 0; t < dimT; t++)
                {
                    // Progress is reported per time step of the box.
                    this.ownerModule.SetProgressInfo((float)t / (float)dimT, 0, 1);
                    indeces[3] = t;
                    for (z = 0; z < dimZ; z++)
                    {
                        indeces[2] = z;
                        for (y = 0; y < dimY; y++)
                        {
                            indeces[1] = y;
                            for (x = 0; x < dimX; x++)
                            {
                                indeces[0] = x;
                                ReadAttributes();
                            }
                            // Row gap inside a slice; omitted after the last row because skipOneY
                            // covers it.
                            if (y != (dimY - 1))
                                fs.Seek(skipOneX, SeekOrigin.Current);  // Skip the excess to extract partial table
                        }
                        // Slice gap inside one time step; omitted after the last slice because the
                        // absolute seek below replaces it.
                        if (z != (dimZ - 1))
                            fs.Seek(skipOneY, SeekOrigin.Current);  // Skip the excess to extract partial table
                    }
                    // Returns to the box corner in time step t + 1: skip plus (t + 1) whole
                    // volumes from the file start. With volume 1920, after t = 0 this seeks to
                    // skip + 1920, wherever the previous step ended.
                    if (t != (dimT - 1))
                        fs.Seek((skipOneZ * (t + 1)) + skip, SeekOrigin.Begin); // Jump back on next 3D data
                }
                // Close.
                streamReader.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                // All read failures leave as a FennoniaException with the original exception
                // inside.
                throw new FennoniaException(this, "An error occured during reading the file.", ex);
            }
        }

        /// <summary>
        /// Add cell attributes.
        /// </summary>
        /// <param name="dataDescription">Data description.</param>
        private void AddCellAttributes(BL_DataDescription dataDescription)
        {
            // Adds one cell array per attribute, in attribute order, each sized by
            // ExtractionSizes.
            for (int i = 0; i < dataDescription.AttributesNames.Length; i++)
            {
                // Add scalars.
                if (dataDescription.AttributesDimensions[i] == 1)
                {
                    // Float or int? 64-bit integers do not fit in Integer and are read as Scalars.
                    if (dataDescription.AttributeDataTypeNames[i].Contains("int") && !dataDescription.AttributeDataTypeNames[i].Contains("64"))
                        this.OutputGrid.AddCellAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Integer), dataDescription.ExtractionSizes));

                    else
                        this.OutputGrid.AddCellAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Scalar), dataDescription.ExtractionSizes));
                }
                // Add vectors.
                else
                {
                    // Dimension 2 and 3 get fixed-size vector types; every other dimension other
                    // than 1, including 4 and above, gets VectorND.
                    if (dataDescription.AttributesDimensions[i] == 2)
                        this.OutputGrid.AddCellAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Vector2D), dataDescription.ExtractionSizes));

                    else
                        if (dataDescription.AttributesDimensions[i] == 3)
                            this.OutputGrid.AddCellAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Vector3D), dataDescription.ExtractionSizes));

                        else
                            this.OutputGrid.AddCellAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(VectorND), dataDescription.ExtractionSizes));
                }


            }
        }

        /// <summary>
        /// Add point attributes.
        /// </summary>
        /// <param name="dataDescription">Data description.</param>
        private void AddPointAttributes(BL_DataDescription dataDescription)
        {
            // Same type choice as for cells, but the arrays are added as point attributes;
            // ExtractionSizes here counts points per axis.
            for (int i = 0; i < dataDescription.AttributesNames.Length; i++)
            {
                // Add scalars.
                if (dataDescription.AttributesDimensions[i] == 1)
                {
                    // Float or int? 64-bit integers do not fit in Integer and are read as Scalars.
                    if (dataDescription.AttributeDataTypeNames[i].Contains("int") && !dataDescription.AttributeDataTypeNames[i].Contains("64"))
                        this.OutputGrid.AddPointAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Integer), dataDescription.ExtractionSizes));

                    else
                        this.OutputGrid.AddPointAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Scalar), dataDescription.ExtractionSizes));
               }
                // Add vectors.
                else
                {
                    // A type name such as "uint16" with dimension 1 gives Integer, "int64" or
                    // "float32" give Scalar, and dimension 2, 3 or more give Vector2D, Vector3D or
                    // VectorND.
                    if (dataDescription.AttributesDimensions[i] == 2)
                        this.OutputGrid.AddPointAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Vector2D), dataDescription.ExtractionSizes));

                    else
                        if (dataDescription.AttributesDimensions[i] == 3)
                            this.OutputGrid.AddPointAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(Vector3D), dataDescription.ExtractionSizes));

                        else
                            this.OutputGrid.AddPointAttrs(dataDescription.AttributesNames[i], new FennoniaArray(typeof(VectorND), dataDescription.ExtractionSizes));
                }

 
            }
        }

        /// <summary>
        /// Creates Type Readers.
        /// </summary>
        /// <param name="dataDescription">Data description.</param>
        private void CreateTypeReaders(BL_DataDescription dataDescription)
        {
            // One reader per attribute name, indexed like the description's attribute arrays.
            this.typeReaders = new BL_TypeReader[dataDescription.AttributesNames.Length];
            for (int i = 0; i < dataDescription.AttributesNames.Length; i++)
            {
                // Fetches the array just added by SetTheReader, so the reader writes directly into
                // the output grid.
                if (dataDescription.PointOrCells == BinaryLoaderGlobalConstants.PointsOrCells.cell)
                    typeReaders[i] = new BL_TypeReader(dataDescription.AttributesNames[i], dataDescription.AttributeDataTypeNames[i], dataDescription.AttributesDimensions[i],  this.OutputGrid.GetCellAttrs(dataDescription.AttributesNames[i]), dataDescription.InvertEndian[i]);
                
                else
                    typeReaders[i] = new BL_TypeReader(dataDescription.AttributesNames[i], dataDescription.AttributeDataTypeNames[i], dataDescription.AttributesDimensions[i], this.OutputGrid.GetPointAttrs(dataDescription.AttributesNames[i]), dataDescription.InvertEndian[i]);

                // Subscribing inside this loop makes ReadAttributes call handlers in attribute
                // order, which sets the byte order expected in each sample.
                this.AddTypeReadHandler(typeReaders[i]);
            }

        }

        /// <summary>
        /// Add functions to delegate.
        /// </summary>
        private void AddTypeReadHandler(BL_TypeReader reader)
        {
            // The type name must equal one of these ten exact names. Any other name subscribes
            // nothing for this reader, so ReadAttributes then reads nothing for that attribute.
            if (reader.AttrType.CompareTo("uint8") == 0)   // Add UINT8
                this.SetUint8Reader(reader);
            
            else
            if (reader.AttrType.CompareTo("int8") == 0)  // Add INT8
                this.SetInt8Reader(reader);
            
            else
            if (reader.AttrType.CompareTo("uint16") == 0)  // Add UINT16
            {
                // 8-bit types above have no Inv variant, since one byte has no order to swap; from
                // 16 bits on, the InvertEndian flag selects between two sets of handlers.
                if (reader.InvertEndian == true)
                    this.SetUint16ReaderInv(reader);

                else
                    this.SetUint16Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("int16") == 0)  // Add INT16
            {
                if (reader.InvertEndian == true)
                    this.SetInt16ReaderInv(reader);

                else
                    this.SetInt16Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("uint32") == 0)  // Add UINT32
            {
                if (reader.InvertEndian == true)
                    this.SetUint32ReaderInv(reader);

                else
                    this.SetUint32Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("int32") == 0)  // Add INT32
            {
                if (reader.InvertEndian == true)
                    this.SetInt32ReaderInv(reader);

                else
                    this.SetInt32Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("uint64") == 0)  // Add UINT64
            {
                if (reader.InvertEndian == true)
                    this.SetUint64ReaderInv(reader);

                else
                    this.SetUint64Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("int64") == 0)  // Add INT64
            {
                if (reader.InvertEndian == true)
                    this.SetInt64ReaderInv(reader);

                else
                    this.SetInt64Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("float32") == 0)  // Add FLOAT32
            {
                if (reader.InvertEndian == true)
                    this.SetFloat32ReaderInv(reader);

                else
                    this.SetFloat32Reader(reader);
            }
            else
            if (reader.AttrType.CompareTo("float64") == 0)  // Add FLOAT64
            {
                if (reader.InvertEndian == true)
                    this.SetFloat64ReaderInv(reader);

                else
                    this.SetFloat64Reader(reader);
            }
            

        }

        /// <summary>
        /// Sets the UNIT8 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint8Reader(BL_TypeReader reader)
        {
            // Dimension 1 gets the scalar handler, 2 and 3 the fixed vector handlers, and any
            // other value the N-component handler, matching the array types chosen in
            // AddCellAttributes and AddPointAttributes.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt8scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt8vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt8vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt8vecN);
        }

        /// <summary>
        /// Sets the INT8 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt8Reader(BL_TypeReader reader)
        {
            // Signed 8-bit counterpart of the method above, with the same dimension choice.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt8scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt8vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt8vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.readInt8vecN);
        }

        /// <summary>
        /// Sets the UNIT16 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint16Reader(BL_TypeReader reader)
        {
            // Used when InvertEndian is false; the dimension picks one of four handlers.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16vecN);
        }

        /// <summary>
        /// Sets the UNIT16 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint16ReaderInv(BL_TypeReader reader)
        {
            // Chosen by AddTypeReadHandler when the reader's InvertEndian flag is set; otherwise
            // the same dimension dispatch.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt16vecNInv);
        }

        /// <summary>
        /// Sets the INT16 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt16Reader(BL_TypeReader reader)
        {
            // Signed 16-bit handlers without the Inv flag, chosen by attribute dimension.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16vecN);
        }

        /// <summary>
        /// Sets the INT16 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt16ReaderInv(BL_TypeReader reader)
        {
            // Inv variants of the signed 16-bit handlers, chosen when InvertEndian is set.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadInt16vecNInv);
        }

        /// <summary>
        /// Sets the UNIT32 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint32Reader(BL_TypeReader reader)
        {
            // Unsigned 32-bit handlers; the array these fill is Integer for dimension 1, because
            // the type name contains "int" and not "64".
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.readUInt32scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.readUInt32vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.readUInt32vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.readUInt32vecN);
        }

        /// <summary>
        /// Sets the UNIT32 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint32ReaderInv(BL_TypeReader reader)
        {
            // Inv variants for unsigned 32-bit values, chosen when InvertEndian is set.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt32scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt32vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt32vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt32vecNInv);
        }

        /// <summary>
        /// Sets the INT32 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt32Reader(BL_TypeReader reader)
        {
            // Signed 32-bit handlers, subscribed once per attribute.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32vecN);
        }

        /// <summary>
        /// Sets the INT32 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt32ReaderInv(BL_TypeReader reader)
        {
            // Inv variants for signed 32-bit values, chosen when InvertEndian is set.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadInt32vecNInv);
        }

        /// <summary>
        /// Sets the FLOAT32 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetFloat32Reader(BL_TypeReader reader)
        {
            // 32-bit float handlers; their dimension 1 target array is Scalar.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.readFloat32vecN);
        }

        /// <summary>
        /// Sets the FLOAT32 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetFloat32ReaderInv(BL_TypeReader reader)
        {
            // Inv variants for 32-bit floats, chosen when InvertEndian is set.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat32vecNInv);
        }

        /// <summary>
        /// Sets the UINT64 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint64Reader(BL_TypeReader reader)
        {
            // Unsigned 64-bit handlers; with dimension 1 they fill a Scalar array, since names
            // containing "64" are not given Integer.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.readUInt64scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.readUInt64vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.readUInt64vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.readUInt64vecN);
        }

        /// <summary>
        /// Sets the UINT64 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetUint64ReaderInv(BL_TypeReader reader)
        {
            // Inv variants for unsigned 64-bit values, chosen when InvertEndian is set.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt64scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt64vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt64vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadUInt64vecNInv);
        }

        /// <summary>
        /// Sets the INT64 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt64Reader(BL_TypeReader reader)
        {
            // Signed 64-bit handlers, whose dimension 1 target is also a Scalar array.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.readInt64scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.readInt64vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.readInt64vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.readInt64vecN);
        }

        /// <summary>
        /// Sets the INT64 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetInt64ReaderInv(BL_TypeReader reader)
        {
            // Inv variants for signed 64-bit values, chosen when InvertEndian is set.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt64scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt64vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadInt64vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadInt64vecNInv);
        }

        /// <summary>
        /// Sets the FLOAT64 reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetFloat64Reader(BL_TypeReader reader)
        {
            // 64-bit float handlers, chosen by attribute dimension.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64scal); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64vec2); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64vec3); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64vecN);
        }

        /// <summary>
        /// Sets the FLOAT64 inverse wise reader.
        /// </summary>
        /// <param name="reader">Pointer to a type reader.</param>
        private void SetFloat64ReaderInv(BL_TypeReader reader)
        {
            // Inv variants for 64-bit floats, the last type AddTypeReadHandler tests.
            if (reader.AttrTypeDimension == 1)  // Scalar
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64scalInv); else

            if (reader.AttrTypeDimension == 2)  // Vec2
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64vec2Inv); else

            if (reader.AttrTypeDimension == 3)  // Vec3
                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64vec3Inv); else

                this.ReadAttributes += new TypeReadHandler(reader.ReadFloat64vecNInv);
        }


    }
}
