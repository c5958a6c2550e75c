using System;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
   /// <summary>
   /// Function for converting 2D cell color bitmap to 2D point scalar attributes.
   /// New point values are computed from nearby cell colors as their average color intensity.
   /// Border points are computed from the adjacent cells only.
   /// An alpha channel of input color is also considered in the computation.
   /// Color intensity can be computed using one of four available methods: Gray, Red, Green, Blue.
   /// In case of Gray, the value of new point is computed using light brightness equation:
   /// (R + G + B) / 3. For other options the value of a point is computed using just red, green or
   /// blue channel of input colors' intensity values.
   /// </summary>
   [PortInfo("InputGrid", "Regular 2D grid with cell color attributes. Typically a bitmap image.")]
   [PortInfo("OutputGrid", "Regular 2D grid with point color attributes.")]
   public class CalculateDisplace : Module
   {
      #region Inner types
      
      /// <summary>
      /// Auxiliary delegate type representing color intensity function
      /// that maps from RGBA color to a single real value.
      /// </summary>
      /// <param name="color">Color</param>
      /// <returns>Color intensity (real number from 0.0 to 1.0)</returns>
      private delegate double ColorIntensityFunction(ColorRGBA color);
      #endregion
      
      #region Data members

      /// <summary>
      /// Delegated function implementing selected color to gray-level intensity conversion.
      /// </summary>
      private ColorIntensityFunction Intensity;
      /// <summary>
      /// Name of used color processing function.
      /// </summary>
      private ColorFunction colorFunction;
      /// <summary>
      /// The main computation output.
      /// </summary>
      private RegGrid2D outputGrid;
      
      /// <summary>
      /// Color attribute name.
      /// This string says what attribute should be read from cell type bitmap.
      /// </summary>
      private string colorAttrName;
      /// <summary>
      /// Scalar attribute name.
      /// This string says how computed intensity scalars should be named in output point type grid.
      /// </summary>
      private string scalarAttrName;
      /// <summary>
      /// Is color attribute name default?
      /// </summary>
      private bool colorAttrDefault;
      /// <summary>
      /// Is scalar attribute name default?
      /// </summary>
      private bool scalarAttrDefault;

      #endregion
      
      #region Constructors

      /// <summary>
      /// Constructor for CalculateDisplace class.
      /// </summary>
      public CalculateDisplace()
      {
         // decide which function to use for computing vertex intensity
         // according to chosen color type to use for computation
         this.Intensity = GetGrayIntensity; // standard grayscale

         // by default, compute point intensity values from red, green and blue
         // cell values mapped into one grayscale (unlike setting Intensity to GetRedIntensity() etc.)
         this.colorFunction = ColorFunction.Gray;
         
         // by default, use standard (accepted) color attribute name
         this.colorAttrDefault = true;
         // The default name is the attribute type's own class name. GetColorAttrName reports
         // whether the default is in use through a separate flag rather than by comparing names.
         this.colorAttrName = typeof(ColorRGBA).Name;

         // by default, use standard (accepted) scalar attribute name
         this.scalarAttrDefault = true;
         this.scalarAttrName = typeof(Scalar).Name;

         // initial setting: no computation yet
         this.outputGrid = null;

         // setup module ports
         base.AddInPort("InputGrid", typeof(RegGrid2D));
         base.AddOutPort("OutputGrid", typeof(RegGrid2D));
      }
      #endregion

      #region Public interface
      
      /// <summary>
      /// Creates a module that is identical to the copied module.
      /// </summary>
      /// <returns>A copy of this module.</returns>
      public override Module DeepCopy()
      {
         // The color function is assigned through the property so that the Intensity delegate is
         // rebuilt to match. Copying only the field would leave the copy on the gray function.
         CalculateDisplace copy = (CalculateDisplace)base.DeepCopy();
         copy.SelectedColorFunction = this.colorFunction;
         // don't forget to preserve attribute name settings
         copy.SetColorAttrName(this.colorAttrName, this.colorAttrDefault);
         copy.SetScalarAttrName(this.scalarAttrName, this.scalarAttrDefault);
         return copy;
      }
      
      /// <summary>
      /// Provides read-only access to the colorAttrName private data field.
      /// isDefault is required, because there is no simple method of determining
      /// whether colorAttrName and the name of standard Jaldefen.Fennonia.Numerics.ColorRGBA
      /// class are equal and so it is not clear whether the setting is standard or not.
      /// </summary>
      /// <value>Is colorAttrName equal to Jaldefen.Fennonia.Numerics.ColorRGBA class name.</value>
      internal string GetColorAttrName(out bool isDefault)
      {
         isDefault = this.colorAttrDefault;
         return this.colorAttrName;
      }
      
      /// <summary>
      /// Provides write access to the colorAttrName private data field.
      /// See the paired get accessor method for explanation.
      /// </summary>
      /// <param name="name">New colorAttrName value.</param>
      /// <param name="isDefault">Will colorAttrName be equal to Jaldefen.Fennonia.Numerics.ColorRGBA class name.</param>
      internal void SetColorAttrName(string name, bool isDefault)
      {
         this.colorAttrDefault = isDefault;
         this.outputGrid = null;
         // When isDefault is true, the supplied name is ignored and the class name is used.
         if (!isDefault)
            this.colorAttrName = name;
         else
            this.colorAttrName = typeof(ColorRGBA).Name;
      }
      
      /// <summary>
      /// Provides read-only access to the scalarAttrName private data field.
      /// isDefault is required, because there is no simple method of determining
      /// whether scalarAttrName and the name of standard Jaldefen.Fennonia.Numerics.Scalar
      /// class are equal and so it is not clear whether the setting is standard or not.
      /// </summary>
      /// <value>Is scalarAttrName equal to Jaldefen.Fennonia.Numerics.Scalar class name.</value>
      internal string GetScalarAttrName(out bool isDefault)
      {
         isDefault = this.scalarAttrDefault;
         return this.scalarAttrName;
      }
      
      /// <summary>
      /// Provides write access to the scalarAttrName private data field.
      /// See the paired get accessor method for explanation.
      /// </summary>
      /// <param name="name">New scalarAttrName value.</param>
      /// <param name="isDefault">Will scalarAttrName be equal to Jaldefen.Fennonia.Numerics.Scalar class name.</param>
      internal void SetScalarAttrName(string name, bool isDefault)
      {
         this.scalarAttrDefault = isDefault;
         this.outputGrid = null;
         // When isDefault is true, the supplied name is ignored and the class name is used.
         if (!isDefault)
            this.scalarAttrName = name;
         else
            this.scalarAttrName = typeof(Scalar).Name;
      }

      /// <summary>
      /// Provides access to the selected color to gray-level conversion function.
      /// </summary>
      /// <value>One of four available color functions.</value>
      internal ColorFunction SelectedColorFunction
      {
         get
         {
            return this.colorFunction;
         }
         // Intensity and colorFunction must always change together. This setter and ReadConfig are
         // where both are set.
         set
         {
            // remember choice
            this.colorFunction = value;
            this.outputGrid = null;
            // select implementation
            switch (value)
            {
               case ColorFunction.Gray:
                  this.Intensity = GetGrayIntensity;
                  break;
               case ColorFunction.Red:
                  this.Intensity = GetRedIntensity;
                  break;
               case ColorFunction.Green:
                  this.Intensity = GetGreenIntensity;
                  break;
               case ColorFunction.Blue:
                  this.Intensity = GetBlueIntensity;
                  break;
            }  // end switch
         }
      }
      #endregion
      
      #region Module functions implementation
      
      /// <summary>
      /// Writes the current settings of the module config.
      /// </summary>
      /// <param name="config">The element into which to write the settings.</param>
      public override void WriteConfig(XmlElement config)
      {
         // color function setting
         XmlElement cfn = config.OwnerDocument.CreateElement("colorFunction");
         // The texts written here are matched by ReadConfig after trimming and lower-casing, so
         // their case does not matter on reading.
         switch (this.colorFunction)
         {
            case ColorFunction.Gray: cfn.InnerText = "Gray";
               break;
            case ColorFunction.Red: cfn.InnerText = "Red";
               break;
            case ColorFunction.Green: cfn.InnerText = "Green";
               break;
            case ColorFunction.Blue: cfn.InnerText = "Blue";
               break;
         }
         config.AppendChild(cfn);
         
         // color attribute name setting
         XmlElement cattr = config.OwnerDocument.CreateElement("colorAttribute");
         // This writes the bool as "True" or "False"; the value is read back with
         // Parser.BoolValue.
         cattr.SetAttribute("default", this.colorAttrDefault.ToString());
         cattr.InnerText = this.colorAttrName;
         config.AppendChild(cattr);

         // scalar attribute name setting
         XmlElement sattr = config.OwnerDocument.CreateElement("scalarAttribute");
         sattr.SetAttribute("default", this.scalarAttrDefault.ToString());
         sattr.InnerText = this.scalarAttrName;
         config.AppendChild(sattr);
      }

      /// <summary>
      /// Reads a new module configuration.
      /// </summary>
      /// <param name="config">The element-tree from which to read the new configuration.</param>
      public override void ReadConfig(XmlElement config)
      {
         // Only element children are expected. Unknown tags produce a console warning and are
         // skipped, while an unknown color function name throws.
         foreach (XmlElement childElem in config.ChildNodes)
         {
            switch (childElem.Name)
            {
               case "colorFunction":
                  // Matching is case-insensitive, so "Gray", "gray" and " GRAY " all select the
                  // gray function.
                  switch (childElem.InnerText.Trim().ToLower())
                  {
                     case "gray":
                        this.Intensity = GetGrayIntensity;
                        this.colorFunction = ColorFunction.Gray;
                        break;
                     case "red":
                        this.Intensity = GetRedIntensity;
                        this.colorFunction = ColorFunction.Red;
                        break;
                     case "green":
                        this.Intensity = GetGreenIntensity;
                        this.colorFunction = ColorFunction.Green;
                        break;
                     case "blue":
                        this.Intensity = GetBlueIntensity;
                        this.colorFunction = ColorFunction.Blue;
                        break;
                     default:
                        throw new FennoniaException(this, "Error reading module configuration. "
                                                     + "\"" + childElem.InnerText.Trim() + "\" "
                                                     + "is not recognized as known color processing function.");
                  } // end switch for color conversion functions
                  break; // end case "colorFunction"
                  
               case "colorAttribute":
                  string isDef = childElem.GetAttribute("default");
                  this.colorAttrDefault = Parser.BoolValue(isDef, this);
                  // The name is stored as read, whatever the default flag says.
                  this.colorAttrName = childElem.InnerText.Trim();
                  break;
                  
               case "scalarAttribute":
                  string isScalDef = childElem.GetAttribute("default");
                  this.scalarAttrDefault = Parser.BoolValue(isScalDef, this);
                  this.scalarAttrName = childElem.InnerText.Trim();
                  break;
                  
               default:
                  Console.WriteLine(this.Name + " warning:");
                  Console.WriteLine("\"" + childElem.Name 
                                    + "\" is not recognized as known module configuration tag - ignoring.");
                  break;
            } // end switch
         } // end foreach
      }

      /// <summary>
      /// Invokes a graphical setup interface of the module.
      /// </summary>
      /// <returns>A new graphical setup interface.</returns>
      public override ModuleSetup InvokeSetup()
      {
         return new CalculateDisplaceSetup(this);
      }

      /// <summary>
      /// Executes the algorithm.
      /// </summary>
      public override void Execute()
      {
         // if cached output is valid, use it instead of new computation
         if (IsDataSame("InputGrid") && (outputGrid != null))
         {
            SetOutput("OutputGrid", outputGrid, true);
            return;
         }
         
         // read input
         RegGrid2D inputGrid = (RegGrid2D)GetInput("InputGrid");
         
         // create new output grid.
         outputGrid = new RegGrid2D(inputGrid.Height, inputGrid.Width);

         // copy all inherited data
         foreach (string libName in inputGrid.LibNames)
            outputGrid.AddLibName(libName);
         foreach (string attrId in inputGrid.GetPointAttrIds())
            outputGrid.AddPointAttrs(attrId, inputGrid.GetPointAttrs(attrId));
         foreach (string acattrId in inputGrid.GetCellAttrIds())
            outputGrid.AddCellAttrs(acattrId, inputGrid.GetCellAttrs(acattrId));

         // find cell color attributes
         string foundColorAttrName;
         // The search may return an attribute under a different name than the one requested. That
         // case is reported as a warning below and does not stop the run.
         UniformDataArray2D cellColors = AttributeFinder.FindCellAttrib(inputGrid, this.colorAttrName, 
                                                                        typeof(ColorRGBA), out foundColorAttrName);
         // check results of searching
         if (cellColors == null) 
            throw new FennoniaException(this, "Elevation bitmap does not contain any cell color attributes.");
         // A mismatch is not an error; the attribute that was found is used.
         if (foundColorAttrName != this.colorAttrName) 
         {
            Console.WriteLine(this.Name + " warning:");
            Console.WriteLine("\"" + this.colorAttrName + "\" cell attribute not found or has wrong type.");
            Console.WriteLine("Using \"" + foundColorAttrName + "\" attribute instead.");
         }

         // compute new point scalar attribute values
         UniformDataArray2D pointScalars = ComputePointColors(cellColors);

         // add computed attribute to point attribute set (with scalarAttrName name)
         outputGrid.AddPointAttrs(this.scalarAttrName, pointScalars);
         
         // output the result
         SetOutput("OutputGrid", outputGrid, false);
      }
      
      /// <summary>
      /// Compute 2D grid of scalar attributes by color interpolation from cell color attributes.
      /// </summary>
      /// <param name="cellColors">Color attributes of cells.</param>
      /// <returns>2D grid of scalar points of dimensions
      /// (bitmap.Height + 1) x (bitmap.Width + 1).</returns>
      private UniformDataArray2D ComputePointColors(UniformDataArray2D cellColors)
      {
         // number of points in a row/column - different to pixel dimensions
         int pointsColumns = cellColors.Width + 1;
         // Points sit at pixel corners, so a W x H bitmap gives (W+1) x (H+1) points. For example,
         // a 3 x 2 bitmap gives 4 x 3 points.
         int pointRows = cellColors.Height + 1;

         UniformDataArray2D resultPoints;
        
         // this check is mandatory: if any dimension of bitmap is 0, error occurs in a value computation
         if (pointsColumns < 2 || pointRows < 2)
            throw new FennoniaException(this, "Elevation bitmap is empty (size " + (pointsColumns - 1) + "x" 
                                       + (pointRows - 1) + " pixels).");

         // compute number of point by a bit different algorithm:
         // - for general (i,j) : av(bitmapPix(i,j))
         // - for borders: av(cell1), av(cell2)
         // - for corners: cell
         // where cell1, cell2 are two adjacent array elements and
         //       cell is the only array element
         
         //
         //    -----------
         //    | 0 | 1 | 2 |           +->
         //    -----------  0 ... N   |
         //    | 3 | 4 | 5 |           |
         //    -----------  N+1 ... A  v
         //
         
         // allocate 2D grid of scalar intensities
         resultPoints = new UniformDataArray2D(typeof(Jaldefen.Fennonia.Numerics.Scalar), pointRows, pointsColumns);
         
         // compute corners
         resultPoints[0, 0] = new Scalar(Intensity((ColorRGBA)cellColors[0, 0]));
         // Corner point (pointRows-1, 0) touches only the last pixel row's first pixel, because
         // pixel rows end at pointRows-2.
         resultPoints[pointRows - 1, 0] = new Scalar(Intensity((ColorRGBA)cellColors[pointRows - 2, 0]));
         resultPoints[0, pointsColumns - 1] = new Scalar(Intensity((ColorRGBA)cellColors[0, pointsColumns - 2]));
         resultPoints[pointRows - 1, pointsColumns - 1] = new Scalar(
            Intensity((ColorRGBA)cellColors[pointRows - 2, pointsColumns - 2]));

         // compute top and bottom borders (but not corners) (two)
         for (int j = 1; j < pointsColumns - 1; j++)
         {
            // Top and bottom border points average the two pixels on either side of the point. For
            // example, intensities 0.2 and 0.6 give 0.4.
            resultPoints[0, j] = new Scalar(lerp(Intensity((ColorRGBA)cellColors[0, j - 1]), 
                                                 Intensity((ColorRGBA)cellColors[0, j])));
            resultPoints[pointRows - 1, j] = new Scalar(lerp(Intensity((ColorRGBA)cellColors[pointRows - 2, j - 1]), 
                                                             Intensity((ColorRGBA)cellColors[pointRows - 2, j])));
         }
         // left and right borders (but not corners) (two)
         for (int i = 1; i < pointRows - 1; i++)
         {
            // Left and right border points average the pixel above and the pixel below.
            resultPoints[i, 0] = new Scalar(lerp(Intensity((ColorRGBA)cellColors[i - 1, 0]), 
                                                 Intensity((ColorRGBA)cellColors[i, 0])));
            resultPoints[i, pointsColumns - 1] = new Scalar(lerp(Intensity((ColorRGBA)cellColors[i - 1, pointsColumns - 2]), 
                                                                 Intensity((ColorRGBA)cellColors[i, pointsColumns - 2])));
         }
         // computing inner points
         for (int j = 1; j < pointsColumns - 1; j++)
         {
            for (int i = 1; i < pointRows - 1; i++)
            {
               // An inner point (i, j) is the mean of the four pixels sharing that corner, from
               // rows i-1..i and columns j-1..j. For example, 0, 0.4, 0.4 and 0.8 give 0.4.
               resultPoints[i, j] = new Scalar(blin(Intensity((ColorRGBA)cellColors[i - 1, j - 1]), 
                                                    Intensity((ColorRGBA)cellColors[i - 1, j]), 
                                                    Intensity((ColorRGBA)cellColors[i, j - 1]), 
                                                    Intensity((ColorRGBA)cellColors[i, j])));
            }
         }

         return resultPoints;
      }
      
      /// <summary>
      /// Compute color intensity (as grayscale) including transparency issues.
      /// </summary>
      /// <param name="color">One RGBA color.</param>
      /// <returns>Color intensity as double value (from range 0.0 - 1.0).</returns>
      double GetGrayIntensity(ColorRGBA color)
      {
         // Alpha scales the result, so a fully transparent pixel contributes 0 whatever its color.
         // For example, R=1, G=0.5, B=0 and A=0.5 give 0.5 * 0.5 = 0.25.
         return (color.RedF + color.GreenF + color.BlueF) / 3.0 * color.AlphaF;
      }

      /// <summary>
      /// Compute red intensity including transparency issues.
      /// </summary>
      /// <param name="color">One RGBA color.</param>
      /// <returns>Color intensity as double value (from range 0.0 - 1.0).</returns>
      double GetRedIntensity(ColorRGBA color)
      {
         // A fully transparent pixel gives 0; the other channels are ignored.
         return color.RedF * color.AlphaF;
      }

      /// <summary>
      /// Compute green intensity including transparency issues.
      /// </summary>
      /// <param name="color">One RGBA color.</param>
      /// <returns>Color intensity as double value (from range 0.0 - 1.0).</returns>
      double GetGreenIntensity(ColorRGBA color)
      {
         return color.GreenF * color.AlphaF;
      }

      /// <summary>
      /// Compute blue intensity including transparency issues.
      /// </summary>
      /// <param name="color">One RGBA color.</param>
      /// <returns>Color intensity as double value (from range 0.0 - 1.0).</returns>
      double GetBlueIntensity(ColorRGBA color)
      {
         return color.BlueF * color.AlphaF;
      }
      
      /// <summary>
      /// Auxiliary linear interpolation function.
      /// </summary>
      /// <param name="a">First real number to interpolate.</param>
      /// <param name="b">Second real number to interpolate.</param>
      /// <returns>Interpolated number: (a + b) / 2.0.</returns>
      private double lerp(double a, double b)
      {
         // This is the plain midpoint. There is no weighting, because a border point is
         // equidistant from its two pixels.
         return (a + b) / 2.0;
      }
      
      /// <summary>
      /// Auxiliary bilinear interpolation function.
      /// </summary>
      /// <param name="a">First real number to interpolate.</param>
      /// <param name="b">Second real number to interpolate.</param>
      /// <param name="c">Third real number to interpolate.</param>
      /// <param name="d">Fourth real number to interpolate.</param>
      /// <returns>Interpolated number: (a + b + c + d) / 4.0.</returns>
      private double blin(double a, double b, double c, double d)
      {
         // This is the unweighted mean of the four pixels around an inner point.
         return (a + b + c + d) / 4.0;
      }
      #endregion
   }
}
