/*
 * Traces streamlines through a 2D or 3D regular vector grid and builds an unstructured grid of
 * polylines that carry a speed and a time at each point. ComputeStreamlines records the settings,
 * then InitValues derives the bounds, the cell size and the vector interpolator, and only after
 * that does GenerateGrid run AddStreamline for each seed. AddStreamline steps forward and then
 * backward with the chosen integrator, writing into a per-seed buffer whose middle slot holds the
 * seed. The Compact methods splice those buffers into contiguous arrays, and polyline cells index
 * runs of those arrays in order. The step size dt is shared mutable state: the integrators read it
 * and the adaptive scheme rewrites it.
 */
using System;
using System.Collections.Generic;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;




namespace Jaldefen.Fennonia.Visualization.Processing
{
  internal class StreamTracer
  {
    #region Public Delegates
    
    /// <summary>
    /// GenerateGrid calls this after each seed with the fraction of seeds done, (i + 1) /
    /// seedCount, so the final call passes 1.0.
    /// </summary>
    public delegate void DProgressFunction(double progress);

    #endregion Public Delegates
    #region Private Constants

    /// <summary>
    /// Coefficients used for Runge-Kutta 4 adaptive step size.
    /// </summary>
    private const double c21 = 0.2;
    private const double c31 = 0.075;
    private const double c32 = 0.225;
    private const double c41 = 0.3;
    private const double c42 = -0.9;
    private const double c43 = 1.2;
    private const double c51 = -0.2037037037037037;
    private const double c52 = 2.5;
    private const double c53 = -2.5925925925925926;
    private const double c54 = 1.2962962962962963;
    private const double c61 = 0.029495804398148147;
    private const double c62 = 0.341796875;
    private const double c63 = 0.041594328703703706;
    private const double c64 = 0.40034541377314814;
    private const double c65 = 0.061767578125;

    /// <summary>
    /// These weights combine the six stage velocities into two estimates, p1 (which is returned)
    /// and p2, and the per-axis gap between the two is the error measure. Indices with no constant,
    /// such as a2 or b2, are stages that get no weight.
    /// </summary>
    private const double a1 = 0.09788359788359788;
    private const double a3 = 0.4025764895330113;
    private const double a4 = 0.21043771043771045;
    private const double a6 = 0.2891022021456804;
    private const double b1 = 0.10217737268518519;
    private const double b3 = 0.38390790343915343;
    private const double b4 = 0.24459273726851852;
    private const double b5 = 0.019321986607142856;
    private const double b6 = 0.25;
    
    /// <summary>
    /// For adaptive step size.
    /// </summary>
    private static double SAFETY = 0.9;
    /// <summary>
    /// MAX_DIV and MIN_DIV clamp the error ratio before the step update. This bounds each change of
    /// dt: at most about 0.9 · 10^0.2 ≈ 1.43 times larger after an accepted step, and no smaller
    /// than 0.9 · 0.1^0.2 ≈ 0.57 times after a rejected one.
    /// </summary>
    private static double MAX_DIV = 10.0;
    private static double MIN_DIV = 0.1;
    /// <summary>
    /// The thickness given to a 2D grid along Y, so its bounds run from -0.5 to 0.5 on that axis.
    /// </summary>
    private static double Y2DHEIGHT = 1.0;
    #endregion Private Constants
    #region Private Fields

    /// <summary>
    /// Holds the result of the last GenerateGrid run; it is replaced by a new empty grid when
    /// GenerateGrid starts.
    /// </summary>
    private UnstrGrid streamlines;

    private RegGridND vectorGrid;

    private FennoniaArray vectors;

    /// <summary>
    /// Built by InitValues over the vector array; every integrator and the tracing loop sample
    /// velocities through it.
    /// </summary>
    private Interpolator interpolator;
    
    private DProgressFunction progressFunction;

    // Geometry definition.
    private Point3D min;
    /// <summary>
    /// The bounds and cell size of the input grid in 3D; for a 2D grid, the grid's second axis is
    /// stored in Z.
    /// </summary>
    private Point3D max;
    private Point3D cellSize;
    private int dimension;

