/*
 * A pipeline module that evaluates a user expression at every point or every cell of an
 * N-dimensional regular grid and stores the results as an attribute on a shallow copy of the
 * input. The expression is analyzed into an Analyzer, whose variable names select the input
 * attributes. Execute walks all grid positions with the Increment odometer and, before each
 * evaluation, loads the current attribute values, the index and, for points, the coordinates into
 * a shared dictionary. The first evaluation fixes the output element type from the result length.
 * The computed copy is kept in a field and sent again while neither the input nor the setup has
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Input",
        "Input RegGridND data structure. Must contain attributes used in the expression.")]
    [PortInfo("Output",
        "Output RegGridND containing resulting attribute of the specified name. If attribute with such name already exists, it will be overwritten.")]
    public class RegGridNDCalculator
        : Core.Module
    {
        /// <summary>
        /// User help text, passed to the CalculatorSetup created in the constructor.
        /// </summary>
        const string helpStr = "This is a RegGridND version of a module that calculates new attribute values from existing attributes based on given expression. You can choose whether to work with point attributes or cell attributes using the combo box labeled \"Work with\". With point data selected, you can use the checkbox on the right to save the result as new coordinates or as a point attribute. For cell data, you have to specify the name of the cells array to be used, in the text box on the right. The results can be saved to a new attribute or an existing one, if an attribute with the specified name already exists.\n\n"
            + "Expression syntax:\n"
            + "  numbers with '.' or ',' as decimal separator\n"
            + "  names of input attributes\n"
            + "  basic operations '+', '-', '*', '/', '%'\n"
            + "  point ... coordinates of the current point (only while working with points)\n"
            + "  index ... index of the current point or cell\n"
            + "  pow(x; y) ... x to the power of y\n"
            + "  log(x; y) ... logarithm of x with the root y\n"
            + "  exp(x) ... exponential function of x\n"
            + "  ln(x) ... natural logarithm of x\n"
            + "  sqrt(x) ... square root of x\n"
            + "  sin(x), cos(x), tan(x) ... goniometric functions of x\n"
            + "  asin(x), acos(x), atan(x) ... inverse goniometric functions of x\n"
            + "  sinh(x), cosh(x), tanh(x) ... hyperbolic functions of x\n"
            + "  abs(x) ... absolute value of x\n"
            + "  ceil(x) ... x rounded to the next higher integer\n"
            + "  floor(x) ... x rounded to the next lower integer\n"
            + "  ivec, jvec, kvec ... unit vectors of coordinate axes\n"
            + "  norm(x) ... magnitude of vector x\n"
            + "  smul(x; y) ... dot product of vectors x and y\n"
            + "  vmul(x; y) ... cross product of vectors x and y\n"
            + "  x[n] ... value of the nth element of vector x\n\n"
            + "Functions norm, smul, vmul and [] require vector operand(s). Addition and subtraction can be performed on either two vectors or two scalars, multiplication and division on one vector and one scalar. All other functions work only with scalar operand(s). You can create a vector by multiplying the coordinates by ivec, jvec and kvec and adding them together."
;

        /// <summary>
        /// Expression engine built from cs.Expression; it is kept across runs and rebuilt only when
        /// there is none yet or the setup reports a change.
        /// </summary>
        private Analyzer engine;
        private CalculatorSetup cs;
        /// <summary>
        /// Variable values for one evaluation, keyed by name. Each attribute, "index" and, in point
        /// mode, "point" map to a double array with one element for scalars and one per component
        /// for vectors.
        /// </summary>
        private Dictionary<string, double[]> @var;
        private List<string> varNames;
        /// <summary>
        /// Number of positions per axis that the walk covers: the grid Dimensions for cells, and
        /// one more per axis for points.
        /// </summary>
        private int[] inputDim;
        /// <summary>
        /// Current grid position, both as ints for array access and as doubles for the "index"
        /// variable. Increment keeps the two in step, and the same array objects are reused for
        /// every position.
        /// </summary>
        private int[] index;
        private double[] dIndex;
        private int idxIterator;
        /// <summary>
        /// Result of the last computation, sent again when the next Execute finds nothing changed.
        /// </summary>
        private RegGridND data;

        public RegGridNDCalculator()
        {
            AddInPort("Input", typeof(RegGridND));
            AddOutPort("Output", typeof(RegGridND));

            cs = new CalculatorSetup(false, helpStr);
        }

        public override void WriteConfig(XmlElement config)
        {
            // The expression goes into the element text and the two options into attributes;
            // ReadConfig reads back exactly these three values.
            config.SetAttribute("cellData", cs.CellData.ToString());
            config.SetAttribute("outputName", cs.OutputName.ToString());
            config.InnerText = cs.Expression;
        }

        public override void ReadConfig(XmlElement config)
        {
            // The third and fifth arguments are fixed to an empty string and false, so only the
            // expression, the cell mode and the output name survive a save and load. A missing
            // cellData attribute yields an empty string, which bool.Parse rejects with a
            // FormatException.
            cs.SetConfig(
                config.InnerText,
                bool.Parse(config.GetAttribute("cellData")),
                "",
                config.GetAttribute("outputName"),
                false
            );
        }

        /// <summary>
        /// Advances index like an odometer, with axis 0 changing fastest, and returns false once
        /// every position has been visited. For inputDim {3,2} the positions run {0,0}, {1,0},
        /// {2,0}, {0,1}, {1,1}, {2,1}. From {2,1}, axis 0 reaches 3, is reset to 0 and carries into
        /// axis 1, which becomes 2; that equals its size, so false is returned.
        /// </summary>
        private bool Increment()
        {
            index[0]++;
            dIndex[0] = index[0];
            idxIterator = 0;

            // Carries move one axis at a time through every axis except the last; each carry
            // raises the next axis, which is checked on the following pass.
            while (idxIterator < index.Length - 1)
            {
                if (index[idxIterator] == inputDim[idxIterator])
                {
                    index[idxIterator] = 0;
                    dIndex[idxIterator] = 0;
                    idxIterator++;
                    index[idxIterator]++;
                    dIndex[idxIterator] = index[idxIterator];
                }
                else
                {
                    idxIterator++;
                }
            }

            // Only the last axis can still be at its size here, because every lower axis was reset
            // when it carried, so reaching that size means the walk is finished.
            if (index[idxIterator] == inputDim[idxIterator])
            {
                return false;
            }

            return true;
        }

        private void ResetIndex()
        {
            for (int i = 0; i < index.Length; i++)
            {
                index[i] = 0;
                dIndex[i] = 0;
            }
        }

        public override void Execute()
        {
            Dictionary<string, FennoniaArray> arrays = new Dictionary<string, FennoniaArray>();
            double[] results;
            FennoniaArray outAttr;
            FennoniaArray attr;
            int resultSize;
            ulong allCount;
            ulong counter = 0;
            Vector2D v2;
            Vector3D v3;
            long startTime;

            // An empty or whitespace-only expression passes the input through unchanged, with the
            // same unchanged-data flag the module reports.
            if (cs.Expression.Trim().Length == 0)
            {
                SetOutput("Output", GetInput("Input"), IsAllDataSame());
                return;
            }

            // cs.Changed is read here and again below before it is cleared, so the re-analysis and
            // the recomputation both see the same change.
            if (engine == null || cs.Changed)
            {
                engine = new Analyzer();
                varNames = engine.Analyze(cs.Expression);
            }

            // Recomputation happens when the input differs from the previous run or the setup
            // changed; otherwise the stored result is sent again.
            if (!IsAllDataSame() || cs.Changed)
            {
                if (varNames == null)
                {
                    varNames = new List<string>();
                }
                @var = new Dictionary<string, double[]>(varNames.Count);
                startTime = DateTime.Now.Ticks;

                data = ((RegGridND)GetInput("Input")).ShallowCopy();
                // Cleared only after both checks above have used it.
                cs.Changed = false;
                inputDim = data.Dimensions;

                if (cs.CellData)
                {
                    // "index", and in point mode also "point", are built-in variables filled
                    // below, so they are removed from the names that must match attributes. Every
                    // remaining name has to exist as an attribute, or an exception naming it is
                    // thrown. Remove does nothing when the name is absent.
                    varNames.Remove("index");

                    foreach (string n in varNames)
                    {
                        attr = data.GetCellAttrs(n);
                        if (attr != null)
                        {
                            arrays.Add(n, attr);
                        }
                        else
                        {
                            throw new Exception("Input data does not contain cell attributes named " + n);
                        }
                    }
                }
                else
                {
                    varNames.Remove("point");
                    varNames.Remove("index");

                    foreach (string n in varNames)
                    {
                        attr = data.GetPointAttrs(n);
                        if (attr != null)
                        {
                            arrays.Add(n, attr);
                        }
                        else
                        {
                            throw new Exception("Input data does not contain point attributes named " + n);
                        }
                    }

                    // In point mode each axis gets one more position than Dimensions gives, so
                    // Dimensions {4,4} is walked as 5 by 5 points.
                    for (int i = 0; i < inputDim.Length; i++)
                    {
                        inputDim[i]++;
                    }
                }

                index = new int[inputDim.Length];
                dIndex = new double[inputDim.Length];
                ResetIndex();

                // The variables are first filled for the all-zero position; the loop below refills
                // them the same way for each later position.
                @var["index"] = dIndex;
                if (!cs.CellData)
                {
                    @var["point"] = data.GetPoint(index).Values;
                }

                // Each attribute element is flattened into a double array according to its element
                // type: scalars and integers give one value, 2D and 3D vectors and normals give
                // their components, and N-dimensional ones give their Values array.
                foreach (string n in varNames)
                {
                    attr = arrays[n];

                    if (attr.ElemType == typeof(Scalar))
                    {
                        @var[n] = new double[] { ((Scalar)arrays[n][index]).Value };
                    }
                    else if (attr.ElemType == typeof(Integer))
                    {
                        @var[n] = new double[] { ((Integer)arrays[n][index]).Value };
                    }
                    else if (attr.ElemType == typeof(Vector2D))
                    {
                        v2 = (Vector2D)arrays[n][index];
                        @var[n] = new double[] { v2.X, v2.Y };
                    }
                    else if (attr.ElemType == typeof(Vector3D))
                    {
                        v3 = (Vector3D)arrays[n][index];
                        @var[n] = new double[] { v3.X, v3.Y, v3.Z };
                    }
                    else if (attr.ElemType == typeof(VectorND))
                    {
                        @var[n] = ((VectorND)arrays[n][index]).Values;
                    }
                    else if (attr.ElemType == typeof(Normal2D))
                    {
                        v2 = (Vector2D)(Normal2D)arrays[n][index];
                        @var[n] = new double[] { v2.X, v2.Y };
                    }
                    else if (attr.ElemType == typeof(Normal3D))
                    {
                        v3 = (Vector3D)(Normal3D)arrays[n][index];
                        @var[n] = new double[] { v3.X, v3.Y, v3.Z };
                    }
                    else if (attr.ElemType == typeof(NormalND))
                    {
                        @var[n] = ((NormalND)arrays[n][index]).Values;
                    }
                }

                // The first evaluation uses FirstResult, and its length decides the output element
                // type for the whole grid: 1 gives Scalar, 2 Vector2D, 3 Vector3D and any other
                // length VectorND. Later evaluations use SecondResult and are stored with that
                // same type.
                results = engine.FirstResult(@var);
                resultSize = results.Length;

                switch (resultSize)
                {
                    case 1:
                        outAttr = new FennoniaArray(typeof(Scalar), inputDim);
                        outAttr[index] = new Scalar(results[0]);
                        break;
                    case 2:
                        outAttr = new FennoniaArray(typeof(Vector2D), inputDim);
                        outAttr[index] = new Vector2D(results[0], results[1]);
                        break;
                    case 3:
                        outAttr = new FennoniaArray(typeof(Vector3D), inputDim);
                        outAttr[index] = new Vector3D(results[0], results[1], results[2]);
                        break;
                    default:
                        outAttr = new FennoniaArray(typeof(VectorND), inputDim);
                        outAttr[index] = new VectorND(results);
                        break;
                }

                // Total number of positions is the product of the per-axis counts, computed as a
                // ulong; for 5 by 5 points it is 25.
                allCount = 1;
                for (int i = 0; i < inputDim.Length; i++)
                {
                    allCount *= (ulong)inputDim[i];
                }

                // counter starts at 1 because position zero was evaluated above. Progress is
                // reported before each further evaluation, so for 25 positions it runs from 1/25
                // up to 24/25, and counter ends at 25.
                counter = 1;
                while (Increment())
                {
                    ProgressInfo((double)counter / allCount);

                    // The same dIndex array is assigned each time. index is also shared with
                    // GetPoint and the attribute indexers, so they read the position Increment has
                    // just produced.
                    @var["index"] = dIndex;
                    if (!cs.CellData)
                    {
                        @var["point"] = data.GetPoint(index).Values;
                    }

                    foreach (string n in varNames)
                    {
                        attr = arrays[n];

                        if (attr.ElemType == typeof(Scalar))
                        {
                            @var[n] = new double[] { ((Scalar)arrays[n][index]).Value };
                        }
                        else if (attr.ElemType == typeof(Integer))
                        {
                            @var[n] = new double[] { ((Integer)arrays[n][index]).Value };
                        }
                        else if (attr.ElemType == typeof(Vector2D))
                        {
                            v2 = (Vector2D)arrays[n][index];
                            @var[n] = new double[] { v2.X, v2.Y };
                        }
                        else if (attr.ElemType == typeof(Vector3D))
                        {
                            v3 = (Vector3D)arrays[n][index];
                            @var[n] = new double[] { v3.X, v3.Y, v3.Z };
                        }
                        else if (attr.ElemType == typeof(VectorND))
                        {
                            @var[n] = ((VectorND)arrays[n][index]).Values;
                        }
                        else if (attr.ElemType == typeof(Normal2D))
                        {
                            v2 = (Vector2D)(Normal2D)arrays[n][index];
                            @var[n] = new double[] { v2.X, v2.Y };
                        }
                        else if (attr.ElemType == typeof(Normal3D))
                        {
                            v3 = (Vector3D)(Normal3D)arrays[n][index];
                            @var[n] = new double[] { v3.X, v3.Y, v3.Z };
                        }
                        else if (attr.ElemType == typeof(NormalND))
                        {
                            @var[n] = ((NormalND)arrays[n][index]).Values;
                        }
                    }

                    results = engine.SecondResult(@var);

                    switch (resultSize)
                    {
                        case 1:
                            outAttr[index] = new Scalar(results[0]);
                            break;
                        case 2:
                            outAttr[index] = new Vector2D(results[0], results[1]);
                            break;
                        case 3:
                            outAttr[index] = new Vector3D(results[0], results[1], results[2]);
                            break;
                        default:
                            outAttr[index] = new VectorND(results);
                            break;
                    }

                    counter++;
                }

                if (cs.CellData)
                {
                    // The attribute is removed first and any exception is ignored, for example
                    // when no attribute of that name exists, so the new result replaces an
                    // existing attribute of the same name.
                    try
                    {
                        data.RemoveCellAttrs(cs.OutputName);
                    }
                    catch (Exception e)
                    {
                    }

                    data.AddCellAttrs(cs.OutputName, outAttr);
                }
                else
                {
                    try
                    {
                        data.RemovePointAttrs(cs.OutputName);
                    }
                    catch (Exception e)
                    {
                    }

                    data.AddPointAttrs(cs.OutputName, outAttr);
                }

                // DateTime ticks are 100 ns, so dividing the elapsed ticks by 10000 gives
                // milliseconds.
                startTime = DateTime.Now.Ticks - startTime;
                Console.WriteLine("Calculation ended: {0} values in {1} ms.", counter, (int)(startTime / 10000.0));

                // Fresh results are sent with false as the third argument; the stored copy below
                // is sent with true.
                SetOutput("Output", data, false);
            }
            else
            {
                // Nothing changed, so the copy from the last computation is sent again.
                SetOutput("Output", data, true);
            }
        }

        /// <summary>
        /// Returns the module's single setup object, the same one whose expression, options and
        /// Changed flag Execute reads.
        /// </summary>
        public override ModuleSetup InvokeSetup()
        {
            return cs;
        }
    }
}
