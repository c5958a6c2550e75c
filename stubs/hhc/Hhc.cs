// Stand-in for hhc.exe, the compiler of Microsoft HTML Help Workshop, which MMDocCore's ChmCompiler
// runs on the project.hhp it wrote. hhc.exe is a Windows program; this hands the same .hhp on to
// chmcmd (Debian package fp-utils), which compiles HTML Help projects to .chm. Like hhc.exe it
// prints the compiler's log and returns 1 when the .chm was made and 0 when it failed.
using System;
using System.Diagnostics;
using System.IO;

namespace Hhc
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: hhc <filename.hhp>");
				return 0;
			}
			string project = Path.GetFullPath(args[0]);
			ProcessStartInfo info = new ProcessStartInfo("chmcmd", "\"" + Path.GetFileName(project) + "\"");
			// hhc.exe reads the paths in a project relative to its folder; chmcmd reads them relative
			// to its working folder.
			info.WorkingDirectory = Path.GetDirectoryName(project);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			try
			{
				using (Process chmcmd = Process.Start(info))
				{
					string log = chmcmd.StandardOutput.ReadToEnd() + chmcmd.StandardError.ReadToEnd();
					chmcmd.WaitForExit();
					Console.Write(log);
					return chmcmd.ExitCode == 0 ? 1 : 0;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("HHC: cannot run chmcmd (Debian package fp-utils): " + e.Message);
				return 0;
			}
		}
	}
}
