using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Represents a number. Could be used as a simple plugin to automatically generate a number
	/// for other plugins in the same workspace/context.
	/// </summary>
	[PortInfo("Scalar", "Resulting Scalar")]
	public class ScalarSource : Jaldefen.Fennonia.Core.Module
	{
		#region Variables/Properties
		/// <summary>
		/// Generator;
		/// </summary>
		Random r = new Random();
		Scalar output;
		double val;
		/// <summary>
		/// If set to true, generate random number.
		/// </summary>
		bool randomize = false;
		/// <summary>
		/// If set to negative number, random number is different each time.
		/// </summary>
		int randomSeed = 0;
		/// <summary>
		/// If set to false, the module will skip execution if the output is the same as in last execution.
		/// </summary>
		bool forceExecution = false;

		[Description("Scalar value that will be used as output of the module. If randomized is set to true, Value is used as upper limit.")]
		[Category("Data")]
		public double Value
		{
			get { return val; }
			set { val = value; }
		}

		[Category("Random")]
		[Description("Generate random Scalar")]
		public bool Randomize
		{
			get { return randomize; }
			set { randomize = value; }
		}

		[Description("Random seed")]
		[Category("Random")]
		public int RandomSeed
		{
			get { return randomSeed; }
			set
			{
				randomSeed = value;
				// A negative seed gives a time-seeded generator. Any other seed replays the same
				// sequence from its start each time it is set.
				if (randomSeed < 0) r = new Random(); else r = new Random(randomSeed);
			}
		}

		[Category("Execution")]
		[Description("Force execution when nothing changed.")]
		public bool ForceExecution
		{
			get { return forceExecution; }
			set { forceExecution = value; }
		}
		#endregion

		/// <see cref="Module()"/>
		public ScalarSource()
		{
			AddOutPort("Scalar", typeof(Scalar));
		}

		/// <see cref="Module.Execute()"/>
		public override void Execute()
		{
			// Work is skipped when user settings match the last run, unless ForceExecution is set.
			// With Randomize on, an unchanged setup therefore repeats the previous number.
			if (!IsAllUserSettingsSame() || forceExecution)
			{
				if (randomize)
				{
					output = new Scalar(r.NextDouble() * val);
					ProgressInfo(1);
					SetOutput("Scalar", output);
				}
				else
				{
					output = new Scalar(val);
					ProgressInfo(1);
					SetOutput("Scalar", output);
				}
			}
			else
			{
				WriteDebug("Skip execution", "nothing changed");
				ProgressInfo(1);
				SetOutput("Scalar", output, true);
			}
		}
	}

	/// <summary>
	/// Represents a number. Could be used as a simple plugin to convert a number to an integer (number of type Int).
	/// </summary>
	class Scalar2IntegerConvertor : Jaldefen.Fennonia.Core.Module
	{
		Integer result;

		public Scalar2IntegerConvertor()
		{
			AddInPort("Scalar", typeof(Scalar));
			AddOutPort("Integer", typeof(Integer));
		}

		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. Values outside the
		/// int range are cast unchecked and give an unspecified result instead of throwing.
		/// </summary>
		public override void Execute()
		{
			// If inputs were not changed and configuration of the plugin is the same...
			if (IsAllDataSame())
			{
				// Output will be same as a last time...
				SetOutput("Integer", result, true);
				return;
			}

			// Get the inputs...
			Scalar arg1 = (Scalar)GetInput("Scalar");
			// Round the value and convert it to integer
			result = new Integer((int)Math.Round(arg1.Value));
			// Estimate the outputs and set them to the output ports...
			SetOutput("Integer", result);
		}
	}


	/// <summary>
	/// Performs a binary operation with two Scalar numbers.
	/// </summary>
	[PortInfo("Result", "Result of the binary operation")]
	[PortInfo("Arg1", "First argument")]
	[PortInfo("Arg2", "Second argument")]
	class ScalarBinaryOp : Jaldefen.Fennonia.Core.Module
	{
		#region Variables/Properties
		private Scalar result;

		/// <summary>
		/// The signature must match the Scalar methods exactly, or CreateDelegate cannot bind them.
		/// </summary>
		private delegate Scalar func(Scalar a, Scalar b);
		private func Func;

		private string operation;
		/// <summary>
		/// Selects the type of the binary operation like additon, subtraction...
		/// </summary>
		[Description("Binary operator."), TypeConverter(typeof(BinOpConverter))]
		public string Operation
		{
			get { return operation; }
			// Setting the name binds a public static Scalar method taking two Scalars, e.g.
			// "op_Addition" for + or "Power". For an unknown name, GetMethod returns null and
			// CreateDelegate throws.
			set
			{
				// Update the operation field
				operation = value;
				// Update the operation delegate
				Func = (func)Delegate.CreateDelegate(typeof(func), typeof(Scalar).GetMethod(operation, new Type[] { typeof(Scalar), typeof(Scalar) }));
			}
		}

		/// <summary>
		/// Returns a list of strings with possible binary operation names.
		/// 
		/// List contains all public static methods that take two Scalars as input and return one Scalar as output.
		/// </summary>
		public class BinOpConverter : StringConverter
		{
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{ return true; }
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{ return true; }
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				List<string> list = new List<string>();
				// Operator overloads compile to static methods such as op_Addition and
				// op_Division, so the list holds the four arithmetic operators plus Power. The
				// return-type filter drops the equality operators, and the parameter-count filter
				// drops the conversions.
				MethodInfo[] minfo = typeof(Scalar).GetMethods(BindingFlags.Static | BindingFlags.Public);

				for (int i = 0; i < minfo.Length; i++)
				{
					if (minfo[i].ReturnType != typeof(Scalar)) continue;
					ParameterInfo[] param = minfo[i].GetParameters();
					if (param.Length != 2) continue;
					if (param[0].ParameterType != typeof(Scalar)) continue;
					if (param[1].ParameterType != typeof(Scalar)) continue;
					list.Add(minfo[i].Name);
				}
				return new StandardValuesCollection(list);

			}
		};
		#endregion

		/// <see cref="Module()"/>
		public ScalarBinaryOp()
		{
			// Assigned through the property so Func is bound before the first Execute.
			Operation = "op_Addition";
			AddInPort("Arg1", typeof(Scalar));
			AddInPort("Arg2", typeof(Scalar));
			AddOutPort("Result", typeof(Scalar));
		}

		/// <see cref="Module.Execute()"/>
		public override void Execute()
		{
			if (IsAllDataSame() && IsAllUserSettingsSame())
			{
				WriteDebug("Skip execution", "nothing changed");
				ProgressInfo(1);
				SetOutput("Result", result, true);
			}
			else
			{
				Scalar a = (Scalar)GetInput("Arg1");
				Scalar b = (Scalar)GetInput("Arg2");
				// Scalar division by zero yields infinity or NaN, not an exception.
				result = Func(a, b);
				ProgressInfo(1);
				SetOutput("Result", result);
			}
		}
	}

	/// <summary>
	/// This module merges n Scalars into one VectorND.
	/// </summary>
	[PortInfo("Vector", "Resulting VectorND")]
	[PortInfo("V1", "First element of the vector, if an input is connected to this port an additional port appears that can accept the next element of the vector.")]
	public class VectorComposer : Jaldefen.Fennonia.Core.Module
	{

		VectorND output;
		/// <summary>
		/// Ports V1 to V{portCount} exist, and the last one is kept free for the next element. The
		/// vector therefore has portCount - 1 components.
		/// </summary>
		int portCount = 1;
		private bool paramsChanged = true;
		/// <summary>
		/// Creates new instance
		/// </summary>
		public VectorComposer()
		{
			AddOutPort("Vector", typeof(VectorND));
			AddInPort("V1", typeof(Scalar), true);
			PortConnected += new PortConnectedEventHandler(VectorComposer_OnConnectEvent);
			PortDisconnected += new PortDisconnectedEventHandler(VectorComposer_OnDisconnectEvent);
		}

		/// <summary>
		/// If the last in port of the module is connected to some other outport, new inport appear near the connected one.
		/// </summary>
		void VectorComposer_OnConnectEvent(object source, OutPort portFrom, InPort portTo)
		{
			// Only connecting the free last port grows the list: with V1 to V3, connecting V3 adds
			// V4.
			if (portTo == GetInPort("V" + portCount))
			{
				portCount++;
				AddInPort("V" + portCount, typeof(Scalar), false);
			}
			paramsChanged = true;
		}

		/// <summary>
		/// If the last in port of the module is disconnected, counter is reduced.
		/// </summary>
		void VectorComposer_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo)
		{
			// Only disconnecting V{portCount - 1} shrinks the list. The loop removes the free port
			// above each trailing unlinked port. For example, with V1 and V3 linked, V2 unlinked
			// and V4 free, disconnecting V3 removes V4 and V3 and leaves portCount at 2, with V2
			// as the free port.
			if (portTo == GetInPort("V" + (portCount - 1)))
			{
				for (int i = portCount - 1; (i >= 1) && (GetInPort("V" + i).Link == null); i--)
				{
					RemoveInPort("V" + (i + 1));
					portCount--;
				}
			}
			paramsChanged = true;
		}



		/// <see cref="Module.Execute()"/>
		public override void Execute()
		{
			// A change in port layout forces a rebuild even when the input data counts as
			// unchanged.
			if (!IsAllDataSame() || paramsChanged)
			{
				// Read each input
				double[] valuesOut = new double[portCount - 1];
				for (int i = 1; i < portCount; i++) valuesOut[i - 1] = (Scalar)GetInput("V" + i);
				// Compose the vector
				output = new VectorND(valuesOut);
				// Set the output
				SetOutput("Vector", output);
				paramsChanged = false;
			}
			// If output is the same, skip execution
			else SetOutput("Vector", output, true);
		}
	}

	/// <summary>
	/// This structure represents a scalar value.
	/// </summary>
	[Jaldefen.Fennonia.Core.DataObject("This structure represents a scalar value.")]
	public struct Scalar : IDataObject
	{

		/// <summary>
		/// Value of the scalar. Any value could be used.
		/// </summary>
		public double Value;
		/// <summary>
		/// Maximum difference between two Scalar values that will be considered equal.
		/// </summary>
		public static double Epsilon = Globals.EpsilonDoubleImplicit;

		/// <summary>
		/// Construct a new instance of the Scalar object.
		/// </summary>
		/// <param name="val">Value of the scalar</param>
		public Scalar(double val)
		{
			Value = val;
		}
		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.ReadData"/>
		public void ReadData(XmlTextReader xmlTextReader)
		{
			string input = xmlTextReader.ReadString().Trim();
			Value = double.Parse(input, Globals.nfi);
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.WriteData"/>
		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(Value.ToString(Globals.nfi));
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.DeepCopy"/>
		public IDataObject DeepCopy()
		{
			return new Scalar(Value);
		}
		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.CheckConsistence"/>
		public bool CheckConsistence()
		{
			return true;
		}
		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.LibNames"/>
		public string[] LibNames
		{
			get
			{
				string[] s = new string[1];
				s[0] = Globals.GetLibraryName(GetType());
				return s;
			}
		}

		/// <see cref="Object.ToString"/>
		public override string ToString()
		{
			return "Scalar: " + Value;
		}

		/// <summary>Compares two Scalar objects by value. It also returns true if both Scalar objects has the same float value.</summary>
		/// <param name="a">Object to compare.</param>
		/// <param name="b">Object to compare.</param>
		public new static bool Equals(object a, object b)
		{
			// The type check is exact, so a boxed double never equals a Scalar, and a null
			// argument throws from GetType. Values within Epsilon, inclusive, are equal.
			if (a.GetType() != typeof(Scalar) || b.GetType() != typeof(Scalar)) return false;
			return Math.Abs(((Scalar)a).Value - ((Scalar)b).Value) <= Epsilon;
		}

		/// <see cref="Object.Equals(object)"/>
		public override bool Equals(object obj)
		{
			return Equals(this, obj);
		}

		/// <see cref="Object.GetHashCode()"/>
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		/// <summary>Converts a Scalar into a double.</summary>
		/// <param name="s">Scalar to convert.</param>
		public static implicit operator double(Scalar s)
		{
			return s.Value;
		}

		/// <summary>Converts a double into a Scalar.</summary>
		/// <param name="d">Double to convert.</param>
		public static implicit operator Scalar(double d)
		{
			return new Scalar(d);
		}

		/// <summary>Converts a Scalar into a float.</summary>
		/// <param name="s">Scalar to convert.</param>
		public static implicit operator float(Scalar s)
		{
			// This conversion is implicit although it narrows. Precision is lost, and magnitudes
			// beyond the float range become infinity.
			return (float)s.Value;
		}

		/// <summary>Converts a float into a Scalar.</summary>
		/// <param name="f">Float to convert.</param>
		public static implicit operator Scalar(float f)
		{
			return new Scalar(f);
		}

		/// <summary>Checks if Scalars are equal by value.</summary>
		/// <param name="a">Object to compare.</param>
		/// <param name="b">Object to compare.</param>
		public static bool operator ==(Scalar a, Scalar b)
		{
			return Equals(a, b);
		}

		/// <summary>Compares if two Scalar objects are NOT equal by comparing their values.</summary>
		/// <param name="a">Object to compare.</param>
		/// <param name="b">Object to compare.</param>
		public static bool operator !=(Scalar a, Scalar b)
		{
			return !(a == b);
		}

		/// <summary>Adds two Scalars and returns the sum.</summary>
		/// <param name="a">A Scalar.</param>
		/// <param name="b">A Scalar.</param>
		public static Scalar operator +(Scalar a, Scalar b)
		{
			return new Scalar(a.Value + b.Value);
		}

		/// <summary>Subtracts two Scalars and returns the difference.</summary>
		/// <param name="a">A Scalar.</param>
		/// <param name="b">A Scalar.</param>
		public static Scalar operator -(Scalar a, Scalar b)
		{
			return new Scalar(a.Value - b.Value);
		}

		/// <summary>Multiplies two Scalars and returns the product.</summary>
		/// <param name="a">A Scalar.</param>
		/// <param name="b">A Scalar.</param>
		public static Scalar operator *(Scalar a, Scalar b)
		{
			return new Scalar(a.Value * b.Value);
		}

		/// <summary>Divides two Scalars and returns the result.</summary>
		/// <param name="a">A Scalar.</param>
		/// <param name="b">A Scalar.</param>
		public static Scalar operator /(Scalar a, Scalar b)
		{
			return new Scalar(a.Value / b.Value);
		}

		/// <summary>Raises the scalar base to the power of exp.</summary>
		/// <param name="a">A Scalar.</param>
		/// <param name="b">A Scalar.</param>
		public static Scalar Power(Scalar a, Scalar b)
		{
			// Because it is public and static and takes and returns Scalars, this method appears
			// as "Power" in ScalarBinaryOp's operation list.
			return new Scalar(Math.Pow(a.Value, b.Value));
		}
	}

	/// <summary>
	/// Dense row-major storage: element (row, column) sits at row * width + column, so in a 3-wide
	/// matrix (1, 2) is index 5.
	/// </summary>
	public class Matrix : IDataObject
	{
		#region variables/properties

		private int width;
		/// <summary>
		/// Gets the matrix width.
		/// </summary>
		public int Width
		{ get { return width; } }

		private int height;
		/// <summary>
		/// Gets the matrix height.
		/// </summary>
		public int Height
		{ get { return height; } }

		private double[] matrix;

		#endregion

		#region constructors

		/// <summary>
		/// Creates new instance with zero elements
		/// </summary>
		/// <param name="w"> Matrix width.</param>
		/// <param name="h"> Matrix height.</param>
		public Matrix(int w, int h)
		{
			// Width comes first and height second; all h * w elements start at zero.
			width = w;
			height = h;
			matrix = new double[h * w];
		}

		/// <summary>
		/// Gets or sets a single value.
		/// </summary>
		/// <param name="row">Matrix row.</param>
		/// <param name="column">Matrix column.</param>
		public double this[int row, int column]
		{
			// Only the flat index is bounds-checked, by the array. With width 3, (0, 4) addresses
			// the same element as (1, 1).
			get { return matrix[row * width + column]; }
			set { matrix[row * width + column] = value; }
		}

		/// <summary>
		/// Gets the array that stores matrix values.
		/// </summary>
		public double[] Array
		{ get { return matrix; } }

		#endregion

		#region IDataObject methods

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.WriteData"/>
		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			// ReadData expects exactly this order: Width, Height, then one Row element per row,
			// each value followed by a space.
			xmlTextWriter.WriteElementString("Width", width.ToString(Globals.nfi));
			xmlTextWriter.WriteElementString("Height", height.ToString(Globals.nfi));
			for (int i = 0; i < height; i++)
			{
				string output = "";
				for (int j = 0; j < width; j++) output += matrix[i * width + j].ToString(Globals.nfi) + " ";
				xmlTextWriter.WriteElementString("Row", output);
			}
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.DeepCopy"/>
		public IDataObject DeepCopy()
		{
			Matrix m = new Matrix(width, height);
			System.Array.Copy(matrix, m.matrix, matrix.Length);
			return m;
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.ReadData"/>
		public void ReadData(XmlTextReader xmlTextReader)
		{
			string input = xmlTextReader.ReadElementString("Width");
			width = int.Parse(input, Globals.nfi);
			input = xmlTextReader.ReadElementString("Height");
			height = int.Parse(input, Globals.nfi);
			matrix = new double[height * width];
			for (int i = 0; i < height; i++)
			{
				input = xmlTextReader.ReadElementString("Row");
				// Splitting into at most width parts leaves the remainder, including the trailing
				// space, in the last token, which double.Parse accepts. For example, "1 2 3 " with
				// width 3 gives "1", "2" and "3 ". A row with fewer values throws
				// IndexOutOfRangeException.
				string[] values = input.Split(new char[] { ' ' }, width);
				for (int j = 0; j < width; j++) matrix[i * width + j] = double.Parse(values[j], Globals.nfi);
			}
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.LibNames"/>
		public string[] LibNames
		{
			get
			{
				string[] s = new string[1];
				s[0] = Globals.GetLibraryName(GetType());
				return s;
			}
		}

		/// <see cref="Jaldefen.Fennonia.Core.IDataObject.CheckConsistence"/>
		public bool CheckConsistence()
		{
			// Infinity and NaN are only reported through Debug output, which depends on the DEBUG
			// symbol, and the result is always true.
			for (int i = 0; i < matrix.Length; i++)
			{
				if (double.IsInfinity(matrix[i])) Debug.WriteLine("Matrix contains infinity value(s).");
				if (double.IsNaN(matrix[i])) Debug.WriteLine("Matrix contains NaN value(s).");
			}

			return true;
		}

		#endregion
	}
}
