using System;
using System.Collections;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System.ComponentModel;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Data model for streamlines.
    /// Contains core computation and supporting methods.
    /// </summary>
    [PortInfo("vectorGrid", "Regular grid which contains vector point attribute to compute streamlines from.\nOnly RegGrid2D and three dimensional RegGridND is supported.\nVector attribute must be of type Vector2D or Vector3D.")]
    [PortInfo("streamlines", "Unstructured grid (UnstrGrid) holding streamlines and point attributes speed and time in their points.")]
    public class Streamlines : Module
    {
        /// <summary>
        /// Lower bound applied to tolerances, speeds and time steps so they never become zero or
        /// negative.
        /// </summary>
        static double SMALLEST = 1.0E-12; // used for default values, just very small value

        StreamTracer streamTracer;
        Random random;

        List<Point3D> seeds; // seeds generated from specified properties

        Point3D min; // min and max grid position
        Point3D max;

        #region Propoerties

        /// <summary>
        /// Vector data name as input
        /// </summary>
        private string vectorAttributeName = "vectors";
        [Category("Input"), Description("Name of vector field to create streamlines from. If vector field by given name is not found, module tries to find one.")]
        public string VectorFieldName
        {
            get { return vectorAttributeName; }
            set { vectorAttributeName = value; }
        }
        
        /// <summary>
        /// Error tolerance
        /// </summary>
        private double errorTolerance = 0.000001;
        [Category("Integration"), Description("Approximated maximum error of one integration step. Works only with RungeKutta4Adaptive integrator.")]
        public double ErrorTolerance
        {
            get { return errorTolerance; }
            // Values below SMALLEST are raised to it; the same clamp is used for TerminateSpeed
            // and Dt.
            set { errorTolerance = Math.Max(SMALLEST, value); }
        }

        /// <summary>
                /// Maximal steps forward
                /// </summary>
        private int maxStepsForward = 100;
        [Category("Integration"), Description("Maximum count of forward steps in one streamline.")]
        public int MaxStepsForward
        {
            get { return maxStepsForward; }
            // Zero is allowed and disables integration in this direction.
            set { maxStepsForward = Math.Max(0, value); }
        }

        /// <summary>
        /// Maximal steps backward
        /// </summary>
        private int maxStepsBackward = 100;
        [Category("Integration"), Description("Maximum count of backward steps in one streamline.")]
        public int MaxStepsBackward
        {
            get { return maxStepsBackward; }
            set { maxStepsBackward = Math.Max(0, value); }
        }



        /// <summary>
        /// Terminate on speed
        /// </summary>
        private double terminateSpeed = 0.000001;
        [Category("Integration"), Description("Minimum speed when should be integration terminated.")]
        public double TerminateSpeed
        {
            get { return terminateSpeed; }
            set { terminateSpeed = Math.Max(SMALLEST, value); }
        }

        /// <summary>
        /// Time step
        /// </summary>
        private double dt = 0.1;
        [Category("Integration"), Description("Time step for integration.")]
        public double Dt
        {
            get
            {
                return dt;
            }
            set
            {
                dt = Math.Max(SMALLEST, value);
            }
        }


        /// <summary>
        /// Type of the streamline integrator
        /// </summary>
        private EIntegratorType integratorType = EIntegratorType.RungeKutta4;
        [Category("Integration"), Description("Integrator type. Euler integration is fastest but accumulates biggest error. Runge-Kutta 4 adaptive is slowest but offers error control and best precision.")]
        public EIntegratorType IntegratorType
        {
            get { return integratorType; }
            set { integratorType = value; }
        }


        /// <summary>
        /// Interpolation type
        /// </summary>
        private EInterpolation interpolation;
        [Category("Integration"), Description("Interpolation type. Linear if less acurate but lot faster.")]
        public EInterpolation Interpolation
        {
            get { return interpolation; }
            set { interpolation = value; }
        }

        /// <summary>
        /// Seed count
        /// </summary>
        private int seedCount = 50;
        [Category("Seed"), Description("Seed count")]
        public int SeedCount
        {
            get { return seedCount; }
            // At least one seed is always generated.
            set { seedCount = Math.Max(1, value); }
        }

        /// <summary>
        /// Automatic seed position
        /// </summary>
        private bool automaticSeedPosition = true;
        [Category("Seed"), Description("Sets source point to the center of the grid.")]
        public bool AutomaticSeedPosition
        {
            get { return automaticSeedPosition; }
            set { automaticSeedPosition = value; }
        }
        /// <summary>
        /// Seed type
        /// </summary>
        private ESeedType seedType = ESeedType.Line;
        [Category("Seed"), Description("Seed type")]
        public ESeedType SeedType
        {
            get { return seedType; }
            set { seedType = value; }
        }

        #region Point seeds
        /// <summary>
        /// Source point
        /// </summary>
        private Point3D sourcePoint = new Point3D(0.5, 0.5, 0.5);
        [Category("Seed - Point"), Description("Source point for generating seeds.")]
        public Point3D SourcePoint
        {
            get { return sourcePoint; }
            set { sourcePoint = value; }
        }

        /// <summary>
        /// Maximal radius of seed generator.
        /// </summary>
        private double radius = 1.0d;
        [Category("Seed - Point"), Description("Maximal radius of generated seeds from specified source point.")]
        public double Radius
        {
            get { return radius; }
            set { radius = Math.Max(0.0d, value); }
        }
        #endregion

        #region Line seeds
        /// <summary>
        /// Line start
        /// </summary>
        private Point3D lineStart = new Point3D(0, 0, 0);
        [Category("Seed - Line"), Description("Line start point")]
        public Point3D LineStart
        {
            get { return lineStart; }
            set { lineStart = value; }
        }

        /// <summary>
        /// Line end
        /// </summary>
        private Point3D lineEnd = new Point3D(1, 1, 1);
        [Category("Seed - Line"), Description("Line end point")]
        public Point3D LineEnd
        {
            get { return lineEnd; }
            set { lineEnd = value; }
        }
        #endregion

        #region Output properties
        /// <summary>
        /// Streamlines data name as result
        /// </summary>
        private string streamlinesAttributeName = "streamlines";
        [Category("Output"), Description("Name of cell attribute which holds streamlines stored in output.")]
        public string StreamlinesAttributeName
        {
            get
            {
                return streamlinesAttributeName;
            }
            set
            {
                // An empty or null name falls back to the default; TimeAttributeName and
                // SpeedAttributeName do the same.
                if (value == null || value == "")
                    streamlinesAttributeName = "streamlines";
                else
                    streamlinesAttributeName = value;
            }
        }

        /// <summary>
        /// Time data name as result
        /// </summary>
        private string timeAttributeName = "time";
        [Category("Output"), Description("Time attribute name.")]
        public string TimeAttributeName
        {
            get { return timeAttributeName; }
            set 
            {
                if (value == null || value == "")
                    timeAttributeName = "time";
                else
                    timeAttributeName = value;
            }
        }

        /// <summary>
        /// Speed data name as result
        /// </summary>
        private string speedAttributeName = "speed";
        [Category("Output"), Description("Speed attribute name.")]
        public string SpeedAttributeName
        {
            get { return speedAttributeName; }
            set 
            {
                if (value == null || value == "")
                    speedAttributeName = "speed";
                else
                    speedAttributeName = value;
            }
        }

        /// <summary>
        /// Store input data in result grid
        /// </summary>
        private bool storeInputAttributes = true;
        [Category("Output"), Description("If input point attributes at streamline points should be stored in output.")]
        public bool StoreInputAttributes
        {
            get { return storeInputAttributes; }
            set { storeInputAttributes = value; }
        }

        /// <summary>
        /// Recompute if somethink changes
        /// </summary>
        private bool recompute = false;
        [Category("Output"), Description("If streamlines should be recomputed every execution")]
        public bool Recompute
        {
            get { return recompute; }
            set { recompute = value; }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for new streamlines generator
        /// </summary>
        public Streamlines()
        {
            AddOutPort("streamlines", typeof(UnstrGrid));
            AddInPort("vectorGrid", typeof(StructGrid));

            streamTracer = new StreamTracer();
            streamTracer.ProgressFunction = new StreamTracer.DProgressFunction(this.ProgressInfo);
            random = new Random();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Computes grid bounds.
        /// </summary>
        /// <param name="vectorGrid"></param>
        private void ComputeGridBounds(RegGridND vectorGrid)
        {
            // Maps a 2D grid into the XZ plane with Y = 0, so 2D and 3D grids share one 3D
            // bounding box.
            int dims = vectorGrid.Dimensions.Length;
            int[] iMin = new int[dims];

            if (dims == 2) // two dimensional grid, convert to three dimensional
            {
                Point2D min2D = new Point2D(((PointND)vectorGrid.GetPoint(iMin))[0], vectorGrid.GetPoint(iMin)[1]);
                // Bounds are read at the index equal to Dimensions, i.e. the upper corner point of
                // the grid.
                Point2D max2D = new Point2D(((PointND)vectorGrid.GetPoint(vectorGrid.Dimensions))[0], vectorGrid.GetPoint(vectorGrid.Dimensions)[1]);

                min = new Point3D(min2D.X, 0, min2D.Y);
                max = new Point3D(max2D.X, 0, max2D.Y);
            }
            else
            {
                min = (Point3D)vectorGrid.GetPoint(iMin);
                max = (Point3D)vectorGrid.GetPoint(vectorGrid.Dimensions);
            }
        }

        /// <summary>
        /// Method for converting two dimensional grid into three dimensional grid.
        /// </summary>
        /// <param name="grid">Two dimensional grid</param>
        /// <returns></returns>
        private RegGridND TransformToRegGridND(RegGrid2D grid)
        {
            // Point attributes have one more entry per axis than the grid dimensions, so the copy
            // runs over Width + 1 by Height + 1 points.
            int[] dimension = new int[] { grid.Width + 1, grid.Height + 1, 2 };

            RegGridND newGrid = new RegGridND(new int[] { dimension[0]-1, dimension[1]-1});
            ICollection attributesList = grid.GetPointAttrIds();
            int count = attributesList.Count;
            foreach (string key in attributesList)
            {
                UniformDataArray2D attr = (UniformDataArray2D)grid.GetPointAttrs(key);
                UniformDataArrayND attrND = new UniformDataArrayND(attr.ElemType, new int[] { dimension[0], dimension[1] });

                for (int i = 0; i < dimension[0]; i++)
                    for (int j = 0; j < dimension[1]; j++)
                        attrND[new int[] {i, j}] = attr[new int[] {j, i } ];

                newGrid.AddPointAttrs(key, attrND);
            }
            return newGrid;
        }

        /// <summary>
        /// Picks a random direction and a random length up to radius around sourcePoint. For 2D
        /// grids Y is zeroed, so the point stays in the XZ plane.
        /// </summary>
        private Point3D GetRandomPoint(int dimension)
        {
            Point3D v = new Point3D(random.NextDouble()-0.5, random.NextDouble()-0.5, random.NextDouble()-0.5);
            v = v / v.Abs();
            v = v * random.NextDouble() * radius;
            if (dimension == 2)
                v.Y = 0;
            return sourcePoint + v;
        }

        /// <summary>
        /// Generates streamline seeds
        /// </summary>
        /// <returns></returns>
        private List<Point3D> GenerateSeeds(RegGridND vectorGrid)
        {
            int dimension = vectorGrid.Dimensions.Length;
            ComputeGridBounds(vectorGrid);
            List<Point3D> list = new List<Point3D>(seedCount);

            // Automatic placement overwrites the user's source point, radius and line ends with
            // values from the grid bounds. Radius becomes half the diagonal of the bounding box.
            if (automaticSeedPosition)
            {
                sourcePoint = (min + max) * 0.5;
                radius = ((max - min).Abs() * 0.5);
                lineStart = min;
                lineEnd = max;
            }

            if (seedType == ESeedType.Point)
                for (int i = 0; i < seedCount; i++)
                    list.Add(GetRandomPoint(dimension));
            else
               for (int i = 0; i < seedCount; i++)
                    list.Add(lineStart + (lineEnd - lineStart) * ((double)i / (double)Math.Max(1, seedCount-1)));

            return list;
        }

        #endregion

        #region Execute
        /// <summary>
        /// Execute streamline computation
        /// </summary>
        public override void Execute()
        {
            #region Check input conditions
            UnstrGrid stream = streamTracer.Streamlines;

            // The previous result is reused unless there is no result yet, the inputs or settings
            // changed, or Recompute is set.
            if (stream == null || IsAllDataSame() == false || IsAllUserSettingsSame() == false || recompute)
            {
                StructGrid grid = (StructGrid)GetInput("vectorGrid");

                if (grid is RegGrid2D)
                {
                    RegGrid2D rg2 = (RegGrid2D)grid;
                    // A RegGrid2D is converted to a RegGridND first, so the single RegGridND path
                    // below handles both grid types.
                    grid = TransformToRegGridND(rg2);
                }
                if (grid is RegGridND)
                {
                    RegGridND rg = (RegGridND)grid;
                    int gridDimension = rg.Dimensions.Length;

                    if (gridDimension < 2 || gridDimension > 3)
                        throw new FennoniaException(rg, "Grid dimension must be 2 or 3");

                    ICollection attributesList = rg.GetPointAttrIds();
                    int count = attributesList.Count;
                    string availableVectorField = null;
                    // A matching name with a vector type takes priority. Otherwise the first
                    // vector-typed attribute found is kept as a fallback.
                    foreach (string key in attributesList)
                    {
                        FennoniaArray attr = rg.GetPointAttrs(key);

                        if (key == vectorAttributeName)// if name is given, use it
                        {
                            if ((attr.ElemType == typeof(Vector3D)) || (attr.ElemType == typeof(Vector2D)))
                                availableVectorField = key;
                        }
                        else// find any
                        {
                            if (availableVectorField == null)
                                if ((attr.ElemType == typeof(Vector3D)) || (attr.ElemType == typeof(Vector2D)))
                                    availableVectorField = key;
                        }
                    }
                    if (availableVectorField == null)
                        throw new FennoniaException(this, "No point attribute in grid contains vectors.");

                    // Falling back to another field is allowed only when no name was given; a
                    // given but missing name is an error.
                    if (availableVectorField != vectorAttributeName)
                    {
                        if ((vectorAttributeName == null) || (vectorAttributeName == ""))
                        {
                            System.Console.WriteLine("Vector field not specified. Setting '" + availableVectorField + "' as current vector field.");
                            vectorAttributeName = availableVectorField;
                        }
                        else throw new FennoniaException(rg, "Vector field '" + vectorAttributeName + "' not found / has bad type.");
                    }

                    FennoniaArray vectorGrid = rg.GetPointAttrs(vectorAttributeName);

                    #endregion

                    // Seeds must be generated before tracing, because automatic seeding also
                    // rewrites sourcePoint, radius and the line ends.
                    seeds = GenerateSeeds(rg);
                    streamTracer.Integrator = IntegratorType;
                    streamTracer.ErrorTolerance = ErrorTolerance;
                    streamTracer.StreamlinesAttributeName = streamlinesAttributeName;
                    streamTracer.TimeAttributeName = timeAttributeName;
                    streamTracer.SpeedAttributeName = speedAttributeName;
                    streamTracer.ComputeStreamlines(rg, vectorGrid, maxStepsForward, maxStepsBackward, terminateSpeed, dt, seeds, storeInputAttributes, interpolation);

                    stream = streamTracer.Streamlines;
                    SetOutput("streamlines", stream);
                }
                else
                    throw new FennoniaException(this, "Unsupported grid type.");

                // Called again after recomputing so the stored settings match the result; its
                // return value is not needed here.
                IsAllUserSettingsSame();
            }
            else
                SetOutput("streamlines", stream, true);
        }
        #endregion
    }
}
