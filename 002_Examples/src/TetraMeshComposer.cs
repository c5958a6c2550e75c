using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Examples
{
	/// <summary>
	/// A module that composes a constant number of subsequent meshes with constant topology into a tetrahedral mesh in hyperspace.
	/// </summary>
	[ModuleInfo("Brivirex Alrenor", "A module that composes a series of subsequent constant topology meshes into a tetrahedral mesh in hyperspace.", IconName = "tetraMeshComposer.ico")]
	[PortInfo("Mesh", "A Mesh structure that represents one of input meshes for time frame specified by the Frame number port.")]
	[PortInfo("TetraMesh", "A resulting tetrahedral mesh.")]
	[PortInfo("Frame number", "Integer that specifies what frame is needed at the Mesh input port.")]
	public class TetraMeshComposer : Module
	{
		/// <summary>
		/// Determines wether the result should or not be recomputed when result from previous run is available.
		/// </summary>
		bool recompute = false;

		/// <summary>
		/// Determines wether the second run is needed - false if the previous result remained undamaged.
		/// </summary>
		bool paramsChanged = true;

		UnstrGrid output = null; // result kept to spare recomputations

		/// <summary>
		/// Determines wether the result should or not be recomputed when result from previous run is available.
		/// </summary>
		[System.ComponentModel.Description("Determines wether the result should or not be recomputed when result from previous run is available.")]
		public bool Recompute
		{
			get { return this.recompute; }
			set { this.recompute = value; }
		}

		// default time span between key frames = 0.04 (25 fps) 
		double frameDistance = 0.04;

		/// <summary>
		/// Gets or sets the distance between frames in the additional dimension. Set to time span between frames.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the distance between frames in the additional dimension. Set to time span between frames.")]
		public double FrameDistance
		{
			get { return this.frameDistance; }
			set { 
				if (double.IsInfinity(value) || double.IsNaN(value))
				{
					throw new FennoniaException(this, "Frame distance must be a number.");
				}
				this.frameDistance = value; 
				paramsChanged = true;
			}
		}

		int meshCount = 2;

		/// <summary>
		/// Gets or sets the number of meshes that will be composed into a time-space object. Must be greater or equal to two.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the number of meshes that will be composed into a time-space object. Must be greater or equal to two.")]
		public int MeshCount
		{
			get { return this.meshCount; }
			set 
			{ 
				if (value > 1)
				{
					this.meshCount = value;
					paramsChanged = true;
				}
				else
				{
					throw new FennoniaException(this, "Tetrahedral mesh cannot be composed of less than 2 frames.");
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of TetraMeshComposer module.
		/// </summary>
		public TetraMeshComposer()
		{
			// add ports
			this.AddInPort("Mesh", typeof(Jaldefen.Fennonia.Visualization.Mesh), true, false);
			this.AddOutPort("TetraMesh", typeof(UnstrGrid));
			this.AddOutPort("Frame number", typeof(Integer), false);
		}

		/// <summary>
		/// Executes the module.
		/// </summary>
		public override void Execute()
		{
			// A new result is built when MeshCount or FrameDistance was changed, when Recompute is
			// set, or when no result exists yet.
			if (this.paramsChanged || this.recompute || this.output == null)
			{
				// init an empty temporary output
				this.output = new UnstrGrid();

				// Frames are requested by writing the wanted index to the "Frame number" port and
				// then pulling "Mesh". Frame 0 supplies both the points and the triangle topology
				// that every later frame reuses.
				this.SetOutput("Frame number", new Integer(0), false);
				this.UpdateInput("Mesh");
				Mesh mesh = (Mesh) this.GetInput("Mesh");
				int pointCount = mesh.Points.Count;
				// Points are stored frame after frame: frame k fills indices k*pointCount to
				// k*pointCount+pointCount-1. For example, with 100 points and 3 frames the array
				// holds 300 points, and frame 2 starts at index 200.
				UniformDataArray points = new UniformDataArray(typeof(PointND), mesh.Points.Count*this.meshCount);
				// Only the first triangle array of the first frame is used. Later frames must keep
				// the same point count and order, or the indices point into the wrong frame.
				UniformDataArray faces = mesh.GetCells(typeof(Triangle))[0];
				// face count
				int faceCount = faces.Count;

				// compose 3 tets for each prism
				UniformDataArray tets = new UniformDataArray(typeof(Tetrahedron), faces.Count*3*(this.meshCount-1));

				// copy the first mesh into the new output
				for (int iPoint = 0; iPoint < mesh.Points.Count; iPoint++)
				{
					Point3D refPoint = (Point3D) mesh.Points[iPoint];
					// The fourth coordinate is the time of the frame. Frame 0 lies at 0.
					points[iPoint] = new PointND(refPoint.X, refPoint.Y, refPoint.Z, 0);
				}
				int iFace = 0;
				// Each triangle and its copy in the next frame form a prism, which is split into 3
				// tetrahedra at slots iFace, iFace+1 and iFace+2. Which split is used depends only
				// on the order of the three vertex indices. Indices offset by pointCount refer to
				// the same vertex in the next frame.
				foreach(Triangle face in faces)
				{
					if (face.V1 > face.V2)
					{
						if (face.V1 > face.V3)
						{
							tets[iFace] = new Tetrahedron(face.V1, face.V2, face.V3, face.V1 + pointCount);
							if (face.V2 < face.V3)
							{
								tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V2);
								tets[iFace + 2] = new Tetrahedron(face.V2, face.V3, face.V1 + pointCount, face.V3 + pointCount);
							}
							else
							{
								tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V3);
								tets[iFace + 2] = new Tetrahedron(face.V2, face.V3, face.V1 + pointCount, face.V2 + pointCount);
							}
						}
						else
						{
							tets[iFace] = new Tetrahedron(face.V1, face.V2, face.V3, face.V3 + pointCount);
							if (face.V1 < face.V2)
							{
								tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V1);
								tets[iFace + 2] = new Tetrahedron(face.V2, face.V1, face.V2 + pointCount, face.V3 + pointCount);
							}
							else
							{
								tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V2);
								tets[iFace + 2] = new Tetrahedron(face.V2, face.V1, face.V1 + pointCount, face.V3 + pointCount);
							}
						}
					}
					else if (face.V2 > face.V3)
					{
						tets[iFace] = new Tetrahedron(face.V1, face.V2, face.V3, face.V2 + pointCount);
						if (face.V1 < face.V3)
						{
							tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V1);
							tets[iFace + 2] = new Tetrahedron(face.V3, face.V1, face.V2 + pointCount, face.V3 + pointCount);
						}
						else
						{
							tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V3);
							tets[iFace + 2] = new Tetrahedron(face.V1, face.V3, face.V1 + pointCount, face.V2+ pointCount);
						}
					}
					else
					{
						tets[iFace] = new Tetrahedron(face.V1, face.V2, face.V3, face.V3 + pointCount);
						if (face.V1 < face.V2)
						{
							tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V1);
							tets[iFace + 2] = new Tetrahedron(face.V2, face.V1, face.V2 + pointCount, face.V3 + pointCount);
						}
						else
						{
							tets[iFace + 1] = new Tetrahedron(face.V1 + pointCount, face.V3 + pointCount, face.V2 + pointCount, face.V2);
							tets[iFace + 2] = new Tetrahedron(face.V2, face.V1, face.V1 + pointCount, face.V3 + pointCount);
						}
					}
					// Three tetrahedra are written per face, so the first layer (frames 0 to 1)
					// fills tets[0 .. faceCount*3-1].
					iFace = iFace + 3;
				}

				for (int iMesh = 1; iMesh < this.meshCount; iMesh++)
				{
					this.SetOutput("Frame number", new Integer(iMesh), false);
					this.UpdateInput("Mesh");
					mesh = (Mesh) this.GetInput("Mesh");
					// fill in points
					for (int iPoint = 0; iPoint < mesh.Points.Count; iPoint++)
					{
						Point3D refPoint = (Point3D) mesh.Points[iPoint];
						// The time coordinate is iMesh*frameDistance. With the default 0.04, frame
						// 2 lies at 0.08.
						points[iMesh*pointCount + iPoint] = new PointND(refPoint.X, refPoint.Y, refPoint.Z, iMesh*this.frameDistance);
					}
					// compose elements between mesh[iMesh-1] and mesh[iMesh]
					if (iMesh < this.meshCount - 1)
					{
						for (int iTet = 0; iTet < faceCount*3; iTet++)
						{
							Tetrahedron tet = (Tetrahedron) tets[iTet];
							tet.V1 = tet.V1 + iMesh*pointCount;
							tet.V2 = tet.V2 + iMesh*pointCount;
							tet.V3 = tet.V3 + iMesh*pointCount;
							tet.V4 = tet.V4 + iMesh*pointCount;

							// Layer iMesh occupies slots faceCount*3*iMesh onward. For example,
							// with 10 faces layer 2 starts at slot 60.
							tets[iTet + faceCount*3*iMesh] = tet;
						}
					}
				}
				// set up the output
				this.output.Points = points;
				this.output.AddCells("Tetrahedra", tets);
				this.SetOutput("TetraMesh", output, false);
				// Cleared only after a full build, so a build that fails partway is repeated on
				// the next run.
				this.paramsChanged = false;
			}
			else
			{
				// The kept grid is sent again instead of rebuilding all frames.
				this.SetOutput("TetraMesh", this.output, true);
			}
		}
	}
}
