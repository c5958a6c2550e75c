using System;
using Jaldefen.Fennonia.Core;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace Jaldefen.Fennonia.RunMap
{
	/// <summary>
	/// Main program of RunMap (executing maps from command line)
	/// </summary>
	class RunMapMain
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// zobrazit chybove hlaseni, pokud neni zadan parametr
			if (args.Length < 1)
			{
				Console.WriteLine("Modular Visualization Environment - RunMap");
				Console.WriteLine("RunMap is used to execute maps from command line.");
				Console.WriteLine("");
				Console.WriteLine("Invalid number of arguments.");
				Console.WriteLine("Usage example: \"RunMap.exe mymap.xml [myothermap.xml ...]\"");
				Console.WriteLine("");
				Console.WriteLine("");
				Console.WriteLine("(c) 2004 - 2010 Example Institute");
			}
			else
			{
				// start Windows Forms Application (needed for editLine module)
				ManualResetEvent hostReady = new ManualResetEvent(false);
				Thread wfThread = new Thread(delegate()
				{
					// The host is created on this STA thread because it must be created on the
					// thread that pumps its messages.
					Globals.FormsHost = new FormsHost();
					Globals.FormsHost.CloseWithLastForm = true;
					Globals.FormsHost.HandleCreated += delegate { hostReady.Set(); };
					if(Globals.FormsHost.IsHandleCreated) hostReady.Set();
					Application.Run(Globals.FormsHost);
				});
				wfThread.SetApartmentState(ApartmentState.STA);
				wfThread.Start();
				while (Globals.FormsHost == null && wfThread.IsAlive)
					Thread.Sleep(10);

				Runtime runtime = new Runtime();
				RMConfig conf=new RMConfig();

				runtime.DisplayModuleRunningTime = conf.GetAppSettingsBoolValue("ShowRunningTime", false);

				ModuleMap mmap = new ModuleMap();
				try
				{
					foreach(string mapFile in args)
					{
						Console.WriteLine("-------------------------------------------------------------------------------");
						Console.WriteLine("Starting map: " + mapFile);
						mmap.LoadFromXML(mapFile);

						// The same map object is reloaded for every file, so each file replaces
						// the previous map's state.
						runtime.Map = mmap;
						if (mmap.Program.Count > 0)
						{
							// spustit podle pokynu v mape - program
							for(int programLine=0; programLine < mmap.Program.Count; programLine++)
							{
								Console.WriteLine("-------------------------------------------------------------------------------");
								Console.WriteLine("Program line: " + (programLine+1) + " / " + mmap.Program.Count);
								// Each program line reconfigures the map before it runs NRuns
								// times.
								mmap.gotoLine(programLine);
								runtime.Execute(mmap.NRuns);
							}
						}
						else
						{
							// provest mapu
							runtime.Execute(mmap.NRuns);
						}
						Console.WriteLine("-------------------------------------------------------------------------------");
					}
				}
				catch(Exception ex)
				{
					Console.Error.WriteLine(ex);
					Debug.WriteLine(ex);
				}
				finally
				{
					// The timestamp name gives one log file per run, down to the second.
					Globals.experimentLog.ExportXML(DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.xml");
					conf.SetAppSettingsEntry("ShowRunningTime", runtime.DisplayModuleRunningTime);

					// When no module opened a form, the host is closed so its thread ends and
					// the final Join returns; otherwise Join waits for the user to close the
					// forms.
					hostReady.WaitOne();
					try
					{
						Globals.FormsHost.Invoke(new MethodInvoker(delegate
						{
							if(Globals.FormsHost.ActiveFormsCount==0) Globals.FormsHost.Close();
						}));
					}
					catch(InvalidOperationException)
					{
						// the host has already closed together with its last form
					}

					Console.WriteLine("Waiting for forms...");
					// Waits until the forms thread exits, so the process stays alive while forms
					// are open, and meanwhile handles the messages of windows that modules made on
					// this thread (under Mono, Join does not pump them).
					while (!wfThread.Join(10))
						Application.DoEvents();
				}
			}
		}
	}
}
