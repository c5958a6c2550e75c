/*
 * Times code by integer id: Start stores TickCount per id (the constructor starts id 1), and
 * WriteTime reports elapsed seconds through Report, then removes that id.
 */
using System;
using System.Collections;


namespace Jaldefen.Fennonia.MMDocCore
{
	public class Speed
	{
		Hashtable startTime = new Hashtable();
		public Speed()
		{
			Start(1);
		}

		public void Start(int timer) 
		{ 
			if( startTime.ContainsKey(timer) )
				startTime[timer] = System.Environment.TickCount;
			else
				startTime.Add(timer,System.Environment.TickCount); 
		}
		public void WriteTime (int timer) 
		{ 
			if( startTime.ContainsKey(timer) )
			{
				int st = (int)startTime[timer];
				// Integer division first: 12345 ms gives 1234, then 12.34 s.
				Report.Add("Time: " + System.Math.Floor( System.Convert.ToDouble( (System.Environment.TickCount - st) / 10)) / 100 + " s");
				startTime.Remove(timer);
			}
			else
			{
				Report.Add("Timer number " + timer + " was'nt found.");
			}
		}

	}
}
