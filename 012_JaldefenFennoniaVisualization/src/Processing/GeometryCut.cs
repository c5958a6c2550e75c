/*
 * Removes the parts of an unstructured grid whose chosen scalar point value lies on the unwanted
 * side of a threshold, and clips cells that straddle it. Execute runs InitForExecute first, which
 * picks the scalar array, copies the surviving points into a new list and builds the
 * input-to-output index table. It then runs Cut, which sends each cell group to a per-type routine
 * that writes clipped cells into the output grid. All routines share the cuts dictionary, so an
 * edge split once gets a single interpolated point, appended to the shared point list. That list
 * becomes the output points only after every group is done.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using System.ComponentModel;
using Jaldefen.Fennonia.Numerics;
using System.Collections;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// The port names given here are the ones the constructor registers and that Execute reads from
    /// and writes to.
    /// </summary>
    [ModuleInfo("Petr Svoboda","This modul provide cutting off geometric cells according to points scalar attribute. The name of points scalar attribute with evaluation for cut can be set by property. If property not set, first points scalar attribute is use.",IconName="GeometryCut.ico")]
    [PortInfo("In","Input port for UnstrGrid value with points evaluation to cut.")]
    [PortInfo("Out","UnstrGrid with new cutted values.")]
    public class GeometryCut : Module
    {


        /// <summary>
        /// Requested attribute name; null or empty means the first scalar point array of the input
        /// is used instead.
        /// </summary>
        private string fAttrName;
        private double tresholdValue;
        /// <summary>
        /// Selects the removed side: false removes points below the threshold, true removes points
        /// above it; points within EPSILON of the threshold are kept either way.
        /// </summary>
        private bool cutGreater;

        /// <summary>
        /// Set by the constructor and every property setter, cleared in InitForExecute; while false
        /// and the input is unchanged, Execute republishes the previous grid.
        /// </summary>
        private bool paramChange; 

        /// <summary>
        /// Maps a split input edge, keyed by its two input point indices, to the surviving piece:
        /// V1 is the output index of the kept end and V2 the output index of the interpolated
        /// point. Cleared per run and shared by all cell groups, so a later cell asking with the
        /// same key gets the same point rather than a new one.
        /// </summary>
        private  Dictionary<Line,Line> cuts;
        /// <summary>
        /// Output point list: first the kept input points in input order, then each interpolated
        /// point in the order CutLine creates them.
        /// </summary>
        private  ArrayList points;
        /// <summary>
        /// Input point index to output index in points, or -1 for a removed point.
        /// </summary>
        private  int[] mapTable;
        /// <summary>
        /// Result grid, kept between runs so Execute can hand it out again unchanged.
        /// </summary>
        private  UnstrGrid outGrid;
        private  UnstrGrid inGrid;
        /// <summary>
        /// Scalar value of each input point, indexed like the input points; drives both CutPoint
        /// and the interpolation.
        /// </summary>
        private  Scalar[] attrs;
        private static double EPSILON = Globals.EpsilonDoubleImplicit;
        /// <summary>
        /// actualItem counts processed points and cells; its product with this reciprocal is the
        /// fraction passed to ProgressInfo.
        /// </summary>
        double itemsToCutDiv;// 1/number of items to cut
        int actualItem;


        /// <summary>
        /// Name of requsted points scalar attribute with evaluation of points position cut.
        /// </summary>
        [Description("Name of preffered points scalar attribute with evaluation for cut.")]
        public string CutFunctionAttrName
        {
            get { return fAttrName; }
            set 
            {
                // Any parameter change forces a full recomputation on the next Execute.
                paramChange = true; 
                fAttrName = value; 
            }
        }
        /// <summary>
        /// Value of points scalar attribute where to cut, if is defined attribute for cut.
        /// </summary>
        [Description("Treshold value for cut.")]
        public double TresholdValue { 
            get { return tresholdValue; } 
            set 
            {
                paramChange = true; 
                tresholdValue = value;
            } 
        }
        [Description("True if you want cut greater values from treshold value, otherwise cut less values.")]
        public bool CutGreater
        {
            get { return cutGreater; }
            set 
            {
                paramChange = true; 
                cutGreater = value; 
            }
        }
        
        /// <summary>
        /// Registers the ports and starts with paramChange true, so the first Execute always
        /// computes; by default values below the threshold are removed.
        /// </summary>
        public GeometryCut()
        {
            cutGreater = false;
            AddInPort("In", typeof(UnstrGrid));
            AddOutPort("Out", typeof(UnstrGrid));
            cuts = new Dictionary<Line, Line>();
            paramChange = true;
        }

        /// <summary>
        /// Either republishes the cached grid or recomputes it; the two steps must run in this
        /// order, since Cut needs the index table, attribute array and point list that
        /// InitForExecute prepares.
        /// </summary>
        public override void Execute()
        {
            // Nothing to redo when the input data is unchanged and no property was set since the
            // last run.
            if (IsDataSame("In") && !paramChange)
            {
                SetOutput("Out", (IDataObject)outGrid, true);
                return; 
            }
            InitForExecute();
            Cut();
            // Points are assigned only after Cut, because clipping appends interpolated points to
            // the list; the element type of the input points is kept.
            outGrid.Points = UniformDataArray.FromArrayList(inGrid.Points.ElemType, points);
            SetOutput("Out", (IDataObject)outGrid, false);
        }
        
        /// <summary>
        /// Resets per-run state, selects the scalar array and filters the points: each input point
        /// is either copied into points, with its new index recorded, or marked -1. Throws
        /// FennoniaException when a named attribute is missing or the grid has no point attributes.
        /// </summary>
        private void InitForExecute()
        {
            // Clearing cuts keeps piece indices from an earlier run, which refer to an older point
            // list, out of this run.
            cuts.Clear();
            outGrid = new UnstrGrid();
            inGrid =(UnstrGrid) GetInput("In");
            paramChange = false;
            
            Array inNodes = inGrid.Points.Array;

            // A non-empty name must match an existing point attribute; there is no fallback to the
            // first one.
            if (fAttrName != null && !fAttrName.Equals("")){
                if(inGrid.ContainsPointAttrs(fAttrName))
                    attrs = (Scalar[]) inGrid.GetPointAttrs(fAttrName).Array;
                else
                    throw new FennoniaException(this, "No point attributes with ID "+fAttrName+" found.");
            }
            else if(inGrid.GetPointAttrsIds().Count>0)
                attrs = (Scalar[])inGrid.GetPointAttrs(typeof(Scalar))[0].Array;
            else
                throw new FennoniaException(this,"No scalar point attribut found. No point evaluation for cut.");

            // The progress total counts each input point plus each cell of each group, matching
            // the per-item increments in the cut routines.
            int inPointsCount =  inGrid.Points.Count;
            
            itemsToCutDiv = inPointsCount;
            ICollection<string> cellIds = inGrid.GetCellIds();
            foreach (string idCell in cellIds)
            { 
                itemsToCutDiv += inGrid.GetCells(idCell).Count;
            }
            // Example: 1000 points and groups of 200 and 300 cells give 1/1500; after the point
            // loop the reported fraction is 1000/1500, about 0.667.
            itemsToCutDiv = 1.0 / itemsToCutDiv; 

            actualItem = 0;

            mapTable = new int[inPointsCount];
            // Capacity for all input points; interpolated points are appended beyond that later.
            points = new ArrayList(inPointsCount);
            int cutedCount;
            {
                int i;
                for (i = 0; i != inPointsCount; i++)
                {
                    if (CutPoint(i))
                    {
                        mapTable[i] = -1; //Point is cut-off. -1 is identification cut-off point.
                    }
                    else
                    { //Point is not cut off. Old point is added into list.
                        // ArrayList.Add returns the position of the new element, which becomes the
                        // output index. Example: five points with points 1 and 3 removed give the
                        // table 0, -1, 1, -1, 2.
                        cutedCount = points.Add(inNodes.GetValue(i)); 
                        mapTable[i] = cutedCount;
                    }
                    // Progress is reported only every 100 points, then once more after the loop
                    // with the exact count.
                    if (i % 100 == 0)
                    {
                        actualItem = i;
                        ProgressInfo(actualItem*itemsToCutDiv);
                    }
                }
                actualItem = inPointsCount;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
        }
        /// <summary>
        /// Dispatches each cell group by element type; a group of any other type is skipped and
        /// gets no cell array in the output grid. After each group the counter is set to the
        /// group's start plus its size, so progress stays consistent whatever a routine counted.
        /// </summary>
        private void Cut()
        {
            
            ICollection<string> cellsIds = inGrid.GetCellIds();
            int iPrg = actualItem;
            
             
            foreach (string id in cellsIds)
            {
                UniformDataArray uda = inGrid.GetCells(id);
                System.Type type = uda.ElemType;
                if (type.Equals(typeof(Line)))
                {
                    CutLines(id, uda);
                }
                else if (type.Equals(typeof(PolyLine)))
                {
                    CutPolyLines(id, uda);
                }
                else if (type.Equals(typeof(Polygon)))
                {
                    CutPolygons(id, uda);
                }
                else if (type.Equals(typeof(Triangle)))
                {
                    CutTriangles(id, uda);
                }
                else if (type.Equals(typeof(TriangleFan)))
                {
                    CutTriangleFans(id, uda);
                }
                else if (type.Equals(typeof(TriangleStrip)))
                {
                    CutTriangleStrip(id, uda);
                }
                else if (type.Equals(typeof(Tetrahedron)))
                {
                    CutTetrahedron(id, uda);
                }
                actualItem = iPrg+uda.Count;
                iPrg = actualItem;
                ProgressInfo(actualItem * itemsToCutDiv);
            }

        }
        /// <summary>
        /// Sorts each tetrahedron's vertices into removed (llArr) and kept (ggArr) and rebuilds the
        /// kept part from tetrahedra. newIndexs holds kept corners in its low slots and the cut
        /// points on their edges toward removed vertices in the high slots. A kept corner whose
        /// edge has no stored cut point lies on the threshold; it is placed from the back with its
        /// point slots set to -1. A tetrahedron with all four vertices removed adds nothing.
        /// </summary>
        private void CutTetrahedron(string id, UniformDataArray tetraArray)
        {
            ArrayList okTetras = new ArrayList();
            Tetrahedron[] tetras = (Tetrahedron[])tetraArray.Array;
            List<int> llArr = new List<int>();
            List<int> ggArr = new List<int>();
            int[] newIndexs = new int[6];
            foreach (Tetrahedron t in tetras)
            {
                for (int i = 0; i != 4; i++)
                {
                    if (CutPoint(t.GetPoint(i)))
                    {
                        llArr.Add(t.GetPoint(i));
                    }
                    else
                    {
                        ggArr.Add(t.GetPoint(i));
                    }
                }
                switch (llArr.Count)
                {
                    //Nothing is cuted, tetra is new into output
                    case 0:
                        {
                            // No vertex removed: the tetrahedron is copied with output indices.
                            okTetras.Add(new Tetrahedron(MapPoint(t.V1), MapPoint(t.V2), MapPoint(t.V3),MapPoint(t.V4)));
                            break;
                        }
                    //1 point is cutted
                    case 1:
                        {
                            int o=0;//number of new generated point
                            int p=0;//number not generated point
                            Line cLine;
                            // Each kept corner has an edge to the single removed vertex; a stored
                            // cut point on it goes into slot o plus 3, paired with its corner in
                            // slot o.
                            for (int i = 0; i != 3; i++)
                            {
                                CutLine(ggArr[i], llArr[0]);
                                if (cuts.TryGetValue(new Line(ggArr[i], llArr[0],false), out cLine))
                                {
                                    newIndexs[o] = MapPoint(ggArr[i]);
                                    if (cLine.V1 == newIndexs[o])
                                        newIndexs[o + 3] = cLine.V2;
                                    else
                                        newIndexs[o + 3] = cLine.V1;
                                    o++;
                                }
                                //point is same
                                else
                                {
                                    // A corner on the threshold fills slots from 2 downward, so
                                    // crossing corners keep the slots from 0 upward; its point
                                    // slot is -1 and is not used below.
                                    newIndexs[2-p] = MapPoint(ggArr[i]);
                                    newIndexs[5-p] = -1;
                                    p++;
                                }
                            }
                            // p counts kept corners on the threshold; when p is 3 the remaining
                            // piece is flat and nothing is added.
                            switch (p)
                            {
                                // Three corners and their three cut points form a prism, split
                                // into the tetrahedra (0,1,2,4), (0,2,3,4) and (2,3,4,5).
                                case 0:
                                    {
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[1],newIndexs[2],newIndexs[4]));
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[2],newIndexs[3],newIndexs[4]));
                                        okTetras.Add(new Tetrahedron(newIndexs[2],newIndexs[3],newIndexs[4],newIndexs[5]));
                                        break;
                                    }
                                // Two crossing corners (slots 0 and 1, points 3 and 4) and one
                                // corner on the threshold (slot 2) form a pyramid, split into two
                                // tetrahedra.
                                case 1:
                                    {
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[1],newIndexs[2],newIndexs[4]));
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[2],newIndexs[3],newIndexs[4]));
                                        break;
                                    }
                                //one new points and two old generate one tetra
                                case 2:
                                    {
                                        okTetras.Add(new Tetrahedron(newIndexs[0], newIndexs[1], newIndexs[2], newIndexs[3]));
                                        break;
                                    }
                            }
                            break;
                        }
                    //2 points is cutted
                    case 2:
                        {
                            int o = 0;
                            int p = 0;
                            Line cLine;
                            // For each kept corner, slot o+2 takes the cut point toward the first
                            // removed vertex and slot o+4 the one toward the second. Only the edge
                            // to the first removed vertex decides whether the corner counts as on
                            // the threshold.
                            for (int i = 0; i != 2; i++)
                            {
                                CutLine(ggArr[i], llArr[0]);
                                if (cuts.TryGetValue(new Line(ggArr[i], llArr[0],false), out cLine))
                                {
                                    newIndexs[o] = MapPoint(ggArr[i]);
                                    if (cLine.V1 == newIndexs[o])
                                        newIndexs[o + 2] = cLine.V2;
                                    else
                                        newIndexs[o + 2] = cLine.V1;
                                    CutLine(ggArr[i], llArr[1]);
                                    if (cuts.TryGetValue(new Line(ggArr[i], llArr[1],false), out cLine))
                                    {
                                        if (cLine.V1 == newIndexs[o])
                                            newIndexs[o + 4] = cLine.V2;
                                        else
                                            newIndexs[o + 4] = cLine.V1;
                                        o++;
                                    }
                                }
                                //point is same
                                else
                                {
                                    newIndexs[1 - p] = MapPoint(ggArr[i]);
                                    newIndexs[5 - p] = -1;
                                    newIndexs[3 - p] = -1;
                                    p++;
                                }
                            }
                            // p counts kept corners on the threshold; when both are on it nothing
                            // is added.
                            switch (p)
                            {
                                //Output is three tetras
                                case 0:
                                    {
                                        // Corners 0 and 1 with their cut points 2, 3 and 4, 5 form
                                        // a prism, which these three tetrahedra fill.
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[1],newIndexs[3],newIndexs[5]));
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[3],newIndexs[4],newIndexs[5]));
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[2],newIndexs[3],newIndexs[4]));
                                        break;
                                    }
                                //Output is one tetra
                                case 1:
                                    {
                                        // The crossing corner sits in slot 0 with its points in
                                        // slots 2 and 4, and the corner on the threshold in slot
                                        // 1.
                                        okTetras.Add(new Tetrahedron(newIndexs[0],newIndexs[1],newIndexs[2],newIndexs[4]));
                                        break;
                                    }
                            }
                            break;
                        }
                    //3 points is cutted and model one tetra
                    case 3:
                        {
                            
                            int p = 0;
                            Line cLine;
                            // The single kept vertex stays a corner; the cut points on its three
                            // edges to the removed vertices become the other corners of a smaller
                            // tetrahedron.
                            newIndexs[0] = MapPoint(ggArr[0]);
                            for (int o = 0; o != 3; o++)
                            {
                                CutLine(ggArr[0], llArr[o]);
                                if (cuts.TryGetValue(new Line(ggArr[0], llArr[o],false), out cLine))
                                {
                                    if (cLine.V1 == newIndexs[0])
                                        newIndexs[o+1] = cLine.V2;
                                    else
                                        newIndexs[o+1] = cLine.V1;
                                }
                                else
                                {
                                    // A missing cut point means the kept vertex is on the
                                    // threshold, so the piece has no volume and is dropped.
                                    p++;
                                    break;
                                }
                            }
                            if (p == 0)
                                okTetras.Add(new Tetrahedron(newIndexs[0], newIndexs[1], newIndexs[2], newIndexs[3]));
                            break;
                        }
                }
                // The lists are reused for each tetrahedron and must be emptied before the next
                // one.
                llArr.Clear();
                ggArr.Clear();
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray tetraUDA = UniformDataArray.FromArrayList(typeof(Tetrahedron), okTetras);
                outGrid.AddCells(id, tetraUDA);
            }
        }
        /// <summary>
        /// Walks each strip with a window of three consecutive vertices, where p0, p1 and p2 are
        /// true for a removed vertex. Runs of whole triangles collect in pArray and are emitted as
        /// one strip, closed by two cut points where the run meets a removed vertex. A window
        /// outside a run is clipped on its own and emitted as a small strip, so one input strip can
        /// become several.
        /// </summary>
        private void CutTriangleStrip(string id, UniformDataArray stripArray)
        {
            ArrayList okStrips = new ArrayList();
            TriangleStrip[] tStrips = (TriangleStrip[])stripArray.Array;
            List<int> pArray = new List<int>();
            bool p0, p1, p2;
            Line line;
            int p3 = -1, p4 = -1, p5 = -1, p6 = -1, p7 = -1;
            bool isStrip;
            foreach (TriangleStrip strip in tStrips)
            {
                p0 = CutPoint(strip.GetPoint(0));
                p1 = CutPoint(strip.GetPoint(1));
                bool isInTriangle = false;
                // The window ending at vertex i is the triangle of vertices i-2, i-1 and i.
                for (int i = 2; i != strip.PointCount; i++)
                {
                    p2 = CutPoint(strip.GetPoint(i));
                    //Inside the triangle
                    if (isInTriangle && !p2)
                    {
                        pArray.Add(MapPoint(strip.GetPoint(i)));
                    }
                    //OK triangle in strip
                    else if ((!p0 && !p1 && !p2))
                    {
                        pArray.Add(MapPoint(strip.GetPoint(i - 2)));
                        pArray.Add(MapPoint(strip.GetPoint(i - 1)));
                        pArray.Add(MapPoint(strip.GetPoint(i)));
                        isInTriangle = true;
                    }
                    //ending triangle 
                    else if (isInTriangle)
                    {
                        // Run ends: vertices i-2 and i-1 are kept and i is removed, so the cut
                        // points on edges (i-2, i) and (i-1, i) are appended in that order. This
                        // closes the run with the quad between the last kept edge and the cut.
                        CutLine(strip.GetPoint(i - 2), strip.GetPoint(i));
                        if (cuts.TryGetValue(new Line(strip.GetPoint(i - 2), strip.GetPoint(i),false), out line))
                        {
                            if(line.V1 == MapPoint(strip.GetPoint(i-2)))
                                pArray.Add(line.V2);
                            else
                                pArray.Add(line.V1);
                        }
                        CutLine(strip.GetPoint(i - 1), strip.GetPoint(i));
                        if (cuts.TryGetValue(new Line(strip.GetPoint(i-1),strip.GetPoint(i),false), out line))
                        {
                            if (line.V1 == MapPoint(strip.GetPoint(i - 1)))
                                pArray.Add(line.V2);
                            else
                                pArray.Add(line.V1);
                        }
                        okStrips.Add(new TriangleStrip(pArray.ToArray()));
                        pArray.Clear();
                        isInTriangle = false;
                    }
                    //starting triangle
                    else
                    {
                        // Exactly two kept vertices: p3 and p4 become the kept pair and p5 the
                        // removed one, in whichever order the window holds them.
                        isStrip = true;
                        if (!p0 && !p1)
                        {
                            p3 = strip.GetPoint(i - 2);
                            p4 = strip.GetPoint(i - 1);
                            p5 = strip.GetPoint(i);
                        }
                        else if (!p0 && !p2)
                        {
                            p3 = strip.GetPoint(i - 2);
                            p4 = strip.GetPoint(i);
                            p5 = strip.GetPoint(i - 1);
                        }
                        else if (!p1 && !p2)
                        {
                            p3 = strip.GetPoint(i - 1);
                            p4 = strip.GetPoint(i);
                            p5 = strip.GetPoint(i - 2);
                        }
                        else
                        {
                            isStrip = false;
                        }
                        if (isStrip)
                        {
                            // p6 and p7 are the cut points on the edges from p3 and p4 to the
                            // removed vertex; if either is missing, the window falls back to the
                            // general clipping below.
                            CutLine(p3, p5);
                            if (cuts.TryGetValue(new Line(p3,p5,false), out line))
                            {
                                if (line.V1 == MapPoint(p3))
                                    p6 = line.V2;
                                else
                                    p6 = line.V1;
                            }
                            else
                            {
                                isStrip = false;
                            }
                            CutLine(p4, p5);
                            if (cuts.TryGetValue(new Line(p4,p5,false), out line))
                            {
                                if (line.V1 == MapPoint(p4))
                                    p7 = line.V2;
                                else
                                    p7 = line.V1;
                            }
                            else
                            {
                                isStrip = false;
                            }
                            if (isStrip)
                            {
                                // The kept part is the quad p3, p4, p7, p6; v1 is its diagonal
                                // from p4 to p6 and v2 its diagonal from p3 to p7.
                                IVector v1, v2;
                                v1 = v2 = null;
                                if (inGrid.Points.ElemType.Equals(typeof(Point2D)))
                                {
                                    Point2D a = (Point2D)points[MapPoint(p4)];
                                    Point2D b = (Point2D)points[p6];
                                    v1 = (IVector)(a - b);
                                    a = (Point2D)points[MapPoint(p3)];
                                    b = (Point2D)points[p7];
                                    v2 = (IVector)(a - b);
                                }
                                else if(inGrid.Points.ElemType.Equals(typeof(Point3D))){
                                    Point3D a = (Point3D)points[MapPoint(p4)];
                                    Point3D b = (Point3D)points[p6];
                                    v1 = (IVector)(a - b);
                                    a = (Point3D)points[MapPoint(p3)];
                                    b = (Point3D)points[p7];
                                    v2 = (IVector)(a - b);
                                }
                                // The shorter diagonal by Abs() is used: order p3, p4, p6, p7
                                // gives triangles (p3, p4, p6) and (p4, p6, p7) sharing p4 and p6,
                                // while the other order shares p3 and p7.
                                if (v1.Abs() < v2.Abs())
                                {
                                    pArray.Add(MapPoint(p3));
                                    pArray.Add(MapPoint(p4));
                                    pArray.Add(p6);
                                    pArray.Add(p7);
                                    okStrips.Add(new TriangleStrip(pArray.ToArray()));
                                }
                                else
                                {
                                    pArray.Add(MapPoint(p4));
                                    pArray.Add(MapPoint(p3));
                                    pArray.Add(p7);
                                    pArray.Add(p6);
                                    okStrips.Add(new TriangleStrip(pArray.ToArray()));
                                }
                                pArray.Clear();
                            }
                        }
                        // General clipping of one window: kept vertices first, then for each edge
                        // the end of its stored piece that is not the kept vertex. Example: only
                        // i-1 kept gives i-1 and the cut points on edges (i-2, i-1) and (i-1, i),
                        // one triangle. Fewer than three entries emit nothing.
                        if (!isStrip)
                        {
                            if (!p0)
                            {
                                pArray.Add(MapPoint(strip.GetPoint(i - 2)));
                            }
                            if (!p1)
                            {
                                pArray.Add(MapPoint(strip.GetPoint(i - 1)));
                            }
                            if (!p2)
                            {
                                pArray.Add(MapPoint(strip.GetPoint(i)));
                            }
                            // p3 is reused here as the output index of the edge's kept end,
                            // compared with the stored piece to pick its other end.
                            if(CutLine(strip.GetPoint(i - 2), strip.GetPoint(i - 1)))
                            {
                                if (p0)
                                    p3 = MapPoint(strip.GetPoint(i - 1));
                                else
                                    p3 = MapPoint(strip.GetPoint(i - 2));
                                if (cuts.TryGetValue(new Line(strip.GetPoint(i - 2), strip.GetPoint(i - 1),false), out line))
                                {
                                    if (line.V1 == p3)
                                        pArray.Add(line.V2);
                                    else
                                        pArray.Add(line.V1);
                                }
                            }
                            if (CutLine(strip.GetPoint(i - 2), strip.GetPoint(i)))
                            {
                                if (p0)
                                    p3 = MapPoint(strip.GetPoint(i));
                                else
                                    p3 = MapPoint(strip.GetPoint(i - 2));
                                if (cuts.TryGetValue(new Line(strip.GetPoint(i - 2), strip.GetPoint(i),false), out line))
                                {
                                    if (line.V1 == p3)
                                        pArray.Add(line.V2);
                                    else
                                        pArray.Add(line.V1);
                                }
                            }
                            if (CutLine(strip.GetPoint(i - 1), strip.GetPoint(i)))
                            {
                                if (p1)
                                    p3 = MapPoint(strip.GetPoint(i));
                                else
                                    p3 = MapPoint(strip.GetPoint(i-1));
                                if (cuts.TryGetValue(new Line(strip.GetPoint(i-1), strip.GetPoint(i),false), out line))
                                {
                                    if (line.V1 == p3)
                                        pArray.Add(line.V2);
                                    else
                                        pArray.Add(line.V1);
                                }
                            }
                            if (pArray.Count > 2)
                                okStrips.Add(new TriangleStrip(pArray.ToArray()));
                            pArray.Clear();
                        }
                    }
                    // Slides the window by one vertex.
                    p0 = p1;
                    p1 = p2;
                }
                // A run still open at the end of the strip is emitted as it stands.
                if (pArray.Count > 2)
                {
                    okStrips.Add(new TriangleStrip(pArray.ToArray()));
                }
                pArray.Clear();
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray stripUDA = UniformDataArray.FromArrayList(typeof(TriangleStrip), okStrips);
                outGrid.AddCells(id, stripUDA);
            }
        }
        /// <summary>
        /// Clips each fan, with vertex 0 as the centre and the rest as the rim, in one of two ways
        /// depending on whether the centre is removed. With the centre removed, each kept rim
        /// vertex gets its own small fan around the cut point on its spoke. With the centre kept,
        /// one fan grows along the rim, bridging removed rim vertices through spoke cut points and
        /// breaking where a spoke has none. A closed rim lets the last piece be joined to the
        /// first.
        /// </summary>
        private void CutTriangleFans(string id, UniformDataArray fansArray)
        {
            ArrayList okFans = new ArrayList();
            TriangleFan[] fanA = (TriangleFan[])fansArray.Array;
            List<int> pArray = new List<int>();
            List<int> pArray2 = new List<int>();
            Line l;
            bool isInside, wasInside;
            int i =0;
            foreach (TriangleFan fan in fanA)
            {
                if (CutPoint(fan.GetPoint(0)))
                {
                    // Rim scanning starts at 2; vertex 1 is handled just below only when vertex 2 is cut away.
                    i = 2;
                    // Vertex 2 removed and vertex 1 kept: the first triangle keeps only its corner
                    // at vertex 1, emitted as the fan x01, vertex 1, x12. Each stored piece starts
                    // at its kept end, so l.V1 and l.V2 of edge 1–2 are vertex 1 and its cut
                    // point.
                    if (CutPoint(fan.GetPoint(2)))
                    {
                        if (!CutPoint(fan.GetPoint(1)))
                        {
                            CutLine(fan.GetPoint(0), fan.GetPoint(1));
                            if (cuts.TryGetValue(new Line(fan.GetPoint(0), fan.GetPoint(1),false), out l))
                            {
                                if (l.V1 == MapPoint(fan.GetPoint(1)))
                                    pArray.Add(l.V2);
                                else
                                    pArray.Add(l.V1);
                            }
                            CutLine(fan.GetPoint(1), fan.GetPoint(2));
                            if (cuts.TryGetValue(new Line(fan.GetPoint(1), fan.GetPoint(2),false), out l))
                            {
                                pArray.Add(l.V1);
                                pArray.Add(l.V2);
                            }
                            if (pArray.Count > 2)
                                okFans.Add(new TriangleFan(pArray.ToArray()));
                            pArray.Clear();
                        }
                    }
                    // Removed rim vertices are skipped, and so is a kept one whose spoke has no
                    // cut point, since it lies on the threshold.
                    while (i < fan.PointCount)
                    {
                    //point is out
                        if (CutPoint(fan.GetPoint(i)))
                        {
                            i++;
                        }
                        else
                        {
                            // For kept rim vertex i, pArray becomes a fan centred on the spoke cut
                            // point, covering the kept parts of the triangles on both sides of i.
                            // Toward i-1 it adds the cut on edge (i, i-1), or, if i-1 is kept, the
                            // cut on spoke i-1 and vertex i-1; toward i+1 it does the mirror.
                            CutLine(fan.GetPoint(0), fan.GetPoint(i));
                            if (cuts.TryGetValue(new Line(fan.GetPoint(0), fan.GetPoint(i),false), out l))
                            {
                                if (l.V1 == MapPoint(fan.GetPoint(i)))
                                    pArray.Add(l.V2);
                                else
                                    pArray.Add(l.V1);
                                if (CutPoint(fan.GetPoint(i - 1)))
                                {
                                    CutLine(fan.GetPoint(i), fan.GetPoint(i - 1));
                                    if (cuts.TryGetValue(new Line(fan.GetPoint(i),fan.GetPoint(i-1),false), out l))
                                    {
                                        if (l.V1 == MapPoint(fan.GetPoint(i)))
                                            pArray.Add(l.V2);
                                        else
                                            pArray.Add(l.V1);
                                    }
                                }
                                else
                                {
                                    CutLine(fan.GetPoint(i - 1), fan.GetPoint(0));
                                    if (cuts.TryGetValue(new Line(fan.GetPoint(i-1),fan.GetPoint(0),false), out l))
                                    {
                                        if (l.V1 == MapPoint(fan.GetPoint(i-1)))
                                            pArray.Add(l.V2);
                                        else
                                            pArray.Add(l.V1);
                                    }
                                    pArray.Add(MapPoint(fan.GetPoint(i - 1)));
                                }
                                pArray.Add(MapPoint(fan.GetPoint(i)));
                                if (i + 1 < fan.PointCount)
                                {
                                    if (CutPoint(fan.GetPoint(i + 1)))
                                    {
                                        CutLine(fan.GetPoint(i + 1), fan.GetPoint(i));
                                        if (cuts.TryGetValue(new Line(fan.GetPoint(i+1),fan.GetPoint(i),false), out l))
                                        {
                                            if (l.V1 == MapPoint(fan.GetPoint(i)))
                                                pArray.Add(l.V2);
                                            else
                                                pArray.Add(l.V1);
                                        }
                                    }
                                    else
                                    {
                                        pArray.Add(MapPoint(fan.GetPoint(i + 1)));
                                        CutLine(fan.GetPoint(i + 1), fan.GetPoint(0));
                                        if (cuts.TryGetValue(new Line(fan.GetPoint(i+1),fan.GetPoint(0),false), out l))
                                        {
                                            if (l.V1 == MapPoint(fan.GetPoint(i + 1)))
                                                pArray.Add(l.V2);
                                            else
                                                pArray.Add(l.V1);
                                        }
                                    }
                                }
                                
                                okFans.Add(new TriangleFan(pArray.ToArray()));
                                pArray.Clear();
                                // Vertex i+1 is skipped because the triangle between i and i+1 has
                                // just been covered.
                                i += 2;
                            }
                            else
                            {
                                i++;
                            }

                        }
                    }
                }
                else
                {
                    
                    // Centre kept: pArray starts with the centre and collects rim points in order.
                    pArray.Add(MapPoint(fan.GetPoint(0)));
                    // closed is true when the first and last rim vertices are the same input
                    // point, so the fan goes all the way round.
                    bool closed = (fan.GetPoint(1) == fan.GetPoint(fan.PointCount - 1));
                    // A removed vertex 1 is replaced by the cut point on spoke 0–1, and the walk
                    // then goes on as if that vertex were inside.
                    wasInside = !CutPoint(fan.GetPoint(1));
                    if (wasInside)
                    {
                        pArray.Add(MapPoint(fan.GetPoint(1)));
                    }
                    else 
                    {
                        if (CutLine(fan.GetPoint(0), fan.GetPoint(1)))
                        {
                            if (cuts.TryGetValue(new Line(fan.GetPoint(0), fan.GetPoint(1),false), out l))
                            {
                                if (l.V1 == MapPoint(fan.GetPoint(0)))
                                    pArray.Add(l.V2);
                                else
                                    pArray.Add(l.V1);
                                wasInside = true;
                            }
                        }
                    }
                    // Joining at the end is possible only if the fan actually starts on the rim.
                    closed = closed && wasInside;
                    
                    for (i = 2; i != fan.PointCount; i++)
                    {
                        isInside = !CutPoint(fan.GetPoint(i));
                        //triangle in triangle
                        if (isInside && wasInside == true)
                        {
                            // This vertex follows a removed one that was bridged through its spoke
                            // cut point, so the cut point on edge (i, i-1) must come before vertex
                            // i.
                            if(CutPoint(fan.GetPoint(i-1))){
                                CutLine(fan.GetPoint(i),fan.GetPoint(i-1));
                                if(cuts.TryGetValue(new Line(fan.GetPoint(i),fan.GetPoint(i-1),false),out l)){
                                    if(l.V1 == MapPoint(fan.GetPoint(i)))
                                        pArray.Add(l.V2);
                                    else
                                        pArray.Add(l.V1);
                                }
                            }
                            
                            pArray.Add(MapPoint(fan.GetPoint(i)));
                        }
                        //start triangle
                        else if (!isInside && wasInside == true)
                        {
                            // Leaving the kept region: the cut point on edge (i, i-1) goes in,
                            // then the cut point on spoke 0–i. When that exists, isInside is set
                            // so the next kept vertex continues the same fan.
                            CutLine(fan.GetPoint(i),fan.GetPoint(i-1));
                            if(cuts.TryGetValue(new Line(fan.GetPoint(i),fan.GetPoint(i-1),false),out l)){
                                if(l.V1 == MapPoint(fan.GetPoint(i-1)))
                                        pArray.Add(l.V2);
                                    else
                                        pArray.Add(l.V1);
                            }
                            CutLine(fan.GetPoint(0),fan.GetPoint(i));
                            if (cuts.TryGetValue(new Line(fan.GetPoint(0), fan.GetPoint(i),false), out l))
                            {
                                if (l.V1 == MapPoint(fan.GetPoint(0)))
                                        pArray.Add(l.V2);
                                    else
                                        pArray.Add(l.V1);
                                isInside = true;
                            }
                            else if (closed)
                            {
                                // No spoke cut point while the centre is kept and vertex i removed
                                // means the centre lies on the threshold, so the fan breaks. On a
                                // closed rim the first piece waits in pArray2 to be joined to the
                                // last; otherwise the piece is emitted if it holds a triangle.
                                pArray2 = pArray;
                                pArray = new List<int>();
                                pArray.Add(MapPoint(fan.GetPoint(0)));
                                closed = false;
                            }
                            else
                            {
                                if(pArray.Count>2)
                                    okFans.Add(new TriangleFan(pArray.ToArray()));
                                pArray.Clear();
                                pArray.Add(MapPoint(fan.GetPoint(0)));
                            }
                        }
                        //end triangle
                        else if (isInside && !wasInside)
                        {
                            // Re-entering the kept region after a break: the cut point on edge (i,
                            // i-1) and vertex i resume the rim.
                            CutLine(fan.GetPoint(i), fan.GetPoint(i - 1));
                            if (cuts.TryGetValue(new Line(fan.GetPoint(i), fan.GetPoint(i - 1),false), out l))
                            {
                                if (l.V1 == MapPoint(fan.GetPoint(i)))
                                    pArray.Add(l.V2);
                                else
                                    pArray.Add(l.V1);
                            }
                            pArray.Add(MapPoint(fan.GetPoint(i)));
                        }
                        wasInside = isInside;
                    }
                    // The last piece ends at the rim point the first piece began with (vertex 1 or
                    // its spoke cut point), so the first piece loses its centre and that duplicate
                    // before being appended.
                    if (pArray2.Count > 2)
                    {
                        pArray2.RemoveAt(0);
                        pArray2.RemoveAt(0);
                        
                        pArray.AddRange(pArray2);
                        pArray2.Clear();
                    }
                    if (pArray.Count > 2)
                    {
                        okFans.Add(new TriangleFan(pArray.ToArray()));
                    }
                    pArray.Clear();
                }
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray fansUDA = UniformDataArray.FromArrayList(typeof(TriangleFan), okFans);
                outGrid.AddCells(id, fansUDA);
            }
        }
        
        /// <summary>
        /// Looks at the three edges of each triangle. An edge kept whole is stored with output
        /// indices and its slot noted, and a split edge stores its surviving piece. An edge with
        /// both ends removed, or with one end on the threshold and the other removed, only counts
        /// in okCount. The counts then choose the output: the unchanged triangle, one smaller
        /// triangle, two triangles for a quad, or nothing when two or more edges are lost.
        /// </summary>
        private void CutTriangles(string id, UniformDataArray trianglesArray)
        {
            ArrayList proridenArrays = new ArrayList();
            Triangle[] triangles = (Triangle[])trianglesArray.Array;
            Line[] tLines = new Line[3];
            // Slot in tLines of an edge kept whole; read only in the quad case, where the triangle
            // has such an edge.
            int notCutedIndex = 0;
            foreach (Triangle t in triangles)
            {
                int cutedCount = 0, okCount = 0, lineCount = 0;
                for (int i = 0; i != 3; i++)
                {
                    if (CutLine(t[i], t[(i + 1) % 3]))
                    {
                        Line l;
                        if (cuts.TryGetValue(new Line(t[i], t[(i + 1) % 3],false), out l))
                        {
                            tLines[lineCount] = l;
                            lineCount++;
                            cutedCount++;

                        }
                        else
                        {
                            okCount++;
                        }
                    }
                    else
                    {
                        tLines[lineCount] = new Line(MapPoint(t[i]), MapPoint(t[(i + 1) % 3]));
                        notCutedIndex = lineCount;
                        lineCount++;
                    }
                }
                if (cutedCount == 0 && okCount == 0)
                {
                    proridenArrays.Add(new Triangle(MapPoint(t.V1), MapPoint(t.V2), MapPoint(t.V3)));
                }
                else if (okCount == 1)
                {
                    // One edge lost: the two stored edges share one vertex, and the triangle is
                    // made of their three distinct ends; the four tests cover each position the
                    // shared vertex can take. Example: kept A with B and C removed stores (A, xAB)
                    // and (A, xCA), giving A, xAB, xCA.
                    if (tLines[0].V1 == tLines[1].V1)
                    {
                        proridenArrays.Add(new Triangle(tLines[0].V1, tLines[0].V2, tLines[1].V2));
                    }
                    else if (tLines[0].V1 == tLines[1].V2)
                    {
                        proridenArrays.Add(new Triangle(tLines[0].V1, tLines[0].V2, tLines[1].V1));
                    }
                    else if (tLines[0].V2 == tLines[1].V1)
                    {
                        proridenArrays.Add(new Triangle(tLines[0].V1, tLines[0].V2, tLines[1].V2));
                    }
                    else
                    {
                        proridenArrays.Add(new Triangle(tLines[0].V1, tLines[0].V2, tLines[1].V1));
                    }
                }
                else if (okCount == 0)
                {
                    // No edge lost but some split: one vertex is removed, and the kept edge plus
                    // two cut points form a quad. pOut1 becomes the cut point on the piece that
                    // shares the kept edge's V1, and pOut2 the one on the piece that shares its
                    // V2.
                    IVector v1, v2;
                    v1 = v2 = null;
                    int pOut1, pOut2;
                    if (tLines[notCutedIndex].V1 == tLines[(notCutedIndex + 1) % 3].V1 ||
                                tLines[notCutedIndex].V1 == tLines[(notCutedIndex + 1) % 3].V2)
                    {
                        if (tLines[notCutedIndex].V1 == tLines[(notCutedIndex + 1) % 3].V1)
                        {
                            pOut1 = tLines[(notCutedIndex + 1) % 3].V2;
                        }
                        else
                        {
                            pOut1 = tLines[(notCutedIndex + 1) % 3].V1;
                        }
                        if (tLines[notCutedIndex].V2 == tLines[(notCutedIndex + 2) % 3].V1)
                        {
                            pOut2 = tLines[(notCutedIndex + 2) % 3].V2;
                        }
                        else
                        {
                            pOut2 = tLines[(notCutedIndex + 2) % 3].V1;
                        }
                    }
                    else
                    {
                        if (tLines[notCutedIndex].V1 == tLines[(notCutedIndex + 2) % 3].V1)
                        {
                            pOut1 = tLines[(notCutedIndex + 2) % 3].V2;
                        }
                        else
                        {
                            pOut1 = tLines[(notCutedIndex + 2) % 3].V1;
                        }
                        if (tLines[notCutedIndex].V2 == tLines[(notCutedIndex + 1) % 3].V1)
                        {
                            pOut2 = tLines[(notCutedIndex + 1) % 3].V2;
                        }
                        else
                        {
                            pOut2 = tLines[(notCutedIndex + 1) % 3].V1;
                        }
                    }
                    // v1 is the diagonal from V2 to pOut1 and v2 the diagonal from V1 to pOut2;
                    // the quad is split along the shorter one by Abs().
                    if (inGrid.Points.ElemType.Equals(typeof(Point2D)))
                    {
                        Point2D a1 = (Point2D)points[pOut1];
                        Point2D b1 = (Point2D)points[tLines[notCutedIndex].V2];
                        v1 = (IVector)(a1 - b1);
                        a1 = (Point2D)points[pOut2];
                        b1 = (Point2D)points[tLines[notCutedIndex].V1];
                        v2 = (IVector)(a1 - b1);
                    }
                    else if (inGrid.Points.ElemType.Equals(typeof(Point3D)))
                    {
                        Point3D a1 = (Point3D)points[pOut1];
                        Point3D b1 = (Point3D)points[tLines[notCutedIndex].V2];
                        v1 = (IVector)(a1 - b1);
                        a1 = (Point3D)points[pOut2];
                        b1 = (Point3D)points[tLines[notCutedIndex].V1];
                        v2 = (IVector)(a1 - b1);
                    }
                    //point triangle
                    if (v1.Abs() < v2.Abs())
                    {
                        proridenArrays.Add(new Triangle(tLines[notCutedIndex].V1, tLines[notCutedIndex].V2, pOut1));
                        proridenArrays.Add(new Triangle(tLines[notCutedIndex].V2, pOut1, pOut2));
                    }
                    else
                    {
                        proridenArrays.Add(new Triangle(tLines[notCutedIndex].V1, tLines[notCutedIndex].V2, pOut2));
                        proridenArrays.Add(new Triangle(tLines[notCutedIndex].V1, pOut1, pOut2));
                    }

                }
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray triangleUDA = UniformDataArray.FromArrayList(typeof(Triangle), proridenArrays);
                outGrid.AddCells(id, triangleUDA);
            }
        }
        /// <summary>
        /// Walks each polygon's boundary as a cycle, starting with the closing edge from the last
        /// vertex to vertex 0. Stretches of kept vertices are collected with a cut point at each
        /// end and emitted as separate polygons. If the last vertex is kept (head), the first
        /// stretch waits in pArray2 and the stretch still open at the end is added after it,
        /// joining them across the wrap. Example: A, B, C, D with C removed give A, B, xBC, xCD, D.
        /// </summary>
        private void CutPolygons(string id, UniformDataArray polygonsArray)
        {
            ArrayList proridenPolly = new ArrayList();

            Polygon[] polygonArray = (Polygon[])polygonsArray.Array;
            List<int> pArray = new List<int>();
            List<int> pArray2 = new List<int>();
            
            bool p1, p2, head;
            int preIndex;
            Line l;
            
            foreach (Polygon polygon in polygonArray)
            {
                p1 = !CutPoint(polygon[polygon.PointCount - 1]);
                if (p1)
                {
                    head = true;
                }
                else
                {
                    head = false;
                }
                for (int i = 0; i != polygon.PointCount; i++)
                {
                    if (i == 0)
                    {
                        preIndex = polygon.PointCount - 1;
                    }
                    else
                    {
                        preIndex = i - 1;
                    }

                    p2 = !CutPoint(polygon[i]);
                    // Kept to kept: only the current vertex is added, since the previous one is
                    // already in the list.
                    if (p1 && p2)
                    {
                        pArray.Add(MapPoint(polygon[i]));
                    }
                    else if (p1 && !p2)
                    {
                        if (CutLine(polygon[preIndex],polygon[i]) && cuts.TryGetValue(new Line(polygon[preIndex],polygon[i],false), out l))
                        {
                            if (l.V1 == MapPoint(polygon[preIndex]))
                                pArray.Add(l.V2);
                            else
                                pArray.Add(l.V1);
                        }
                        if (head)
                        {
                            pArray2.AddRange(pArray);
                            head = false;
                        }
                        else if (pArray.Count > 1)
                        {
                            proridenPolly.Add(new Polygon(pArray.ToArray()));
                        }
                        pArray.Clear();
                    }
                    else if (!p1)
                    {
                        // Coming back from a removed vertex: the cut point on the entering edge
                        // starts a new stretch, followed by the vertex.
                        if (p2 && CutLine(polygon[preIndex],polygon[i]))
                        {
                            if (cuts.TryGetValue(new Line(polygon[preIndex], polygon[i],false), out l))
                            {
                                if (l.V1 == MapPoint(polygon[i]))
                                    pArray.Add(l.V2);
                                else
                                    pArray.Add(l.V1);
                            }
                            pArray.Add(MapPoint(polygon[i]));
                        }

                    }
                    p1 = p2;

                }
                if (pArray.Count != 0)
                {
                    pArray2.AddRange(pArray);
                    pArray.Clear();
                }
                // At least two points are needed; a polygon with no kept vertex adds nothing.
                if (pArray2.Count > 1)
                {
                    proridenPolly.Add(new Polygon(pArray2.ToArray()));
                }
                pArray2.Clear();
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray polygonUDA = UniformDataArray.FromArrayList(typeof(Polygon), proridenPolly);
                outGrid.AddCells(id, polygonUDA);
            }
        }
        /// <summary>
        /// Walks each polyline once and splits it into pieces of consecutive kept vertices. Each
        /// piece is extended by the cut points where it leaves or enters the removed part, and is
        /// emitted only with at least two points. Example: a, b kept, c removed, d kept give the
        /// pieces a, b, xbc and xcd, d.
        /// </summary>
        private void CutPolyLines(string id, UniformDataArray linesArray)
        {
            
            ArrayList proridenPolyLine = new ArrayList();
            List<int> newPoints = new List<int>();
            
            PolyLine[] polyLinesArray = (PolyLine[])linesArray.Array;
            bool p1, p2;
            Line l;

            foreach (PolyLine polyLine in polyLinesArray)
            {
                p1 = !CutPoint(polyLine[0]);
                if(p1)
                    newPoints.Add(MapPoint(polyLine[0]));
                for (int i = 1; i != polyLine.PointCount; i++)
                {
                    p2 = !CutPoint(polyLine[i]);
                    if (p1 && p2)
                    {
                        newPoints.Add(MapPoint(polyLine[i]));
                    }
                    else if (p1 && !p2)
                    {
                        if (CutLine(polyLine[i - 1], polyLine[i]) && cuts.TryGetValue(new Line(polyLine[i - 1], polyLine[i],false), out l))
                        {
                            if (l.V1 == MapPoint(polyLine[i - 1]))
                                newPoints.Add(l.V2);
                            else
                                newPoints.Add(l.V1);
                        }
                        if (newPoints.Count > 1)
                        {
                            proridenPolyLine.Add(new PolyLine(newPoints.ToArray()));
                        }
                        newPoints.Clear();
                    }
                    else if (!p1)
                    {
                        if (p2 && CutLine(polyLine[i-1],polyLine[i]))
                        {
                            if (cuts.TryGetValue(new Line(polyLine[i - 1], polyLine[i],false), out l))
                            {
                                if (l.V1 == MapPoint(polyLine[i]))
                                    newPoints.Add(l.V2);
                                else
                                    newPoints.Add(l.V1);
                            }
                            newPoints.Add(MapPoint(polyLine[i]));
                        }
                    }
                    p1 = p2;
                }
                // A piece still open at the last vertex is emitted here.
                if (newPoints.Count > 1)
                {
                    proridenPolyLine.Add(new PolyLine(newPoints.ToArray()));
                }
                newPoints.Clear();
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray lineUDA = UniformDataArray.FromArrayList(typeof(PolyLine), proridenPolyLine);
                outGrid.AddCells(id, lineUDA);
            }
        }
        /// <summary>
        /// Each line is either kept whole, shortened to the piece between its kept end and the cut
        /// point, or dropped when CutLine reports a change but stores no piece. A shortened line
        /// comes straight from cuts, so it starts at its kept end whatever the input direction was.
        /// </summary>
        private void CutLines(string id, UniformDataArray linesArray)
        {
            ArrayList proridenLines = new ArrayList();
            Line cutedLine;
            Line[] linesArr = (Line[])linesArray.Array;

            foreach (Line line in linesArr)
            {
                if (CutLine(line.V1, line.V2))
                {
                    // 1 cutedpoint in line => added one points between
                    if(cuts.TryGetValue(new Line(line.V1,line.V2,false),out cutedLine))
                        proridenLines.Add(cutedLine);
                }
                else
                {
                    cutedLine = new Line(MapPoint(line.V1), MapPoint(line.V2), true);
                    proridenLines.Add(cutedLine);
                }
                actualItem++;
                ProgressInfo(actualItem * itemsToCutDiv);
            }
            {
                UniformDataArray lineUDA = UniformDataArray.FromArrayList(typeof(Line), proridenLines);
                outGrid.AddCells(id, lineUDA);
            }
        }

        /// <summary>
        /// Classifies the edge between two input points and creates its cut point at most once.
        /// Returns false when the edge is kept whole: both ends on the threshold, one on it and the
        /// other on the kept side, or both on the kept side. Otherwise returns true, and a cuts
        /// entry exists only when the ends lie strictly on opposite sides outside the EPSILON band.
        /// True without an entry means nothing of the edge survives except possibly one end on the
        /// threshold.
        /// </summary>
        private bool CutLine(int v1, int v2)
        {
            // An edge already split returns at once, so its cut point is never created twice.
            if (cuts.ContainsKey(new Line(v1, v2,false)))
            {
                return true;
            }
            // Sides are tested strictly against the threshold; the EPSILON band is handled first
            // by the isSame checks.
            bool boolv1 = attrs[v1].Value > tresholdValue;
            bool boolv2 = attrs[v2].Value > tresholdValue;
            bool isInside = false;
            bool isSame1 = Math.Abs(attrs[v1].Value - tresholdValue) < EPSILON;
            bool isSame2 = Math.Abs(attrs[v2].Value - tresholdValue) < EPSILON;
            //OK line
            if (isSame1)
            {
                if (isSame2)
                {
                    return false;
                }
            }
            // One end on the threshold: the edge changes only if the other end is on the removed
            // side (cutGreater equals its side); no cut point is made, since the cut passes
            // through that end.
            if (isSame1)
            {
                if (!(cutGreater ^ boolv2))
                {
                    return true;
                }
                return false;
            }
            if (isSame2)
            {
                if (!(cutGreater ^ boolv1))
                {
                    return true;
                }
                return false;
                
            }
            // Neither end on the threshold: with cutGreater, any end above the threshold changes
            // the edge, and exactly one end above means the edge crosses and gets a cut point.
            if (cutGreater)
            {
                if (boolv1 || boolv2)
                {
                    isInside = true;
                    if (!(boolv1 && boolv2))
                    {
                        CutLine(v1, v2, boolv1, boolv2);
                    }
                }
            }
            //Cut less
            else
            {
                // An end at or below the threshold is on the removed side here; exactly one end
                // above means the edge crosses.
                if (!boolv1 || !boolv2)
                {
                    isInside = true;
                    //dangerous line
                    if (boolv1 || boolv2)
                    {
                        CutLine(v1, v2, boolv1, boolv2);
                    }
                }
            }
            return isInside;
        }
        /// <summary>
        /// Creates the cut point by linear interpolation of the scalar along the edge and records
        /// the surviving piece. Example: values 2 at v1 and 6 at v2 with threshold 3 give p3Value =
        /// (2 - 3) / (2 - 6) = 0.25, a point a quarter of the way from v1. The ends lie on opposite
        /// sides, so the denominator is not zero.
        /// </summary>
        private void CutLine(int v1, int v2, bool greaterV1, bool greaterV2)
        {
            //we know that point is between new points
            IPoint p3 = null;
            double p3Value =0;
            if (inGrid.Points.ElemType.Equals(typeof(Point2D)))
            {
                Point2D p1 = (Point2D)inGrid.Points.Array.GetValue(v1);
                Point2D p2 = (Point2D)inGrid.Points.Array.GetValue(v2);
                p3Value = (attrs[v1].Value - tresholdValue) / (attrs[v1].Value - attrs[v2].Value);
                p3 = (IPoint)(p1 + (p2 - p1) * p3Value);
            }
            else if (inGrid.Points.ElemType.Equals(typeof(Point3D)))
            {
                Point3D p1 = (Point3D)inGrid.Points.Array.GetValue(v1);
                Point3D p2 = (Point3D)inGrid.Points.Array.GetValue(v2);
                p3Value = (attrs[v1].Value - tresholdValue) / (attrs[v1].Value - attrs[v2].Value);
                p3 = (IPoint)(p1 + (p2 - p1) * p3Value);
            }
            // The new point goes to the end of the output list, so its index lies past all kept
            // input points.
            int p3Index = points.Add(p3);
            Line oldLine = new Line(v1,v2,false);
            Line newLine;
            // greaterV1 equal to cutGreater means v1 is on the removed side, so the piece runs
            // from v2 to the new point; the kept end always comes first.
            if (!(greaterV1 ^ cutGreater))
            {
                newLine = new Line(MapPoint(v2), p3Index,false);
            }
            else
            {
                newLine = new Line(MapPoint(v1), p3Index,false);
            }
            // Dictionary.Add throws on a duplicate key; the ContainsKey check in the calling
            // overload rules that out for the same key.
            cuts.Add(oldLine, newLine);
        }
        
        /// <summary>
        /// Translates an input point index to its output index through mapTable, giving -1 for a
        /// removed point; indices at or beyond the table length are returned unchanged.
        /// </summary>
        public int MapPoint(int index)
        {
            if (index < mapTable.Length)
                return mapTable[index];
            return index;
        }

        /// <summary>
        /// Returns true when the point is removed. Points within EPSILON of the threshold are
        /// always kept: with threshold 5 and cutGreater false, a value of 5 stays, while any value
        /// below 5 - EPSILON is removed.
        /// </summary>
        public bool CutPoint(int index)
        {
            //Cut less
            if ((!cutGreater && attrs[index].Value >= tresholdValue - EPSILON) ||
                //Cut greater
                (cutGreater && attrs[index].Value <= tresholdValue + EPSILON))
            {
                return false;
            }
            return true;
        }
    }
}
