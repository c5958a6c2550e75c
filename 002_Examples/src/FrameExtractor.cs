/*
 * Cuts one time slice out of a four-dimensional tetrahedral mesh. Vertices whose fourth coordinate
 * lies in [tmin, tmax] are kept and projected to 3D, and each tetrahedron face whose three corners
 * were all kept becomes an output triangle. Execute takes the time bounds from the TMin/TMax ports
 * when they are linked, and from the properties otherwise. The nested comparer lets a dictionary
 * drop a face that repeats with the same vertex order up to rotation, and point attributes are
 * copied for the kept vertices only. The finished TriangleMesh is cached in result and sent again
 * unchanged while the inputs and parameters stay the same.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Examples
{
    /// <summary>
    /// Module for extraction of one frame from an animation represented by a 4D tetrahedral mesh. 
    /// Only triangles within selected span of time are put to the output.
    /// </summary>
    [PortInfo("Mesh", "Input tetrahedral mesh, should be created by TetraMeshComposer or similar module.")]
    [PortInfo("TriangleMesh", "Output frame of the animation")]
    [PortInfo("TMax", "End of the time span of the frame. The time span should be large enough to contain some triangles. If not connected to any input, then the value of the TMax property is used.")]
    [PortInfo("TMin", "Start of the time span of the frame. The time span should be large enough to contain some triangles. If not connected to any input, then the value of the TMin property is used.")]
    [ModuleInfo("Jordan Reed", "Module for extraction of one frame from an animation represented by a 4D tetrahedral mesh. Only triangles within selected span of time are put to the output.", IconName = "frameExtractor.ico")]

    class FrameExtractor : Module
    {
        #region Vlastnosti modulu

        /// <summary>
        /// Rejects NaN and infinities so the range test in Execute compares finite bounds. Any
        /// accepted value sets paramsChanged, so the next Execute recomputes even when the mesh is
        /// unchanged. The order against TMax is checked only in Execute.
        /// </summary>
        [Description("Start of the time span. Has no effect if there's an input connected to the TMin port")]
        public double TMin
        {      
            get { return tmin; }
            set 
            {
                if (double.IsNaN(value))
                {
                    throw new FennoniaException(this, "NaN passed as TMin.");
                }
                if (double.IsInfinity(value)) {
                    throw new FennoniaException(this, "Infinity passed as TMin.");
                }
                tmin = value;
                paramsChanged = true;
            }
        }

        /// <summary>
        /// Follows the same rules as TMin. Because ordering is checked only in Execute, the two
        /// bounds can be set in either order.
        /// </summary>
        [Description("Start of the time span. Has no effect if there's an input connected to the TMax port")]
        public double TMax
        {
            get { return tmax; }
            set 
            {
                if (double.IsNaN(value))
                {
                    throw new FennoniaException(this, "NaN passed as TMax.");
                }
                if (double.IsInfinity(value))
                {
                    throw new FennoniaException(this, "Infinity passed as TMax.");
                }
                tmax = value;
                paramsChanged = true;
            }
        }

        #endregion

        #region Neverejne promenne

        /// <summary>
        /// The default span is 0.04 wide and centred on time zero. Execute overwrites these fields
        /// from linked ports, so the properties then report the last port values.
        /// </summary>
        private double tmin = -0.02;
        private double tmax = 0.02;

        private TriangleMesh result;
        /// <summary>
        /// Starts true so the first Execute computes. It is cleared only after a successful run, so
        /// an exception leaves it set and the next run computes again.
        /// </summary>
        private bool paramsChanged = true;

        #endregion

        /// <summary>
        /// Konstruktor modulu
        /// </summary>
        public FrameExtractor() : base()
        {
            // Vstupni porty
            this.AddInPort("Mesh", typeof(UnstrGrid));
            // These ports are added with false, which matches Execute: an unlinked TMin or TMax
            // port means the property value is used instead.
            this.AddInPort("TMin", typeof(Scalar), false);
            this.AddInPort("TMax", typeof(Scalar), false);

            // Vystupni porty
            this.AddOutPort("TriangleMesh", typeof(TriangleMesh));

        }

        /// <summary>
        /// Treats two triangles as equal when one is a cyclic rotation of the other, so (a,b,c),
        /// (b,c,a) and (c,a,b) match but (a,c,b) does not. triangleCount is the base of the
        /// positional number used as the hash.
        /// </summary>
        private class TriangleEqualityComparer : EqualityComparer<Triangle>
        {
            #region Data Members
            
            private int triangleCount = 100;

            #endregion
            
            #region Constructor

            public TriangleEqualityComparer(int count) : base() { triangleCount = count; }

            #endregion

            #region Override methods

            public override bool Equals(Triangle x, Triangle y)
            {
                if (x.V1 == y.V1 && x.V2 == y.V2 && x.V3 == y.V3) return true;
                if (x.V1 == y.V2 && x.V2 == y.V3 && x.V3 == y.V1) return true;
                if (x.V1 == y.V3 && x.V2 == y.V1 && x.V3 == y.V2) return true;
                return false;
            }

            /// <summary>
            /// Writes the three indices in ascending order as digits of a base-triangleCount
            /// number, so every rotation of a triangle hashes alike, as Equals requires. Example
            /// with base 10 and (5,2,7): only 2&lt;7 holds, giving state 2 and hash
            /// 2*100+5*10+7=257. The rotation (2,7,5) gives state 4, which is also 257. With large
            /// counts the products wrap in unchecked arithmetic, but the result stays consistent.
            /// </summary>
            public override int GetHashCode(Triangle obj)
            {
                int sortedState = 0;

                if (obj.V1 < obj.V2) sortedState += 4;
                if (obj.V2 < obj.V3) sortedState += 2;
                if (obj.V3 < obj.V1) sortedState += 1;

                // With three distinct indices the state can never be 0 or 7, so the default branch
                // is reached only when some indices repeat.
                switch (sortedState)
                {
                    case 6: // v1 < v2 < v3
                        return obj.V1 * triangleCount * triangleCount + obj.V2 * triangleCount + obj.V3;
                    case 4: // v1 < v2, v2 > v3, v3 < v1 => v3 < v1 < v2
                        return obj.V1 * triangleCount * triangleCount + obj.V3 * triangleCount + obj.V2;
                    case 2: // v1 > v2, v2 < v3, v3 > v1 => v2 < v1 < v3
                        return obj.V2 * triangleCount * triangleCount + obj.V1 * triangleCount + obj.V3;
                    case 3: // v1 > v2, v2 < v3, v3 < v1 => v2 < v3 < v1
                        return obj.V2 * triangleCount * triangleCount + obj.V3 * triangleCount + obj.V1;
                    case 1: // v1 > v2, v2 > v3, v3 < v1 => v3 < v2 < v1
                        return obj.V3 * triangleCount * triangleCount + obj.V2 * triangleCount + obj.V1;
                    case 5: // v1 < v2, v2 > v3, v3 > v1 => v1 < v3 < v2
                        return obj.V3 * triangleCount * triangleCount + obj.V1 * triangleCount + obj.V2;
                    default: return obj.V1 * triangleCount * triangleCount + obj.V3 * triangleCount + obj.V3; ;
                }
            }

            #endregion

        }

        /// <summary>
        /// Hlavni vypocetni metoda
        /// </summary>
        public override void Execute()
        {
            // je potreba pocitat?
            if (paramsChanged || !IsDataSame("Mesh") || 
                (GetInPort("TMin").Link != null && !IsDataSame("TMin")) || 
                (GetInPort("TMax").Link != null && !IsDataSame("TMax")) || result == null)
            {
                // A linked port writes straight into the backing field, so the setter's checks and
                // paramsChanged are not involved.
                if (GetInPort("TMin").Link != null)
                {
                    Scalar tminScalar = (Scalar)GetInput("TMin");
                    tmin = tminScalar.Value;
                }
                if (GetInPort("TMax").Link != null)
                {
                    Scalar tmaxScalar = (Scalar)GetInput("TMax");
                    tmax = tmaxScalar.Value;
                }
                
                // Equal bounds are allowed; they keep only the vertices whose time equals that
                // value exactly.
                if (tmin > tmax)
                {
                    throw new FennoniaException(this, "TMin specified is larger than TMax.");
                }

                // activevert lists the kept input indices in ascending order, and remap maps each
                // one to its position there, which is its new index. Example: if only vertices 3
                // and 8 fall in the span, activevert is [3,8] and remap is {3→0, 8→1}.
                List<int> activevert = new List<int>();
                Dictionary<int, int> remap = new Dictionary<int, int>();

                UnstrGrid inputCells = (UnstrGrid)GetInput("Mesh");

                if (inputCells.Points.ElemType != typeof(PointND))
                {
                    throw new FennoniaException(this, "Mesh expected to have 4D PointND vertices");
                }
               
                for (int i = 0; i < inputCells.Points.Count; i++)
                {
                    PointND p = (PointND)inputCells.Points[i];
                    // Both bounds are inclusive. The fourth coordinate p[3] serves as time.
                    if (p[3] >= tmin && p[3] <= tmax){
                        activevert.Add(i);
                        remap.Add(i, activevert.Count - 1);
                    }
                }

                // Keeps the first three coordinates as the spatial position and drops time. The
                // output is indexed exactly like activevert.
                UniformDataArray points = new UniformDataArray(typeof(Point3D), activevert.Count);
                for (int i = 0; i < activevert.Count; i++)
                {
                    PointND p = (PointND)inputCells.Points[activevert[i]];
                    points[i] = new Point3D(p[0], p[1], p[2]);
                }

                // Only the first array of tetrahedron cells is read.
                UniformDataArray tetras = inputCells.GetCells(typeof(Tetrahedron))[0];
                // Every remapped index is below activevert.Count, so a base of three times that
                // count keeps each index a single digit of the hash.
                Dictionary<Triangle, object> dict = new Dictionary<Triangle, object>(new TriangleEqualityComparer(3 * activevert.Count));

                int v1, v2, v3, v4;
                bool b1, b2, b3, b4; // lze remapnout
                Triangle t;
                int tetracnt = 0;

                foreach (Tetrahedron tetra in tetras)
                {
                    // Each TryGetValue reports whether a corner was kept and, if so, gives its new
                    // index. A face is emitted only when all three of its corners were kept.
                    b1 = remap.TryGetValue(tetra.V1, out v1);
                    b2 = remap.TryGetValue(tetra.V2, out v2);
                    b3 = remap.TryGetValue(tetra.V3, out v3);
                    b4 = remap.TryGetValue(tetra.V4, out v4);

                    // vsechna mozna remapovani trojuhelniku na indexy vrcholu

                    if (b1 && b2 && b3)
                    {
                        // The winding of face 1-2-3 depends on whether the fourth corner is later
                        // in time than the first: if later, the order is v1,v2,v3, otherwise
                        // v1,v3,v2.
                        if (((PointND) inputCells.Points[tetra.V4])[3] > ((PointND) inputCells.Points[tetra.V1])[3])
                        {
                            t = new Triangle(v1, v2, v3);
                        }
                        else
                        {
                        
                            t = new Triangle(v1, v3, v2);
                        }

                      // Dictionary.Add throws on a duplicate key, so the face is added only when
                      // absent. A face met again in the same rotation is stored once.
                      if (!dict.ContainsKey(t))
                        {
                            dict.Add(t, null);
                        }
                    
                    }; // 1 2 3 (1)
                    // The other three faces use a fixed vertex order with no time-based flip.
                    if (b3 && b2 && b4)
                    {
                        t = new Triangle(v3, v2, v4);
                        if (!dict.ContainsKey(t))
                        {
                            dict.Add(t, null);
                        }
                    
                    };
                    if (b1 && b3 && b4)
                    {
                        t = new Triangle(v1, v3, v4);
                        if (!dict.ContainsKey(t))
                        {
                            dict.Add(t, null);
                        }
                    
                    };
                    if (b4 && b2 && b1)
                    {
                        t = new Triangle(v4, v2, v1);
                        if (!dict.ContainsKey(t))
                        {
                            dict.Add(t, null);
                        }
                    
                    };


                    // progresni zprava
                    tetracnt++;
                    // Reports progress every 1000 tetrahedra, as the fraction of all tetrahedra
                    // processed so far.
                    if (tetracnt % 1000 == 0)
                    {
                        ProgressInfo((float)tetracnt / tetras.Count);
                    }
                }

                UniformDataArray triangles = UniformDataArray.FromDictionaryKeys(dict);

                result = new TriangleMesh();

                result.Points = points;
                result.AddCells("triangles", triangles);                    // modifikovane buňky

                // Each point attribute is filtered by the same activevert list as the positions,
                // so attribute entry i still belongs to output vertex i.
                foreach (string label in inputCells.GetPointAttrsIds())
                {
                    UniformDataArray inpoints = inputCells.GetPointAttrs(label);
                    UniformDataArray outpoints = new UniformDataArray(inpoints.ElemType, activevert.Count); // modifikovane vrcholy
                    for (int i = 0;  i < activevert.Count; i++) {
                        outpoints[i] = inpoints[activevert[i]];
                    }  
                    result.AddPointAttrs(label, outpoints);             // modifikovane atributy (dufam)
                }

                SetOutput("TriangleMesh", result);
                // Cleared only after the output has been set, so a failed run leaves it set for
                // the next run.
                paramsChanged = false;
            }
            else
            {
                // pouziva se vypocet z minuleho kola
                SetOutput("TriangleMesh", result, true);
            }
        }
    }
}
