/*
 * Blends the point coordinates of two unstructured grids that have equal point count and point
 * type. The output is a copy of mesh A whose points move toward mesh B by the mix factor, either
 * linearly or along a cosine curve. The mix comes from the Mix property unless the Mix port is
 * linked. The output is cached and rebuilt only when a parameter changes or IsAllDataSame reports
 * false.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Examples
{
	internal class PointInterpolator : Module
	{
        public enum interpolator
        {
            Linear,
            Cosine,
        }

        private interpolator interp;

        public interpolator Interpolator
        {
            get { return interp; }
            // Each setter flags paramsChanged, so the next Execute rebuilds even when the inputs
            // are identical.
            set { interp = value; paramsChanged = true; }
        }

		bool paramsChanged = true;
		UnstrGrid result;

		double mix = 0.5;
		public double Mix
		{
			get{	return mix;}
			set{
					mix	= value;
					paramsChanged = true;
				}
		}
		
		public PointInterpolator()
		{
            this.AddInPort("Mesh A", typeof(UnstrGrid));
            this.AddInPort("Mesh B", typeof(UnstrGrid));
            this.AddInPort("Mix", typeof(Scalar), false);
            this.AddOutPort("Output mesh", typeof(UnstrGrid));
		}

		public override void Execute()
		{

			if(!IsAllDataSame() || paramsChanged)
			{
				if(GetInPort("Mix").Link != null){
					// A linked port overwrites the stored field, so the Mix property afterwards
					// returns the port's value.
					mix = (double)(Scalar)GetInput("Mix");
				}

				UnstrGrid A = (UnstrGrid)GetInput("Mesh A");
				UnstrGrid B = (UnstrGrid)GetInput("Mesh B");

				// Both checks run before any copy is made, so a mismatch leaves the cached result
				// untouched.
				if(!(A.Points.Count == B.Points.Count)){
                    throw new FennoniaException(this, "Interpolating meshes with different number of points. Number of points must be equal.");
				}

				if(!(A.Points.ElemType == B.Points.ElemType)){
                    throw new FennoniaException(this, "Interpolating meshes with different Point type. Point type must be equal.");
				}

				// The result starts as a shallow copy of A; only its Points is replaced below.
				result = (UnstrGrid)(A.ShallowCopy());

                UniformDataArray interpolatedPoints = new UniformDataArray(A.Points.ElemType,A.Points.Count );

                // Computed once per run: mix 0.25 gives (1-cos(π/4))/2 ≈ 0.146, and mix 0.5 gives
                // 0.5.
                double cosineInterpVal = (-Math.Cos(mix * Math.PI) + 1) / 2;

                for (int i = 0; i < interpolatedPoints.Count; i++)
                {
                    // A deep copy of A's point supplies an object of the right point type and
                    // length, which is then overwritten coordinate by coordinate.
                    IPoint interpolatedPoint = (IPoint)A.Points[i].DeepCopy();
                    for (int j = 0; j < interpolatedPoint.Length; j++)
                    {
                        if (interp == interpolator.Linear)
                        {
                            // Mix 0 reproduces A and mix 1 reproduces B; values outside 0..1
                            // extrapolate beyond them.
                            interpolatedPoint[j] = ((IPoint)A.Points[i])[j] * (1 - mix) + ((IPoint)B.Points[i])[j] * (mix);
                        }
                        else
                        {
                            interpolatedPoint[j] = ((IPoint)A.Points[i])[j] * (1 - cosineInterpVal) + ((IPoint)B.Points[i])[j] * (cosineInterpVal);
                        }
                    }
                    interpolatedPoints[i] = (IDataObject)interpolatedPoint;
                }
                result.Points = interpolatedPoints;

                this.SetOutput("Output mesh", result);
				// Cleared only after a successful rebuild, so a failed run is retried on the next
				// Execute.
				paramsChanged = false;

			}else
			{
                // The cached grid is re-sent with SetOutput's extra true flag.
                this.SetOutput("Output mesh", result, true);
			}
		}
		}
}
