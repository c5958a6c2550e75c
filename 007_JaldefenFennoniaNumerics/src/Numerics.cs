using System.ComponentModel.Design.Serialization;
using System.Reflection;
using Jaldefen.Fennonia.Core;
using System;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;

namespace Jaldefen.Fennonia.Numerics
{

	/// <summary>
	/// This module can generate an arbitrary VectorND.
	/// </summary>
	[PortInfo("output", "n-dimensional vector")]
	public class VectorSource : Jaldefen.Fennonia.Core.Module
	{

		internal IVector vect;
		internal bool changed = true;

		/// <summary>
		/// Default constructor of the module.
		/// </summary>
		public VectorSource()
		{
			AddOutPort("output", typeof(VectorND));
			// A one-element zero vector, so Execute has something to publish before any
			// configuration is read.
			vect = new VectorND(new double[1]);
		}

		/// <see cref="Jaldefen.Fennonia.Core.Module.Execute"/>
		public override void Execute()
		{
			// Only the first run after a change publishes the vector as new data. Later runs pass
			// true, as other modules do when their inputs are unchanged.
			if (changed)
			{
				SetOutput("output", vect);
				changed = false;
			}
			else
			{
				SetOutput("output", vect, true);
			}
		}

		/// <see cref="Jaldefen.Fennonia.Core.Module.InvokeSetup"/>
		public override ModuleSetup InvokeSetup()
		{
			return new VectorSourceSetup(this);
		}

		/// <see cref="Jaldefen.Fennonia.Core.Module.ReadConfig"/>
		public override void ReadConfig(XmlElement config)
		{
			// Read vector configuration from XmlElement.
			string input = config.InnerText.Trim();
			// Values must be separated by single spaces. A doubled space yields an empty token,
			// which fails to parse and ends in the FennoniaException below.
			string[] values = input.Split(' ');
			// Empty text still splits into one empty token. Returning here keeps the current
			// vector instead of failing in double.Parse.
			if (values.Length == 1 && values[0].Length < 1) return;
			VectorND newVect = new VectorND(new double[values.Length]);
			try
			{
				int i = 0;
				foreach (string value in values)
				{
					newVect[i++] = double.Parse(value, Globals.nfi);
				}
			}
			catch (FormatException e)
			{
				Debug.WriteLine(e.Message);
				throw new FennoniaException(this, "Incorrect number format in Config file.");
			}
			
			// Set vector to one of the derivates.
			switch (config.Attributes["type"].Value)
			{
				case "Vector2D":
					Vect = (Vector2D)newVect;
					break;
				case "Vector3D":
					Vect = (Vector3D)newVect;
					break;
				case "VectorND":
					Vect = newVect;
					break;
				default: break;
			}
		}

		/// <see cref="Jaldefen.Fennonia.Core.Module.WriteConfig"/>
		public override void WriteConfig(XmlElement config)
		{
			// ReadConfig switches on the type name stored here, so renaming Vector2D, Vector3D or
			// VectorND makes saved configurations unreadable.
			config.SetAttribute("type", vect.GetType().Name);
			switch (vect.GetType().Name)
			{
				case "Vector2D":
					Vector2D v = (Vector2D)vect;
					config.InnerText = v.X.ToString(Globals.nfi) + " " + v.Y.ToString(Globals.nfi);
					break;
				case "Vector3D":
					Vector3D v3 = (Vector3D)vect;
					config.InnerText = v3.X.ToString(Globals.nfi) + " " + v3.Y.ToString(Globals.nfi) + " " + v3.Z.ToString(Globals.nfi);
					break;
				case "VectorND":
					double[] array = ((VectorND)vect).Values;
					for (int i = 0; i < array.Length; i++)
					{
						double value = array[i];
						// Each value gets a trailing space, which ReadConfig's Trim removes. The
						// text is appended to the existing InnerText, so the element must start
						// empty.
						config.InnerText = config.InnerText + value.ToString(Globals.nfi) + " ";
					}
					break;
				default: break;
			}
		}

		internal IVector Vect
		{
			get { return vect; }
			set
			{
				// A value of another runtime type, for example Vector3D replacing VectorND,
				// rebuilds the output port so its declared type follows the value. The same type
				// leaves the port as it is.
				if (!(vect.GetType() == value.GetType()))
				{
					RemoveOutPort("output");
					AddOutPort("output", value.GetType());
				}
				vect = value;
				
				changed = true;
			}
		}

	}


	/// <summary>
	/// This class represents a ND vector defined by N elements.
	/// </summary>
	[Jaldefen.Fennonia.Core.DataObject("This class represents a ND vector defined by N elements.")]
	public class VectorND : DataObject, IVector, IDataObject
	{

