using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents vertex neighbors (see NeighborND module).
    /// </summary>
    public struct VertexNeighbor : INeighbor
    {
        /// <summary>
        /// Storage while the list is closed; neighborsList is used while the list is still open.
        /// </summary>
        private int [] neighbors;
        private List<int> neighborsList;
        private bool closed;

        /// <summary>
        /// Standard int [] indexer.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int this[int index]
        {
            get
            {
                if (closed)
                {
                    // While open, both indexers read the list, which is null until the first Add.
                    return neighbors[index];
                }
                else
                {
                    return neighborsList[index];
                }
            }
            set
            {
                if (closed)
                {
                    neighbors[index] = value;
                }
                else
                {
                    neighborsList[index] = value;
                }
            }
        }

        /// <summary>
        /// int [] array of indexes.
        /// </summary>
        public int[] Neighbors
        {
            get
            {
                if (closed)
                {
                    // Returns the stored array itself, so changes through it change this instance.
                    return neighbors;
                }
                else if (neighborsList != null)
                {
                    // An open list yields a copy, so writes to the returned array do not reach
                    // this instance.
                    return neighborsList.ToArray();
                }
                else
                {
                    return new int [0];
                }
            }
        }

        /// <summary>
        /// Indicates whether the list is closed and can no longer be used to Add neighbors.
        /// </summary>
        public bool IsClosed
        {
            get { return closed; }
        }

        /// <summary>
        /// Closes the list and the Add is not allowed anymore.
        /// </summary>
        public void Close()
        {
            if (closed)
            {
                return;
            }
            else if (neighborsList != null)
            {
                // Moves the list into the fixed array; after this Add throws.
                neighbors = neighborsList.ToArray();
                neighborsList.Clear();
                neighborsList = null;
            }
            else
            {
                // Closing an empty list gives an empty array, so Count and Neighbors never meet a
                // null array afterwards.
                neighbors = new int[0];
            }

            closed = true;
        }

        /// <summary>
        /// Adds neighbor in to the array of indices.
        /// </summary>
        /// <param name="neighbor"></param>
        public void Add(int neighbor)
        {
            if (closed)
            {
                throw new FennoniaException (typeof(VertexNeighbor), 
                    "The VertexNeighbor list is closed. The Add operation is not allowed.");
            }

            // A default struct has no list, so it is created lazily on the first Add.
            if (neighborsList == null)
            {
                neighborsList = new List<int>();
            }

            neighborsList.Add(neighbor);
        }

        /// <summary>
        /// Returns the number of neighbor vertices. 
        /// </summary>
        public int Count
        {
            get
            {
                if (closed)
                {
                    return neighbors.Length;
                }
                else if (neighborsList != null)
                {
                    return neighborsList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// Initializes VertexNeighbor structure.
        /// </summary>
        /// <param name="neighbors">Vertex neighbors.</param>
        public VertexNeighbor(int[] neighbors)
        {
            // The array is stored as given, without a copy, and the instance starts closed.
            this.neighbors = neighbors;
            // The list is cosed for all values all the time.
            closed = true;
            neighborsList = null;
        }

        /// <summary>
        /// Reads instance from XML.
        /// </summary>
        /// <param name="xmlTextReader"></param>
        public void ReadData(XmlTextReader xmlTextReader)
        {
            NumberFormatInfo numberFormat = new CultureInfo("en-US", false).NumberFormat;
            // Expects space separated integers; an empty string yields no neighbors and repeated
            // spaces are skipped.
            string dataString = xmlTextReader.ReadString().Trim();

            String[] values = dataString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            neighbors = new int[values.Length];
            // Set before the loop so that Neighbors returns the new array and the writes below
            // land in it.
            closed = true;

            for (int i = 0; i < values.Length; i++)
            {
                Neighbors[i] = Int32.Parse(values[i], numberFormat);
            }
        }

        /// <summary>
        /// Stores instance into XML.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            // Writing closes the list, so an instance saved to XML no longer accepts Add.
            Close();

            NumberFormatInfo numberFormat = new CultureInfo("en-US", false).NumberFormat;
            String dataString = "";

            for (int i = 0; i < neighbors.Length; i++)
            {
                // Each value is followed by a space, so the text ends in a trailing space that
                // ReadData removes with Trim.
                dataString += neighbors[i] + " ";
            }

            xmlTextWriter.WriteString(dataString);
        }

        #region IDataObject methods

        /// <summary>
        /// See FENNONIA Documentation.
        /// </summary>
        /// <returns></returns>
        public IDataObject DeepCopy()
        {
            VertexNeighbor neighbors = new VertexNeighbor();

            neighbors.closed = this.closed;
            if (this.closed)
            {
                // The elements are copied, so the copy shares no storage with this instance.
                neighbors.neighbors = new int[this.neighbors.Length];
                for (int i = 0; i < this.neighbors.Length; i++) neighbors.neighbors[i] = this.neighbors[i];
            }
            else
            {
                neighbors.neighborsList = new List<int>();
                if (this.neighborsList != null)
                    for (int i = 0; i < this.neighborsList.Count; i++)
                        neighbors.neighborsList.Add(this.neighborsList[i]);
            }

            return neighbors;
        }

        /// <summary>
        /// Returns a formatted string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string t = "";
            int[] neis = this.Neighbors;
            foreach (int nei in neis)
            {
                t += nei.ToString() + "; ";
            }
            // Drops the final "; " separator; an empty list gives "VertexNeighbors: []".
            return "VertexNeighbors: [" + (t.Length >= 2 ? t.Substring(0, t.Length - 2) : t) + "]";
        }

        #endregion IDataObject methods

        #region Methods to be implemented according to version 1.0 of FENNONIA framework

        /// <summary>
        /// States if the instance has valid data. In this case the method always returns true.
        /// </summary>
        /// <returns></returns>
        public bool CheckConsistence()
        {
            return true;
        }

        /// <summary>
        /// Returns a string containing the library name for each type of DataObject. The plug-in
        /// loader must provide a catalogue with a library name assigned to each type and provide it
        /// by implementing <see href="Jaldefen.Fennonia.Core.IPluginLoader">IPluginLoader</see>.
        /// </summary>
        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion
    }
}
