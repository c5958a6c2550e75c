using System;
using Jaldefen.Fennonia.Core;
using System.Diagnostics;
using System.Xml;

namespace Jaldefen.Fennonia.Strings
{
    /// <summary>
    /// An FENNONIA representation of a string. Encapsulates a single string and implements the IDataObject interface.
    /// </summary>
    [DataObject("An FENNONIA representation of a string. Encapsulates a single string and implements the IDataObject interface.")]
    public class FennoniaString : IDataObject
    {

#region Variables

        /// <summary>
        /// Stores the string which this object represents.
        /// </summary>
        public string Value;

#endregion

#region Constructor

        /// <summary>
        /// No-argument construtor for FennoniaString.
        /// </summary>
        public FennoniaString()
		{
		}
        /// <summary>
        /// Initializes a new instance of an FennoniaString with the string value "val".
        /// </summary>
        /// <param name="val">The string that this object will encapsulate.</param>
        public FennoniaString(string val) 
        { 
            Value = val; 
        }

#endregion

#region Methods (of FennoniaString)

        /// <summary>
        /// Reads the element's content as one node and stores its text, then reads once more to
        /// step past it. Assumes the content is a single text or CDATA node directly after the
        /// current position.
        /// </summary>
        public void ReadData(System.Xml.XmlTextReader xmlTextReader)
		{
			xmlTextReader.Read();
			Value = xmlTextReader.Value;
			xmlTextReader.Read();
		}

        public void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
			{

                // CDATA cannot hold "]]>", so such a value is rejected, not written. A null Value
                // throws here before any XML is written.
                if (!(Value.IndexOf("]]>") == -1))
				{
                    throw new FennoniaException(this, "String that contains ']]>' as a substring cannot be serialized to XML");
				}
				xmlTextWriter.WriteCData(Value);
			}

#endregion

#region Methods (from IDataObject)

        /// <summary>
        /// Returns a deep copy of this FennoniaString.
        /// </summary>
        /// <returns>A new FennoniaString object containing a deep copy of the value of this FennoniaString.</returns>
        public IDataObject DeepCopy()
        {
            // Strings are immutable, so sharing the reference still gives an independent copy.
            return new FennoniaString(Value);
        }

        /// <summary>
        /// Checks whether the contained string is not null.
        /// </summary>
        /// <returns>True always. A warning to the debugger is issued in case the string is null.</returns>
        public bool CheckConsistence()
        {
            if (Value == null)
                Debug.WriteLine("FennoniaString containing null string encountered");
            // Always reports consistent. A null value is only logged, never rejected.
            return true;
        }

        /// <summary>
        /// Returns a string containing the value of this FennoniaString prepended by "FennoniaString: ".
        /// </summary>
        /// <returns>A string with the value of this FennoniaString.</returns>
        public override string ToString()
        {
            return "FennoniaString: " + Value;
        }

#endregion
        
#region Methods (standardized)

        /// <summary>
        /// Checks if the passed object is equal to this one. If the passed object is not an FennoniaString, returns false. If it is, returns true whenever its string value equals this object's string value.
        /// </summary>
        /// <param name="a">The first object to check.</param>
        /// <param name="b">The second object to check.</param>
        public static new bool Equals(object a, object b)
        {
            // Two nulls are not FennoniaString instances, so this returns false for them. The ==
            // operator covers that case with ReferenceEquals.
            if (a is FennoniaString && b is FennoniaString)
            {
                return ((FennoniaString)a).Value == ((FennoniaString)b).Value;
            }
            return false;
        }

        /// <summary>
        /// Checks if the passed object is equal to this one. If the passed object is not an FennoniaString, returns false. If it is, returns true whenever its string value equals this object's string value.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        public override bool Equals(object obj)
        {
            return Equals(this, obj);
        }

        /// <summary>
        /// Returns the hash code of the contained string.
        /// </summary>
        /// <returns>The hashcode of the value stored in this FennoniaString.</returns>
        public override int GetHashCode()
        {
            // Throws when Value is null, although Equals treats two null values as equal.
            return Value.GetHashCode();
        }

        /// <summary>
        /// A list of names of the core libraries that are necessary for FennoniaString to function.
        /// </summary>
        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        public static implicit operator string (FennoniaString s)
        {
            // A null FennoniaString makes this conversion throw.
            return s.Value;
        }

        /// <summary>
        /// A null string gives a non-null FennoniaString whose Value is null.
        /// </summary>
        public static implicit operator FennoniaString(string s)
        {
            return new FennoniaString(s);
        }

        /// <summary>
        /// Checks if the passed object is equal to this one. If the passed object is not an FennoniaString, returns false. If it is, returns true whenever its string value equals this object's string value.
        /// </summary>
        /// <param name="a">The first object to check.</param>
        /// <param name="b">The second object to check.</param>
        public static bool operator == (FennoniaString a, FennoniaString b)
        {
            // ReferenceEquals makes null == null true. Otherwise equality is by value through the
            // static Equals.
            return ReferenceEquals(a, b) || Equals(a, b);
        }

        /// <summary>
        /// Checks if the passed object is not equal to this one. If the passed object is not an FennoniaString, returns true. If it is, returns true whenever its string value does not equal this object's string value.
        /// </summary>
        /// <param name="a">The first operand.</param>
        /// <param name="b">The second operand.</param>
        public static bool operator != (FennoniaString a, FennoniaString b)
        {
            return !(a == b);
        }

#endregion
        
    }
}