    // Streamline tracing properties.
    private int terminateCountF = 1000;
    private int terminateCountB = 1000;
    /// <summary>
    /// A tracing direction stops once the speed at the last sample is at or below this value.
    /// </summary>
    private double terminateSpeed;
    // Normal step size. 
    //  - constant for Euler Integrator and RungeKutta4 Integrator
    //  - starting point (first step) for RungeKutta4 adaptive Integrator
    private double dt;
    /// <summary>
    /// dt is reset from userDt at the start of each seed and set to -userDt for the backward pass.
    /// Backward steps therefore move against the field and accumulate negative time.
    /// </summary>
    private double userDt = 0.01;
    // Error tolerance value used for RungeKutta4 adaptive.
    private double errorTolerance = 0.000001;
    private List<Point3D> seeds;
    private int seedCount;
    // Used integrator and interpolator.
    private EIntegratorType integratorType;
    private EInterpolation interpolation;
    // If is set to false, stream tracer will generate grid just with streamlines.
    // Else the streamlines will have data (attributes) from the input grid.
    private bool storeInputAttributes;
    // The name of attribute that will be generated from streamline.
    private string streamlinesAttributeName;

    private string timeAttributeName;
    private string speedAttributeName;
    #endregion Private Fields
    #region Constructors

    /// <summary>
    /// Euler is the integrator until Integrator is set.
    /// </summary>
    public StreamTracer()
    {
      this.Integrator = EIntegratorType.Euler;
    }
    #endregion Constructors
    #region Public Properties

    public DProgressFunction ProgressFunction
    {
      get { return progressFunction; }
      set { progressFunction = value; }
    }
    
    public UnstrGrid Streamlines
    {
      get { return streamlines; }
    }

    public EIntegratorType Integrator
    {
      set { integratorType = value; }
      get { return integratorType; }
    }

    public double ErrorTolerance
    {
      set { errorTolerance = value; }
    }

    public string StreamlinesAttributeName
    {
      set { streamlinesAttributeName = value; }
      get { return streamlinesAttributeName; }
    }

    public string TimeAttributeName
    {
      set { timeAttributeName = value; }
      get { return timeAttributeName; }
    }

    public string SpeedAttributeName
    {
      set { speedAttributeName = value; }
      get { return speedAttributeName; }
    }
    #endregion Public Properties
    #region Public Methods

    /// <summary>
    /// Overwrites all tracing settings, then builds the interpolator and the streamline grid. On
    /// return, Streamlines holds the result; if no seed produced a single step, a FennoniaException
    /// is thrown instead.
    /// </summary>
    public void ComputeStreamlines(RegGridND vectorGrid, FennoniaArray vectors, 
      int terminateCountF, int terminateCountB, 
      double terminateSpeed, double dt, 
      List<Point3D> seeds, bool storeInputAttributes, 
      EInterpolation interpolation)
    {
      this.terminateCountF = terminateCountF;
      this.terminateCountB = terminateCountB;
      this.terminateSpeed = terminateSpeed;
      userDt = dt;
      this.seeds = seeds;
      seedCount = seeds.Count;
      this.vectorGrid = vectorGrid;
      this.vectors = vectors;
      this.storeInputAttributes = storeInputAttributes;
      this.interpolation = interpolation;
      
      InitValues();
      GenerateGrid();
    }
    #endregion Public Methods
    #region Private Methods

