//****************************************************************************
//* VisPlaneSource.cs
//*
//* Class is used to create trinagular mesh of a plane defined by a base vector
//* and normal vector, printed out as two vectors
//****************************************************************************
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// A module that produces a planar triangle mesh. The plane is represented by a point and two vectors
    /// of any dimension. The planes is split into specified number of facets. A, V1 and V2 should be vectors
    /// of equal dimension.
    /// </summary>
    [PortInfo("V1", "One of the direction vectors of the plane. A+V1 will becone one of the corners of the plane.")]
    [PortInfo("V2", "One of the direction vectors of the plane. A+V2 will becone one of the corners of the plane.")]
    [PortInfo("A", "A point on the plane, on of the mesh corners.")]
    [PortInfo("Plane", "The resulting planar mesh.")]
    [ModuleInfo("Jan Novak", "A module that produces a planar triangle mesh. The plane is represented by a point " +
    "and two vectors of any dimension. The planes is split into specified number of facets. A, V1 and V2 should be vectors " +
    "of equal dimension.", IconName = "PlaneSource.ico")]
    public class PlaneSource:Module {

        /// <summary>
        /// These are point counts per direction, not facet counts. Each must be at least 1.
        /// </summary>
        private int xs = 10;
        private int ys = 10;
        private bool paramsChanged = true;
        TriangleMesh result;

        public PlaneSource()
        {
            AddInPort("V1", typeof(PointND));
            AddInPort("V2", typeof(PointND));
            AddInPort("A", typeof(PointND));
            AddOutPort("Plane", typeof(TriangleMesh));
        }
        
        [System.ComponentModel.Description("Number of steps in the direction of the V1 vector, should be >=1.")]
        public int XS
        {
            set { 
                if (value>=1) {
                   xs = value;
                   paramsChanged = true;
                } else {
                    throw new FennoniaException(this, "Number of steps must be grater or equal to one.");
                }
            }
            get {
                return xs;
            }
        }

        [System.ComponentModel.Description("Number of steps in the direction of the V2 vector, should be >=1.")]
        public int YS
        {
            set {
                if (value>=1) {
                    ys = value;
                    paramsChanged = true;
                } else {
                    throw new FennoniaException(this, "Number of steps must be grater or equal to one.");
                }
            }
            get {
                return ys;
            }

        }

        public override void Execute()
        {
            // A null result forces the first build even if the flags say nothing changed.
            if (paramsChanged || !IsAllDataSame() || result == null)
            {
                // get the input vectors
                PointND v1 = (PointND)GetInput("V1");
                PointND v2 = (PointND)GetInput("V2");
                PointND a = (PointND)GetInput("A");

                result = new TriangleMesh();
                // create a points of the mesh
                UniformDataArray points = new UniformDataArray(typeof(Point3D), xs*ys);
                // The step is 1/(xs-1), so the last row reaches A+V1, a corner of the plane. For
                // example, xs=11 gives coefficients 0, 0.1, ..., 1. A single point stays at A.
                double incX = 1.0/System.Math.Max(xs-1, 1);
                double incY = 1.0/System.Math.Max(ys-1, 1);
                for (int i=0; i<xs; i++) {
                    for (int j=0; j<ys; j++) {
                        // Points are stored row by row along V1, so the point at (i, j) sits at
                        // index i*ys+j.
                        points[i*ys+j] = (Point3D)(a+v1*(i*incX)+v2*(j*incY));
                    }
                }

                // create a cells of the mesh
                UniformDataArray cells = new UniformDataArray(typeof(Triangle), (xs-1)*(ys-1)*2);
                int pomInd;
                for (int i=0; i<xs-1; i++) {
                    for (int j=0; j<ys-1; j++) {
                        pomInd = i*ys+j;
                        // The quad's corners are pomInd, pomInd+1, pomInd+ys and pomInd+ys+1. Both
                        // triangles share the diagonal from pomInd to pomInd+ys+1.
                        cells[2*(i*(ys-1)+j)] = new Triangle(pomInd, pomInd+ys, pomInd+ys+1);
                        cells[2*(i*(ys-1)+j)+1] = new Triangle(pomInd, pomInd+ys+1, pomInd+1);
                    }
                }
                result.Points = points;
                result.AddCells("triangles", cells);
                SetOutput("Plane", result);
                
                paramsChanged = false;
            }
            else
            {
                SetOutput("Plane", result, true);
            }            
        }
    }
}
