/*
 * Converts an unstructured grid into a TriangleMesh. The mesh gets the grid's Points value, the
 * cell sets whose element type is exactly Triangle together with their cell attributes, and all
 * point attributes. The result is cached and rebuilt when IsAllDataSame reports false or none
 * exists yet.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Examples
{
    class UnstrGrid2TriangleMesh : Module
    {
        TriangleMesh result = null;

        public UnstrGrid2TriangleMesh()
        {
            this.AddInPort("UnstrGrid", typeof(UnstrGrid));
            this.AddOutPort("TriangleMesh", typeof(TriangleMesh));
        }

        public override void Execute()
        {
            if (!IsAllDataSame() || result == null)
            {
                UnstrGrid s = (UnstrGrid)this.GetInput("UnstrGrid");
                result = new TriangleMesh();
                // No copy is made here; the grid's Points value is passed to the mesh as it is.
                result.Points = s.Points;
                foreach (String id in s.GetCellIds())
                {
                    UniformDataArray data = s.GetCells(id);
                    // This is an exact type comparison, so cell sets of any other element type,
                    // including types derived from Triangle, are left out.
                    if (data.ElemType == typeof(Triangle))
                    {
                        result.AddCells(id, data);
                        // Cell attributes are copied only for the cell sets that were kept.
                        foreach (String attr in s.GetCellAttrsIds(id))
                        {
                            result.AddCellAttrs(id, attr, s.GetCellAttrs(id, attr));
                        }
                    }
                }
                // Point attributes are copied for every id, independent of which cells were kept.
                foreach (String id in s.GetPointAttrsIds())
                {
                    result.AddPointAttrs(id, s.GetPointAttrs(id));
                }
                this.SetOutput("TriangleMesh", result, false);
            }
            else
            {
                // The cached mesh is re-sent with SetOutput's extra true flag.
                this.SetOutput("TriangleMesh", result, true);
            }
        }
    }
}
