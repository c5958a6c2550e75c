using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Invoke Html Help Compiler on project files, in from and to specified paths.
	/// </summary>
	public class ChmCompiler
	{
		//Html Help Compiler
		private string compiler = "hhc.exe";
		private string outFile;

		public ChmCompiler(string outFile, string processArgs) //throws Exception
		{
			this.outFile = outFile;
			FindCompiler();
			RunCompilation(processArgs);

		}

		/// <summary>
		/// Locate hhc.exe on the computer system. Use CurrentUser registry.
		/// </summary>
		private void FindCompiler() //throws Exception
		{
			try
			{
				//search in local directory
				if(!File.Exists(compiler))
				{
					//nenasla se, hledat v registry
					string win = "Software";
					string msh = "Microsoft";
					string hhw = "HTML Help Workshop";

					// Any missing key along this path throws, and the catch below reports it as a
					// missing compiler.
					string imloc = (string)Registry.CurrentUser.OpenSubKey(win).OpenSubKey(msh).OpenSubKey(hhw).GetValue("InstallDir");
					//real execution
					compiler = imloc + "\\hhc.exe";
					
					if(!File.Exists(compiler))
						throw new FennoniaException(this, "Microsoft HTML Help Workshop found, but hhc.exe is missing, please reinstall the HTML Help Workshop software.");
				}
			}
			catch (Exception)
			{
				// Every failure in this method is rethrown with this single message.
				throw new FennoniaException(this, "Cannot locate HTML Help Compiler " + compiler + "\nFirst install Microsoft Html Help Workshop.");
			}
		}


		private void RunCompilation(string processArgs) //throws Exception
		{
			Process proc = new Process();
			try
			{
				//test output file can be written
				IsWriteable(Path.ChangeExtension(outFile, ".chm"));

				ProcessStartInfo info = new ProcessStartInfo((string)compiler);
				// Quotes are stripped and the whole argument is wrapped in one pair, so a project
				// path with spaces arrives as a single argument.
				info.Arguments = "\""+(processArgs ?? "").Replace("\"", "")+"\"";
				info.CreateNoWindow = true;
				info.ErrorDialog = false;
				info.RedirectStandardError = false;
				info.RedirectStandardOutput = true;
				info.UseShellExecute = false;
				info.WindowStyle = ProcessWindowStyle.Hidden;
				// hhc.exe runs from the folder of the calling assembly, so relative paths resolve
				// against it.
				info.WorkingDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
				proc.StartInfo = info;
						
				try
				{
					StringBuilder output = new StringBuilder();
					proc.OutputDataReceived += delegate(object sender, DataReceivedEventArgs args)
					{
						if (args.Data != null)
							lock (output) { output.AppendLine(args.Data); }
					};
					proc.Start();
					proc.BeginOutputReadLine();
					//wait max 5 minutes
					if( ! proc.WaitForExit(5*60*1000) )
						throw new FennoniaException(this,"");
					proc.WaitForExit();
					//write standard output from compilation
					lock (output) { Report.Add(output.ToString()); }
				}
				catch (Exception e)
				{
					throw new FennoniaException(this, "Html Help Compiler " + compiler + " cannot be execute - " + e.Message );
				}


				if(proc.ExitCode == 0)
					throw new FennoniaException(this, "Html Help Compiler returns error.");
			}
			finally
			{
				// Close releases the process handle on every path, including thrown exceptions.
				proc.Close();
			}
		}

		private static void IsWriteable(String file) //throws Exception
		{
			try 
			{
				//pokud existuje soubor a neda se zapisovat do nej
				//smazat jej
				if( File.Exists(file) )
				{
					File.Delete(file);
				}
			}
			catch (Exception)
			{
				throw new FennoniaException(typeof(ChmCompiler), "Cannot write into file " + file);
			}
		}
	}
}
