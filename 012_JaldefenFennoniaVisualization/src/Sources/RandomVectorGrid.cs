/*
 * Generates a regular 3D grid with a vector attribute at every grid point. The vectors are either
 * random or follow a rotation about an axis through the middle of the X and Z range. Execute
 * regenerates the grid when none exists or a user setting changed, and otherwise republishes the
 * cached grid. GenerateGrid builds the grid from the size and length settings, fills one value per
 * index 0..size on each axis, and attaches the array under VectorFieldName.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Sources
{
	class RandomVectorGrid : Module
	{
		 RegGridND vectorGrid;
		 VectorType vectorType;
		 int sizeX = 20;
		 int sizeY = 20;
		 int sizeZ = 20;
		 double lenghtX = 40.0;
		 double lenghtY = 40.0;
		 double lenghtZ = 40.0;
		 string vectorFieldName = "vectors";
		 /// <summary>
		 /// When true, each unit direction is scaled by a random factor in [0, 1). When false,
		 /// field vectors have length 1 except where the direction is zero.
		 /// </summary>
		 bool randomizeSize = true;
		 RandomGridType type = RandomGridType.Well;

		public RandomVectorGrid()
		{
			AddOutPort("vectorGrid", typeof(RegGridND));
		}

		public enum RandomGridType { Random, Well, Circles };
		public enum VectorType { Vector3D, Vector2D };

		public bool RandomizeSize
		{
			get { return randomizeSize; }
			set { randomizeSize = value; }
		}
		public  RandomGridType Type
		{
			get { return type; }
			set { type = value; }
		}
		public VectorType TypeOfVectors
		{
			get { return vectorType; }
			set { vectorType = value; }
		}
		public string VectorFieldName
		{
			get { return vectorFieldName; }
			set { vectorFieldName = value; }
		}
		public double LenghtX
		{
			get { return lenghtX; }
			set { lenghtX = value; }
		}
		public double LenghtY
		{
			get { return lenghtY; }
			set { lenghtY = value; }
		}
		public double LenghtZ
		{
			get { return lenghtZ; }
			set { lenghtZ = value; }
		}
		public int SizeX
		{
			get { return sizeX; }
			set { sizeX = value; }
		}
		public int SizeY
		{
			get { return sizeY; }
			set { sizeY = value; }
		}
		public int SizeZ
		{
			get { return sizeZ; }
			set { sizeZ = value; }
		}

		void GenerateGrid()
		{
			vectorGrid = new RegGridND(new double[] { 0, 0, 0 }, new double[] { lenghtX, lenghtY, lenghtZ }, new int[] { sizeX, sizeY, sizeZ });
			Random r = new Random();
			UniformDataArrayND data;

			if (vectorType == VectorType.Vector3D)
			{
				// Arrays hold size+1 entries per axis; the defaults of 20 give 21*21*21 = 9261
				// vectors.
				data = new UniformDataArrayND(typeof(Vector3D), new int[] { sizeX + 1, sizeY + 1, sizeZ + 1 });
				switch (type)
				{
					case RandomGridType.Random:	
						// Each component is uniform in [-1, 1), independent of position.
						for (int x = 0; x < sizeX + 1; x++)
							for (int y = 0; y < sizeY + 1; y++)
								for (int z = 0; z < sizeZ + 1; z++)
									data[x, y, z] = new Vector3D(r.NextDouble() * 2.0f - 1.0f, r.NextDouble() * 2.0f - 1.0f, r.NextDouble() * 2.0f - 1.0f);
						
						break;
					case RandomGridType.Well:
						for (int x = 0; x < sizeX + 1; x++)
							for (int y = 0; y < sizeY + 1; y++)
								for (int z = 0; z < sizeZ + 1; z++)
								{
									Point3D p = (Point3D)vectorGrid.GetPoint(x, y, z);
									// The X and Z components turn around the line x = lenghtX/2, z
									// = lenghtZ/2. The constant Y component of -lenghtY/10 (-4 by
									// default) tilts every vector downward, so on that line the
									// direction is (0, -4, 0), straight down.
									Point3D v = new Point3D(
										 p.Z - (lenghtZ / 2.0f),
										 -lenghtY / 10.0,
										 -p.X + (lenghtX / 2.0f));
									double abs = v.Abs();
									// Guards the division for a zero vector, which then stays
									// zero.
									if (abs == 0.0) abs = 1.0;
									if (randomizeSize)
										data[x, y, z] = (Vector3D)(v / abs * r.NextDouble());
									else
										data[x, y, z] = (Vector3D)(v / abs);
								}
						break;
					case RandomGridType.Circles:
						for (int x = 0; x < sizeX + 1; x++)
							for (int y = 0; y < sizeY + 1; y++)
								for (int z = 0; z < sizeZ + 1; z++)
								{
									Point3D p = (Point3D)vectorGrid.GetPoint(x, y, z);
									// Same as Well but without the Y component. With the defaults,
									// p = (30, y, 20) gives (0, 0, -10), normalised to (0, 0, -1),
									// and points on the centre line get a zero vector.
									Point3D v = new Point3D(
										 p.Z - (lenghtZ / 2.0f),
										 0.0,
										 -p.X + (lenghtX / 2.0f));
									double abs = v.Abs();
									if (abs == 0.0) abs = 1.0;
									if (randomizeSize)
										data[x, y, z] = (Vector3D)(v / abs * r.NextDouble());
									else
										data[x, y, z] = (Vector3D)(v / abs);
								}
						break;
				}
			}
			else
			{
				data = new UniformDataArrayND(typeof(Vector2D), new int[] { sizeX + 1, sizeY + 1, sizeZ + 1 });
				switch (type)
				{
					case RandomGridType.Random:
						for (int x = 0; x < sizeX + 1; x++)
							for (int y = 0; y < sizeY + 1; y++)
								for (int z = 0; z < sizeZ + 1; z++)
									data[new int[] { x, y, z }] = new Vector2D(r.NextDouble() * 2.0f - 1.0f, r.NextDouble() * 2.0f - 1.0f);
						break;
					case RandomGridType.Well:
					case RandomGridType.Circles:
						// In 2D mode Well and Circles give the same field, built from the Z offset
						// and the negated X offset.
						for (int x = 0; x < sizeX + 1; x++)
							for (int y = 0; y < sizeY + 1; y++)
								for (int z = 0; z < sizeZ + 1; z++)
								{
									Point3D p = (Point3D)vectorGrid.GetPoint(x, y, z);
									Point3D v = (Point3D)new Point2D( p.Z - (lenghtZ / 2.0),
											  -p.X + (lenghtX / 2.0));
									double abs = v.Abs();
									if (abs == 0.0) abs = 1.0;
									if (randomizeSize)
										data[x, y, z] = (Vector2D)(v / abs * r.NextDouble());
									else
										data[x, y, z] = (Vector2D)(v / abs);
								}
						break;
				}
			}
			vectorGrid.AddPointAttrs(vectorFieldName, data);
		}

		public override void Execute()
		{
			// Any change to a user setting rebuilds the whole grid with a new Random, so random
			// values are drawn afresh.
			if (vectorGrid == null || !IsAllUserSettingsSame())
			{
				GenerateGrid();
				SetOutput("vectorGrid", vectorGrid);
				IsAllUserSettingsSame();
			}
			else
			{
				// The cached grid is republished, so its random values stay the same while the
				// settings are unchanged.
				SetOutput("vectorGrid", vectorGrid, true);
			}
		}
	}
}