    /// <summary>
    /// The bounds come from indexing the grid with an all-zero index and with vectorGrid.Dimensions
    /// itself. Cell size is the extent divided by the count on each axis: X from 0 to 10 with
    /// Dimensions[0] = 5 gives cellSize.X = 2.
    /// </summary>
    private void InitValues()
    {
      // calculate cell size
      int dimensions = vectorGrid.Dimensions.Length;
      int[] start = new int[dimensions];
      // Any dimension count other than 2 takes the 3D branch, which reads three dimensions.
      if (dimensions == 2)
      {
        Point2D min2D = new Point2D(vectorGrid.GetPoint(start)[0],
          vectorGrid.GetPoint(start)[1]);
        Point2D max2D = new Point2D(vectorGrid.GetPoint(vectorGrid.Dimensions)[0],
          vectorGrid.GetPoint(vectorGrid.Dimensions)[1]);
        // The 2D grid is laid in the XZ plane with zero cell size along Y, and the 2D interpolator
        // receives only the X and Z cell sizes.
        min = new Point3D(min2D.X, -Y2DHEIGHT / 2, min2D.Y);
        max = new Point3D(max2D.X, Y2DHEIGHT / 2, max2D.Y);
        Point3D size = (Point3D)(max - min);
        cellSize.X = size.X / (double)vectorGrid.Dimensions[0];
        cellSize.Y = 0;
        cellSize.Z = size.Z / (double)vectorGrid.Dimensions[1];
        Point2D c = new Point2D(cellSize.X, cellSize.Z);
        this.interpolator = new Interpolator2D(vectors,
          min, max, c, true, interpolation);
        this.dimension = dimensions;
      }
      else
      {
        min = (Point3D)(vectorGrid.GetPoint(start));
        max = (Point3D)(vectorGrid.GetPoint(vectorGrid.Dimensions));
        Point3D size = (Point3D)(max - min);
        cellSize.X = size.X / (double)vectorGrid.Dimensions[0];
        cellSize.Y = size.Y / (double)vectorGrid.Dimensions[1];
        cellSize.Z = size.Z / (double)vectorGrid.Dimensions[2];
        this.interpolator = new Interpolator3D(vectors,
          min, max, cellSize, true, interpolation);
        this.dimension = dimensions;
      }
    }

    /// <summary>
    /// Returns the sampled velocity, not a new position; AddStreamline multiplies it by dt.
    /// </summary>
    private Point3D IntegratorEuler(Point3D position)
    {
      return (Point3D)(Vector3D)interpolator.InterpolateAtPoint(position);
    }

    /// <summary>
    /// Fourth order Runge-Kutta integration method.
    /// </summary>
    private Point3D IntegratorRungeKutta4(Point3D position)
    {
      Point3D v1 = 
        (Point3D)(Vector3D)interpolator.InterpolateAtPoint(position);
      Point3D v2 = 
        (Point3D)(Vector3D)interpolator.InterpolateAtPoint(position + dt * 0.5f * v1);
      Point3D v3 = 
        (Point3D)(Vector3D)interpolator.InterpolateAtPoint(position + dt * 0.5f * v2);
      Point3D v4 = 
        (Point3D)(Vector3D)interpolator.InterpolateAtPoint(position + dt * v3);
      // Weights of 1, 2, 2 and 1, divided by 6, average the four velocities. The samples use the
      // current dt, so in the backward pass they lie behind the point.
      return (v1 + (2.0 * v2) + (2.0 * v3) + v4) / 6.0;
    }
    
    /// <summary>
    /// Fourth order Runge-Kutta integration method with adaptive step size.
    /// </summary>
    private Point3D IntegratorRungeKutta4Adaptive(Point3D position,
      out double div, out double maxDif)
    {
      // Takes six velocity samples at offsets built from the c coefficients and the current dt; no
      // step is taken here.
      Point3D v1 = (Point3D)(Vector3D)interpolator.InterpolateAtPoint(position);
      Point3D v2 = (Point3D)(Vector3D)interpolator.
        InterpolateAtPoint(position + dt * (c21 * v1));
      Point3D v3 = (Point3D)(Vector3D)interpolator.
        InterpolateAtPoint(position + dt * (c31 * v1 + c32 * v2));
      Point3D v4 = (Point3D)(Vector3D)interpolator.
        InterpolateAtPoint(position + dt * (c41 * v1 + c42 * v2 + c43 * v3));
      Point3D v5 = (Point3D)(Vector3D)interpolator.
        InterpolateAtPoint(position + dt * (c51 * v1 + c52 * v2 + c53 * v3 + 
          c54 * v4));
      Point3D v6 = (Point3D)(Vector3D)interpolator.
        InterpolateAtPoint(position + dt * (c61 * v1 + c62 * v2 + c63 * v3 + 
          c64 * v4 + c65 * v5));

      Point3D p1 = a1 * v1 + a3 * v3 + a4 * v4 + a6 * v6;
      Point3D p2 = b1 * v1 + b3 * v3 + b4 * v4 + b5 * v5 + b6 * v6;
      // maxDif becomes the largest per-axis gap between the two estimates.
      maxDif = (Math.Abs(p2.X - p1.X));
      if (maxDif < Math.Abs(p2.Y - p1.Y))
      {
        maxDif = Math.Abs(p2.Y - p1.Y);
      }
      if (maxDif < Math.Abs(p2.Z - p1.Z))
      {
        maxDif = Math.Abs(p2.Z - p1.Z);
      }
      // div is the scaled error divided by the tolerance, and a value below 1 accepts the step.
      // Example: maxDif 1e-4, dt 0.01 and a tolerance of 1e-6 give div = 1, so the step is
      // rejected and dt shrinks to 0.01 · 0.9 · 1^0.2 = 0.009.
      div = Math.Abs((maxDif * dt) / errorTolerance);
      return p1;
    }
    
