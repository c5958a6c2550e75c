/*
 * Marks each sample of a 3-D regular grid by its position relative to the face planes of a
 * triangle mesh and stores the marks as a new scalar point attribute. Execute first turns every
 * triangle into plane coefficients, then walks all grid indices, evaluates each plane equation at
 * the grid point's coordinates and keeps the largest sign. The result is attached to a shallow
 * copy of the input grid, which is cached in data and republished while neither the inputs nor any
 * name property change.
 */
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;


namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Creates Cutting information attribute from cutting surface defined by UnstrGrid representign
    /// convex polyhedron 
    /// </summary>
    [PortInfo("Input Grid", "Input RegGridND data")]
    [PortInfo("Input Polyhedron", "Input UnstrGrid")]
    [PortInfo("Output Grid", "Output RegGridND data")]
    public class ConvexPolyhedronCutting : Module
    {
        private RegGridND data;
        /// <summary>
        /// Raised by each name setter so the next Execute recomputes even when the inputs are
        /// unchanged.
        /// </summary>
        private bool paramsChanged;
        private string pointAttributesName = "Values";
        private string cuttingAttributesName = "CuttingValues";
        private string planeAttributesName  = "Planes";

        /// <summary>
        /// Creates new instance of ConvexPolyhedronCutting module.
        /// </summary>
        public ConvexPolyhedronCutting()
        {
            AddInPort("Input Grid", typeof (RegGridND));
            AddInPort("Input Polyhedron", typeof(UnstrGrid));
            AddOutPort("Output Grid", typeof (RegGridND));
        }

        /// <summary>
        /// Execution of module.
        /// </summary>
        public override void Execute()
        {
            if (!IsAllDataSame() || paramsChanged)
            {
                RegGridND input = (RegGridND)GetInput("Input Grid");
                data = input.ShallowCopy();
                UnstrGrid inputPolyhedron = (UnstrGrid)GetInput("Input Polyhedron");

                // The named attribute only supplies the grid shape; the cutting array gets the
                // same lengths.
                FennoniaArray attribute = data.GetPointAttrs(PointAttributeName);
                FennoniaArray cut= new FennoniaArray(typeof(Scalar), attribute.Lengths);
                // Indices are built from the first three lengths, so the grid must have at least
                // three dimensions.
                int[] dims = attribute.Lengths;

                // The triangles come from the cell set whose name is held by the plane attribute
                // property.
                UniformDataArray triangles = inputPolyhedron.GetCells(planeAttributesName);
                Triangle tr;
                Point3D p1, p2, p3;
                double[,] planes = new double[triangles.Count, 4];
                for (int i = 0; i < triangles.Count; i++)
                {
                    tr = (Triangle)triangles.Array.GetValue(i);
                    p1 = (Point3D)inputPolyhedron.Points.Array.GetValue(tr.V1);
                    p2 = (Point3D)inputPolyhedron.Points.Array.GetValue(tr.V2);
                    p3 = (Point3D)inputPolyhedron.Points.Array.GetValue(tr.V3);

                    // b, c and f are 2x2 minors of the second and third vertices and e, g and h
                    // their coordinate differences, all pieces of the determinant expansion below.
                    double b = p2.X * p3.Y - p2.Y * p3.X;
                    double c = p2.X * p3.Z - p2.Z * p3.X;
                    double e = p2.X - p3.X;
                    double f = p2.Y * p3.Z - p2.Z * p3.Y;
                    double g = p2.Y - p3.Y;
                    double h = p2.Z - p3.Z;

                    // The four coefficients are the negated expansion of the 4x4 determinant with
                    // rows (x, y, z, 1) and the three vertices, so a*x + b*y + c*z + d is zero at
                    // each vertex and its sign tells the side of the plane; which side counts as
                    // positive follows the triangle's vertex order.
                    planes[i, 0] = -(p1.Y * h - p1.Z * g + f);
                    planes[i, 1] = (p1.X * h - p1.Z * e + c);
                    planes[i, 2] = -(p1.X * g - p1.Y * e + b);
                    planes[i, 3] = (p1.X * f - p1.Y * c + p1.Z * b);
                }

                for (int i = 0; i < dims[0]; i++)
                {
                    ProgressInfo((float)i / (float)dims[0]);
                    for (int j = 0; j < dims[1]; j++)
                    {
                        for (int z = 0; z < dims[2]; z++)
                        {
                            int[] indexes = { i, j, z };
                            PointND p = data.GetPoint(indexes);
                            // -1 survives only if the point is on the negative side of every
                            // plane; a zero on some plane gives 0, and any positive sign gives 1,
                            // which cannot be exceeded, hence the early break. With no triangles
                            // every point keeps -1.
                            double max = -1;
                            for (int plane = 0; plane < triangles.Count; plane ++)
                            {
                                double v = System.Math.Sign(p.Values[0] * planes[plane, 0] + p.Values[1] * planes[plane, 1] + p.Values[2] * planes[plane, 2] + planes[plane, 3]);
                                
                                if (v > max)
                                {
                                    max = v;
                                    if (max == 1) break;
                                }

                            }
                            cut.Array.SetValue(new Scalar(max), indexes);
                        }
                    }

                }

                // The marks are stored on the copy under the cutting attribute name.
                data.AddPointAttrs(cuttingAttributesName, cut);
                SetOutput("Output Grid", data,false);
                paramsChanged = false;
            }
            else
            {
                // The copy cached by the last computation is sent again with the flag set to true.
                SetOutput("Output Grid", (RegGridND)data, true);
            }

        }

        [Description("Set name of RegGridND point attribute. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get { return pointAttributesName; }
            set
            {
                // Empty names are rejected; each accepted name marks the module for recomputation.
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                pointAttributesName = value;
                paramsChanged = true;
            }

        }

        [Description("Set name of RegGridND attribute with cutting information. Default set to" +
                     "\"CuttingValues\"")]
        public string CuttingAttributeName
        {
            get { return cuttingAttributesName; }
            set
            {
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                cuttingAttributesName = value;
                paramsChanged = true;
            }
        }

        [Description("Set name of RegGridND attribute with each plane information. Default set to" +
                     "\"Planes\"")]
        public string PlaneAttributeName
        {
            get { return planeAttributesName; }
            set
            {
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                planeAttributesName = value;
                paramsChanged = true;
            }
        }
    }
}
