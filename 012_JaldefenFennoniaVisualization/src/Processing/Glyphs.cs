using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Glyph shapes a glyph module can place when no glyph grid is connected.
	/// </summary>
	public enum GlyphType
	{
		Arrow,
		Box,
		Cone,
		Cylinder,
		Sphere
	}

	/// <summary>
	/// Base of the modules that place a copy of a glyph at the points of a grid, oriented and
	/// scaled by a point attribute. The glyph is the grid on the subclass's "UnstrGridGlyphIn" port
	/// when one is connected, otherwise the shape chosen by GlyphType with GlyphParameters.
	/// </summary>
	public abstract class Glyphs : Module
	{
		/// <summary>
		/// The glyph placed at each point, set by GetInputGlyph.
		/// </summary>
		protected Glyph3D glyph;

		/// <summary>
		/// The grid of glyphs sent out by the subclass.
		/// </summary>
		protected UnstrGrid outputGrid;

		private string attributeName = "";
		private string attributeType = "Vector3D";
		private bool maskPoints = false;
		private int maxGlyphs = 1000;
		private bool randomMode = false;
		private bool orient = true;
		private bool useScale = false;
		private bool useGlobalScale = false;
		private double globalScale = 1.0;
		private bool keepAtributes = false;
		private bool addIndexes = false;
		private string originalAttributeName = "Original";
		private string indexAttributeName = "Index";
		private GlyphType glyphType = GlyphType.Arrow;
		private string glyphParameters = "";

		protected Glyphs()
		{
			AddPorts();
		}

		/// <summary>
		/// Name of the point attribute that orients and scales the glyphs.
		/// </summary>
		public string AttributeName { get { return attributeName; } set { attributeName = value; } }

		/// <summary>
		/// Element type name of that attribute: Normal3D, Vector3D, Scalar or Integer.
		/// </summary>
		public string AttributeType { get { return attributeType; } set { attributeType = value; } }

		/// <summary>
		/// Places at most MaxGlyphs glyphs, spread over the points.
		/// </summary>
		public bool MaskPoints { get { return maskPoints; } set { maskPoints = value; } }

		public int MaxGlyphs { get { return maxGlyphs; } set { maxGlyphs = value; } }

		/// <summary>
		/// With MaskPoints, picks the points at random instead of at even steps.
		/// </summary>
		public bool RandomMode { get { return randomMode; } set { randomMode = value; } }

		/// <summary>
		/// Turns the glyph's z axis along the vector or normal attribute.
		/// </summary>
		public bool Orient { get { return orient; } set { orient = value; } }

		/// <summary>
		/// Scales each glyph by the attribute's value (magnitude of vectors).
		/// </summary>
		public bool UseScale { get { return useScale; } set { useScale = value; } }

		public bool UseGlobalScale { get { return useGlobalScale; } set { useGlobalScale = value; } }

		public double GlobalScale { get { return globalScale; } set { globalScale = value; } }

		/// <summary>
		/// Copies the attribute value of its point to every point of a glyph.
		/// </summary>
		public bool KeepAtributes { get { return keepAtributes; } set { keepAtributes = value; } }

		/// <summary>
		/// Adds the index of its point to every point of a glyph.
		/// </summary>
		public bool AddIndexes { get { return addIndexes; } set { addIndexes = value; } }

		public string OriginalAttributeName { get { return originalAttributeName; } set { originalAttributeName = value; } }

		public string IndexAttributeName { get { return indexAttributeName; } set { indexAttributeName = value; } }

		/// <summary>
		/// Shape used when no glyph grid is connected (chosen in the setup's shape list).
		/// </summary>
		[ReadOnly(true)]
		public GlyphType GlyphType { get { return glyphType; } set { glyphType = value; } }

		/// <summary>
		/// The shape's parameters as its setup panel lists them, separated by ';' (empty: the
		/// shape's defaults).
		/// </summary>
		[ReadOnly(true)]
		public string GlyphParameters { get { return glyphParameters; } set { glyphParameters = value; } }

		/// <summary>
		/// Adds the module's ports; called by the constructor.
		/// </summary>
		protected virtual void AddPorts()
		{
		}

		/// <summary>
		/// Reads the input and sends out the grid of glyphs.
		/// </summary>
		protected abstract void ProccesInput();

		public override void Execute()
		{
			ProccesInput();
		}

		public override ModuleSetup InvokeSetup()
		{
			return new GlyphsSetup(this);
		}

		/// <summary>
		/// Sets glyph to the connected glyph grid (its Point3D points and Triangle cells), or to
		/// the chosen shape.
		/// </summary>
		protected void GetInputGlyph()
		{
			UnstrGrid userGlyph = (UnstrGrid)GetInput("UnstrGridGlyphIn");
			if (userGlyph == null)
			{
				glyph = CreateGlyph(glyphType, ParameterList());
				return;
			}
			glyph = new Glyph3D();
			for (int i = 0; i < userGlyph.Points.Count; i++)
				glyph.GlyphPoints.Add((Point3D)userGlyph.Points[i]);
			foreach (UniformDataArray cells in userGlyph.GetCells(typeof(Triangle)))
				for (int i = 0; i < cells.Count; i++)
					glyph.GlyphCells.Add((Triangle)cells[i]);
		}

		/// <summary>
		/// The parameters of GlyphParameters as a list.
		/// </summary>
		internal List<string> ParameterList()
		{
			List<string> list = new List<string>();
			if (glyphParameters != "")
				list.AddRange(glyphParameters.Split(';'));
			return list;
		}

		/// <summary>
		/// Builds a shape from the parameters in the order its panel's GetParametrs lists them;
		/// an empty list gives the shape's defaults.
		/// </summary>
		internal static Glyph3D CreateGlyph(GlyphType type, List<string> p)
		{
			bool defaults = p.Count == 0;
			switch (type)
			{
				case GlyphType.Box:
					return new Box(Box.DefXLenght, Box.DefYLenght, Box.DefZLenght, Box.DefCenter);
				case GlyphType.Cone:
					if (defaults)
						return new Cone(Cone.DefResolution, Cone.DefHeigth, Cone.DefRadius, Cone.DefCapping, Cone.DefCenter);
					return new Cone(int.Parse(p[0], Globals.nfi), double.Parse(p[2], Globals.nfi), double.Parse(p[1], Globals.nfi),
						bool.Parse(p[6]), new Center(double.Parse(p[3], Globals.nfi), double.Parse(p[4], Globals.nfi), double.Parse(p[5], Globals.nfi)));
				case GlyphType.Cylinder:
					if (defaults)
						return new Cylinder(Cylinder.DefResolution, Cylinder.DefHeigth, Cylinder.DefRadius, Cylinder.DefCapping, Cylinder.DefCenter);
					return new Cylinder(int.Parse(p[6], Globals.nfi), double.Parse(p[0], Globals.nfi), double.Parse(p[1], Globals.nfi),
						bool.Parse(p[5]), new Center(double.Parse(p[2], Globals.nfi), double.Parse(p[3], Globals.nfi), double.Parse(p[4], Globals.nfi)));
				case GlyphType.Sphere:
					if (defaults)
						return new Sphere(Sphere.DefPhiRes, Sphere.DefThetaRes, Sphere.DefRadius, Sphere.DefCenter);
					return new Sphere(int.Parse(p[2], Globals.nfi), int.Parse(p[0], Globals.nfi), double.Parse(p[1], Globals.nfi),
						new Center(double.Parse(p[3], Globals.nfi), double.Parse(p[4], Globals.nfi), double.Parse(p[5], Globals.nfi)));
				default:
					if (defaults)
						return new Arrow(Arrow.DefTipResolution, Arrow.DefTipRadius, Arrow.DefTipLength,
							Arrow.DefShaftResoluion, Arrow.DefShaftRadius, Arrow.DefArrowLength);
					return new Arrow(int.Parse(p[0], Globals.nfi), double.Parse(p[2], Globals.nfi), double.Parse(p[3], Globals.nfi),
						int.Parse(p[4], Globals.nfi), double.Parse(p[5], Globals.nfi), double.Parse(p[1], Globals.nfi));
			}
		}

		/// <summary>
		/// Rotation that turns the z axis (the axis of the shapes) into the direction of normal.
		/// </summary>
		protected Transform3D AddRotation(Normal3D normal)
		{
			Transform3D rotation = new Transform3D();
			rotation.AddRotationY((float)Math.Atan2(normal.Nx, normal.Nz));
			rotation.AddRotationX((float)-Math.Asin(normal.Ny / normal.Abs()));
			return rotation;
		}

		/// <summary>
		/// Fills cells with the glyph's triangles for up to count glyphs, glyph i pointing at the
		/// i-th block of glyph.GlyphPoints.Count points.
		/// </summary>
		protected void AddCells(ref UniformDataArray cells, int count, ref Glyph3D glyph)
		{
			int pointCount = glyph.GlyphPoints.Count;
			int cellCount = glyph.GlyphCells.Count;
			int index = 0;
			for (int i = 0; i < count && index + cellCount <= cells.Count; i++)
			{
				int offset = i * pointCount;
				foreach (Triangle t in glyph.GlyphCells)
					cells[index++] = new Triangle(t.V1 + offset, t.V2 + offset, t.V3 + offset);
			}
		}
	}
}
