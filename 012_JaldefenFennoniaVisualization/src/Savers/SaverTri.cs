using System;
using System.Collections;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Savers
{
	/// <summary>
	/// Saver to .tri format.
	/// </summary>
	public class SaverTri
	{
		private int numberOfCells, numberOfVertices;
		private UniformDataArray verticesArray;
		private UniformDataArray[] cellsArrays;
		private ArrayList verticesNormalsArrayList = new ArrayList();
		private ArrayList cellNormalsArrayList = new ArrayList();
		private ArrayList cellNeighborsArrayList = new ArrayList();
		private bool[] flags  = new bool[4];

		/// <summary>
		/// Constructor with flags.
		/// </summary>
		/// <param name="_flags">Flags for writing.</param>
		public SaverTri(bool[] _flags)
		{
			// The array is used as given; index 0 turns on triangles, 1 triangle normals, 2
			// triangle neighbours and 3 vertex normals, so it needs at least four entries.
			flags = _flags;
		}
		
		#region Main code - SaveFile(mesh, nameOfFile);
		/// <summary>
		/// Processes mesh and creates file.
		/// </summary>
		/// <param name="mesh">Input mesh.</param>
		/// <param name="nameOfFile">Output file name.</param>
		public void SaveFile(Mesh mesh, string nameOfFile)
		{
			// load vertices to memory
			verticesArray = mesh.Points;
			// save number of vertices
			numberOfVertices = mesh.Points.Count;

			// if count of number of vertices is zero throw exception
			if(numberOfVertices == 0)
				throw new FennoniaException(this,"Mesh must contain one vertex at least.");

			// load cells to memory
			cellsArrays = mesh.GetCells(typeof(Triangle));
			// get number of cells
			numberOfCells = SumNumberOfCells();

			verticesNormalsArrayList.Clear();
			cellNormalsArrayList.Clear();
			cellNeighborsArrayList.Clear();

			// read all needed vertices' attributs {Normals}
			ReadAttributsVertices(mesh);
			// read all needed cells' atributs {Normals, Neighbors}
			ReadAttributsCells(mesh);

			// write data from memory to file in .tri format
			try
			{
				// Attributes are read before the file is opened, so a mesh rejected for a bad
				// normal count leaves no partial file behind.
				WriteDataToFile(nameOfFile);
			}
			catch(Exception)
			{
				// Any failure while writing, including a bad cast or an index out of range from an
				// inconsistent mesh, is reported as this one exception.
				throw new FennoniaException(this,"Error writing output file. Please check consistency of mesh or write rights to output file.");
			}
		}

		/// <summary>
		/// One Mesh can contain more CellTypes with cells (Triangles, Tetra...).
		/// Funcion counts number of Triangles.
		/// </summary>
		/// <returns>Number of Triangles.</returns>
		private int SumNumberOfCells()
		{
			int sum = 0;			
			for(int i=0;i<this.cellsArrays.Length;i++)
			{
				sum  += cellsArrays[i].Count;
			}
			return sum;
		}

		/// <summary>
		/// Reads needed vertices' attributs.
		/// </summary>
		/// <param name="mesh">Input mesh.</param>
		private void ReadAttributsVertices(Mesh mesh)
		{			
			string[] verticesAttributsArray = new string[mesh.GetPointAttrsIds().Count];
			mesh.GetPointAttrsIds().CopyTo(verticesAttributsArray,0);

			for(int j=0;j<verticesAttributsArray.Length;j++)
			{
				if(flags[3])
				{
					// Only Normal3D attributes are collected; every one that matches is written,
					// one after another, in the vertex normals section.
					if(mesh.GetPointAttrs(verticesAttributsArray[j]).ElemType == typeof(Normal3D))
					{
						verticesNormalsArrayList.Add(mesh.GetPointAttrs(verticesAttributsArray[j]));

						// Only more normals than vertices is rejected; fewer normals pass and are
						// written as they are.
						if(mesh.GetPointAttrs(verticesAttributsArray[j]).Count > numberOfVertices)
						{
							throw new FennoniaException(this,"Number of vertex normals and number of vertices is not same.");
						}						
					}					
				}				
			}
		}

		/// <summary>
		/// Reads needed cells' attributs.
		/// </summary>
		/// <param name="mesh">Input mesh.</param>
		private void ReadAttributsCells(Mesh mesh)
		{
			string[] cellsStringsArray = new string[mesh.GetCellIds().Count];
			mesh.GetCellIds().CopyTo(cellsStringsArray,0);

			for(int i=0;i<cellsStringsArray.Length;i++)
			{
				string[] cellsAttributsArray = new string[mesh.GetCellAttrsIds(cellsStringsArray[i]).Count];
				mesh.GetCellAttrsIds(cellsStringsArray[i]).CopyTo(cellsAttributsArray,0);

				for(int j=0;j<cellsAttributsArray.Length;j++)
				{
					// might be a lot of cells attributes - neibhours and normals can be just in independent files

					if(flags[1] && mesh.GetCellAttrs(cellsStringsArray[i],cellsAttributsArray[j]).ElemType == typeof(Normal3D))
					{
						cellNormalsArrayList.Add(mesh.GetCellAttrs(cellsStringsArray[i],cellsAttributsArray[j]));
					}
					else if(flags[2] && mesh.GetCellAttrs(cellsStringsArray[i],cellsAttributsArray[j]).ElemType == typeof(TriangleNeighbor))
					{
						cellNeighborsArrayList.Add(mesh.GetCellAttrs(cellsStringsArray[i],cellsAttributsArray[j]));
					}
				}
			}

		}
		
		/// <summary>
		/// Writes all loaded data to file.
		/// </summary>
		/// <param name="nameOfFile">Output file name.</param>
		private void WriteDataToFile(string nameOfFile)
		{
			System.IO.StreamWriter fileW = new System.IO.StreamWriter(nameOfFile);
			// A fresh NumberFormatInfo is culture-invariant, so numbers are written with a dot as
			// decimal separator on any system locale.
			System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
			nfi.CurrencyDecimalSeparator = ".";
			Point3D currentPoint;
			Triangle currentTriangle;
			TriangleNeighbor currentTriangleNeighbor;
			Normal3D currentNormal;

			fileW.WriteLine("# File generated by FENNONIA2 module MeshSaver");
			fileW.WriteLine("# Number of triangles : "+numberOfCells);
			fileW.WriteLine("# Number of vertices : "+numberOfVertices);
			fileW.WriteLine();

			// writes vertices
			fileW.WriteLine("\n[Vertices]\n");
			for(int j=0;j<numberOfVertices;j++)
			{
				currentPoint = (Point3D)verticesArray[j];
				// The "0.######0.0" pattern is applied to every coordinate and normal component in
				// this file.
				fileW.WriteLine("  {0} {1} {2}",currentPoint[0].ToString("0.######0.0",nfi),currentPoint[1].ToString("0.######0.0",nfi),currentPoint[2].ToString("0.######0.0",nfi));
			}

			// Vertices are always written; the triangle section depends on the mesh having any
			// Triangle arrays and on flag 0.
			if(cellsArrays != null && cellsArrays.Length > 0)
			{
				// writes triangles
				if(flags[0])
				{
					fileW.WriteLine("\n[Triangles]\n");
					for(int j=0;j<cellsArrays.Length;j++)
					{
						for(int k=0;k<cellsArrays[j].Count;k++)
						{
							currentTriangle = (Triangle)cellsArrays[j][k];
							//writes three indexes of vertices representing Triangle
							fileW.WriteLine("  {0} {1} {2}",currentTriangle.V1,currentTriangle.V2,currentTriangle.V3);
						}					
					}
				}
			}

			// writes triangles' normals
			if(cellNormalsArrayList.Count != 0)
			{
				if(flags[1])
				{
					fileW.WriteLine("\n[Triangles' Normals]\n");
					for(int i=0;i<cellNormalsArrayList.Count;i++)
					{
						UniformDataArray normalsArray = (UniformDataArray)cellNormalsArrayList[i];
						for(int j=0;j<normalsArray.Count;j++)
						{
							currentNormal = (Normal3D)normalsArray[j];
							fileW.WriteLine("  {0} {1} {2}",currentNormal[0].ToString("0.######0.0",nfi),currentNormal[1].ToString("0.######0.0",nfi),currentNormal[2].ToString("0.######0.0",nfi));
						}
					}
				}
			}

			// writes triangles' neighbors
			if(cellNeighborsArrayList.Count != 0)
			{
				if(flags[2])
				{
					fileW.WriteLine("\n[Triangles' Neighbours]\n");
					for(int i=0;i<cellNeighborsArrayList.Count;i++)
					{
						UniformDataArray neigbhorsArray = (UniformDataArray)cellNeighborsArrayList[i];
						for(int j=0;j<neigbhorsArray.Count;j++)
						{
							currentTriangleNeighbor = (TriangleNeighbor)neigbhorsArray[j];
							//writes three indexes of neigbors representing Triangle
							fileW.WriteLine("  {0} {1} {2}",currentTriangleNeighbor.Neighbors[0],currentTriangleNeighbor.Neighbors[1],currentTriangleNeighbor.Neighbors[2]);
						}
					}
				}
			}

			// writes vertices' normals
			if(verticesNormalsArrayList.Count != 0)
			{
				if(flags[3])
				{
					fileW.WriteLine("\n[Vertices' Normals]\n");
					for(int i=0;i<verticesNormalsArrayList.Count;i++)
					{
						UniformDataArray normalsArray = (UniformDataArray)verticesNormalsArrayList[i];
						for(int j=0;j<normalsArray.Count;j++)
						{
							currentNormal = (Normal3D)normalsArray[j];
							fileW.WriteLine("  {0} {1} {2}",currentNormal[0].ToString("0.######0.0",nfi),currentNormal[1].ToString("0.######0.0",nfi),currentNormal[2].ToString("0.######0.0",nfi));
						}
					}
				}
			}

			// Close also flushes buffered text; if an earlier write throws, the writer is left
			// open.
			fileW.Close();
		}
		#endregion
	}
}
