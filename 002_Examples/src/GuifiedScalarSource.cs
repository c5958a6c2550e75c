using System;

using System.Xml;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Windows.Forms;

namespace Examples
{
	/// <summary>
	/// Bear in mind that this is neither a module nor a property which is represented in DataEditor.
	/// It will be displayed in the GUI representation of the module setup. 
	/// </summary>
	[TypeConverter(typeof(CoordsConverter))]
	public class Coordinates 
	{
		int x;
		int y;

		public int X 
		{
			get { return x; }
			set { x = value; }
		}

		public int Y
		{
			get { return y; }
			set { y = value; }
		}

	}


	
	/// <summary>
	/// Lets the property grid edit Coordinates as one "x, y" text line and also expand it into X
	/// and Y.
	/// </summary>
	class CoordsConverter : ExpandableObjectConverter 
	{
		
		// Override CanConvertFrom to accept strings.
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type t) 
		{
			if (t == typeof(string))
				return true;
			// Always call the base to see if it can perform the conversion.
			return base.CanConvertFrom(context, t);
		}

		// Override ConvertFrom to parse "x, y" strings.
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo info, object value) 
		{
			// Override the ConvertFrom method of TypeConverter.
			if (value is string) 
			{
				// Any parse failure, including no comma or a non-integer part, falls through to
				// the single ArgumentException below.
				try 
				{
					string valueStr = (string)value;
					int index = valueStr.IndexOf(',');
					if (index != -1) 
					{
						string xStr = valueStr.Substring(0, index);
						// Everything after the first comma becomes y, so "1, 2, 3" fails to parse
						// instead of dropping the extra part.
						string yStr = valueStr.Substring(index + 1, valueStr.Length - index - 1);
						// int.Parse accepts the space that ConvertTo writes after the comma, so
						// "3, 4" round-trips to X=3, Y=4.
						int xInt = int.Parse(xStr);
						int yInt = int.Parse(yStr);
						Coordinates cs = new Coordinates();

						cs.X = xInt;
						cs.Y = yInt;
						return cs;
					}
				} 
				catch 
				{
				}
				throw new ArgumentException("Can not convert '" + (string)value + "' to type Coordinates");
			}
			// Always call the base to see if it can perform the conversion.
			return base.ConvertFrom(context, info, value);
		}
		
		// Override ConvertTo to produce "x, y" strings.
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) 
		{
			// Override the ConvertTo method of TypeConverter.
			if (destType == typeof(string) && value is Coordinates) 
			{
				Coordinates cs = (Coordinates)value;
				// This must stay parseable by ConvertFrom: the first comma splits X from Y.
				return cs.X.ToString() + ", " + cs.Y.ToString();
			}
			// Always call the base to see if it can perform the conversion.
			return base.ConvertTo(context, culture, value, destType);
		}

		// Override StandardValuesSupported to return true.
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true;
		}
		
		// Override StandardValuesExclusive to return false.
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			// Not exclusive, so the user may type any "x, y" besides the listed ones.
			return false; 
		}
		
		// Override GetStandardValues to populate the values list
		// with valid values, which are defined in an array.
		static TypeConverter.StandardValuesCollection defaultValues;
		
		/// <summary>
		/// The list holds strings, which the grid passes back through ConvertFrom when one is
		/// picked.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{
			return defaultValues;
		}
		
		static CoordsConverter()
		{
			string[] realCoordsArray;

			realCoordsArray = new string[] {"1, 0", "1, 1", "1, 2", "1, 3", "1, 4" };

			// Pass the strings array to the TypeConverter.
			// StandardValuesCollection constructor.
			// Initialize the standard values collection.
			defaultValues = new TypeConverter.StandardValuesCollection(realCoordsArray);
		
		}

	} 
	


	/// <summary>
	/// Summary description for GuifiedScalarSource.
	/// </summary>
	
	[ModuleInfo( "Jan Novak", "Source of one scalar number", IconName = "numbersource.ico", 
		Assemblied = "2005-05-27" )]
	[PortInfo("output", "Vrátí číslo")]
	[DefaultProperty("Coords")]
	public class GuifiedScalarSource : GuifiedModule
	{
		/// <summary>
		/// Only this field is saved by WriteConfig and copied by DeepCopy; the flag and coordinates
		/// are not.
		/// </summary>
		internal double number;
		Scalar output;

		public GuifiedScalarSource()
		{
			AddOutPort("output", typeof(Scalar));
		}
		
		[CategoryAttribute("Module Setup"),
		DescriptionAttribute("The value for output.")]
		public double Number
		{
			get { return number; }
			set { number = value; }
		}
		
		internal bool bnumber;

		[CategoryAttribute("Module Setup"),
		DescriptionAttribute("Showing bool representation in setup GUI."),
		RefreshPropertiesAttribute(RefreshProperties.Repaint)]
		public bool BoolNumber
		{
			get { return bnumber; }
			set { bnumber = value; }
		}

		internal Coordinates coords;
		[CategoryAttribute("Module Setup"),
		DescriptionAttribute("Showing nested properties representation.")]
		public Coordinates Coords
		{
			get { return coords; }
			set { coords = value; }
		}
		
		[CategoryAttribute("Module Info"),
		 DescriptionAttribute("Version of the module.")]
		public string Version
		{
			get { return "0.5.1"; }
		}	
		
		/// <summary>
		/// This is a usefull workaround in the case of necessity to show empty lines
		/// in module setup GUI. Just declare this property. Name it like NetSetup*.
		/// Module searches all its properties to find if some name of some property begins
		/// on NetSetup*. If it is so than it displays empty line. 
		/// </summary>
		[Browsable(false)]
		public int NetSetupProperty
		{
			get { return 0;}
			// Writes are ignored on purpose; the property exists only for its NetSetup name
			// prefix.
			set { ; }
		}

		
		public override void Execute()
		{
			// Scalar is a value type, so output needs no creation; the constructor adds its port.
			output.Value = number;
			SetOutput("output", output);
		}
		
		public override void WriteConfig(XmlElement config)
		{
			// Globals.nfi is used on both write and read, so the saved text parses the same
			// whatever the UI culture.
			config.InnerText = number.ToString(Globals.nfi);
		}
		
		public override void ReadConfig(XmlElement config)
		{
			number = Double.Parse(config.InnerText, Globals.nfi);
		}

		public override Module DeepCopy()
		{
			GuifiedScalarSource tmp = (GuifiedScalarSource)base.DeepCopy();

			tmp.number = number;

			return( tmp );
		}

	}


}