    private void AddStreamline(Point3D startPoint, Point3D[] points, Scalar[] speeds, Scalar[] times, 
      out int lenB, out int lenF)
    {
      // tmpVector always holds the velocity of the last sample, and its length gates the while
      // loop.
      Point3D tmpPoint = startPoint;
      Point3D tmpVector = 
        (Point3D)(Vector3D)interpolator.InterpolateAtPoint(tmpPoint);
      int tracingCount = 0;
      this.dt = this.userDt;
      double tmpDif;
      double tmpDiv;
      double tmpTime = 0;
      
      lenB = lenF = 0;
    
      // add the start point as the middle one to the array of points, speeds and times
      points[terminateCountB] = tmpPoint;
      speeds[terminateCountB] = (Scalar)tmpVector.Abs();
      times[terminateCountB] = (Scalar)tmpTime;

      // compute forward stream line
      int maxPoints = terminateCountF;
      // curDirection is 1 for the forward pass and -1 for the backward pass; the next value, -3,
      // ends the loop.
      for (int curDirection = 1; curDirection > -2; curDirection -= 2)
      {
        // A pass ends when maxPoints steps are stored, when the last sampled speed falls to
        // terminateSpeed or below, or when a step leaves the grid. A seed whose own speed is
        // already too low gets no steps in either direction.
        while (tracingCount < maxPoints && tmpVector.Abs() > terminateSpeed)
        {
          /// GENERATING NEW POINT
          switch (this.integratorType)
          {
            case EIntegratorType.Euler:
              tmpVector = IntegratorEuler(tmpPoint);
              tmpTime += dt;
              tmpPoint += (tmpVector * dt);
              break;
            case EIntegratorType.RungeKutta4:
              tmpVector = IntegratorRungeKutta4(tmpPoint);
              tmpTime += dt;
              tmpPoint += (tmpVector * dt);
              break;
            case EIntegratorType.RungeKutta4Adaptive:
              tmpVector = IntegratorRungeKutta4Adaptive(tmpPoint, out tmpDiv, 
                out tmpDif);
              // Accepted: advance with velocity p1, then rescale dt for the next step, using c21 =
              // 0.2 as the exponent.
              if (tmpDiv < 1.0)
              {
                tmpTime += dt;
                tmpPoint += (tmpVector * dt);
                // Too small difference - compute better step size.
                if (tmpDiv < MIN_DIV)
                {
                  tmpDiv = MIN_DIV;
                }
                dt = dt * SAFETY * Math.Pow((1.0 / tmpDiv), c21);
                break;
              }
              // Difference is to big - recompute with better step size.
              else
              {
              	// Rejected: the position stays, dt shrinks, and continue re-runs the while check
              	// using the rejected velocity. The attempt does not count toward maxPoints.
              	if (tmpDiv > MAX_DIV)
              	{
              		tmpDiv = MAX_DIV;
              	}
                dt = dt * SAFETY * Math.Pow((1.0 / tmpDiv), c21);
                continue;
              }
          }

          // if there is nothing to interpolate exit the loop.
          if (interpolator.IsOut(tmpPoint))
          {
            break;
          }

          // save new point
          tracingCount++;
          // Forward step k lands at terminateCountB + k and backward step k at terminateCountB -
          // k. With B = 3 and F = 2, the six slots hold backward steps at 2, 1 and 0, the seed at
          // 3, and forward steps at 4 and 5.
          points[terminateCountB + curDirection * tracingCount] = tmpPoint;
          speeds[terminateCountB + curDirection * tracingCount] = (Scalar)tmpVector.Abs();
          times[terminateCountB + curDirection * tracingCount] = (Scalar)tmpTime;
        }
        
        // set the number of point in direction to the out variables
        if (curDirection == 1)
        {
          lenF = tracingCount;
        }
        else
        {
          lenB = tracingCount;
        }

        // Resets the state for the backward pass. After that pass the same reset runs once more,
        // with no effect on the outputs.
        tracingCount = 0;
        maxPoints = terminateCountB;
        tmpPoint = startPoint;
        tmpVector = (Point3D)(Vector3D)interpolator.InterpolateAtPoint(tmpPoint);
        tmpTime = 0;
        dt = -userDt;
      }
    }

