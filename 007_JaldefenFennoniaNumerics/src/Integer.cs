/*
 * Wraps an int as a data object that the framework can copy, compare and store as XML text, and
 * adds arithmetic operators plus BitShift and Power. Equality, hashing and the == operator all
 * reduce to comparing Value. Implicit conversions let it mix with plain int and widen to Scalar.
 */
using System;
using System.Xml;

using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// This structure encapsulates a single integer value and implements the IDataObject interface.
	/// </summary>
	[DataObject("This structure encapsulates a single integer value and implements the IDataObject interface.")]
	public struct Integer : IDataObject
	{
		public int Value;
		
		public Integer(int val) {
			this.Value = val;
		}
		
		/// <summary>
		/// Reads the element text, trims surrounding whitespace and parses it with Globals.nfi, the
		/// same format WriteData uses, so a written value reads back unchanged.
		/// </summary>
		public void ReadData(XmlTextReader xmlTextReader) {
			string tmpString = xmlTextReader.ReadString().Trim();
			Value = int.Parse(tmpString, Globals.nfi);
		}
		
		public void WriteData(XmlTextWriter xmlTextWriter) {
			xmlTextWriter.WriteString(Value.ToString(Globals.nfi));
		}
		
		public IDataObject DeepCopy() {
			return new Integer(Value);
		}
		
		public bool CheckConsistence() {
			return true;
		}
		
		public override string ToString() {
			return "Integer: " + Value;
		}
		
		/// <summary>
		/// Hides object.Equals(object, object). It returns true only when both arguments are boxed
		/// Integer values with equal Value, so comparing with a plain int gives false.
		/// </summary>
		public static new bool Equals(object a, object b) {
			if (a is Integer && b is Integer) {
				return ((Integer)a).Value == ((Integer)b).Value;
			}
			return false;
		}
		
		public override bool Equals(object obj) {
			return Equals(this, obj);
		}
		
		/// <summary>
		/// Returns Value itself, which agrees with the Value-based equality.
		/// </summary>
		public override int GetHashCode() {
			return Value;
		}
		
		public string[] LibNames {
			get {
				return new string[] { Globals.GetLibraryName(this.GetType()) };
			}
		}
		
		public static implicit operator int(Integer i) {
			return i.Value;
		}
		
		public static implicit operator Integer(int i) {
			return new Integer(i);
		}
		
		public static implicit operator Scalar(Integer i) {
			return new Scalar(i.Value);
		}
		
		public static bool operator ==(Integer a, Integer b) {
			return Equals(a, b);
		}
		
		public static bool operator !=(Integer a, Integer b) {
			return !(a == b);
		}
		
		public static Integer operator ++(Integer a) {
			return new Integer(a.Value+1);
		}
		
		public static Integer operator --(Integer a) {
			return new Integer(a.Value-1);
		}
		
		public static Integer operator +(Integer a, Integer b) {
			return new Integer(a.Value + b.Value);
		}
		
		public static Integer operator -(Integer a, Integer b) {
			return new Integer(a.Value - b.Value);
		}
		
		public static Integer operator *(Integer a, Integer b) {
			return new Integer(a.Value * b.Value);
		}
		
		public static Integer operator /(Integer a, Integer b) {
			return new Integer(a.Value / b.Value);
		}
		
		public static Integer operator %(Integer a, Integer b) {
			return new Integer(a.Value % b.Value);
		}
		
		public static Integer BitShift(Integer a, Integer b) {
			// A positive b shifts left, and zero or a negative b shifts right by -b: BitShift(5,
			// 2) gives 20, BitShift(20, -2) gives 5.
			if (b > 0) {
				return new Integer(a.Value << b.Value);
			}
			else {
				return new Integer(a.Value >> -b.Value);
			}
		}
		
		public static Integer Power(Integer a, Integer b) {
			// Computed in double and truncated to int, so Power(2, 10) gives 1024 while Power(2,
			// -1) gives 0.
			return new Integer((int) Math.Pow(a.Value, b.Value));
		}
	}
}
