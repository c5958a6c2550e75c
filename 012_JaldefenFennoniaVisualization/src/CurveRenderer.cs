/*
 * Shows a curve through a uniform array of Point2D values in a window of its own, and saves and
 * restores its drawing options as XML. Execute reads the 'Input' port and checks that the elements
 * are Point2D. It then closes any earlier panel and starts a new CurveRendererPanel, which is
 * given this module, on a separate thread; the options and the data sit in internal fields of this
 * module. WriteConfig writes each option as a child element under a fixed name, and ReadConfig
 * matches child elements by the same constants, so the two lists must be kept in step. A value
 * that fails to parse leaves its field unchanged and only writes a debug message.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Globalization;
using System.Threading;

namespace Jaldefen.Fennonia.Visualization
{
	///
	///<summary>
	/// Module for curve rendering. This module renders input uniform data array of Point2D using polyLine or Bezier interpolation.
	///</summary>
	///
	[ModuleInfo("Petr Kolar","Module for curve rendering. This module renders input uniform data array of Point2D using polyLine or Bezier interpolation.",
	 Assemblied = "2005-10-11",
	 IconName = "CurveRenderer.ico")]
	[PortInfo("Input","UniformDataArray of Point2D for rendering.")]
	public class CurveRenderer : Module
	{
		#region Private variables
		#region defaults
		/// <summary>
		/// Default canvas width and height and default number of segments along each axis, stored
		/// in the config as plain integers.
		/// </summary>
		internal const int def_max_x = 600;
		internal const int def_max_y = 400;
		internal const int def_x_segment_count = 10;
		internal const int def_y_segment_count = 10;
		
		internal const bool def_showXGrid = false;
		internal const bool def_showYGrid = false;
		internal const bool def_showXAxesLegend = false;
		internal const bool def_showYAxesLegend = false;		
		/// <summary>
		/// Default number of decimal places for the X and Y axis values.
		/// </summary>
		internal const int def_decPlaceCountX = 1;
		internal const int def_decPlaceCountY = 1;
		
		internal const bool def_showGraphMarks = true;
		internal const bool def_showGraphLine  = true;
		/// <summary>
		/// Default pen widths of the curve line and of the point marks, and the default mark size.
		/// </summary>
		internal const int def_graphLineWidth = 2;
		internal const int def_graphMarkLineWidth = 3;	
		internal const int def_graph_mark_size = 6;
		
		internal const bool def_showRectangle = false;
		internal const bool def_showIndexes = false;
		
		/// <summary>
		/// Color and Font values cannot be const, so these defaults are instance fields. Each new
		/// module creates its own three default Font objects, and the constructor hands those same
		/// objects to the current font fields.
		/// </summary>
		internal Color def_graphLineColor = Color.Blue;
		internal Color def_marksLineColor = Color.FromArgb(255,255,128,64);
		internal Color def_axesLineColor = Color.Black;
		internal Color def_axesTextColor = Color.Black;
		internal Color def_hMarksColor = Color.Red;
		
		internal Font def_axisFont = new Font(FontFamily.GenericSansSerif,8.0f,FontStyle.Bold);
		internal Font def_indexFont = new Font(FontFamily.GenericSansSerif,8.0f,FontStyle.Regular);
		internal Font def_hMarksFont = new Font(FontFamily.GenericSansSerif,8.0f,FontStyle.Bold);

		/// <summary>
		/// Curve drawing mode. ReadConfig matches its name without regard to case, so 'bezier' and
		/// 'Bezier' both select Bezier, and WriteConfig writes the name that ToString gives.
		/// </summary>
		internal enum Interpolation
		{
			PolyLine,Bezier		
		}
		
		internal const Interpolation def_interpolation = Interpolation.PolyLine;
		
		internal const bool def_allowHighlighting = true;
		
		internal const int def_hMarksSize = 8;
		internal const int def_hMarksLineWidth = 5;
		#endregion
		#region XML names
		/// <summary>
		/// Element names under the module's config element. Each must be unique, since ReadConfig
		/// picks the field to set only by the element's name.
		/// </summary>
		private const string XML_MAX_X = "canvasWidth";
		private const string XML_MAX_Y = "canvasHeight";
		private const string XML_X_SEGMENT_COUNT = "xSegmentCount";
		private const string XML_Y_SEGMENT_COUNT = "ySegmentCount";		
		private const string XML_SHOW_X_GRID = "showXGrid";
		private const string XML_SHOW_Y_GRID = "showYGrid";
		private const string XML_SHOW_X_AXES_LEGEND = "showXAxesLegend";
		private const string XML_SHOW_Y_AXES_LEGEND = "showYAxesLegend";
		private const string XML_DEC_PLACE_COUNT_X = "decPlaceCountX";
		private const string XML_DEC_PLACE_COUNT_Y = "decPlaceCountY";
		private const string XML_AXES_LINE_COLOR = "axesLineColor";
		private const string XML_AXES_TEXT_COLOR = "axesTextColor";
		private const string XML_AXES_FONT = "axesFont";
		private const string XML_SHOW_GRAPH_MARKS = "showGraphMarks";
		private const string XML_SHOW_GRAPH_LINE = "showGraphLine";
		private const string XML_GRAPH_LINE_WIDTH = "graphLineWidth";
		private const string XML_GRAPH_MARK_LINE_WIDTH = "graphMarkLineWidth";
		private const string XML_GRAPH_MARK_SIZE = "graphMarkSize";
		private const string XML_SHOW_RECTANGLE = "showRectangle";
		private const string XML_SHOW_INDEXES = "showIndexes";
		private const string XML_GRAPH_LINE_COLOR = "graphLineColor";
		private const string XML_MARKS_LINE_COLOR = "marksLineColor";
		private const string XML_INTERPOLATION = "interpolation";
		private const string XML_INDEX_FONT = "indexFont";
		private const string XML_ALLOW_HIGHLIGHTING = "allowHighlighting";
		private const string XML_H_MARKS_COLOR = "hMarksColor";
		private const string XML_H_MARKS_SIZE = "hMarksSize";
		private const string XML_H_MARKS_LINE_WIDTH = "hMarksLineWidth";
		private const string XML_H_MARKS_FONT = "hMarksFont";
		
		/// <summary>
		/// Attribute names of a color element. Each holds one ARGB channel as a decimal byte value,
		/// for example a='255' r='255' g='128' b='64' for the default marks color.
		/// </summary>
		private const string XML_COLOR_ALPHA = "a";
		private const string XML_COLOR_RED = "r";
		private const string XML_COLOR_GREEN = "g";
		private const string XML_COLOR_BLUE = "b";
		
		/// <summary>
		/// Attribute names of a font element, one for each argument of the six-argument Font
		/// constructor used in ParseFontNode.
		/// </summary>
		private const string XML_FONT_NAME = "name";
		private const string XML_FONT_SIZE = "size";
		private const string XML_FONT_UNITS = "units";
		private const string XML_FONT_STYLE = "style";
		private const string XML_FONT_GDI_CHARSET = "GdiCharSet";
		private const string XML_FONT_GDI_VERTICAL_FONT = "GdiVerticalFont";
		#endregion
		#endregion
		#region Properties
		/// <summary>
		/// Current options, set from the defaults by the constructor and field initializers and
		/// possibly overwritten by ReadConfig. The booleans with no initializer start as false, the
		/// same as their def_ constants, and interpolation starts as PolyLine, the enum's first
		/// member.
		/// </summary>
		internal Color axesLineColor;
		internal Color axesTextColor;
		internal Font  axisFont;		
		internal int   max_x = def_max_x;
		internal int   max_y = def_max_y;		
		internal int x_segment_count = def_x_segment_count;
		internal int y_segment_count = def_y_segment_count;
		internal bool  showXGrid;
		internal bool  showYGrid;
		internal bool  showXAxesLegend;
		internal bool  showYAxesLegend;
		internal int   decPlaceCountX = def_decPlaceCountX;
		internal int   decPlaceCountY = def_decPlaceCountY;
		internal bool  showRectangle;
		internal bool  showIndexes;
		internal Color graphLineColor;
		internal Color marksLineColor;
		internal Interpolation interpolation;
		internal Font  indexFont;
		internal bool  showGraphMarks = true;
		internal bool  showGraphLine = true;
		internal int   graphLineWidth = def_graphLineWidth;
		internal int   graphMarkLineWidth = def_graphMarkLineWidth;
		internal int   graph_mark_size = def_graph_mark_size;
		
		// Allow highlighting of point graphs or not
		internal bool allowHighlighting = def_allowHighlighting;
		

		// Coordination marks (color, font, size)
		internal Color hMarksColor;
		internal Font  hMarksFont;
		internal int   hMarksSize = def_hMarksSize;
		internal int   hMarksLineWidth = def_hMarksLineWidth;
		#endregion
		#region Variables
		/// Drawing panel
		internal CurveRendererPanel panel;
		/// <summary>
		/// Replaced on each Execute before the new panel is created.
		/// </summary>
		internal UniformDataArray data;
		#endregion
		#region Constructors
		///<summary>
		/// Default constructor
		///</summary>
		public CurveRenderer()
		{
			graphLineColor = def_graphLineColor;
			marksLineColor = def_marksLineColor;
			axesLineColor  = def_axesLineColor;
			axesTextColor  = def_axesTextColor;
			hMarksColor    = def_hMarksColor;
			axisFont       = def_axisFont;
			indexFont      = def_indexFont;
			hMarksFont     = def_hMarksFont;

			// The port is typed only as UniformDataArray; the element type is checked later, in
			// Execute.
			AddInPort("Input",typeof(UniformDataArray));
		}
		#endregion
		#region Public methods
		///<summary>
		/// Method sets DrawingPanel and creates its window
		///</summary>
		public override void Execute()
		{
			data = (UniformDataArray)GetInput("Input");
			// Any other element type throws FennoniaException before the old panel is touched, so
			// a wrong input leaves the current window open.
			if (data.ElemType == typeof(Point2D))
			{	
				/// Is DrawingPanel already shown?
				if (panel != null)
				{
					// An earlier window is closed and disposed on its own thread, so that each run
					// has at most one live panel.
					CurveRendererPanel oldPanel = panel;
					// A form with a created handle belongs to the thread that created it, so Close
					// and Dispose are posted there with BeginInvoke, which queues the call and
					// returns without waiting. Without a handle there is nothing to post to, so
					// both calls run directly here.
					if (oldPanel.IsHandleCreated)
						oldPanel.BeginInvoke(new MethodInvoker(delegate { oldPanel.Close(); oldPanel.Dispose(); }));
					else
					{
						oldPanel.Close();
						oldPanel.Dispose();
					}
				}
				/// Create new DrawingPanel
				panel = new CurveRendererPanel(this);

				// The panel runs on its own thread so that Execute returns at once. STA is
				// required for Windows Forms. The thread is a foreground one, so a program that
				// ends after its map (RunMap) keeps running until the panel is closed.
				Thread t = new Thread(new ThreadStart(RunRenderer));
				t.IsBackground = false;
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
			}
			else
				throw new FennoniaException(this,"Input array must consist of Point2D!");	
		}
		///<summary>
		/// Runs renderer
		/// NOTE: This method is public because of the background processing
		///</summary>
		public void RunRenderer()
		{
			// Entry point of the thread started in Execute, so Render runs on that STA thread and
			// not on the caller's.
			panel.Render();
		}
		/// <summary>
		/// Appends one child element per option. Integers and booleans go in as element text,
		/// colors and fonts as attributes of an empty element, and interpolation as its enum name.
		/// Booleans come out as 'True' or 'False', which Boolean.Parse in ReadConfig accepts.
		/// </summary>
		public override void WriteConfig(XmlElement config)
		{
			ConfigAppendNode(config,XML_MAX_X,max_x.ToString());
			ConfigAppendNode(config,XML_MAX_Y,max_y.ToString());
			ConfigAppendNode(config,XML_X_SEGMENT_COUNT,x_segment_count.ToString());
			ConfigAppendNode(config,XML_Y_SEGMENT_COUNT,y_segment_count.ToString());
			ConfigAppendNode(config,XML_DEC_PLACE_COUNT_X,decPlaceCountX.ToString());
			ConfigAppendNode(config,XML_DEC_PLACE_COUNT_Y,decPlaceCountY.ToString());
			ConfigAppendNode(config,XML_GRAPH_LINE_WIDTH,graphLineWidth.ToString());
			ConfigAppendNode(config,XML_GRAPH_MARK_LINE_WIDTH,graphMarkLineWidth.ToString());
			ConfigAppendNode(config,XML_GRAPH_MARK_SIZE,graph_mark_size.ToString());
			ConfigAppendNode(config,XML_H_MARKS_SIZE,hMarksSize.ToString());
			ConfigAppendNode(config,XML_H_MARKS_LINE_WIDTH,hMarksLineWidth.ToString());
			
			ConfigAppendColorNode(config,XML_AXES_LINE_COLOR,axesLineColor);
			ConfigAppendColorNode(config,XML_AXES_TEXT_COLOR,axesTextColor);
			ConfigAppendColorNode(config,XML_GRAPH_LINE_COLOR,graphLineColor);
			ConfigAppendColorNode(config,XML_MARKS_LINE_COLOR,marksLineColor);
			ConfigAppendColorNode(config,XML_H_MARKS_COLOR,hMarksColor);
			
			ConfigAppendNode(config,XML_SHOW_X_GRID,showXGrid.ToString());
			ConfigAppendNode(config,XML_SHOW_Y_GRID,showYGrid.ToString());
			ConfigAppendNode(config,XML_SHOW_X_AXES_LEGEND,showXAxesLegend.ToString());
			ConfigAppendNode(config,XML_SHOW_Y_AXES_LEGEND,showYAxesLegend.ToString());
			ConfigAppendNode(config,XML_SHOW_GRAPH_MARKS,showGraphMarks.ToString());
			ConfigAppendNode(config,XML_SHOW_GRAPH_LINE,showGraphLine.ToString());
			ConfigAppendNode(config,XML_SHOW_RECTANGLE,showRectangle.ToString());
			ConfigAppendNode(config,XML_SHOW_INDEXES,showIndexes.ToString());
			ConfigAppendNode(config,XML_ALLOW_HIGHLIGHTING,allowHighlighting.ToString());

			ConfigAppendFontNode(config,XML_AXES_FONT,axisFont);
			ConfigAppendFontNode(config,XML_INDEX_FONT,indexFont);
			ConfigAppendFontNode(config,XML_H_MARKS_FONT,hMarksFont);
			
			ConfigAppendNode(config,XML_INTERPOLATION,interpolation.ToString());
		}
		private void ConfigAppendNode(XmlElement config,string nodeName,string innerText)
		{
			// The element is created through the owning document, since a node can only be
			// appended into the document that created it.
			XmlElement child = config.OwnerDocument.CreateElement(nodeName);
			child.InnerText = innerText;
			config.AppendChild(child);
			return;
		}
		
		private void ConfigAppendColorNode(XmlElement config,string nodeName,Color color)
		{
			/// Create node
			XmlElement child = config.OwnerDocument.CreateElement(nodeName);
			// Each channel is written as its byte value, 0 to 255, which ParseColorNode passes
			// back to Color.FromArgb.
			child.SetAttribute(XML_COLOR_ALPHA,color.A.ToString());
			child.SetAttribute(XML_COLOR_RED,color.R.ToString());
			child.SetAttribute(XML_COLOR_GREEN,color.G.ToString());
			child.SetAttribute(XML_COLOR_BLUE,color.B.ToString());
			config.AppendChild(child);
			return;
		}
		private void ConfigAppendFontNode(XmlElement config,string nodeName,Font font)
		{
			// The size is written with the en-US format, so 8.25 comes out as '8.25' even under a
			// culture with a decimal comma. ParseFontNode reads it back with the same format.
			// Style uses the flags enum's ToString, so a combined style is written as 'Bold,
			// Italic', which Enum.Parse accepts.
			NumberFormatInfo nf = new CultureInfo("en-US",false).NumberFormat;
			XmlElement child = config.OwnerDocument.CreateElement(nodeName);
			child.SetAttribute(XML_FONT_NAME,font.Name.ToString());
			child.SetAttribute(XML_FONT_SIZE,font.Size.ToString(nf));
			child.SetAttribute(XML_FONT_UNITS,font.Unit.ToString());
			child.SetAttribute(XML_FONT_GDI_CHARSET,font.GdiCharSet.ToString());
			child.SetAttribute(XML_FONT_GDI_VERTICAL_FONT,font.GdiVerticalFont.ToString());
			child.SetAttribute(XML_FONT_STYLE,font.Style.ToString());
			config.AppendChild(child);
			return;	
		}
		
		/// <summary>
		/// Walks the child nodes in document order and sets the field chosen by each node's name.
		/// Unknown names are ignored, a later duplicate overwrites an earlier one, and a missing
		/// element leaves its field at its current value.
		/// </summary>
		public override void ReadConfig(XmlElement config)
		{
			foreach (XmlNode node in config.ChildNodes)
			{
				switch (node.Name)
				{
					case XML_MAX_X: ParseIntNode(node,ref max_x); break;
					case XML_MAX_Y: ParseIntNode(node,ref max_y); break;					
					case XML_X_SEGMENT_COUNT: ParseIntNode(node,ref x_segment_count); break;
					case XML_Y_SEGMENT_COUNT: ParseIntNode(node,ref y_segment_count); break;
					case XML_DEC_PLACE_COUNT_X: ParseIntNode(node,ref decPlaceCountX);break;
					case XML_DEC_PLACE_COUNT_Y: ParseIntNode(node,ref decPlaceCountY); break;
					case XML_GRAPH_LINE_WIDTH : ParseIntNode(node,ref graphLineWidth); break;
					case XML_GRAPH_MARK_LINE_WIDTH : ParseIntNode(node,ref graphMarkLineWidth); break;
					case XML_GRAPH_MARK_SIZE : ParseIntNode(node,ref graph_mark_size); break;
					case XML_H_MARKS_SIZE : ParseIntNode(node,ref hMarksSize); break;
					case XML_H_MARKS_LINE_WIDTH : ParseIntNode(node,ref hMarksLineWidth); break;
					
					
					case XML_AXES_LINE_COLOR : ParseColorNode(node,ref axesLineColor); break;
					case XML_AXES_TEXT_COLOR : ParseColorNode(node,ref axesTextColor); break;
					case XML_GRAPH_LINE_COLOR : ParseColorNode(node,ref graphLineColor); break;
					case XML_MARKS_LINE_COLOR : ParseColorNode(node,ref marksLineColor); break;
					case XML_H_MARKS_COLOR : ParseColorNode(node,ref hMarksColor); break;
					
					case XML_SHOW_X_GRID : ParseBoolNode(node,ref showXGrid); break;
					case XML_SHOW_Y_GRID : ParseBoolNode(node,ref showYGrid); break;
					case XML_SHOW_X_AXES_LEGEND : ParseBoolNode(node,ref showXAxesLegend); break;
					case XML_SHOW_Y_AXES_LEGEND : ParseBoolNode(node,ref showYAxesLegend); break;
					
					case XML_SHOW_GRAPH_MARKS : ParseBoolNode(node,ref showGraphMarks); break;
					case XML_SHOW_GRAPH_LINE : ParseBoolNode(node,ref showGraphLine); break;					
					case XML_SHOW_RECTANGLE : ParseBoolNode(node,ref showRectangle); break;
					case XML_SHOW_INDEXES : ParseBoolNode(node,ref showIndexes); break;
					case XML_ALLOW_HIGHLIGHTING : ParseBoolNode(node,ref allowHighlighting); break;
					
					case XML_AXES_FONT : ParseFontNode(node,ref axisFont); break;
					case XML_INDEX_FONT : ParseFontNode(node,ref indexFont); break;
					case XML_H_MARKS_FONT : ParseFontNode(node,ref hMarksFont); break;
					
					case XML_INTERPOLATION : 
						try
						{
							// The third argument makes the match case-insensitive. A name that
							// matches no member throws, and the previous mode stays.
							interpolation = (Interpolation) Enum.Parse(typeof(Interpolation),node.InnerText,true);
						}
						catch (Exception)
						{
							ParseErrorDebugLn("Interpolation parsing error in the node: '" + node.Name + "'");
						}
						break;		
				}
			}
		}
		/// <summary>
		/// Int32.Parse uses the current culture. On any failure, such as empty text or a number
		/// beyond the int range, intValue keeps its value and a debug line is written.
		/// </summary>
		private void ParseIntNode(XmlNode node,ref int intValue)
		{
			try
			{
				intValue = Int32.Parse(node.InnerText);
			}
			catch (Exception)
			{
				ParseErrorDebugLn("Integer parsing error in the node: '" + node.Name + "'");
			}
			return;
		}
		
		/// <summary>
		/// The color changes only if all four attributes parse and each lies in 0 to 255, because
		/// Color.FromArgb throws outside that range. A missing attribute or a node that is not an
		/// element also leaves the color unchanged.
		/// </summary>
		private void ParseColorNode(XmlNode node,ref Color color)
		{
			try
			{
				XmlElement elem = (XmlElement) node;
				int a = Int32.Parse(elem.GetAttribute(XML_COLOR_ALPHA));
				int r = Int32.Parse(elem.GetAttribute(XML_COLOR_RED));
				int g = Int32.Parse(elem.GetAttribute(XML_COLOR_GREEN));
				int b = Int32.Parse(elem.GetAttribute(XML_COLOR_BLUE));
				color = Color.FromArgb(a,r,g,b);
			}
			catch (Exception)
			{
				ParseErrorDebugLn("Color parsing error in the node: '" + node.Name + "'");
			}
		}
		/// <summary>
		/// Boolean.Parse accepts 'True' or 'False' in any letter case, with white space around it.
		/// Anything else keeps boolValue.
		/// </summary>
		private void ParseBoolNode(XmlNode node,ref bool boolValue)
		{
			try
			{
				boolValue = Boolean.Parse(node.InnerText);
			}
			catch (Exception)
			{
				ParseErrorDebugLn("Boolean parsing error in the node: '" + node.Name + "'");
			}
		}
		
		/// <summary>
		/// The Font is built only after all six attributes parse, so one bad attribute leaves the
		/// old Font in place. Unit and style are enum names matched without regard to case, and the
		/// size is read with the same en-US format that ConfigAppendFontNode wrote.
		/// </summary>
		private void ParseFontNode(XmlNode node,ref Font font)
		{
			try
			{
				NumberFormatInfo nf = new CultureInfo("en-US",false).NumberFormat;
				XmlElement elem = (XmlElement) node;
				string name = elem.GetAttribute(XML_FONT_NAME);
				float  size = Single.Parse(elem.GetAttribute(XML_FONT_SIZE),nf);
				GraphicsUnit unit = (GraphicsUnit) Enum.Parse(typeof(GraphicsUnit),
					elem.GetAttribute(XML_FONT_UNITS),true);
				FontStyle style = (FontStyle) Enum.Parse(typeof(FontStyle),elem.GetAttribute(XML_FONT_STYLE),
					true);
				byte gdiCharSet = Byte.Parse(elem.GetAttribute(XML_FONT_GDI_CHARSET));
				bool gdiVerticalFont = Boolean.Parse(elem.GetAttribute(XML_FONT_GDI_VERTICAL_FONT));
				font = new Font(name,size,style,unit,gdiCharSet,gdiVerticalFont);
			}
			catch (Exception)
			{
				ParseErrorDebugLn("Font parsing error in the node: '" + node.Name + "'");	
			}
		}
		/// <summary>
		/// Every parse error goes only to WriteDebug, and ReadConfig then goes on with the next
		/// node.
		/// </summary>
		private void ParseErrorDebugLn(string message)
		{
			string error = "An error occurred while ReadConfig(): " + message;
			this.WriteDebug(error);	
		}
		public override ModuleSetup InvokeSetup()
		{
			return null;
		}
		#endregion	
	}
}