    /// <summary>
    /// Copies each kept line as backward points from farthest to nearest, then the seed, then the
    /// forward points, so a line reads in increasing time. Seeds with no steps are skipped, which
    /// matches how GenerateGrid counts allCount.
    /// </summary>
    private UniformDataArray CompactPoint3DArrays(Point3D[][] arrays, 
      int[] lensF, int[] lensB, int allCount)
    {
      UniformDataArray points = new UniformDataArray(typeof(Point3D), allCount);
      int dataCounter = 0;
      for (int line = 0; line < arrays.Length; line++)
      {
        if (lensB[line] + lensF[line] > 0)
        {
          for (int i = 0; i < lensB[line]; i++)
          {
            points[dataCounter++] = 
              arrays[line][terminateCountB - lensB[line] + i];
          }

          points[dataCounter++] = 
            arrays[line][terminateCountB];
          for (int i = 0; i < lensF[line]; i++)
          {
            points[dataCounter++] = 
              arrays[line][terminateCountB + 1 + i];
          }
        }
      }
      return points;
    }

    /// <summary>
    /// Uses the same layout as CompactPoint3DArrays, so speeds and times stay aligned index for
    /// index with the points.
    /// </summary>
    private UniformDataArray CompactScalarArrays(Scalar[][] arrays, 
      int[] lensF, int[] lensB, int allCount)
    {
      UniformDataArray data = new UniformDataArray(typeof(Scalar), allCount);
      int dataCounter = 0;
      for (int line = 0; line < arrays.Length; line++)
      {
        if (lensB[line] + lensF[line] > 0)
        {
          for (int i = 0; i < lensB[line]; i++)
          {
            data[dataCounter++] = 
              arrays[line][terminateCountB - lensB[line] + i];
          }
          
          data[dataCounter++] = 
            arrays[line][terminateCountB];
          for (int i = 0; i < lensF[line]; i++)
          {
            data[dataCounter++] = 
              arrays[line][terminateCountB + 1 + i];
          }
        }
      }
      return data;
    }

