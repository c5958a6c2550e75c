using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Parser is used to parse strings and produce various types.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Parse the given string to bool.
		/// </summary>
		public static bool BoolValue(string s, Module module)
		{
			// A missing XML attribute arrives as an empty string from GetAttribute, so it gets its
			// own message rather than a format error.
			if (s == string.Empty)
			{
				throw new FennoniaException(module, "Parsing error reading module configuration. Empty string is not a logical value. Probably missing XML element attribute or wrong attribute name.");
			}
			try
			{
				return bool.Parse(s);
			}
			catch (FormatException)
			{
				throw new FennoniaException(module, "Parsing error reading module configuration. \"" + s + "\" does not represent a logical value.");
			}
		}
		/// <summary>
		/// Parse the given string to double.
		/// </summary>
		public static double DoubleValue(string s, Module module)
		{
			if (s == string.Empty)
			{
				throw new FennoniaException(module, "Parsing error reading module configuration. Empty string is not a floating point number. Probably missing XML element attribute or wrong attribute name.");
			}
			try
			{
				// Parsing uses the current culture, as does the ToString in WriteConfig.
				return double.Parse(s);
			}
			catch (FormatException)
			{
				throw new FennoniaException(module, "Parsing error reading module configuration. \"" + s + "\" does not represent a floating point number.");
			}
		}
	}

	/// <summary>
	/// The module paints triangles in a triangle mesh according to the distance from a plane.
	/// </summary>
	[PortInfo("InputMesh","Triangle mesh to paint.")]
	[PortInfo("OutputMesh","Triangle mesh with point color attributes.")]
	[PortInfo("ElevationVector","Optional. Direction in which the elevation will be computed.")]
	public class Elevation : Module
	{
		/// <summary>
		/// Encapsulates methods for computing colors.
		/// </summary>
		private delegate ColorRGBA ColorMappingFunction(float elevation);

		/// <summary>
		/// The function which is currently used for coloring.
		/// </summary>
		private ColorMappingFunction ColorMap;

		/// <summary>
		/// Contains the selected colormapping.
		/// </summary>
		private ColorMapping colorMapping;

		/// <summary>
		/// The triangle mesh with computed triangle colors (output of the module) .
		/// </summary>
		private TriangleMesh outputMesh = null;
		/// <summary>
		/// The vector actually used by the current run. It comes from the optional port when
		/// connected, otherwise from userElevVector.
		/// </summary>
		private Vector3D elevationVector;

		// Configuration
		private Vector3D userElevVector;
		private string colorAttrName;
		private bool colorAttrDefault;

		/// <summary>
		/// Flag for reuse prevention.
		/// </summary>
		private bool setupInvoked;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Elevation()
		{
			// Defaults are elevation along +Z, the classic map, and the colour attribute named
			// after the ColorRGBA type.
			userElevVector = new Vector3D(0, 0, 1);
			ColorMap = new ColorMappingFunction(ColorMapClassic);
			colorMapping = ColorMapping.Classic;
			colorAttrDefault = true;
			colorAttrName = typeof(ColorRGBA).Name;
			outputMesh = null;
			
			AddInPort("InputMesh", typeof(TriangleMesh));
			AddInPort("ElevationVector", typeof(Vector3D), false);
			AddOutPort("OutputMesh", typeof(TriangleMesh));
		}

		#region Configuration-related accessors.
		/// <summary>
		/// Get/set the vector used to compute the elevation.
		/// </summary>
		internal Vector3D UserElevationVector
		{
			get
			{
				// Copies on both get and set so that outside code cannot change the configuration
				// through a shared reference.
				return (Vector3D)userElevVector.DeepCopy();
			}
			set
			{
				userElevVector = (Vector3D)value.DeepCopy();
			}
		}

		/// <summary>
		/// Get/set the color mapping.
		/// Used to select one of predefined functions.
		/// </summary>
		internal ColorMapping SelectedColorMapping
		{
			get
			{
				return colorMapping;
			}
			set
			{
				colorMapping = value;
				// Keeps ColorMap in step with colorMapping. Any new enum value needs a case here,
				// in WriteConfig and in ReadConfig.
				switch (value)
				{
					case ColorMapping.Classic:
						ColorMap = new ColorMappingFunction(ColorMapClassic);
						break;
					case ColorMapping.Burn:
						ColorMap = new ColorMappingFunction(ColorMapBurn);
						break;
					case ColorMapping.Gray:
						ColorMap = new ColorMappingFunction(ColorMapGray);
						break;
					case ColorMapping.Xray:
						ColorMap = new ColorMappingFunction(ColorMapXray);
						break;
					case ColorMapping.Copper:
						ColorMap = new ColorMappingFunction(ColorMapCopper);
						break;
					case ColorMapping.Sepia:
						ColorMap = new ColorMappingFunction(ColorMapSepia);
						break;
				}
			}
		}

		/// <summary>
		/// Get/set color attribute name. 
		/// Designed for configuration parsing.
		/// </summary>
		/// <remarks>
		/// When <code>isDefault==true</code> the <code>name</code> parameter is ignored and inner default value is used. 
		/// </remarks>
		/// <param name="name">Name of color attribute.</param>
		/// <param name="isDefault">True if use module's color attribute name false otherwise.</param>
		internal string GetColorAttrName(out bool isDefault)
		{
			isDefault = colorAttrDefault;
			return colorAttrName;
		}

		internal void SetColorAttrName(string name, bool isDefault)
		{
			colorAttrDefault = isDefault;
			// When the default is used, the passed name is ignored and the type name is restored.
			if (isDefault)
			{
				colorAttrName = typeof(ColorRGBA).Name;
				return;
			}
			colorAttrName = name;
		}

		#endregion

		/// <summary>
		/// Create an exact copy of this module.
		/// </summary>
		/// <returns>Copy of this module.</returns>
		public override Module DeepCopy()
		{
			Elevation elevation = (Elevation)base.DeepCopy();
			// Assigning through the setter rebuilds ColorMap as a delegate bound to the copy, not
			// to this instance.
			elevation.SelectedColorMapping = colorMapping;
			elevation.UserElevationVector = userElevVector;
			elevation.SetColorAttrName(colorAttrName, colorAttrDefault);
			return elevation;
		}

		/// <summary>
		/// <code>
		/// <configuration>
		/// <elevationVector x="#real" y="#real" z="#real"/>
		/// <colorMapping>#[Classic|Burn|Gray|Xray|Copper|Sepia]</colorMapping>
		/// <colorAttribute default="#[True|False]">
		/// #string
		/// </colorAttribute>
		/// </configuration>
		/// </code>
		/// </summary>
		/// <param name="config"></param>
		public override void WriteConfig(XmlElement config)
		{
			XmlElement vector = config.OwnerDocument.CreateElement("elevationVector");
			vector.SetAttribute("x", userElevVector.X.ToString());
			vector.SetAttribute("y", userElevVector.Y.ToString());
			vector.SetAttribute("z", userElevVector.Z.ToString());
			config.AppendChild(vector);

			XmlElement mapping = config.OwnerDocument.CreateElement("colorMapping");
			switch (colorMapping)
			{
				case ColorMapping.Classic:
					mapping.InnerText = "Classic";
					break;
				case ColorMapping.Burn:
					mapping.InnerText = "Burn";
					break;
				case ColorMapping.Gray:
					mapping.InnerText = "Gray";
					break;
				case ColorMapping.Xray:
					mapping.InnerText = "Xray";
					break;
				case ColorMapping.Copper:
					mapping.InnerText = "Copper";
					break;
				case ColorMapping.Sepia:
					mapping.InnerText = "Sepia";
					break;
			}
			config.AppendChild(mapping);

			XmlElement attr = config.OwnerDocument.CreateElement("colorAttribute");
			attr.SetAttribute("default", colorAttrDefault.ToString());
			attr.InnerText = colorAttrName;
			config.AppendChild(attr);
		}

		/// <summary>
		/// </summary>
		/// <param name="config"></param>
		public override void ReadConfig(XmlElement config)
		{
			string s;
			double x, y, z;
			foreach (XmlElement node in config.ChildNodes)
			{
				switch (node.Name)
				{
					case "elevationVector":
						s = node.GetAttribute("x");
						x = Parser.DoubleValue(s, this);
						s = node.GetAttribute("y");
						y = Parser.DoubleValue(s, this);
						s = node.GetAttribute("z");
						z = Parser.DoubleValue(s, this);
						userElevVector = new Vector3D(x, y, z);
						break;
					case "colorMapping":
						// Map names are matched case-insensitively after trimming. An unknown name
						// throws, leaving earlier settings from the same element list applied.
						switch (node.InnerText.Trim().ToLower())
						{
							case "classic":
								ColorMap = new ColorMappingFunction(ColorMapClassic);
								colorMapping = ColorMapping.Classic;
								break;
							case "burn":
								ColorMap = new ColorMappingFunction(ColorMapBurn);
								colorMapping = ColorMapping.Burn;
								break;
							case "gray":
								ColorMap = new ColorMappingFunction(ColorMapGray);
								colorMapping = ColorMapping.Gray;
								break;
							case "xray":
								ColorMap = new ColorMappingFunction(ColorMapXray);
								colorMapping = ColorMapping.Xray;
								break;
							case "copper":
								ColorMap = new ColorMappingFunction(ColorMapCopper);
								colorMapping = ColorMapping.Copper;
								break;
							case "sepia":
								ColorMap = new ColorMappingFunction(ColorMapSepia);
								colorMapping = ColorMapping.Sepia;
								break;
							default:
								throw new FennoniaException(this, "Error reading module configuration. \"" + node.InnerText.Trim() + "\" is not recognized as known color mapping function.");
						}
						break;
					case "colorAttribute":
						s = node.GetAttribute("default");
						colorAttrDefault = Parser.BoolValue(s, this);
						// The text is stored even when default is true, so a saved non-default
						// name survives a round trip.
						colorAttrName = node.InnerText.Trim();
						break;
					default:
						System.Console.WriteLine(Name + " warning:");
						System.Console.WriteLine("\"" + node.Name + "\" is not recognized as known module configuration tag - ignoring.");
						break;
				}
			}
		}

		/// <summary>
		/// Gui component selector.
		/// </summary>
		/// <returns>ModuleSetup object.</returns>
		public override ModuleSetup InvokeSetup()
		{
			// Opening the setup may change the configuration, so the next Execute must recompute
			// instead of reusing the cached output.
			setupInvoked = true; // Prevent subsequent module execution.
			return new ElevationSetup(this);
		}

		/// <summary>
		/// Main module logic method.
		/// </summary>
		public override void Execute()
		{
			// The previous output is reused only if the input mesh is unchanged, an output exists,
			// and the setup has not been opened since.
			if (IsDataSame("InputMesh") && (GetInPort("ElevationVector").Link == null || IsDataSame("ElevationVector")) && outputMesh != null && !setupInvoked)
			{
				SetOutput("OutputMesh", outputMesh, true);
				return;
			}
			// Optional synchronized input - overrides the parameter.
			setupInvoked = false;
			// A vector on the optional port takes precedence over the configured one, for this run
			// only.
			if (GetInput("ElevationVector") != null)
			{
				elevationVector = (Vector3D)GetInput("ElevationVector");
			}
			else
			{
				elevationVector = userElevVector;
			}
			// Required input points.
			TriangleMesh inputTriMesh = (TriangleMesh)GetInput("InputMesh");
			// The output carries over the input's transform, libraries, points, point attributes,
			// and triangle cells with their attributes, and adds one colour attribute.
			outputMesh = new TriangleMesh();
			outputMesh.Transform = inputTriMesh.Transform;
			foreach (string name in inputTriMesh.LibNames)
			{
				outputMesh.AddLibName(name);
			}
			outputMesh.Points = inputTriMesh.Points;
			foreach (string id in inputTriMesh.GetPointAttrsIds())
			{
				outputMesh.AddPointAttrs(id, inputTriMesh.GetPointAttrs(id));
			}
			string triType = inputTriMesh.GetCellIds(typeof(Triangle))[0];
			outputMesh.AddCells(triType, inputTriMesh.GetCells(triType));
			foreach (string id in inputTriMesh.GetCellAttrsIds(triType))
			{	
				outputMesh.AddCellAttrs(triType, id, inputTriMesh.GetCellAttrs(triType, id));
			}
			UniformDataArray pointColors = ComputePointColors(inputTriMesh);
			// The name depends on the colour attribute setting, so with the default it is the
			// ColorRGBA type name.
			outputMesh.AddPointAttrs(colorAttrName, pointColors);
			SetOutput("OutputMesh", outputMesh, false);
		}

		/// <summary>
		/// Color each point according to its elevation.
		/// </summary>
		/// <remarks>
		/// The color mapping function translates elevations from <0,1> to <r,g,b>.
		/// </remarks>
		/// <param name="inputTriMesh">Triangle mesh points.</param>
		/// <returns></returns>
		private UniformDataArray ComputePointColors(TriangleMesh inputTriMesh)
		{
			// For an empty mesh both loops are skipped and an empty colour array is returned.
			int count = inputTriMesh.Points.Count;
			double[] elevations = new double[count];

			// Compute elevations and find min and max.
			double elevMin = double.MaxValue;
			double elevMax = double.MinValue;
			UniformDataArray pointColors = new UniformDataArray(typeof(ColorRGBA), count);
			for (int i = 0; i < count; i++)
			{
				Point3D p = (Point3D)(inputTriMesh.Points[i]);
				double e = elevations[i] = ComputeElevation(p);
				if (e < elevMin) elevMin = e;
				if (e > elevMax) elevMax = e;
			}
			// Elevations are normalised to 0..1. For example, with elevations 2..6 the step is 4,
			// and a point at 3 maps to 0.25.
			double step = elevMax - elevMin;
			// A flat mesh, or a single point, gives a zero range. The step 1 then maps every point
			// to 0 rather than dividing by zero.
			if (step == 0) step = 1;

			// Translate the elevations to colors using the function.
			for (int i = 0; i < count; i++)
			{
				double e = (elevations[i]-elevMin)/step;
				pointColors[i] = (ColorRGBA)ColorMap((float)e);
			}
			return pointColors;
		}

		/// <summary>
		/// Compute elevation for the given point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		private double ComputeElevation(Point3D point)
		{
			// Dot product with the direction vector. Because the result is normalised afterwards,
			// scaling the vector by a positive factor leaves the colours unchanged, while negating
			// it reverses them.
			double elevation = elevationVector.X * point.X + elevationVector.Y * point.Y + elevationVector.Z * point.Z;
			return elevation;
		}

		/// <summary>
		/// Elevation translation to color.
		/// Mapps <0,1> to <r,g,b>.
		/// </summary>
		/// <param name="elevation">Elevation to code.</param>
		/// <returns>The coded color.</returns>
		private ColorRGBA ColorMapClassic(float elevation)
		{
			float red;
			float green;
			float blue;
			// Blue at 0, pure green at 0.5 and red at 1. For example, 0.25 gives (0, 0.5, 0.5).
			if (elevation < 0.5)
			{
				red = 0.0f;
				green = 2.0f * elevation;
				blue = (0.5f - elevation) * 2.0f;
			}
			else
			{
				red = (elevation - 0.5f) * 2.0f;
				green = (1.0f - elevation) * 2.0f;
				blue = 0.0f;
			}
			return new ColorRGBA(red, green, blue);
		}
		/// <summary>
		/// Elevation translation to color.
		/// Mapps <0,1> to <r,g,b>.
		/// </summary>
		/// <param name="elevation">Elevation to code.</param>
		/// <returns>The coded color.</returns>
		private ColorRGBA ColorMapBurn(float elevation)
		{
			float red;
			float green;
			float blue;
			// Black ramps to red over the first third, then to yellow over the second, then to
			// white over the last. For example, 0.5 gives (1, 0.5, 0).
			if (elevation < 1.0f / 3.0f)
			{
				red = elevation * 3.0f;
				green = 0.0f;
				blue = 0.0f;
			}
			else if (elevation < 2.0f / 3.0f)
			{
				red = 1.0f;
				green = (elevation - 1.0f / 3.0f) * 3.0f;
				blue = 0.0f;
			}
			else
			{
				red = 1.0f;
				green = 1.0f;
				blue = (elevation - 2.0f / 3.0f) * 3.0f;
			}
			return new ColorRGBA(red, green, blue);
		}
		/// <summary>
		/// Elevation translation to color.
		/// Mapps <0,1> to <r,g,b>.
		/// </summary>
		/// <param name="elevation">Elevation to code.</param>
		/// <returns>The coded color.</returns>
		private ColorRGBA ColorMapGray(float elevation)
		{
			return new ColorRGBA(elevation, elevation, elevation);
		}
		/// <summary>
		/// Elevation translation to color.
		/// Mapps <0,1> to <r,g,b>.
		/// </summary>
		/// <param name="elevation">Elevation to code.</param>
		/// <returns>The coded color.</returns>
		private ColorRGBA ColorMapXray(float elevation)
		{
			float red;
			float green;
			float blue;
			if (elevation < 1.0f / 3.0f)
			{
				red = elevation * 3.0f;
				green = 0.0f;
				blue = 0.0f;
			}
			else if (elevation < 2.0f / 3.0f)
			{
				red = 1.0f;
				green = (elevation - 1.0f / 3.0f) * 3.0f;
				blue = 0.0f;
			}
			else
			{
				red = 1.0f;
				green = 1.0f;
				blue = (elevation - 2.0f / 3.0f) * 3.0f;
			}
			float burnRed = red;
			red = (blue + 7.0f * elevation) / 8.0f;
			green = (green + 7.0f * elevation) / 8.0f;
			blue = (burnRed + 7.0f * elevation) / 8.0f;

			return new ColorRGBA(red, green, blue);

		}
		/// <summary>
		/// Elevation translation to color.
		/// Mapps <0,1> to <r,g,b>.
		/// </summary>
		/// <param name="elevation">Elevation to code.</param>
		/// <returns>The coded color.</returns>
		private ColorRGBA ColorMapCopper(float elevation)
		{
			float red;
			// Red saturates from 0.8 upward, so 1 gives (1, 0.8, 0.5).
			if (elevation < 0.8)
			{
				red = elevation * 1.25f;
			}
			else
			{
				red = 1.0f;
			}
			float green = elevation * 0.8f;
			float blue = elevation * 0.5f;

			return new ColorRGBA(red, green, blue);
		}
		/// <summary>
		/// Elevation translation to color.
		/// Mapps <0,1> to <r,g,b>.
		/// </summary>
		/// <param name="elevation">Elevation to code.</param>
		/// <returns>The coded color.</returns>
		private ColorRGBA ColorMapSepia(float elevation)
		{
			float red;
			float green;
			float blue;
			if (elevation < 1.0f / 3.0f)
			{
				red = elevation * 3.0f;
				green = 0.0f;
				blue = 0.0f;
			}
			else if (elevation < 2.0f / 3.0f)
			{
				red = 1.0f;
				green = (elevation - 1.0f / 3.0f) * 3.0f;
				blue = 0.0f;
			}
			else
			{
				red = 1.0f;
				green = 1.0f;
				blue = (elevation - 2.0f / 3.0f) * 3.0f;
			}
			// Blends the burn colour with twice the grey level, then takes the square root to
			// brighten. For example, 0.5 gives about (0.82, 0.71, 0.58).
			red = (float)Math.Sqrt((double)((red + 2.0f * elevation) / 3.0f));
			green = (float)Math.Sqrt((double)((green + 2.0f * elevation) / 3.0f));
			blue = (float)Math.Sqrt((double)((blue + 2.0f * elevation) / 3.0f));
			return new ColorRGBA(red, green, blue);
		}
	}
}
