using System;
using System.Drawing;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Summary description for ColorPointList.
	/// </summary>
	public class ColorPointList
	{
		/// <summary>
		/// The ends of a doubly linked list of colour stops kept in ascending x; Select only
		/// inserts between existing stops, so both ends stay fixed.
		/// </summary>
		private ColorPoint first, last;
		
		public ColorPointList(ColorPoint first, ColorPoint last)
		{
			this.first=first;
			this.last=last;
		}

		/// <summary>
		/// Returns ColorPoint with distance x
		/// less than epsilon
		/// or make a new colorPoint and get it.
		/// </summary>
		/// <param name="x">Distance of color.</param>
		/// <param name="y">Value (no matter).</param>
		/// <param name="epsilon">Distance of colors (needed for not a exact match).</param>
		/// <returns>Find or make a new ColorPoint.</returns>
		public ColorPoint Select(int x, int y, int epsilon)
		{

			ColorPoint clrPt=first;
			ColorPoint clrPomLeft=first;

			// while not end of list loop
			while(clrPt!=null)
			{
				// if there's a match, return
				if (Math.Abs(clrPt.x - x) < epsilon) return clrPt;
				else
				{
					// if previous loop was a good choice,
					// loops until end where is point with right position
					if(clrPt.x >= x) break;
					else clrPomLeft=clrPt;
				}
				clrPt=clrPt.right;
			}

			// compute the color
			float koef=1.0f/(clrPomLeft.right.x-clrPomLeft.x);
			clrPt=new ColorPoint(x,y,Color.FromArgb(
				255, 
				(int)(koef*(clrPomLeft.right.x-x)*clrPomLeft.color.R+
				koef*(x-clrPomLeft.x)*clrPomLeft.right.color.R),
				(int)(koef*(clrPomLeft.right.x-x)*clrPomLeft.color.G+
				koef*(x-clrPomLeft.x)*clrPomLeft.right.color.G),
				(int)(koef*(clrPomLeft.right.x-x)*clrPomLeft.color.B+
				koef*(x-clrPomLeft.x)*clrPomLeft.right.color.B)
				), clrPomLeft, clrPomLeft.right);
			// The new stop is linked both ways between its neighbours, keeping the list sorted.
			clrPomLeft.right.left=clrPt;
			clrPomLeft.right=clrPt;
			return clrPt;
		}
		public ColorPoint First
		{
			get
			{
				return this.first;
			}
		}
	}
}
