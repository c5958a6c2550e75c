/*
 * Tool window that graphs this process's working set over time and shows its CPU use. On load, a
 * background thread stores the working set in kB into the ring buffer memUsage every rate
 * milliseconds. It also updates the CPU label through Invoke and invalidates the form, and Paint
 * then draws the buffer from oldest to newest sample. The two numeric controls set the sample
 * count, which resizes the buffer, and the sampling interval. sampleLock guards current and
 * memUsage between the sampler and the resize.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Summary description for MemoryView.
	/// </summary>
	public class MemoryView : ToolForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown nmSampleCount;
		private System.Windows.Forms.NumericUpDown nmSampleRate;
		private System.Windows.Forms.Label lbCPU;
		private delegate void stringDelegate(string s);
		/// <summary>
		/// Ring buffer of working-set samples in kB; current is the index of the newest one.
		/// </summary>
		private long[] memUsage = new long[100];
		private int current = 0;
		private object sampleLock = new object();
		/// <summary>
		/// Pause between samples in milliseconds, set from nmSampleRate.
		/// </summary>
		private int rate = 500;
		private PerformanceCounter performanceCounter1;
		private Process currentProcess;
		private Font font;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Konstruktor a Destruktor

		public MemoryView()
		{
			InitializeComponent();
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.nmSampleCount = new System.Windows.Forms.NumericUpDown();
			this.nmSampleRate = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lbCPU = new System.Windows.Forms.Label();
			this.performanceCounter1 = new System.Diagnostics.PerformanceCounter();
			((System.ComponentModel.ISupportInitialize)(this.nmSampleCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nmSampleRate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).BeginInit();
			this.SuspendLayout();
			// 
			// nmSampleCount
			// 
			this.nmSampleCount.Location = new System.Drawing.Point(8, 17);
			this.nmSampleCount.Maximum = new System.Decimal(new int[] {
																		  10000,
																		  0,
																		  0,
																		  0});
			this.nmSampleCount.Name = "nmSampleCount";
			this.nmSampleCount.Size = new System.Drawing.Size(80, 20);
			this.nmSampleCount.TabIndex = 2;
			this.nmSampleCount.Value = new System.Decimal(new int[] {
																		100,
																		0,
																		0,
																		0});
			this.nmSampleCount.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			this.nmSampleCount.Leave += new System.EventHandler(this.numericUpDown1_Leave);
			// 
			// nmSampleRate
			// 
			this.nmSampleRate.Location = new System.Drawing.Point(104, 17);
			this.nmSampleRate.Maximum = new System.Decimal(new int[] {
																		 100000,
																		 0,
																		 0,
																		 0});
			this.nmSampleRate.Name = "nmSampleRate";
			this.nmSampleRate.Size = new System.Drawing.Size(80, 20);
			this.nmSampleRate.TabIndex = 3;
			this.nmSampleRate.Value = new System.Decimal(new int[] {
																	   500,
																	   0,
																	   0,
																	   0});
			this.nmSampleRate.ValueChanged += new System.EventHandler(this.numericUpDown2_ValueChanged);
			this.nmSampleRate.Leave += new System.EventHandler(this.numericUpDown2_Leave);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 1);
			this.label1.Name = "label1";
			this.label1.TabIndex = 4;
			this.label1.Text = "Sample count:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(104, 1);
			this.label2.Name = "label2";
			this.label2.TabIndex = 5;
			this.label2.Text = "Sampling rate:";
			// 
			// lbCPU
			// 
			this.lbCPU.Location = new System.Drawing.Point(200, 0);
			this.lbCPU.Name = "lbCPU";
			this.lbCPU.Size = new System.Drawing.Size(272, 40);
			this.lbCPU.TabIndex = 6;
			this.lbCPU.Text = "CPU utilisation:";
			// 
			// performanceCounter1
			// 
			this.performanceCounter1.CategoryName = "Process";
			this.performanceCounter1.CounterName = "% Processor Time";
			// 
			// MemoryView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 276);
			this.Controls.Add(this.lbCPU);
			this.Controls.Add(this.nmSampleRate);
			this.Controls.Add(this.nmSampleCount);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "MemoryView";
			this.ShowInTaskbar = false;
			this.Text = "MemoryView";
			this.Load += new System.EventHandler(this.MemoryView_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MemoryView_Paint);
			((System.ComponentModel.ISupportInitialize)(this.nmSampleCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nmSampleRate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Metody

		private void button1_Click(object sender, EventArgs e){
			Close();
		}

		/// <summary>
		/// Scales the graph to the largest sample, using 100 when all samples are zero so the
		/// divisions below never divide by zero.
		/// </summary>
		private void drawGraph(System.Drawing.Graphics g, Rectangle r){

			long max = 0;
			for(int i = 0; i < memUsage.Length; i++){
				if(memUsage[i] > max) max = memUsage[i];
			}
			if(max == 0) max = 100;

			//Labels

			string num = "";
			string numhalf = "";
			string numzero = "";
			// Above 10240 kB the labels switch to MB: a max of 20480 gives "20 MB" and "10 MB".
			if(max > 1024*10){
				num = ((long)max/1024).ToString() + " MB";
				numhalf = ((long)max/(1024*2)).ToString() + " MB";
				numzero = "0 MB";
			}else{
				num = max.ToString() + " kB";
				numhalf = ((long)max/2).ToString() + " kB";
				numzero = "0 kB";
			}
			g.FillRectangle(Brushes.Black, r);
			g.DrawString(num, font, Brushes.Green, r.X, r.Y+10);
			g.DrawString(numhalf, font, Brushes.Green, r.X, r.Y+(int)r.Height/2);
			g.DrawString(numzero, font, Brushes.Green, r.X, r.Y+r.Height-20);
			
			// Leaves a 10 pixel margin on each side, plus 40 more pixels on the left for the
			// labels.
			r.Inflate(-10,-10);
			r.X += 40;
			r.Width -= 40;

			//Graph
			float rqWidth = (float)r.Width/memUsage.Length;
			for(int i = 0; i < memUsage.Length-1; i++){
				// Starts one past current, at the oldest sample, so the last segment ends at the
				// newest; with 100 samples and current 42 the segments run from index 43 round to
				// 42.
				int currentMemory = (current + i + 1)%memUsage.Length;
				int nextMemory = (currentMemory+1)%memUsage.Length;
				
				int startX = r.Left + (int)(i*rqWidth);
				int startY = (int)(r.Top + r.Height - memUsage[currentMemory]*r.Height/max);
				int endX = r.Left + (int)((i+1) * rqWidth);
				int endY = (int)(r.Top + r.Height - memUsage[nextMemory] * r.Height/max);

				g.DrawLine(Pens.LightGreen, startX, startY, endX, endY);
			}
			g.DrawLine(Pens.Green, r.X, r.Y, r.X, r.Y + r.Height);
			g.DrawLine(Pens.Green, r.X, r.Y+r.Height, r.X + r.Width, r.Y+r.Height);
			
		}
		#endregion

		#region Udalosti

		private void MemoryView_Load(object sender, EventArgs e){
			font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
			currentProcess = Process.GetCurrentProcess();

			// Set to -1 so that the sampler's first increment writes to index 0.
			current = -1;
			Thread updating = new Thread(new ThreadStart(UpdateMemoryUsage));
			updating.Priority = ThreadPriority.AboveNormal;
			updating.IsBackground = true;
			
			updating.Start();
		}

		private void UpdateMemoryUsage(){

			currentProcess.Refresh();
			TimeSpan oldUserProcTime = currentProcess.TotalProcessorTime;
			performanceCounter1.InstanceName = currentProcess.ProcessName;
        
			while(true){
				lock(sampleLock){
					current++;
					if(current >= memUsage.Length) current = 0;
					int t = System.Environment.TickCount;
					currentProcess.Refresh();
					// The length check covers a sample count of zero.
					if(memUsage.Length > 0) memUsage[current] = currentProcess.WorkingSet64/1024;
				}
		
				TimeSpan cpu = currentProcess.UserProcessorTime - oldUserProcTime;
				// Invoke runs the label update on the UI thread; the catches absorb what Invoke
				// and Invalidate throw once the form is disposed or its handle is gone.
				if(this.Created)
				{
					try
					{
						lbCPU.Invoke(
							new stringDelegate(delegate(string text){ lbCPU.Text = text; }),
							"CPU utilization: " + performanceCounter1.NextValue().ToString() +"%");
						this.Invalidate();
					}
					catch(ObjectDisposedException){}
					catch(InvalidOperationException){}
				}

				Thread.Sleep(rate);
			}

		}

		private void MemoryView_Paint(object sender, System.Windows.Forms.PaintEventArgs e){
			Rectangle rect = ClientRectangle;
			// A Y of 40 puts the graph below the numeric controls and their labels.
			rect.Inflate(-4,-14);
			rect.Y = 40;
			rect.Height -= 10;
			drawGraph(e.Graphics, rect);
		}

		private void button2_Click(object sender, EventArgs e){
			GC.Collect();
		}

		private void numericUpDown2_ValueChanged(object sender, EventArgs e){
			rate = (int)nmSampleRate.Value;
		}

		/// <summary>
		/// Copies the ring buffer into a new array in time order and resets current. Shrinking from
		/// 100 to 10 with current 42 copies indices 32 through 41 and sets current to 9. Growing to
		/// 150 copies indices 43..99 and then 0..42 into slots 0..99, leaves the rest zero and sets
		/// current to 99, so the next sample lands at 100.
		/// </summary>
		private void updateSampleCount(){
			lock(sampleLock){
			int idx = current;
			long[] newMem = new long[(int)nmSampleCount.Value];

			if(newMem.Length < memUsage.Length)
			{
				for(int i = 0; i < newMem.Length; i++){
					newMem[i] = memUsage[(idx - newMem.Length + i + memUsage.Length) % memUsage.Length] ;
				}
				idx = newMem.Length-1;
			}
			else{
				for(int i = 0; i < memUsage.Length; i++){
					newMem[i] = memUsage[(idx + 1 + i) % memUsage.Length];
				}
				idx = memUsage.Length-1;
			}

			memUsage = newMem;
			current = idx;
			}
		}

		private void numericUpDown1_ValueChanged(object sender, EventArgs e)
		{

			// ValueChanged and Leave both compare against the buffer length, so the buffer is
			// rebuilt only when the count really differs.
			if((int)nmSampleCount.Value != memUsage.Length)
			{
				updateSampleCount();
			}
		}
		private void numericUpDown1_Leave(object sender, EventArgs e)
		{
			if((int)nmSampleCount.Value != memUsage.Length)
			{
				updateSampleCount();
			}
		}

		private void numericUpDown2_Leave(object sender, EventArgs e)
		{
			rate = (int)nmSampleRate.Value;
		}
		#endregion
	}
}
