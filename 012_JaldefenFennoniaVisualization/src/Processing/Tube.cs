using System;
using System.Collections.Generic;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing {
	/// <summary>
	/// <para/>This module converts points to spheres and the edges of lines,
	/// polygons, polylines, slices, tetrahedra, triangles, triangle fans and
	/// triangle strips to tubes. Both spheres and tubes are approximated by
	/// triangles.
	/// <para/>The results of algorithm are changed by setting of properties. It
	/// is possible to convert only points or only lines. The shape of the output
	/// depends on radius and number of sides of tubes and spheres which are set
	/// for points and lines.
	/// </summary>
	[PortInfo("Input", "Input data - Points and lines."),
			PortInfo("Output", "Output data - triangle mesh.")]
	class Tube : Module
	{
		/// <summary>
		/// Constructor of this class. Method adds input and output ports to this
		/// module.
		/// </summary>
		public Tube()
			: base()
		{
			AddInPort("Input", typeof(UnstrGrid));
			AddOutPort("Output", typeof(UnstrGrid));
		}

		/// <summary>
		/// Converts the input points to spheres and the input cells to tubes.
		/// </summary>
		public override void Execute()
		{
			// The whole output is rebuilt only when a parameter changed or the input differs from
			// the last run. Otherwise the cached result is sent out again unchanged.
			if (paramsChanged || !IsAllDataSame()) {
				input = (UnstrGrid)GetInput("Input");
				UniformDataArray cells = null;

				// ===== Points =====
				// Number of points of one sphere
				spherePointCount = 2 * sphereNumberOfSides * (sphereNumberOfSides - 1) + 2;

				// Number of triangles of one sphere
				sphereTriangleCount = (sphereNumberOfSides - 1) * sphereNumberOfSides * 4;

				// Number of tubes for new output
				int newCellSize = 0;

				// Source points
				points = input.Points;
				// Source point attributes
				ICollection<string> attrsIDs = input.GetPointAttrsIds();
				// The attribute names are copied into an array so that attrs[i], pointAttrs[i] and
				// newPointAttrs[i] keep the same order when the output attributes are added.
				string[] attrs = new string[attrsIDs.Count];
				attrsIDs.CopyTo(attrs, 0);
				pointAttrs = new UniformDataArray[attrs.Length];
				for (int i = 0; i < pointAttrs.Length; i++) {
					pointAttrs[i] = input.GetPointAttrs(attrs[i]);
				}

				// Compute count of points and triangles
				if (convertPoint) {
					allSpherePointCount = points.Count * spherePointCount;
					allSphereTriangleCount = points.Count * sphereTriangleCount;
				} else {
					allSpherePointCount = 0;
					allSphereTriangleCount = 0;
				}

				// ===== Lines =====
				if (convertLine) {
					// Source lines
					// Set cell
					if (cellId == "") {
						// Get cell id
						ICollection<string> cellIDs = input.GetCellIds();
						if (cellIDs.Count > 0) {
							string[] cells2 = new string[cellIDs.Count];
							cellIDs.CopyTo(cells2, 0);
							cells = input.GetCells(cells2[0]);
						} else {
							throw new FennoniaException(this, "UnstrGrid does not contain any cells.");
						}
					} else {
						cells = input.GetCells(cellId);
					}

					// Number of points and triangles of one tube
					tubePointCount = tubeNumberOfSides * 2;
					tubeTriangleCount = tubeNumberOfSides * 2;

					// Set type of cell
					if (cells.ElemType.Equals(typeof(Line))) {
						cellType = CellTypes.Line;
					} else if (cells.ElemType.Equals(typeof(Polygon))) {
						cellType = CellTypes.Polygon;
					} else if (cells.ElemType.Equals(typeof(PolyLine))) {
						cellType = CellTypes.PolyLine;
					} else if (cells.ElemType.Equals(typeof(Slice))) {
						cellType = CellTypes.Slice;
					} else if (cells.ElemType.Equals(typeof(Tetrahedron))) {
						cellType = CellTypes.Tetrahedron;
					} else if (cells.ElemType.Equals(typeof(Triangle))) {
						cellType = CellTypes.Triangle;
					} else if (cells.ElemType.Equals(typeof(TriangleFan))) {
						cellType = CellTypes.TriangleFan;
					} else if (cells.ElemType.Equals(typeof(TriangleStrip))) {
						cellType = CellTypes.TriangleStrip;
					} else {
						throw new FennoniaException(this, "Unknown type of cell.");
					}

					// Compute count of new points and triangles
					switch (cellType) {
						// One segment per line.
						case CellTypes.Line:
							newCellSize += cells.Count;
							break;
						// A polygon is closed, so it has as many edges as points.
						case CellTypes.Polygon:
							for (int i = 0; i < cells.Count; i++) {
								newCellSize += ((Polygon)cells[i]).PointCount;
							}
							break;
						// An open polyline with k points has k - 1 segments.
						case CellTypes.PolyLine:
							for (int i = 0; i < cells.Count; i++) {
								newCellSize += ((PolyLine)cells[i]).PointCount - 1;
							}
							break;
						case CellTypes.Slice:
							for (int i = 0; i < cells.Count; i++) {
								Slice s = (Slice)cells[i];
								foreach (PolyLine p in s.PolyLineList) {
									newCellSize += p.PointCount - 1;
								}
							}
							break;
						// A tetrahedron has 6 edges and a triangle has 3. Edges shared between
						// cells are tubed once per cell.
						case CellTypes.Tetrahedron:
							newCellSize = 6 * cells.Count;
							break;
						case CellTypes.Triangle:
							newCellSize = 3 * cells.Count;
							break;
						// Each triangle in a fan or strip gets its own 3 tubes. A fan or strip
						// with p > 2 points holds p - 2 triangles. Cells with fewer points add
						// nothing.
						case CellTypes.TriangleFan:
							for (int i = 0; i < cells.Count; i++) {
								int fanSize = ((TriangleFan)cells[i]).PointCount;
								if (fanSize > 2) {
									newCellSize += 3 * (fanSize - 2);
								}
							}
							break;
						case CellTypes.TriangleStrip:
							for (int i = 0; i < cells.Count; i++) {
								int stripSize = ((TriangleStrip)cells[i]).PointCount;
								if (stripSize > 2) {
									newCellSize += 3 * (stripSize - 2);
								}
							}
							break;
					}
				}

				// ===== Input =====
				// Count of points and triangles of a source
				inputPointCount = 0;
				inputTriangleCount = 0;
				if (addInput) {
					inputPointCount = points.Count;
					if (input.ContainsCells(cellName))
						inputTriangleCount = input.GetCells(cellName).Count;
				}

				// ===== Output =====
				// New points
				newPoints = new UniformDataArray(typeof(Point3D), inputPointCount
					+ allSpherePointCount + newCellSize * tubePointCount);
				// New indexes
				newTriangles = new UniformDataArray(typeof(Triangle),
					inputTriangleCount + allSphereTriangleCount + newCellSize * tubeTriangleCount);
				// New normals
				newNormals = new UniformDataArray(typeof(Normal3D),
					newPoints.Count);
				// Point attributes of the new output
				newPointAttrs = new UniformDataArray[pointAttrs.Length];
				for (int i = 0; i < pointAttrs.Length; i++) {
					newPointAttrs[i] = new UniformDataArray(pointAttrs[i]
						.ElemType, newPoints.Count);
				}

				// Write points
				if (convertPoint) {
					// Sphere i occupies points [inputPointCount + i*spherePointCount,
					// +spherePointCount) and the matching triangle block. All its points copy the
					// attributes of source point i.
					for (int i = 0; i < points.Count; i++) {
						// Create sphere
						CreateSphere((Point3D)points[i], newPoints,
							inputPointCount + i * spherePointCount, newTriangles,
							inputTriangleCount + i * sphereTriangleCount, newNormals);
						// Set new point attributes
						for (int j = 0; j < pointAttrs.Length; j++) {
							for (int k = 0; k < spherePointCount; k++) {
								newPointAttrs[j][inputPointCount + i * spherePointCount + k]
										 = pointAttrs[j][i];
							}
						}

						// Progress is split into two stages: stage 0 for spheres, stage 1 for
						// tubes.
						ProgressInfo(i / (double)points.Count, 0, 2);
					}
				}
				
				// ===== Lines =====
				if (convertLine) {
					switch (cellType) {
						case CellTypes.Line:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								Line l = (Line)cells[i];
								LineToTube(l.V1, l.V2);
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.Polygon:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								Polygon polygon = (Polygon)cells[i];
								// There must be at least 2 critical point
								if (polygon.PointCount > 1) {
									// This is the closing edge from the last point back to the
									// first. The loop below adds the remaining PointCount - 1
									// edges.
									LineToTube(polygon.GetPoint(polygon.PointCount - 1),
										polygon.GetPoint(0));
									for (int j = 1; j < polygon.PointCount; j++) {
										LineToTube(polygon.GetPoint(j - 1), polygon.GetPoint(j));
									}
								}
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.PolyLine:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								PolyLine polyline = (PolyLine)cells[i];
								for (int j = 1; j < polyline.PointCount; j++) {
									LineToTube(polyline.GetPoint(j - 1), polyline.GetPoint(j));
								}
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.Slice:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								Slice slice = (Slice)cells[i];
								foreach (PolyLine polyline in slice.PolyLineList) {
									for (int j = 1; j < polyline.PointCount; j++) {
										LineToTube(polyline.GetPoint(j - 1),
											polyline.GetPoint(j));
									}
								}
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.Tetrahedron:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								Tetrahedron tetra = (Tetrahedron)cells[i];
								LineToTube(tetra.V1, tetra.V2);
								LineToTube(tetra.V1, tetra.V3);
								LineToTube(tetra.V1, tetra.V4);
								LineToTube(tetra.V2, tetra.V3);
								LineToTube(tetra.V2, tetra.V4);
								LineToTube(tetra.V3, tetra.V4);
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.Triangle:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								Triangle tri = (Triangle)cells[i];
								LineToTube(tri.V1, tri.V2);
								LineToTube(tri.V1, tri.V3);
								LineToTube(tri.V2, tri.V3);
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.TriangleFan:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								TriangleFan fan = (TriangleFan)cells[i];
								// For the fan triangle (0, j-1, j), all three of its edges are
								// tubed.
								for (int j = 2; j < fan.PointCount; j++) {
									LineToTube(fan.GetPoint(j), fan.GetPoint(0));
									LineToTube(fan.GetPoint(j - 1), fan.GetPoint(0));
									LineToTube(fan.GetPoint(j - 1), fan.GetPoint(j));
								}
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
						case CellTypes.TriangleStrip:
							// Create tube for every cells
							pointCount = 0;
							for (int i = 0; i < cells.Count; i++) {
								TriangleStrip strip = (TriangleStrip)cells[i];
								// For the strip triangle (j-2, j-1, j), all three of its edges are
								// tubed.
								for (int j = 2; j < strip.PointCount; j++) {
									LineToTube(strip.GetPoint(j - 2), strip.GetPoint(j - 1));
									LineToTube(strip.GetPoint(j - 1), strip.GetPoint(j));
									LineToTube(strip.GetPoint(j - 2), strip.GetPoint(j));
								}
								ProgressInfo(i / (double)cells.Count, 1, 2);
							}
							break;
					}
				}

				// Write result
				if (convertPoint || convertLine) {
					// The input points are copied into the leading slots that were reserved for
					// them. The input's own triangle cells fill the first inputTriangleCount
					// triangle slots.
					if (addInput) {
						// Result is the same type of output
						result = input.ShallowCopy();
						for (int i = 0; i < inputPointCount; i++) {
							newPoints[i] = points[i];
							for (int j = 0; j < pointAttrs.Length; j++) {
								newPointAttrs[j][i] = pointAttrs[j][i];
							}
						}
						// Set new points and cells
						result.Points = newPoints;
						if (input.ContainsCells(cellName)) {
							UniformDataArray ud = input.GetCells(cellName);
							for (int i = 0; i < inputTriangleCount; i++) {
								newTriangles[i] = ud[i];
							}
						}
						// The existing cell set under the output name is replaced, because
						// AddCells is called with the merged triangle array.
						if (result.ContainsCells(cellName)) {
							result.RemoveCells(cellName);
						}
						result.AddCells(cellName, newTriangles);
						// Set point attributes
						for (int i = 0; i < newPointAttrs.Length; i++) {
							if (result.ContainsPointAttrs(attrs[i])) {
								result.RemovePointAttrs(attrs[i]);
							}
							result.AddPointAttrs(attrs[i], newPointAttrs[i]);
						}
						// The existing normals of the input points are copied into the front of
						// the new normal array. The old attribute is then replaced by the combined
						// one.
						if (result.ContainsPointAttrs(normalName)) {
							UniformDataArray ud = result.GetPointAttrs(normalName);
							for (int i = 0; i < inputPointCount; i++) {
								Normal3D n = (Normal3D)ud[i];
								newNormals[i] = new Normal3D(n.Nx, n.Ny, n.Nz);
							}
							ud = null;
							result.RemovePointAttrs(normalName);
						}
						result.AddPointAttrs(normalName, newNormals);
					} else {
						// Result is only new output
						result = new UnstrGrid();
						result.Points = newPoints;
						result.AddCells(cellName, newTriangles);
						// Set point attributes
						for (int i = 0; i < newPointAttrs.Length; i++) {
							result.AddPointAttrs(attrs[i], newPointAttrs[i]);
						}
						if (result.ContainsPointAttrs(normalName)) {
							result.RemovePointAttrs(normalName);
						}
						result.AddPointAttrs(normalName, newNormals);
					}
				} else {
					// When nothing is converted, the output is a shallow copy of the input.
					result = input.ShallowCopy();
				}

				paramsChanged = false;
			}

			SetOutput("Output", result);
		}

		/// <summary>
		/// Builds the tube for the segment between source points p1 and p2. The tube goes into slot
		/// pointCount after the input and sphere blocks. The first ring takes p1's attributes and
		/// the second ring takes p2's.
		/// </summary>
		private void LineToTube(int p1, int p2)
		{
			int startIndex = inputPointCount + allSpherePointCount + pointCount
				* tubePointCount;
			// Critical point of tube
			Point3D cp1 = (Point3D)points[p1], cp2 = (Point3D)points[p2];
			// Create tube
			CreateTube(cp1, cp2, newPoints, startIndex, newTriangles,
				inputTriangleCount + allSphereTriangleCount + pointCount
				* tubeTriangleCount, newNormals);
			// Set new point attributes
			for (int j = 0; j < pointAttrs.Length; j++) {
				for (int k = 0; k < tubePointCount / 2; k++) {
					newPointAttrs[j][startIndex + k] = pointAttrs[j][p1];
				}
				for (int k = tubePointCount / 2; k < tubePointCount; k++) {
					newPointAttrs[j][startIndex + k] = pointAttrs[j][p2];
				}
			}
			pointCount++;
		}

		/// <summary>
		/// Builds a UV sphere. The pole at Y - radius sits at the start index and the pole at Y +
		/// radius sits at the last index. Between them, meridian i (0 to 2n - 1) holds latitude
		/// points j (0 to n - 2) at index start + 1 + i*(n - 1) + j. Normals are the unit direction
		/// from the centre.
		/// </summary>
		private void CreateSphere(Point3D centre, UniformDataArray points,
			int pointsStartIndex, UniformDataArray triangles,
			int trianglesStartIndex, UniformDataArray normals)
		{
			// ===== Set points =====
			double dAlpha = Math.PI / (sphereNumberOfSides);
			// alpha steps by pi/n over 2n meridians to cover the full 2*pi. phi steps by pi/n from
			// -pi/2, which leaves n - 1 interior latitudes between the poles.
			double dPhi = Math.PI / (sphereNumberOfSides);
			// Create critical point [North pole]
			double alpha = 0;
			double phi = -Math.PI / 2;
			points[pointsStartIndex] = new Point3D(centre.X, centre.Y - sphereRadius,
				centre.Z);
			normals[pointsStartIndex] = new Normal3D(0.0, -1.0, 0.0);
			// Create points
			for (int i = 0; i < 2 * sphereNumberOfSides; i++) {
				phi = -Math.PI / 2;
				for (int j = 0; j < sphereNumberOfSides - 1; j++) {
					phi += dPhi;
					points[pointsStartIndex + 1 + i * (sphereNumberOfSides - 1) + j]
						= new Point3D(centre.X + sphereRadius * Math.Cos(alpha) * Math.Cos(phi),
							centre.Y + sphereRadius * Math.Sin(phi), centre.Z + sphereRadius
							* Math.Sin(alpha) * Math.Cos(phi));
					normals[pointsStartIndex + 1 + i * (sphereNumberOfSides - 1) + j]
						= new Normal3D(Math.Cos(alpha) * Math.Cos(phi),
							Math.Sin(phi), Math.Sin(alpha) * Math.Cos(phi));
				}
				alpha += dAlpha;
			}
			// Create critical point [South pole]
			points[pointsStartIndex + spherePointCount - 1] = new Point3D(centre.X,
				centre.Y + sphereRadius, centre.Z);
			normals[pointsStartIndex + spherePointCount - 1] = new Normal3D(0.0, 1.0, 0.0);

			// ===== Set triangles =====
			// Create quadrangles
			int index = trianglesStartIndex;
			// This links meridian i to meridian i + 1. Adding n - 1 to an index moves one meridian
			// over, and adding 1 moves one latitude up.
			for (int i = 0; i < 2 * sphereNumberOfSides - 1; i++) {
				for (int j = 0; j < sphereNumberOfSides - 2; j++) {
					int pointIndex = pointsStartIndex + 1 + i * (sphereNumberOfSides - 1) + j;
					triangles[index++] = new Triangle(pointIndex, pointIndex
						+ sphereNumberOfSides - 1, pointIndex + sphereNumberOfSides);
					triangles[index++] = new Triangle(pointIndex, pointIndex
						+ sphereNumberOfSides, pointIndex + 1);
				}
			}
			// Create quadrangles between the last and the first meridian
			for (int i = 0; i < sphereNumberOfSides - 2; i++) {
				int pointIndex = pointsStartIndex + 1 + (2 * sphereNumberOfSides - 1)
					* (sphereNumberOfSides - 1) + i;
				triangles[index++] = new Triangle(pointIndex, pointsStartIndex
					+ 1 + i, pointsStartIndex + 2 + i);
				triangles[index++] = new Triangle(pointIndex, pointsStartIndex
					+ 2 + i, pointIndex + 1);
			}
			// Create triangles around the poles
			for (int i = 0; i < 2 * sphereNumberOfSides - 1; i++) {
				int pointIndex = pointsStartIndex + 1 + i * (sphereNumberOfSides - 1);
				triangles[index++] = new Triangle(pointsStartIndex,
					pointIndex + sphereNumberOfSides - 1, pointIndex);
				pointIndex += sphereNumberOfSides - 2;
				triangles[index++] = new Triangle(pointsStartIndex
					+ spherePointCount - 1, pointIndex, pointIndex
					+ sphereNumberOfSides - 1);
			}
			// Create two triangles at end of existing
			triangles[index++] = new Triangle(pointsStartIndex, pointsStartIndex + 1,
				pointsStartIndex + 1 + (2 * sphereNumberOfSides - 1)
				* (sphereNumberOfSides - 1));
			triangles[index++] = new Triangle(pointsStartIndex + spherePointCount - 1,
				pointsStartIndex + spherePointCount - 2, pointsStartIndex
				+ sphereNumberOfSides - 1);
		}

		/// <summary>
		/// Builds a ring of tubeNumberOfSides points around the segment at p1 and again at p2. The
		/// first ring goes in slots [0, n) and the second in [n, 2n). Both rings share the same
		/// normals, which point radially outward from the axis.
		/// </summary>
		private void CreateTube(Point3D p1, Point3D p2, UniformDataArray points,
			int pointsStartIndex, UniformDataArray triangles,
			int trianglesStartIndex, UniformDataArray normals)
		{
			// ===== Compute normal vectors =====
			double dx = p1.X - p2.X;
			double dy = p1.Y - p2.Y;
			double dz = p1.Z - p2.Z;
			// beta is the rotation about Y taken from the segment's XZ projection. When the
			// segment points purely along Y, the projection is zero and beta is set to 0.
			double radii = Math.Sqrt(dx * dx + dz * dz);
			double beta;
			if (radii != 0) {
				beta = -Math.Asin(dx / radii);
			} else {
				beta = 0;
			}
			// ksi is the elevation of the segment above the XZ plane.
			double ksi = Math.Asin(dy / Math.Sqrt(dx * dx + dy * dy + dz * dz));
			// Asin only covers half a turn, so segments with positive dz are mirrored to the other
			// half of the circle.
			if (dz > 0) {
				beta = Math.PI - beta;
			}

			// ===== Set points =====
			Transform3D tr1 = new Transform3D();
			// Set translation
			tr1.AddTranslation((float)p1.X, (float)p1.Y, (float)p1.Z);
			//Computation of rotation
			tr1.AddRotationY((float)beta);
			tr1.AddRotationX((float)ksi);

			//Computation of rotation matrix 2
			Transform3D tr2 = new Transform3D();
			//Translation to the second point
			tr2.AddTranslation((float)p2.X, (float)p2.Y, (float)p2.Z);
			//Computation of rotation
			tr2.AddRotationY((float)beta);
			tr2.AddRotationX((float)ksi);
			// Normals get only the rotation, without translation, so they stay directions.
			Transform3D tr = new Transform3D();
			//Rotation of normals
			tr.AddRotationY((float)beta);
			tr.AddRotationX((float)ksi);

			// Angle between neighbouring points
			double phi = 2 * Math.PI / tubeNumberOfSides;
			double fi = 0;
			Point3D point, normal;
			// Set cp of cyllinder
			for (int i = 0; i < tubeNumberOfSides; i++) {
				// Compute critical point suppose p1 = (0,0,0) and rotation about z
				point = new Point3D(tubeRadius * Math.Cos(fi), tubeRadius * Math.Sin(
					fi), 0);
				normal = new Point3D(Math.Cos(fi), Math.Sin(fi), 0);
				normal = tr.Transform(normal);
				// Normals
				normals[pointsStartIndex + i] = new Normal3D(normal.X, normal.Y, normal.Z);
				normals[pointsStartIndex + i + tubeNumberOfSides] =
					normals[pointsStartIndex + i];
				// Points
				points[pointsStartIndex + i + tubeNumberOfSides] =
					new Point3D(point.X, point.Y, point.Z);
				points[pointsStartIndex + i] = tr1.Transform(point);
				points[pointsStartIndex + i + tubeNumberOfSides] =
					tr2.Transform((Point3D)points[pointsStartIndex + i + tubeNumberOfSides]);
				// Angle of the next point
				fi += phi;
			}

			// ===== Set triangles =====
			// Create quadrangles
			int k = tubeNumberOfSides - 1;
			for (int i = 0; i < tubeNumberOfSides; i++) {
				triangles[trianglesStartIndex + i * 2] = new Triangle(pointsStartIndex
					+ i, pointsStartIndex + i + tubeNumberOfSides, pointsStartIndex + k);
				triangles[trianglesStartIndex + i * 2 + 1] = new Triangle(pointsStartIndex
					+ k, pointsStartIndex + i + tubeNumberOfSides, pointsStartIndex + k
					+ tubeNumberOfSides);
				k = i;
			}
		}

		#region Private fields
		#region Parameters
		/// <summary>
		/// Property determines, whether parameters are changed.
		/// </summary>
		private bool paramsChanged = true;
		/// <summary>
		/// Property determines whether point is converted to sphere.
		/// </summary>
		private bool convertPoint = true;
		/// <summary>
		/// Property determines whether line is converted to tube.
		/// </summary>
		private bool convertLine = true;
		/// <summary>
		/// Property determines number of sides of sphere[from North pole to South pole].
		/// </summary>
		private int sphereNumberOfSides = 16;
		/// <summary>
		/// Property determines number of sides of tube[Around tube].
		/// </summary>
		private int tubeNumberOfSides = 32;
		/// <summary>
		/// Property determines radius of sphere.
		/// </summary>
		private double sphereRadius = 0.05;
		/// <summary>
		/// Property determines radius of tube.
		/// </summary>
		private double tubeRadius = 0.05;
		/// <summary>
		/// Cell to be converted.
		/// </summary>
		private string cellId = "";
		/// <summary>
		/// Property determines name output cell.
		/// </summary>
		private string cellName = "triangles";
		/// <summary>
		/// Property determines name of normals in output.
		/// </summary>
		private string normalName = "Normal3D";
		/// <summary>
		/// Property determines, whether input data will be added to output.
		/// </summary>
		private bool addInput = false;
		#endregion
		#region Optimalization
		/// <summary>
		/// Type of input cells.
		/// </summary>
		private CellTypes cellType;

		/// <summary>
		/// Result points set.
		/// </summary>
		private UnstrGrid result;
		/// <summary>
		/// Grid of input data.
		/// </summary>
		private UnstrGrid input;
		/// <summary>
		/// Number of already processed cells.
		/// </summary>
		private int pointCount;
		/// <summary>
		/// Number of original points.
		/// </summary>
		private int inputPointCount;
		/// <summary>
		/// Number of cells from original points.
		/// </summary>
		private int inputTriangleCount;
		/// <summary>
		/// Number of points of one sphere.
		/// </summary>
		private int spherePointCount;
		/// <summary>
		/// Number of triangles of one sphere.
		/// </summary>
		private int sphereTriangleCount;
		/// <summary>
		/// Number of tubes points around one cell.
		/// </summary>
		private int tubePointCount;
		/// <summary>
		/// Number of cells around each input cell.
		/// </summary>
		private int tubeTriangleCount;
		/// <summary>
		/// Number of points of all spheres.
		/// </summary>
		private int allSpherePointCount;
		/// <summary>
		/// Number of triangles of all spheres.
		/// </summary>
		private int allSphereTriangleCount;
		/// <summary>
		/// Source points set.
		/// </summary>
		private UniformDataArray points;
		/// <summary>
		/// New computed points set.
		/// </summary>
		private UniformDataArray newPoints;
		/// <summary>
		/// New computed cells set.
		/// </summary>
		private UniformDataArray newTriangles;
		/// <summary>
		/// New computed normals set.
		/// </summary>
		private UniformDataArray newNormals;
		/// <summary>
		/// Source point attributes set.
		/// </summary>
		private UniformDataArray[] pointAttrs;
		/// <summary>
		/// New point attributes set.
		/// </summary>
		private UniformDataArray[] newPointAttrs;
		#endregion
		#endregion

		#region Public parametres
		/// <summary>
		/// Property determines, whether point should be converted.
		/// </summary>
		[Category("Sphere"), DefaultValue(true),
		Description("If this property is set to true, the "
		+ "source points will be converted to spheres. Otherwise they won't be "
		+ "converted.")]
		public bool ConvertPoints
		{
			get { return convertPoint; }
			set
			{
				convertPoint = value;
				paramsChanged = true;
			}
		}
		/// <summary>
		/// Property determines number of sides of spheres.
		/// </summary>
		[Category("Sphere"), DefaultValue(16),
		Description("The value of this property indicates the number of "
		+ "faces of the meridian. The value must be greater than or equal to 2.")]
		public int SphereNumberOfSides
		{
			get { return sphereNumberOfSides; }
			set
			{
				if (value >= 2) {
					sphereNumberOfSides = value;
				} else {
					// Values below 2 fall back to 32 instead of the default 16.
					sphereNumberOfSides = 32;
				}
				paramsChanged = true;
			}
		}
		/// <summary>
		/// Property determines radius of spheres.
		/// </summary>
		[Category("Sphere"), DefaultValue(0.05),
		Description("The value of this property sets the radius of the "
		+ "sphere.")]
		public double SphereRadius
		{
			get { return sphereRadius; }
			set
			{
				if (value > 0) {
					sphereRadius = value;
				} else {
					// A non-positive radius falls back to the current tube radius.
					sphereRadius = tubeRadius;
				}
				paramsChanged = true;
			}
		}
		/// <summary>
		/// Property determines, whether line should be converted.
		/// </summary>
		[Category("Tube"), DefaultValue(true),
		Description("If this property is set to true, the "
		+ "source lines will be converted to tubes. Otherwise they won't be "
		+ "converted.")]
		public bool ConvertLines
		{
			get { return convertLine; }
			set
			{
				convertLine = value;
				paramsChanged = true;
			}
		}
		/// <summary>
		/// Property determines number of sides of tubes.
		/// </summary>
		[Category("Tube"), DefaultValue(32),
		Description("The value of this property indicates the number of "
		+ "faces around the circumference of the tube. The value must be greater "
		+ "than or equal to 3.")]
		public int TubeNumberOfSides
		{
			get { return tubeNumberOfSides; }
			set
			{
				if (value >= 3) {
					tubeNumberOfSides = value;
				} else {
					// Values below 3 fall back to 32.
					tubeNumberOfSides = 32;
				}
				paramsChanged = true;
			}
		}
		/// <summary>
		/// Property determines radius of tubes.
		/// </summary>
		[Category("Tube"), DefaultValue(0.05),
		Description("The value of this property sets the radius of the "
		+ "tube.")]
		public double TubeRadius
		{
			get { return tubeRadius; }
			set
			{
				if (value > 0) {
					tubeRadius = value;
				} else {
					// A non-positive radius falls back to the current sphere radius.
					tubeRadius = sphereRadius;
				}
				paramsChanged = true;
			}
		}
		/// <summary>
		/// The property determines name of which cells is used.
		/// </summary>
		[Category("Input"), DefaultValue("streamlines"),
		Description("The property determines name of cell which is "
		+ "processed.")]
		public string InputCellName
		{
			get { return cellId; }
			set
			{
				// An empty string makes Execute use the first cell set of the input.
				cellId = value;
				paramsChanged = true;
			}
		}
		/// <summary>
		/// Property determines, whether input data will be added to output.
		/// </summary>
		[Category("Output"), DefaultValue(false),
		Description("If this property is set to true, the input data will be "
		+ "added to output. Otherwise output won't contain input data")]
		public bool AddInput
		{
			get { return addInput; }
			set
			{
				addInput = value;
				paramsChanged = true;
			}
		}
		/// <summary>
		/// The property determines name of point attribute with normals.
		/// </summary>
		[Category("Output"), DefaultValue("Normal3D"),
		Description("The property determines name of point attribute which "
		+ "contains normal in the point.")]
		public string NormalAttributeName
		{
			get { return normalName; }
			set
			{
				normalName = value;
				paramsChanged = true;
			}
		}
		/// <summary>
		/// The property determines name of output cells.
		/// </summary>
		[Category("Output"), DefaultValue("triangles"),
		Description("The property determines name of cell type.")]
		public string CellName
		{
			get { return cellName; }
			set
			{
				cellName = value;
				paramsChanged = true;
			}
		}
		#endregion
	}
}