		/// <summary>
		/// The array is held by reference: the constructor stores the caller's array, and Array,
		/// Values and the double[] cast return it. Writes through any of them change this vector
		/// without updating its modification time.
		/// </summary>
		private double[] values;

		/// <summary>
		/// Gets internal array that is used to store vector values.
		/// </summary>
		public double[] Array
		{
			get { return values; }
		}

		/// <summary>
		/// Default constructor of the object.
		/// 
		/// Constructs a new instance of the VectorND object.
		/// </summary>
		public VectorND() : this(new double[1])
		{
			base.UpdateModificationTime();
		}

		/// <summary>
		/// Constructor that accepts an array that defines vector.
		/// 
		/// Constructs a new instace of the VectorND object.
		/// </summary>
		/// <param name="values">Value(s) of the vector to be constructed</param>
		public VectorND(params double[] values)
		{
			this.values = values;
			base.UpdateModificationTime();
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.ReadData"/>
		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// The en-US format always uses '.' as the decimal separator, so stored data does not
			// depend on the machine culture. WriteData uses the same format.
			NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
			string input = xmlTextReader.ReadString().Trim();
			string[] valuesString = input.Split(' ');
			values = new double[valuesString.Length];
			for (int i = 0; i < valuesString.Length; i++) values[i] = double.Parse(valuesString[i], nfi);
			base.UpdateModificationTime();
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.WriteData"/>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			string output = "";
			NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
			for (int i = 0; i < values.Length; i++) output += values[i].ToString(nfi) + " ";
			// Drops the trailing space, e.g. [1.5, 2] is written as "1.5 2". For a zero-length
			// vector, Substring gets length -1 and throws ArgumentOutOfRangeException.
			output = output.Substring(0, output.Length - 1);
			xmlTextWriter.WriteString(output);
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.DeepCopy"/>
		public override IDataObject DeepCopy()
		{
			double[] valuesCopy = new double[this.values.Length];
			values.CopyTo(valuesCopy, 0);
			return new VectorND(valuesCopy);
		}
		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.CheckConsistence"/>
		public override bool CheckConsistence()
		{
			return true;
		}

		/// <summary>
		/// Calculate the absolute value of the vector.
		/// </summary>
		/// <returns>Returns the absolute value of the vector.</returns>
		public double Abs()
		{
			double sum = 0;
			// Euclidean length: (3, 4) gives sqrt(9 + 16) = 5.
			foreach (double d in values) sum += Math.Pow(d, 2);
			return Math.Sqrt(sum);
		}

		/// <summary>
		/// Gets the norm of the vector.
		/// 
		/// The norm of the vector is given as square root of (sum of (each element_i ^ 2)).
		/// </summary>
		public double Norm
		{
			get { return Abs(); }
		}

		/// <summary>
		/// Gets the array that stores the vector values.
		/// </summary>
		public double[] Values
		{
			get { return values; }
		}

		/// <summary>
		/// Gets or sets single value of the vector.
		/// </summary>
		/// <param name="index">Index of the valuye</param>
		/// <returns>Returns a value at the given index.</returns>
		public double this[int index]
		{
			get
			{
				// An invalid index raises FennoniaException naming the valid range; index 3 on a
				// three-element vector reports <0, 2>.
				if (index < values.Length && index >= 0) return values[index];
				else throw new FennoniaException(this, base.GetType().Name + ": index " + index + " is out of range <0, " + (values.Length - 1) + ">");
			}
			set
			{
				if (index < values.Length && index >= 0) values[index] = value;
				else throw new FennoniaException(this, base.GetType().Name + ": index " + index + " is out of range <0, " + (values.Length - 1) + ">");
				base.UpdateModificationTime();
			}
		}

		/// <summary>
		/// Gets the length (in terms of number of dimensions) of the array that represents the vector.
		/// </summary>
		public int Length
		{
			get { return values.Length; }
		}

		/// <see cref="Object.ToString"/>
		public override string ToString()
		{
			string returnVal = "VectorND (" + values.Length + " dimensions): [";
			foreach (double d in values) returnVal += d + "; ";
			// Removes the last "; ", giving e.g. "VectorND (2 dimensions): [1; 2]". Values here
			// use the current culture, unlike WriteData.
			returnVal = returnVal.Substring(0, returnVal.Length - 2);
			return returnVal + "]";
		}

		/// <summary>Compares two VectorND objects by value. It also returns true if both VectorND objects has the same float value.</summary>
		/// <param name="a">Object to compare.</param>
		/// <param name="b">Object to compare.</param>
		public static bool Equals(object a, object b)
		{
			// The type check is exact, so a Vector2D, a Vector3D or a subclass never equals a
			// VectorND here, even with the same components. Two nulls are equal; a null and a
			// non-null object are not.
			if (a == null || b == null) return a == b;
			if (a.GetType() != typeof(VectorND) || b.GetType() != typeof(VectorND)) return false;
			VectorND A = (VectorND)a;
			VectorND B = (VectorND)b;
			if (!(A.Length == B.Length)) return false;
			for (int i = 0; i < A.Length; i++)
			{
				if (Math.Abs(A[i] - B[i]) > Epsilon) return false;
			}
			return true;
		}

		/// <see cref="Object.Equals(object)"/>
		public override bool Equals(object obj)
		{
			return Equals(this, obj);
		}

		/// <see cref="Object.GetHashCode()"/>
		public override int GetHashCode()
		{
			if (Length == 0) return 0;
			if (Length == 1) return this[0].GetHashCode();
			// XOR ignores component order, so (1, 2) and (2, 1) get the same hash.
			int hash = this[0].GetHashCode();
			for (int i = 1; i < Length; i++) hash ^= this[i].GetHashCode();
			return hash;
		}

		/// <summary>
		/// Operator that converts the VectorND into a 2D Vector.
		/// 
		/// If an input vector has more than two dimensions, then third and higher dimensions are ignored.
		/// </summary>
		public static explicit operator Vector2D(VectorND v)
		{
			// A one-element vector gets Y = 0. A zero-length vector throws
			// IndexOutOfRangeException on values[0].
			if (v.values.Length == 1) return new Vector2D(v.values[0], 0);
			else return new Vector2D(v.values[0], v.values[1]);
		}

		/// <summary>
		/// Operator that converts the VectorND into a 3D Vector.
		/// 
		/// If an input vector has more than three dimensions, then fourth and higher dimensions are ignored.
		/// </summary>
		public static explicit operator Vector3D(VectorND v)
		{
			// Missing components are filled with zero: (5) becomes (5, 0, 0).
			if (v.values.Length == 1) return new Vector3D(v.values[0], 0.0, 0.0);
			if (v.values.Length == 2) return new Vector3D(v.values[0], v.values[1], 0.0);
			return new Vector3D(v.values[0], v.values[1], v.values[2]);
		}

		/// <summary>Compares if two VectorND objects are equal by value.</summary>
		/// <param name="a">Object to compare.</param>
		/// <param name="b">Object to compare.</param>
		public static bool operator ==(VectorND a, VectorND b)
		{
			return Equals(a, b);
		}

		/// <summary>Compares if two VectorND objects are NOT equal by comparing their values.</summary>
		/// <param name="a">Object to compare.</param>
		/// <param name="b">Object to compare.</param>
		public static bool operator !=(VectorND a, VectorND b)
		{
			return !(a == b);
		}

		/// <summary>Negates the values of the vector.</summary>
		/// <param name="a">A Vector object.</param>
		public static VectorND operator -(VectorND a)
		{
			VectorND returnVal = new VectorND(new double[a.Length]);
			for (int i = 0; i < a.Length; i++)
			{
				returnVal[i] = -a[i];
			}
			return returnVal;
		}

		/// <summary>Adds two vectors and resturns the sum.</summary>
		/// <param name="a">A Vector.</param>
		/// <param name="b">A Vector.</param>
		public static VectorND operator +(VectorND a, VectorND b)
		{
			if (a.Length != b.Length) throw new ArithmeticException("Vector have different length.");
			VectorND returnVal = new VectorND(new double[a.Length]);
			for (int i = 0; i < a.Length; i++)
			{
				returnVal[i] = a[i] + b[i];
			}
			return returnVal;
		}

		/// <summary>Subtracts two vectors and returns their difference.</summary>
		/// <param name="a">A Vector.</param>
		/// <param name="b">A Vector.</param>
		public static VectorND operator -(VectorND a, VectorND b)
		{
			if (a.Length != b.Length) throw new ArithmeticException("Vector have different length.");
			VectorND returnVal = new VectorND(new double[a.Length]);
			for (int i = 0; i < a.Length; i++)
			{
				returnVal[i] = a[i] - b[i];
			}
			return returnVal;
		}

		/// <summary>Dot product of two vectors.</summary>
		/// <param name="a">A Vector.</param>
		/// <param name="b">A Vector.</param>
		public static double operator *(VectorND a, VectorND b)
		{
			if (a.Length != b.Length) throw new ArithmeticException("Vector have different length.");
			double returnVal = 0;
			for (int i = 0; i < a.Length; i++)
			{
				returnVal += a[i] * b[i];
			}
			return returnVal;
		}

		/// <summary>Product of a scalar and a vector.</summary>
		/// <param name="c">A number.</param>
		/// <param name="a">A Vector.</param>
		public static VectorND operator *(VectorND a, double c)
		{
			VectorND returnVal = new VectorND(new double[a.Length]);
			for (int i = 0; i < a.Length; i++)
			{
				returnVal[i] = a[i] * c;
			}
			return returnVal;
		}

		/// <summary>Product of a scalar and a vector.</summary>
		/// <param name="c">A number.</param>
		/// <param name="a">A Vector.</param>
		public static VectorND operator *(double c, VectorND a)
		{
			return a * c;
		}

		/// <summary>Division of a vector by a scalar.</summary>
		/// <param name="c">A number.</param>
		/// <param name="a">A Vector.</param>
		public static VectorND operator /(VectorND a, double c)
		{
			// Multiplies by the reciprocal, so c = 0 yields infinities, or NaN for zero
			// components, rather than an exception.
			return a * (1 / c);
		}

		/// <summary>Converts a VectorND into a double array.</summary>
		/// <param name="v">A Vector.</param>
		public static explicit operator double[](VectorND v)
		{
			return v.values;
		}
		
		/// <summary>
		/// The maximum absolute difference between two VectorND objects that will be considered equal
		///<para/>- used in Equals method
		/// </summary>
		public static double Epsilon = Globals.EpsilonDoubleImplicit;

	}

