/*
 * Stores a fixed-shape multidimensional array whose slots all hold elements of one IDataObject
 * type, and lets that array take part in deep copying and XML reading and writing. Writes through
 * the indexer check the element type, ask the element-set event whether to store, and update the
 * modification time. DeepCopy builds a new instance of the runtime class by reflection and then
 * deep-copies the elements. WriteData emits an mvearray element with nested list and i elements,
 * and ReadData reads that layout back. The mvearray header must come before any list or i element,
 * because it fixes the element type, the lengths and the storage.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// Static multidimensional homogenous data array.
	/// </summary>
    [DataObject("Static multidimensional homogenous data array.")]
	public class FennoniaArray: DataObject, IEnumerable
	{

        #region VARIABLES ...............................................................

        /// <summary>
        /// Storage array;
        /// </summary>
        protected Array array;

        /// <summary>
        /// Element type that every slot must be assignable to; it is set by the typed constructor
        /// or by DecodeHeader, and it stays null until then for an instance made with the
        /// parameterless constructor.
        /// </summary>
        private Type type;

        /// <summary>
        /// Private copy of the dimension lengths; Rank is its length, so Rank and Lengths also need
        /// a constructor or ReadData to have set it.
        /// </summary>
        private int[] lengths;

        #endregion ......................................................................

        /// <summary>
        /// Exposes the storage array itself rather than a copy, so writes made through it skip both
        /// the type check and the element-set event of the indexer.
        /// </summary>
        public Array Array
        {
            get { return array; }
        }
        

        #region DELEGATES ...............................................................

        /// <summary>
        /// Callback function for element assignment.
        /// </summary>
        /// <returns>False if the element should not be set.</returns>
        public delegate bool ElementSetCallBack(object sender, params int[] indices);

        /// <summary>
        /// Event on element assignment.
        /// </summary>
        public event ElementSetCallBack OnElementSetEvent;

        #endregion ......................................................................

        #region CONSTRUCTORS ............................................................

        /// <summary>
        /// Constructs the FennoniaArray with appropriate elements.
        /// </summary>
        /// <param name="type">Type of an elements.</param>
        /// <param name="lenghts">Dimension lengths.</param>
        /// <exception cref="FennoniaException">If the type argument is not
        /// a descendat of the IDataObject interface.</exception>
        public FennoniaArray(Type type, params int[] lenghts)
        {
            if (!typeof(IDataObject).IsAssignableFrom(type))
            {
                throw new FennoniaException(this, "Only IDataObject can be element of FennoniaArray.");
            }
            this.type = type;
            this.AddLibName(Globals.GetLibraryName(type));
            // The lengths are cloned so that later changes to the caller's array do not change
            // Lengths or Rank.
            this.lengths = (int[])lenghts.Clone();
            
            // Array.CreateInstance fills reference-type slots with null, so every element starts
            // empty until it is assigned; a negative length makes it throw.
            array = Array.CreateInstance(type, lenghts);

            UpdateModificationTime();
        }

        /// <summary>
        /// Leaves type, lengths and array unset, so ReadData must read an mvearray header before
        /// the indexer, Rank, DeepCopy or WriteData are used.
        /// </summary>
        public FennoniaArray()
        {
            UpdateModificationTime();
        }

        #endregion ......................................................................

        #region METHODS .................................................................

        /// <summary>
        /// Returns true when no handler is attached; with several handlers, the multicast call
        /// yields only the last handler's answer, and the handlers receive the value being stored
        /// as sender, not this array.
        /// </summary>
        protected bool InvokeElementSetEvent(object element, params int[] indices)
        {
            if (OnElementSetEvent == null)
                return true;
            return OnElementSetEvent(element, indices);
        }

        #endregion ......................................................................

        #region PROPERTIES ..............................................................

        public Type ElemType
        {
            get { return type; }
        }

        /// <summary>
        /// Takes one index per dimension, for example this[1, 2] on a rank-2 array; Array.GetValue
        /// throws on a wrong index count or an out-of-range index.
        /// </summary>
        public IDataObject this[params int[] indices]
        {
            get { return (IDataObject)array.GetValue(indices); }
            set 
            {
                // Null cannot be stored here, because value.GetType() is evaluated first; null
                // slots come only from creation or from isnull elements in ReadData. Subtypes of
                // the element type are accepted.
                if (!this.ElemType.IsAssignableFrom(value.GetType()))
                {
                    throw new FennoniaException(this, string.Format(
                        "Cannot assign value of type \"{0}\" because FennoniaArray contains type \"{1}\".",
                        value.GetType().FullName, this.ElemType.FullName));
                }
                // A handler that returns false vetoes the store, but the modification time is
                // updated all the same.
                if (InvokeElementSetEvent(value, indices))
                    array.SetValue(value, indices);
                UpdateModificationTime();
            }
        }
        
        /// <summary>
        /// Type of an arrays element.
        /// </summary>
        protected Type Type
        {
            get { return type; }
            // Changes only the recorded element type; the storage array and the lengths are kept
            // as they are.
            set {
                type = value;
                UpdateModificationTime();
            }
        }
        

        /// <summary>
        /// Lengths of dimensions.
        /// </summary>
        public int[] Lengths
        {
            // Returns a copy, so callers cannot reshape the array through it; WriteData relies on
            // this when it hands the copy to WriteDimension as a scratch index buffer.
            get { return (int[])lengths.Clone(); }
        }
        
        /// <summary>
        /// Number of dimensions.
        /// </summary>
        public int Rank
        {
            get { return lengths.Length; }
        }
        
        #endregion ......................................................................



        #region GET_ENUMERATOR ..........................................................
        /// <summary>
        /// Returns an IEnumerator for arrays item.
        /// </summary>
        /// <returns>Arrays item enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates every slot, nulls included, in row-major order with the last index
            // changing fastest.
            return array.GetEnumerator();
        }
        #endregion ......................................................................

        #region CLONE ...................................................................
        /// <summary>
        /// Clone back-end.
        /// </summary>
        /// <param name="target">Target storage array.</param>
        /// <param name="dim">Current dimension</param>
        /// <param name="indices">Current indices.</param>
        private void CloneDimension (Array target, int dim, int[] indices)
        {
            // dim counts the dimensions still to walk, and the slot being iterated is indices[Rank
            // - dim]: with Rank 3, dim 3 walks index 0 and dim 1 walks index 2, the innermost.
            // Every level changes the shared indices buffer in place.
            if (dim == 1)
            {
                indices [Rank - dim] = 0;
                while (indices[Rank - dim] < target.GetLength(Rank - dim))
                {
                    // A null slot stays null in the copy.
                    if (array.GetValue(indices) != null)
                        target.SetValue (((IDataObject)array.GetValue(indices)).DeepCopy(), indices);
                    indices[Rank - dim]++;
                }
            }
            else
            {
                indices[Rank - dim] = 0;
                while (indices[Rank - dim] < target.GetLength(Rank - dim))
                {
                    // Each recursive call resets the deeper index to zero before it loops, so no
                    // stale index is carried from one row to the next.
                    this.CloneDimension(target, dim - 1, indices);
                    indices[Rank - dim]++;
                }
            }
        }

        /// <summary>
        /// Creates a deep copy of the FennoniaArray.
        /// </summary>
        /// <returns>Deep copy.</returns>
        public override IDataObject DeepCopy()
        {
            // args has the form (ElemType, length0, length1, ...), for example (type, 2, 3) for a
            // 2 by 3 array.
            object[] args = new object[this.Rank + 1];
            args[0] = this.ElemType;
            for (int i = 0; i < this.Rank; i++)
            {
                args[i + 1] = lengths[i];
            }
                
            // The constructor is called reflectively with (type, lengths...), or with (type,
            // lengths[]) where the lengths are a params array. A subclass must offer one of them.
            if (this.GetType().GetConstructor(new Type[] { typeof(Type), typeof(int[]) }) != null)
                args = new object[] { this.ElemType, this.Lengths };
            // The new instance gets its own storage from its constructor, and that storage is
            // replaced just below.
            FennoniaArray result = (FennoniaArray)Activator.CreateInstance(this.GetType(), args);
            // A shallow copy first. Elements of a DataObject type (reference types) are then
            // replaced by their own deep copies; value-type elements are copied by the clone.
            result.array = (Array)this.array.Clone();
            
            // When the element type derives from DataObject, each non-null element is replaced by
            // its DeepCopy, walking all dimensions from index 0.
            if (typeof(DataObject).IsAssignableFrom(this.ElemType))
            {
                this.CloneDimension(result.array, this.Rank, new int[this.Rank]);            
            }

            return result;
        }
        #endregion ......................................................................


        #region READ_WRITE ..............................................................
        /// <summary>
        /// Reads abstract data.
        /// </summary>
        /// <param name="xmlTextReader">Reader of a file.</param>
        public override void ReadData(XmlTextReader xmlTextReader)
        {
            int[] currentIndex	= null;
            string isNull		= null;
            string indexList	= null;
            IDataObject newDataObject;

            // Reads nodes until the closing mvearray tag. Each i element fills the slot at
            // currentIndex and moves the last index on by one. Each list element with dim 1 sets
            // the leading indices and restarts the last index at zero.
            while (xmlTextReader.Read())
            {
                if(xmlTextReader.NodeType == XmlNodeType.Element)
                {
                    switch(xmlTextReader.Name)
                    {
                        case "mvearray":
                            this.DecodeHeader(xmlTextReader);
                            // All zeros is where the i elements of a rank-1 array go, since
                            // WriteDimension writes them with no list around them.
                            currentIndex = new int[this.Rank];
                            for (int i = 0; i < this.Rank; i++)
                                currentIndex[i] = 0;
                            break;
                        case "i":
                            // Only the last index is checked here; the leading indices were
                            // checked when the enclosing list was read.
                            if (currentIndex == null || currentIndex[Rank - 1] >= this.lengths[Rank - 1])
                            {
                                throw new FennoniaException(this, "Element index exceeded range in FennoniaArray.");
                            }
                            isNull = xmlTextReader.GetAttribute("isnull");
                            // An isnull value other than "true", or no isnull attribute at all,
                            // means that an element is present.
                            if (isNull == null || isNull != "true")
                            {
                                // The element type needs a public parameterless constructor, and
                                // the element reads its own content from the same reader before
                                // the slot is set.
                                newDataObject = (IDataObject)Activator.CreateInstance(ElemType);
                                newDataObject.ReadData(xmlTextReader);
                                array.SetValue(newDataObject, currentIndex);
                            }
                            // The index advances even for a null slot, so positions stay in step
                            // with the order the writer used.
                            currentIndex[Rank - 1]++;
                            break;
                        case "list":
                            if (currentIndex == null)
                            {
                                throw new FennoniaException(this, "Missing header in FennoniaArray.");
                            }
                            int dim = int.Parse(xmlTextReader.GetAttribute("dim").Trim());
                            // Lists for outer dimensions only group the dim-1 lists, since a dim-1
                            // list's index attribute already carries every leading index, for
                            // example "1, 0" in a rank-3 array.
                            if (dim != 1)
                                break;
                            indexList = xmlTextReader.GetAttribute("index");
                            int[] indices = this.ParseInt32List(indexList);
                            if (indices.Length != Rank - 1)
                            {
                                throw new FennoniaException(this, "Wrong index rank in FennoniaArray: " + indexList);
                            }
                            for (int i = 0; i < Rank - 1; i++)
                            {
                                if (indices[i] < 0 || indices[i] >= this.lengths[i])
                                {
                                    throw new FennoniaException(this, "Index " + i + " exceeded range in FennoniaArray: " + indexList);
                                }
                                currentIndex[i] = indices[i];
                            }
                            // The i elements that follow fill this row from index 0.
                            currentIndex[Rank - 1] = 0;
                            break;
                        default:
                            throw new FennoniaException(this, "Uknown element in FennoniaArray: " + xmlTextReader.Name);                            
                    }
                }
                
                // The end tag of mvearray stops the loop, while end tags of list elements are
                // passed over.
                if(xmlTextReader.NodeType == XmlNodeType.EndElement)
                    if (xmlTextReader.Name.Equals("mvearray"))
                        break;
            }

            UpdateModificationTime();
        }

        /// <summary>
        /// Splits on commas and trims each part, so "2, 3" gives {2, 3}, which matches the lists
        /// that WriteData produces.
        /// </summary>
        private int[] ParseInt32List(string intList)
        {
            string temp = intList.Trim();
            string[] intStrings = temp.Split(new char[]{','});
            int[] temp2 = new int[intStrings.Length];
            for (int i = 0; i < intStrings.Length; i++)
            {
                temp2[i] = int.Parse(intStrings[i].Trim());
            }
            return temp2;
        }

        /// <summary>
        /// Replaces the type, the lengths and the storage array from the attributes of the mvearray
        /// element, so any earlier contents are discarded. Lengths may be zero but not negative,
        /// and their count must equal the rank attribute.
        /// </summary>
        private void DecodeHeader(XmlTextReader reader)
        {
            string elemType = null;
            int rank		= -1;
            
            elemType = reader.GetAttribute("elemtype").Trim();
            // The element type is resolved by its full name among the library names this object
            // holds.
            this.type = Globals.FindType(LibNames, elemType);
            if (!typeof(IDataObject).IsAssignableFrom(type))
            {
                throw new FennoniaException(this, "Only IDataObject can be element of FennoniaArray.");
            }
            rank = int.Parse(reader.GetAttribute("rank").Trim());
            this.lengths = this.ParseInt32List(reader.GetAttribute("lengths"));
            
            if (this.Lengths.Length != rank)
            {
                throw new FennoniaException(this, "Rank of FennoniaArray do not agree with number of lengths value!");
            }

            for (int i = 0; i < this.lengths.Length; i++)
            {
                if (this.lengths[i] < 0)
                {
                    throw new FennoniaException(this, "Negative length in FennoniaArray: " + this.lengths[i]);
                }
            }
            
            this.array = System.Array.CreateInstance(this.type, this.Lengths);
        }

        /// <summary>
        /// Writes object to xml.
        /// </summary>
        /// <param name="xmlTextWriter">Output xml stream.</param>
        public override void WriteData(XmlTextWriter xmlTextWriter)
        {
            // For a 2 by 3 array this writes mvearray with rank "2" and lengths "2, 3". Inside are
            // two list elements with dim "1" and index "0" and "1", each holding three i elements.
            xmlTextWriter.WriteStartElement("mvearray");
            xmlTextWriter.WriteAttributeString("elemtype", this.ElemType.FullName);          
            xmlTextWriter.WriteAttributeString("rank", Rank.ToString(Globals.nfi));
            // Lengths[0] is read without a check, so this line needs a rank of at least one.
            string lengthList = Lengths[0].ToString(Globals.nfi);
            for(int i = 1; i < Rank; i++)
            {
                lengthList += ", " + Lengths[i].ToString(Globals.nfi);                
            }
            xmlTextWriter.WriteAttributeString("lengths", lengthList);
            
            // Lengths yields a fresh copy, which WriteDimension overwrites as its running index
            // buffer.
            this.WriteDimension(xmlTextWriter, Rank, Lengths);
            
            xmlTextWriter.WriteEndElement();
        }

        /// <summary>
        /// Walks indices[Rank - dim] in the same way as CloneDimension. Each level below the top
        /// wraps its output in a list element whose index attribute lists the indices fixed so far,
        /// outermost first: at dim 1 of a rank-3 array with indices 1 and 0 fixed, the index is "1,
        /// 0".
        /// </summary>
        private void WriteDimension(XmlTextWriter writer, int dim, int[] indices)
        {
            if (dim < Rank)
            {
                writer.WriteStartElement("list");
                writer.WriteAttributeString("dim", dim.ToString(Globals.nfi));
                string index = "";
                // For i from Rank - 1 down to dim + 1 this appends indices[0] through indices[Rank
                // - dim - 2], each followed by a comma; the next line then adds indices[Rank - dim
                // - 1], the last fixed index.
                for (int i = Rank - 1; i > dim; i--)
                {
                    index += indices[Rank - i - 1].ToString(Globals.nfi) + ", ";
                }
                index += indices[Rank - dim - 1].ToString(Globals.nfi);
                writer.WriteAttributeString("index", index);
            }
            
            // The innermost dimension writes one i element per slot: an empty element flagged
            // isnull for a null slot, otherwise an element holding the element's own data.
            if (dim == 1)
            {
                indices[Rank - dim] = 0;
                while (indices[Rank - dim] < Lengths[Rank - dim])
                {
                    writer.WriteStartElement("i");
                    // A null slot is flagged isnull, which ReadData leaves null.
                    if (array.GetValue(indices) == null)
                        writer.WriteAttributeString("isnull", "true");
                    else
                        ((IDataObject)array.GetValue(indices)).WriteData(writer);
                    writer.WriteEndElement();
                    indices[Rank - dim]++;
                }
            }
            else
            {
                indices[Rank - dim] = 0;
                while (indices[Rank - dim] < Lengths[Rank - dim])
                {
                    this.WriteDimension(writer, dim - 1, indices);
                    indices[Rank - dim]++;
                }
            }

            // Closes the list opened at the top of this method; the outermost level opens none,
            // because WriteData wraps it in mvearray.
            if (dim < Rank)
                writer.WriteEndElement();
        }

        #endregion ......................................................................

        #region CHECK ...................................................................
        /// <summary>
        /// Checks the FennoniaArray for validity.
        /// </summary>
        /// <returns>True if the FennoniaArray is valid, false otherwise.</returns>
        public override bool CheckConsistence()
        {
            // Reports every instance as consistent without inspecting its shape or elements.
            return true;
        }
        #endregion ......................................................................

        #region SEARCH ..................................................................

        /// <summary>
        /// Returns item index.
        /// Uses the object's Equal method for comparison.
        /// </summary>
        /// <param name="o">An object to find.</param>
        /// <returns>Item index, or -1 if the item was not found.</returns>
        public int IndexOf(IDataObject o)
        {
            // Array.IndexOf compares with Equals and supports only one-dimensional arrays, so a
            // multidimensional array is searched in its enumeration order (the last index
            // changing fastest), and the position in that order is returned.
            return Array.IndexOf(array.Cast<object>().ToArray(), o);
        }
        #endregion ......................................................................
    }
}
