/*
 * Turns one point attribute of an unstructured grid into glyph geometry. ProccesInput finds the
 * attribute whose name and element-type name match AttributeName and AttributeType, checks that
 * the points are Point3D, and passes both arrays to CreateOutputUnstrGridFromUnstrGrid. That
 * method sizes the output point, triangle, index and attribute arrays as glyph count times glyph
 * size, then AddGlyphs builds triangles with AddCells and fills points through AddPoints, which
 * dispatches on the attribute type to one of four loops. Each loop picks source points through
 * GetIndex and writes a transformed copy of the glyph's vertices into consecutive slots; the
 * random mode relies on glyph.UsedIndexes, which AddGlyphs allocates before any index is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;


namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfoAttribute("UnstrGridOut", "Output Unstrgrid that contains glyphs")]
    [PortInfoAttribute("UnstrGridIn", "Unstrgrid from which point attributes will be created glyphs ")]
    [PortInfoAttribute("UnstrGridGlyphIn", "User defined glyph")]
    public class GlyphsFromUnstrGrid : Glyphs
    {
		
		protected override void AddPorts()
		{
			base.AddInPort("UnstrGridIn", typeof(UnstrGrid));
			// Registered with an extra false argument, unlike the other two ports; ProccesInput
			// never reads this port by name, and the glyph is obtained through GetInputGlyph
			// instead.
			base.AddInPort("UnstrGridGlyphIn", typeof(UnstrGrid), false);
			base.AddOutPort("UnstrGridOut", typeof(UnstrGrid));
		}

		/// <summary>
		/// Takes the first attribute whose id equals AttributeName and whose element type name
		/// equals AttributeType; a name match with the wrong type is skipped and the scan
		/// continues. A full match on non-Point3D points throws at once instead of searching on,
		/// and a null grid or no match at all also throws.
		/// </summary>
		protected override void ProccesInput()
		{
			UnstrGrid myUnstrGrid = (UnstrGrid)base.GetInput("UnstrGridIn");
			if (myUnstrGrid == null)
				throw new FennoniaException(this, "Invalid input, only Unstrgrid is neede");
			
			ICollection<String> pointAttrs = myUnstrGrid.GetPointAttrsIds();
			// The id collection is copied into an array so it can be walked by index.
			String[] pointAttrsArr = new String[pointAttrs.Count];
			pointAttrs.CopyTo(pointAttrsArr, 0);
			for(int i = 0; i < pointAttrsArr.Length; i++)
			{
				if(pointAttrsArr[i].Equals(AttributeName))
				{
					UniformDataArray myArray = myUnstrGrid.GetPointAttrs(pointAttrsArr[i]);
					if(myArray.ElemType.Name.Equals(AttributeType))
					{
						if(myUnstrGrid.Points.ElemType.Name.Equals("Point3D"))
						{
							CreateOutputUnstrGridFromUnstrGrid(myUnstrGrid.Points, myArray);
							return;
						}
						else
						{
							throw new FennoniaException(this, "Invalid point type: " + myUnstrGrid.Points.ElemType.Name + ", only Point3D type is allowed");
						}
					}
				}
			}
			throw new FennoniaException(this, "Atribute " + AttributeName + " (" + AttributeType + ") wasn't found");
		}

		/// <summary>
		/// GetInputGlyph runs before any size is read from this.glyph. With MaskPoints on, at most
		/// MaxGlyphs glyphs are made (10 points and MaxGlyphs 4 give 4), otherwise one per point;
		/// this count must agree with the outputCount the fill loops compute. A glyph with 5
		/// vertices and 6 triangles on 4 points needs 20 output points and 24 cells.
		/// </summary>
		private void CreateOutputUnstrGridFromUnstrGrid(UniformDataArray points, FennoniaArray aributes)
		{
			GetInputGlyph();
			
			outputGrid = new UnstrGrid();
			int outCount;
			if (MaskPoints == true)
				outCount = Math.Min(MaxGlyphs ,points.Count);
			else
				outCount = points.Count;
			UniformDataArray outPoints = new UniformDataArray(typeof(Point3D), outCount * this.glyph.GlyphPoints.Count);
			UniformDataArray outCells = new UniformDataArray(typeof(Triangle), outCount * this.glyph.GlyphCells.Count);
			UniformDataArray outIndexes = null;
			UniformDataArray outAttributes = null;
			// Index and attribute arrays are per output vertex, so every vertex of a glyph repeats
			// its source point's value.
			if (KeepAtributes)
				outAttributes = new UniformDataArray(aributes.ElemType, outCount * this.glyph.GlyphPoints.Count);

			if (AddIndexes)
				outIndexes = new UniformDataArray(typeof(Numerics.Integer), outCount * this.glyph.GlyphPoints.Count);
			AddGlyphs(ref outPoints, ref outCells, ref points, ref aributes, ref this.glyph, ref outIndexes, ref outAttributes);
			outputGrid.AddCells("Triangle", outCells);
			outputGrid.Points = outPoints;
			if (AddIndexes)
				outputGrid.AddPointAttrs(IndexAttributeName, outIndexes);
			if(KeepAtributes)
				outputGrid.AddPointAttrs(OriginalAttributeName, outAttributes);
			base.SetOutput("UnstrGridOut", outputGrid);
		}


		/// <summary>
		/// Returns the next source point index. Callers pass their stride as step, a float
		/// accumulator starting at 0 as floatIndex, and an int cursor as randomIndex. Sequentially
		/// it returns the floor of the accumulator and advances it by the stride: 10 points with
		/// MaxGlyphs 4 give stride 2.5 and indices 0, 2, 5, 7. A stride of exactly 1, meaning no
		/// masking, always takes this path, so every point is used in order even in RandomMode.
		/// </summary>
		protected int GetIndex(float step, ref Random rand, int maxIndex, ref float floatIndex, ref int randomIndex)
		{
			int outIndex;
			int limit = 10000;
			if (RandomMode == true && step!= 1)
			{
				// Draws from [0, maxIndex) until an index not yet marked in glyph.UsedIndexes
				// appears, giving up after limit draws; the chosen index is then marked so no
				// point receives two glyphs.
				int _R = rand.Next(0, maxIndex);
				int i = 0;
				for (; i < limit && glyph.UsedIndexes[_R] == true; _R = rand.Next(0, maxIndex), i++)
				{
				}
				if (i == limit)
				{
					// The fallback walks forward from the cursor to the next unused slot; the
					// cursor is passed by ref, so later fallbacks resume where the previous one
					// stopped.
					while(glyph.UsedIndexes[randomIndex] == true)
						randomIndex++;
					outIndex = randomIndex;
					glyph.UsedIndexes[randomIndex] = true;
				}
				else
				{
					outIndex = _R;
					glyph.UsedIndexes[_R] = true;
				}
			}
			else
			{
				outIndex = (int)Math.Floor(floatIndex);
				floatIndex += step;
			}
			return outIndex;
		}

		/// <summary>
		/// Chooses the fill loop by element type name; only Normal3D, Vector3D, Scalar and Integer
		/// are accepted, and any other type throws after AddGlyphs has already run AddCells.
		/// </summary>
		private void AddPoints(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref UniformDataArray inputPoints, ref FennoniaArray inputAttributes, ref Glyph3D glyph, ref UniformDataArray outputAttributes)
		{
			if(inputAttributes.ElemType.Name.Equals( "Normal3D"))
			{
				AddPointsWithNomalAtr(ref outputPoints, ref outputIndexes, ref inputPoints, ref inputAttributes, ref glyph, ref outputAttributes);
			}
			else if(inputAttributes.ElemType.Name.Equals("Vector3D"))
			{
				AddPointsWithVectorAtr(ref outputPoints, ref outputIndexes, ref inputPoints, ref inputAttributes,ref glyph, ref outputAttributes);
			}
			else if(inputAttributes.ElemType.Name.Equals("Scalar"))
			{
				AddPointsWithScalarAtr(ref outputPoints, ref outputIndexes, ref inputPoints, ref inputAttributes, ref glyph, ref outputAttributes);
			}
			else if(inputAttributes.ElemType.Name.Equals("Integer"))
			{
				AddPointsWithIntegerAtr(ref outputPoints, ref outputIndexes, ref inputPoints, ref inputAttributes, ref glyph, ref outputAttributes);
			}
			else
			{
				throw new FennoniaException( this, "Invalid atribute type: " + inputAttributes.ElemType.Name);
			}
		}

		/// <summary>
		/// For each selected point builds a transform of translation to the point, optional
		/// rotation toward the normal, optional size from the normal's magnitude and optional
		/// GlobalScale, then writes every glyph vertex through it into the next block starting at
		/// outPointIndex.
		/// </summary>
		private void AddPointsWithNomalAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref UniformDataArray inputPoints, ref FennoniaArray inputAttributes, ref Glyph3D glyph, ref UniformDataArray outputAttributes)
		{
			Point3D inPoint;
			Transform3D transform = new Transform3D();
			Normal3D normal;
			float min = 0f;
			float max = 1f;
			float add;
			// Seeded from the tick count, so random-mode selections differ between runs.
			Random rand = new Random(Environment.TickCount);
			float floatIndex;
			float count = 0;
			float step;
			float randomIndex = 0;

			int outputCount;
			// The stride is input points per glyph; when masking is off or MaxGlyphs is not below
			// the point count it is 1 and every point gets a glyph.
			if (MaxGlyphs < inputPoints.Count && MaskPoints == true)
			{
				outputCount = MaxGlyphs;
				floatIndex = (float) inputPoints.Count / (float) MaxGlyphs;
			}
			else
			{
				outputCount = inputPoints.Count;
				floatIndex = 1;
			}
			// step only drives progress reporting, taking count from 0 toward 1 over the loop.
			step = 1.0f / outputCount;
			// The magnitude range is taken over all input points, not only the selected ones; with
			// UseScale off, min 0 and max 1 remain unused.
			if(UseScale == true)
			{
				normal  = (Normal3D) inputAttributes[0];
				min = max = (float) normal.Abs();
				for(int i = 1; i < inputPoints.Count; i++)
				{
					float temp = (float) ((Normal3D) inputAttributes[i]).Abs();
					if(temp < min)
						min = temp;
					else if (temp > max)
						max = temp;
				}
			}
			float interval = max - min;
			int outPointIndex = 0;
			int outGlyphIndex = 0;
			
			for(int i = 0; i < outputCount; i++)
			{
				// The stride goes in as step, randomIndex is the float accumulator despite its
				// name, and outGlyphIndex serves as the random fallback cursor.
				int inIndex = GetIndex(floatIndex, ref rand, inputPoints.Count - 1, ref randomIndex, ref outGlyphIndex);
				normal  = (Normal3D) inputAttributes[inIndex];
				inPoint = (Point3D) inputPoints[inIndex];
				transform.SetTranslation((float)inPoint.X, (float)inPoint.Y, (float)inPoint.Z);
				// A zero-length normal has no direction, so rotation is skipped for it.
				if(Orient == true && normal.Abs() > 0)
				{
					Transform3D rotX = AddRotation(normal);
					transform *= rotX;
				}
				// Magnitudes map linearly onto 0.1 to 1.1: with magnitudes from 2 to 6, a normal
				// of length 4 gives (4-2)/4+0.1 = 0.6. The 0.1 offset keeps the smallest value
				// from producing a zero-size glyph, and an interval of 0 (all magnitudes equal)
				// skips size scaling instead of dividing by zero.
				if(UseScale == true && interval != 0)
				{
					add = ((float) (normal.Abs() - min))/ interval;
					add += 0.1f; 
					transform.AddScale(add, add, add);
				}
				if(UseGlobalScale == true)
				{
					transform.AddScale((float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
				}
				for(int j = 0; j < glyph.GlyphPoints.Count; j++)
				{
					outputPoints[outPointIndex] = transform.Transform(glyph.GlyphPoints[j]);
					if(AddIndexes == true)
						outputIndexes[outPointIndex] = new Numerics.Integer(inIndex);
					if(KeepAtributes == true)
						outputAttributes[outPointIndex] = normal;
					outPointIndex++;
				}
				ProgressInfo((float) count, 1, 2);
				count += step;
			}

		}

		/// <summary>
		/// Same flow as the Normal3D loop, except the vector is converted to a Normal3D only for
		/// AddRotation, while the stored attribute stays the original Vector3D.
		/// </summary>
		private void AddPointsWithVectorAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref UniformDataArray inputPoints, ref FennoniaArray inputAttributes,ref Glyph3D glyph, ref UniformDataArray outputAttributes)
		{
			Point3D inPoint;
			Transform3D transform = new Transform3D();
			Vector3D normalYZ; //pouzite misto aj na vektor, nemusi to vadit
			Random rand = new Random(Environment.TickCount);
			float floatIndex;
			float count = 0;
			float min = 0f;
			float max = 1f;
			float add, step;
			float randomIndex = 0;

			int outputCount = inputPoints.Count;
			if (MaxGlyphs < inputPoints.Count && MaskPoints == true)
			{
				outputCount = MaxGlyphs;
				floatIndex = (float) inputPoints.Count / (float) MaxGlyphs;
			}
			else
			{
				outputCount = inputPoints.Count;
				floatIndex = 1;
			}
			step = 1.0f / outputCount;
			if(UseScale == true)
			{
				normalYZ  = (Vector3D) inputAttributes[0];
				min = max = (float) normalYZ.Abs();
				for(int i = 1; i < inputPoints.Count; i++)
				{
					float temp = (float) ((Vector3D) inputAttributes[i]).Abs();
					if(temp < min)
						min = temp;
					else if (temp > max)
						max = temp;
				}
			}
			float interval = max - min;
			int outPointIndex = 0;
			int outGlyphIndex = 0;
			
			for(int i = 0; i < outputCount; i++)
			{
				int inIndex = GetIndex(floatIndex, ref rand, inputPoints.Count - 1, ref randomIndex, ref outGlyphIndex);
				inPoint     = (Point3D)  inputPoints[inIndex];
				transform.SetTranslation((float)inPoint.X, (float)inPoint.Y, (float)inPoint.Z);
				normalYZ    = (Vector3D) inputAttributes[inIndex];
				if(Orient == true && normalYZ.Abs() > 0 )
				{
					Transform3D rotX = AddRotation(new Normal3D(normalYZ.X, normalYZ.Y ,normalYZ.Z));
					transform *= rotX;
				}

				if(UseScale == true && interval != 0)
				{
					add = ((float) (normalYZ.Abs() - min))/ interval;
					add += 0.1f; 
					transform.AddScale(add, add, add);
				}
				if(UseGlobalScale == true)
				{
					transform.AddScale((float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
				}
				for(int j = 0; j < glyph.GlyphPoints.Count; j++)
				{
					outputPoints[outPointIndex] = transform.Transform(glyph.GlyphPoints[j]);
					if(AddIndexes == true)
						outputIndexes[outPointIndex] = new Numerics.Integer(inIndex);
					if(KeepAtributes == true)
						outputAttributes[outPointIndex] = normalYZ;
					outPointIndex++;
				}
				ProgressInfo((float) count, 1, 2);
				count += step;
			}
		}

		/// <summary>
		/// Like the Normal3D loop but without orientation; the signed scalar value, not a
		/// magnitude, sets the size, and max2 collects the largest value while max later holds the
		/// range.
		/// </summary>
		private void AddPointsWithScalarAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref UniformDataArray inputPoints, ref FennoniaArray inputAttributes, ref Glyph3D glyph, ref UniformDataArray outputAttributes)
		{
			Point3D inPoint;
			Transform3D transform = new Transform3D();
			Random rand = new Random(Environment.TickCount);
			float floatIndex;
			float floatAp = 0;
			float max;
			float min = 0f;
			float val;
			float max2 = 1f;
			float count = 0;
			float step;

			int outputCount = inputPoints.Count;
			if (MaxGlyphs < inputPoints.Count && MaskPoints == true)
			{
				outputCount = MaxGlyphs;
				floatIndex = (float) inputPoints.Count / (float) MaxGlyphs;
			}
			else
			{
				outputCount = inputPoints.Count;
				floatIndex = 1;
			}
			
			step = 1.0f / outputCount;

			if(UseScale == true)
			{
				min = max2 = (Scalar) inputAttributes[0];
				for(int i = 1; i < inputPoints.Count; i++)
				{
					float temp = (Scalar) inputAttributes[i];
					if(temp < min)
						min = temp;
					else if (temp > max2)
						max2 = temp;
				}
			}
			// Values from -1 to 3 give a range of 4, so a value of 1 scales by (1+1)/4+0.1 = 0.6;
			// a range of 0 disables size scaling below.
			max = max2 - min;
			int outPointIndex = 0;
			int outGlyphIndex = 0;
			

			for(int i = 0; i < outputCount; i++)
			{
				// floatAp is the sequential accumulator and outGlyphIndex the random fallback
				// cursor.
				int inIndex = GetIndex(floatIndex, ref rand, inputPoints.Count - 1, ref floatAp, ref outGlyphIndex);
				inPoint     = (Point3D) inputPoints[inIndex];
				transform.SetTranslation((float)inPoint.X, (float)inPoint.Y, (float)inPoint.Z);

				if(UseScale == true && max != 0)
				{
					val = ((Scalar) inputAttributes[inIndex] + -min)/max;
					val += 0.1f; 
					transform.AddScale(val, val, val);
				}
				if(UseGlobalScale == true)
				{
					transform.AddScale((float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
				}
				for(int j = 0; j < glyph.GlyphPoints.Count; j++)
				{
					outputPoints[outPointIndex] = transform.Transform(glyph.GlyphPoints[j]);
					if(AddIndexes == true)
						outputIndexes[outPointIndex] = new Numerics.Integer(inIndex);
					if(KeepAtributes == true)
						outputAttributes[outPointIndex] = (Scalar) inputAttributes[inIndex];
					outPointIndex++;
				}
				ProgressInfo((float) count, 1, 2);
				count += step;
			}
		}

		/// <summary>
		/// Same as the Scalar loop, with Integer values converted to float for the range and the
		/// size factor.
		/// </summary>
		private void AddPointsWithIntegerAtr(ref UniformDataArray outputPoints, ref UniformDataArray outputIndexes, ref UniformDataArray inputPoints, ref FennoniaArray inputAttributes,ref Glyph3D glyph, ref UniformDataArray outputAttributes)
		{
			Point3D inPoint;
			Transform3D transform = new Transform3D();
			Random rand = new Random(Environment.TickCount);
			float floatIndex;
			float floatAp = 0;
			float count = 0;
			float min = 0f;
			float max2 = 1f;
			float step;
			float val;
			float max;

			int outputCount = inputPoints.Count;
			if (MaxGlyphs < inputPoints.Count && MaskPoints == true)
			{
				outputCount = MaxGlyphs;
				floatIndex = (float) inputPoints.Count / (float) MaxGlyphs;
			}
			else
			{
				outputCount = inputPoints.Count;
				floatIndex = 1;
			}
			step = 1.0f / outputCount;
			if(UseScale == true)
			{
				min = max2 = (Integer) inputAttributes[0];
				for(int i = 1; i < inputPoints.Count; i++)
				{
					float temp = (Integer) inputAttributes[i];
					if(temp < min)
						min = temp;
					else if (temp > max2)
						max2 = temp;
				}
			}
			max = max2 - min;
			int outPointIndex = 0;
			

			int outGlyphIndex = 0;
			for(int i = 0; i < outputCount; i++)
			{
				int inIndex = GetIndex(floatIndex, ref rand, inputPoints.Count - 1, ref floatAp, ref outGlyphIndex);
				inPoint     = (Point3D) inputPoints[inIndex];
				transform.SetTranslation((float)inPoint.X, (float)inPoint.Y, (float)inPoint.Z);

				if(UseScale == true && max != 0)
				{
					val = ((Integer) inputAttributes[inIndex] + -min)/max;
					val += 0.1f; 
					transform.AddScale(val, val, val);
				}
				if(UseGlobalScale == true)
				{
					transform.AddScale((float)GlobalScale, (float)GlobalScale, (float)GlobalScale);
				}
				for(int j = 0; j < glyph.GlyphPoints.Count; j++)
				{
					outputPoints[outPointIndex] = transform.Transform(glyph.GlyphPoints[j]);
					if(AddIndexes == true)
						outputIndexes[outPointIndex] = new Numerics.Integer(inIndex);
					if(KeepAtributes == true)
						outputAttributes[outPointIndex] = (Integer) inputAttributes[inIndex];
					outPointIndex++;
				}
				ProgressInfo((float) count, 1, 2);
				count += step;
			}
		}

		/// <summary>
		/// UsedIndexes is replaced on every run, so picks from an earlier run do not block points
		/// now; it is only allocated in RandomMode, the only mode in which GetIndex reads it. Cells
		/// are added before the points are filled.
		/// </summary>
		private void AddGlyphs(ref UniformDataArray outputPoints, ref UniformDataArray outputCells, ref UniformDataArray inputPoints, ref FennoniaArray inputAtributes, ref Glyph3D glyph, ref UniformDataArray outputIndexes, ref UniformDataArray outputAttributes)
		{
			
			if(RandomMode == true)
				glyph.UsedIndexes = new bool[inputPoints.Count];
			AddCells(ref outputCells,inputPoints.Count, ref glyph);
			AddPoints(ref outputPoints, ref outputIndexes, ref inputPoints, ref inputAtributes, ref glyph, ref outputAttributes);
		}
    }
}