    private void GenerateGrid()
    {
      streamlines = new UnstrGrid();

      Point3D[][] temPoints = 
        new Point3D[seedCount][];
      Scalar[][] temSpeeds = 
        new Scalar[seedCount][];
      Scalar[][] temTimes = 
        new Scalar[seedCount][];
      for (int i = 0; i < seedCount; i++)
      {
        // Each buffer holds the longest possible line; for example, 100 seeds with 1000 steps each
        // way allocate 200,100 slots per array.
        temPoints[i] = new Point3D[terminateCountF + terminateCountB + 1];
        temSpeeds[i] = new Scalar[terminateCountF + terminateCountB + 1];
        temTimes[i] = new Scalar[terminateCountF + terminateCountB + 1];
      }
      int[] lensF = new int[seedCount];
      int[] lensB = new int[seedCount];

      // compute points and other attributes for each stream line
      int allCount = 0;
      // Number of streamlines.
      int streamLineCnt = 0;
      for (int i = 0; i < seedCount; i++)
      {
        int lenB;
        int lenF;
        AddStreamline(seeds[i], temPoints[i], 
          temSpeeds[i], temTimes[i], out lenB, out lenF);
        lensF[i] = lenF;
        lensB[i] = lenB;
        // A length of 1 means only the seed. Such seeds get no points and no cell, and only longer
        // lines are counted in allCount and streamLineCnt.
        int length = lenB + lenF + 1; //points in both direction and middle
        if (length > 1)
        {
          allCount += length;
          streamLineCnt++;
        }
        progressFunction((double)(i + 1) / seedCount);
      }

      // at least one streamline
      if (allCount > 0)
      {
        UniformDataArray points = 
          CompactPoint3DArrays(temPoints, lensF, lensB, allCount);
        UniformDataArray speeds = 
          CompactScalarArrays(temSpeeds, lensF, lensB, allCount);
        UniformDataArray times = 
          CompactScalarArrays(temTimes, lensF, lensB, allCount);
        
        // Generating streamlines.
        UniformDataArray cells = 
          new UniformDataArray(typeof(PolyLine), streamLineCnt);
        int pointsCount = 0;
        int cellCount = 0;
        // The cell ids are consecutive because the Compact methods appended the lines in the same
        // seed order with the same skip rule. Kept lengths of 4 and 3 give ids 0..3 and 4..6.
        for (int segment = 0; segment < temPoints.Length; segment++)
        {
          int length = lensB[segment] + lensF[segment] + 1; //points in both direction and middle
          if (length > 1)
          {
            int[] ids = new int[length];
            for (int i = 0; i < length; i++)
            {
              ids[i] = pointsCount + i;
            }
            cells[cellCount] = new PolyLine(ids);
            pointsCount += length;
            cellCount++;
          }
        }
        // The three attribute names come from the properties, not from the ComputeStreamlines
        // arguments.
        streamlines.Points = points;
        streamlines.AddPointAttrs(speedAttributeName, speeds);
        streamlines.AddPointAttrs(timeAttributeName, times);
        streamlines.AddCells(streamlinesAttributeName, cells);
        // Grid with streamlines and some data prepared.
        if (storeInputAttributes)
        {
          StoreInputAttributes((UnstrGrid)streamlines, points);
        }
      }
      else
      {
        // Reached when every seed produced only itself; Streamlines then holds the empty grid
        // created at the start of this method.
        throw new FennoniaException(this, 
          "No streamlines generated - possibly badly placed source point or large time step.");
      }
    }
    
    /// <summary>
    /// Resamples every point attribute of the input grid at the streamline points. An attribute
    /// whose interpolator or computation throws FennoniaException is only reported and left out, and the
    /// remaining attributes are still added.
    /// </summary>
    private void StoreInputAttributes(UnstrGrid grid, UniformDataArray points)
    {
      System.Collections.ICollection al = 
        vectorGrid.GetPointAttrIds();
      foreach (string id in al)
      {
        FennoniaArray attrs = vectorGrid.GetPointAttrs(id);
        try
        {
          Interpolator attrInterpolator;
         // Uses the same bounds and cell size as the vector interpolator, but passes false where
         // InitValues passes true.
         if (dimension == 2)
          {
            Point2D c = new Point2D(cellSize.X, cellSize.Z);
            attrInterpolator = new Interpolator2D(attrs,
              min, max, c, false, interpolation);
          }
          else
          {
            attrInterpolator = new Interpolator3D(attrs,
              min, max, cellSize, false, interpolation);
          }
          UniformDataArray result = attrInterpolator.Compute(points);
          grid.AddPointAttrs(id, result);
        }
        catch (FennoniaException e)
        {
          Console.WriteLine(e.Message);
        }
      }
    }
    #endregion Private Methods
  }
}