	/// <summary>
	/// Provides a type converter to convert Vector3D objects to and from various other representations.
	/// </summary>
	public class Vector3DConverter : TypeConverter
	{

		/// <see cref="System.ComponentModel.TypeConverter.GetPropertiesSupported"/>
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <see cref="System.ComponentModel.TypeConverter.GetCreateInstanceSupported"/>
		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <see cref="System.ComponentModel.TypeConverter.CreateInstance"/>
		public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
		{
			// The unboxing casts require each of X, Y and Z to be a boxed double.
			return new Vector3D(
				(double)propertyValues["X"],
				(double)propertyValues["Y"],
				(double)propertyValues["Z"]);
		}

		/// <see cref="System.ComponentModel.TypeConverter.GetProperties"/>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(Vector3D), attributes);
			return pdc.Sort(new string[] { "X", "Y", "Z" });
		}

		/// <see cref="System.ComponentModel.TypeConverter.CanConvertFrom"/>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		/// <see cref="System.ComponentModel.TypeConverter.CanConvertTo"/>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		/// <see cref="System.ComponentModel.TypeConverter.ConvertTo"/>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}
			if (destinationType == typeof(string) && value is Vector3D)
			{
				Vector3D v3 = (Vector3D)value;

				if (culture == null)
				{
					culture = System.Globalization.CultureInfo.CurrentCulture;
				}
				// The culture's list separator plus a space, e.g. "1, 2, 3" under en-US.
				// ConvertFrom splits on the first separator character and accepts the leftover
				// spaces.
				string sep = culture.TextInfo.ListSeparator + " ";
				TypeConverter converter = TypeDescriptor.GetConverter(typeof(float));
				string[] strings = new string[3];
				int num = 0;
				strings[num++] = converter.ConvertToString(context, culture, v3.X);
				strings[num++] = converter.ConvertToString(context, culture, v3.Y);
				strings[num++] = converter.ConvertToString(context, culture, v3.Z);
				return string.Join(sep, strings);
			}
			if (destinationType == typeof(InstanceDescriptor) && value is Vector3D)
			{
				Vector3D v3 = (Vector3D)value;
				ConstructorInfo ctor = typeof(Vector3D).GetConstructor(new Type[] { typeof(double), typeof(double), typeof(double) });
				if (ctor != null)
				{
					return new InstanceDescriptor(ctor, new object[] { v3.X, v3.Y, v3.Z });
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <see cref="System.ComponentModel.TypeConverter.ConvertFrom"/>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (!(value is string))
			{
				return base.ConvertFrom(context, culture, value);
			}
			string text = ((string)value).Trim();

			if (text.Length == 0)
			{
				return null;
			}

			if (culture == null)
			{
				culture = System.Globalization.CultureInfo.CurrentCulture;
			}
			// Only the first character of the list separator is used. Under a culture whose
			// separator is ';', the text must look like "1; 2; 3".
			char sep = culture.TextInfo.ListSeparator[0];
			string[] tokens = text.Split(sep);
			double[] values = new double[tokens.Length];
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(double));
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = (double)converter.ConvertFromString(context, culture, tokens[i]);
			}
			// The count is checked after parsing, so a malformed number fails first. Both "1, 2"
			// and "1, 2, 3, 4" are rejected.
			if (values.Length != 3)
			{
				throw new ArgumentException("TextParseFailedFormat");
			}
			return new Vector3D(values[0], values[1], values[2]);
		}
	}

}
