using System;
using System.Drawing;
using Color = System.Drawing.Color;
namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Struct for edge of UV children.
	/// </summary>
	public struct Edge : IEquatable<Edge>
	{
		public int p1;
		public int p2;
		/// <summary>
		/// Constructor of struct Edge, values are set in order of given indices.
		/// </summary>
		public Edge(int x, int y)
		{
			p1 = x;
			p2 = y;
		}
		/// <summary>
		/// Method overriding GetHashCode of base class.
		/// Multiplications of values are used to avoid error with different order of indices. 
		/// </summary>
		public override int GetHashCode() 
		{
			// The product does not depend on order, so (2,3) and (3,2) both hash to 6. Equals
			// compares in order, though, so these two are still different keys.
			return p1*p2;
		}
		/// <summary>
		/// Method overriding Equals of base class.
		/// </summary>
		public bool Equals(Edge other)
		{
			// The comparison is order-sensitive: Edge(1,2) does not equal Edge(2,1).
			if(p1 == other.p1 && p2 == other.p2)
			{
				return true;
			}
			return false;
		}	
	}
	public class seznam
	{
		bod first;
		bod last;
		public seznam(bod first, bod last)
		{
			this.first =first;
			this.last = last;
		}
		/// <summary>
		/// Method for selecting conrtol points in list
		/// </summary>
		/// <param name="x">X-Coordinate of the position</param>
		/// <param name="y">Y-Coordinate of the position</param>
		/// <param name="epsilon"> If the position is within the length, it is interpreted as a right position </param>
		public bod Select(int x, int y,int epsilon)
		{
			bod pom1=first;
			bod pom2=first;

			while(pom1 !=null)
			{
				if (Math.Abs(pom1.x-x) < epsilon)
				{
					return pom1;
				}
				// Points are taken in ascending x order, so the scan stops at the first point at
				// or past x.
				if(pom1.x>=x) break;

				else 
				{
					pom2=pom1;
					pom1=pom1.right;
				}
			}
			// Weights are linear in x. For example, with pom2.x=0, right.x=10 and x=4, k is 0.1,
			// so the weights are 0.6 and 0.4. Red values 100 and 200 then give 140.
			float k=1f/(pom2.right.x-pom2.x);

			bod newbod= new bod(x,y,Color.FromArgb(255,(int)(k*(pom2.right.x-x)*pom2.color.R+k*(x-pom2.x)*pom2.right.color.R),(int)(k*(pom2.right.x-x)*pom2.color.G+k*(x-pom2.x)*pom2.right.color.G),(int)(k*(pom2.right.x-x)*pom2.color.B+k*(x-pom2.x)*pom2.right.color.B)),pom2,pom2.right);
			// The right neighbor is relinked first, while pom2.right still points to it.
			pom2.right.left=newbod;
			pom2.right=newbod;
			return newbod;
		}
		public bod First{get{ return first; }}
	}
}
