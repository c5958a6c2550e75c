/*
 * Loads a triangle mesh from a VRML-style text file into a DataSet in two passes over the same
 * file. The first pass counts the lines inside the "point [" and "coordIndex [" blocks so the
 * DataSet can be created at its final size. The second pass parses those same lines into vertices
 * and triangles with ascending ids. Both passes treat one line as one entry, so the count and the
 * parse stay in step.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.IO;

namespace Jaldefen.Fennonia.Visualization.Loaders 
{
    class ReaderWrl
    {
        public DataSet ReadFile(string fileName)
        {
            StreamReader reader = new StreamReader(fileName);

            // First run to count vertices and cells. Useful for allocation
            int vertices = 0;
            int cells = 0;

            while(!reader.EndOfStream)
            {

                string line = reader.ReadLine();
                // A block's opening line and its closing line containing "]" are never parsed as
                // entries, so values written on either of them are skipped.
                if (line.Contains("point ["))
                {
                    line = reader.ReadLine();
                    while (!line.Contains("]"))
                    {
                        vertices++;
                        line = reader.ReadLine();
                    }
                }
                // Checked on the current line, which after a point block is that block's closing
                // "]" line.
                if (line.Contains("coordIndex ["))
                {
                    line = reader.ReadLine();
                    while (!line.Contains("]"))
                    {
                        cells++;
                        line = reader.ReadLine(); 
                    }
                }
             
            }

            // Sized from the first pass; the second pass adds exactly that many vertices and
            // triangles at ids 0 to count minus one.
            DataSet data = new DataSet(vertices, cells, 0);

            reader.Close();
            // The second pass reads from the file start again through a fresh reader.
            reader = new StreamReader(fileName);

            int vertexId = 0;
            int cellId = 0;


            // Second run to store a give geometry.

            while (!reader.EndOfStream)
            {

                string line = reader.ReadLine();
                if (line.Contains("point ["))
                {
                    line = reader.ReadLine();
                    while (!line.Contains("]"))
                    {
                        // Only the first three tokens are used and later ones on the line are
                        // ignored; tokens are split on spaces and commas.
                        string[] texts = line.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);

                        if (texts.Length < 3) { throw new FennoniaException(this, "WRL line contains less that three coordinates."); }

                        double[] values = new double[3];

                        for (int i = 0; i < 3; i++)
                        {
                            // For example, "1.5 2 0," gives the point (1.5, 2, 0).
                            values[i] = double.Parse(texts[i], Globals.nfi);
                        }

                        data.AddVertex(vertexId, new Point3D(values[0], values[1], values[2]));
                        vertexId++;
                        line = reader.ReadLine();
                    }
                }
                if (line.Contains("coordIndex ["))
                {
                    line = reader.ReadLine();
                    while (!line.Contains("]"))
                    {
                        string[] texts = line.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);

                        // A line with fewer than three tokens throws after some vertices and
                        // triangles may already have been added.
                        if (texts.Length < 3) { throw new FennoniaException(this, "WRL line contains less that three indices."); }

                        int[] values = new int[3];

                        for (int i = 0; i < 3; i++)
                        {
                            // Tokens beyond the third are dropped, so "0, 1, 2, -1," becomes
                            // Triangle(0, 1, 2).
                            values[i] = int.Parse(texts[i], Globals.nfi);
                        }

                        data.AddTriangle(cellId, new Triangle(values[0], values[1], values[2]));
                        cellId++;
                        line = reader.ReadLine();
                    }
                }

            }

            reader.Close();

            return data;
        }
        
    }
}
