/*
 * xUnit tests for the module-map runtime. Each test builds a map as an XML string from the Libs
 * list and the MapRunner helpers, then loads or runs it and checks the printed output, the map's
 * state or the exception thrown. Several tests hook modules' StateChanged events to cancel a run,
 * hold a thread or check a lock at a chosen point. Others write temporary XML files to test
 * loading, type replacement, groups and experiment logs. The last test runs a FormsHost on one
 * thread and a form on another.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Library list that every map in these tests carries ahead of its modules.
		/// </summary>
		private const string Libs = "<libraries><lib>FennoniaCore.dll</lib><lib>Numerics.dll</lib><lib>Strings.dll</lib><lib>Elementals.dll</lib></libraries>";

		[Fact]
		public void DelayModuleRunsFeedbackLoopStepByStep()
		{
			// Three runs of a feedback loop: src gives delay its Initial value, re replaces the
			// end of the string ($) with x, and re's result goes both back into delay's Input and
			// to print. Trace: run 1 prints "ax", run 2 "axx", run 3 "axxx".
			string output = MapRunner.Run("<modulemap runs='3'>" + Libs + "<modules>" + Str("src", "a") +
				"<mod name='delay' type='Jaldefen.Fennonia.Core.DelayModule'/>" +
				"<mod name='re' type='RegExReplacer'><config><Properties><MatchPattern type='System.String'>$</MatchPattern><ReplacePattern type='System.String'>x</ReplacePattern></Properties></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections>" +
				"<conn modfrom='src' modto='delay' portto='Initial'/><conn modfrom='delay' modto='re'/>" +
				"<conn modfrom='re' modto='delay' portto='Input'/><conn modfrom='re' modto='print'/></connections></modulemap>");
			// Line endings are normalized, \n to \r\n and then \r\r to \r, so the check finds "ax"
			// as a whole line on either platform rather than as the start of "axx".
			Assert.Contains("ax\r\n", output.Replace("\n", "\r\n").Replace("\r\r", "\r"));
			Assert.Contains("axx", output);
			Assert.Contains("axxx", output);
		}

		[Fact]
		public void CancelFromAStateChangeEndsTheRunQuietlyOutsideTheLock()
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Str("s", "x") +
				"<mod name='re' type='RegExReplacer'/><mod name='print' type='ConsolePrinter'/></modules>" +
				"<connections><conn modfrom='s' modto='re'/><conn modfrom='re' modto='print'/></connections></modulemap>");
			Runtime runtime = new Runtime();
			runtime.Map = map;
			// The monitor the handlers test is the runtime's runningModules object, fetched
			// through the Field helper.
			object runningModules = Field(runtime, "runningModules");
			bool locked = false;
			foreach (Module m in map.Modules)
				m.StateChanged += delegate(object source, ModuleState state)
				{
					// the editor's tiles wait here for the window thread, which Stop holds in CancelExecute
					locked |= System.Threading.Monitor.IsEntered(runningModules);
					if (source == map.GetModule("re") && state == ModuleState.Running)
						runtime.CancelExecute(false);
				};
			// Cancelling during the first of three runs must end Execute without an exception, or
			// the test fails here.
			runtime.Execute(3);
			// No StateChanged handler may run while the thread holds runningModules.
			Assert.False(locked);
		}

		[Fact]
		public void ParallelUpdateWaitsForASharedSourceRunningOnAnotherThread()
		{
			// s feeds both inputs of sum through a and b; the branch on the run thread comes to s while the other thread runs it.
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Scalar("s", -2) +
				"<mod name='a' type='ScalarAbsoluteValue'/><mod name='b' type='ScalarAbsoluteValue'/><mod name='sum' type='ScalarBinaryOp'/><mod name='print' type='ConsolePrinter'/></modules><connections>" +
				Conn("s", "Scalar", "a", "Arg") + Conn("s", "Scalar", "b", "Arg") + Conn("a", "Result", "sum", "Arg1") + Conn("b", "Result", "sum", "Arg2") +
				"<conn modfrom='sum' modto='print'/></connections></modulemap>");
			Thread runThread = Thread.CurrentThread;
			// Set when s starts running, so a branch on the run thread can wait until s is busy on
			// another thread.
			ManualResetEvent sRunning = new ManualResetEvent(false);
			map.GetModule("s").StateChanged += delegate(object source, ModuleState state)
			{
				// The sleep keeps s in Running long enough for the run thread to reach it while it
				// is still running.
				if (state == ModuleState.Running) { sRunning.Set(); Thread.Sleep(300); }
			};
			foreach (string branch in new[] { "a", "b" })
				map.GetModule(branch).StateChanged += delegate(object source, ModuleState state)
				{
					// Only the run thread waits, up to 5 seconds, so the other branch takes s
					// first.
					if (state == ModuleState.Updating && Thread.CurrentThread == runThread) sRunning.WaitOne(5000);
				};
			Runtime runtime = new Runtime();
			runtime.Map = map;
			runtime.PerformParallelUpdates = true;
			runtime.Execute(1);
			// s is -2, so a and b each give 2 and sum gives 4; the value is only 4 if sum got both
			// inputs.
			Assert.Equal(4, Output<Jaldefen.Fennonia.Numerics.Scalar>(map, "sum", "Result").Value);
		}

		[Fact]
		public void ConnectChecksPortTypes()
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Str("s", "x") +
				"<mod name='i' type='IntegerSource'/><mod name='sum' type='Summation'/></modules></modulemap>");
			Module sum = map.GetModule("sum");
			// A String output cannot feed Summation's Scalar input.
			Assert.Throws<FennoniaConnectException>(() => map.AddConnection(map.GetModule("s").GetOutPort("String"), sum.GetInPort("a")));
			// Integer converts to Scalar implicitly, as GetInput does.
			map.AddConnection(map.GetModule("i").GetOutPort("Integer"), sum.GetInPort("a"));
			Assert.Same(map.GetModule("i"), sum.GetInPort("a").Link.Owner);
			// A second connection into the already linked input a is refused.
			Assert.Throws<FennoniaConnectException>(() => map.AddConnection(map.GetModule("i").GetOutPort("Integer"), sum.GetInPort("a")));
		}

		[Fact]
		public void LevelMarkingRefusesUnconnectedAndDeadEndModules()
		{
			// re's input is not connected, so the map is refused before it runs.
			FennoniaException e = Assert.Throws<FennoniaException>(() => MapRunner.Run("<modulemap>" + Libs +
				"<modules><mod name='re' type='RegExReplacer'/><mod name='print' type='ConsolePrinter'/></modules>" +
				"<connections><conn modfrom='re' modto='print'/></connections></modulemap>"));
			Assert.Contains("InString in module re is not connected", e.Message);
			// Here re has no connection at all, since s goes straight to print.
			e = Assert.Throws<FennoniaException>(() => MapRunner.Run("<modulemap>" + Libs + "<modules>" + Str("s", "x") +
				"<mod name='re' type='RegExReplacer'/><mod name='print' type='ConsolePrinter'/></modules>" +
				"<connections><conn modfrom='s' modto='print'/></connections></modulemap>"));
			Assert.Contains("has no connection", e.Message);
		}

		[Fact]
		public void ProgramLinesReconfigureModulesAndClearWithTheMap()
		{
			// The first ProgramLine is empty; the second sets s's Value to "second", so "first"
			// must be printed before "second".
			string xml = "<modulemap>" + Libs + "<modules>" + Str("s", "first") + "<mod name='print' type='ConsolePrinter'/></modules>" +
				"<connections><conn modfrom='s' modto='print'/></connections><Program><ProgramLine/>" +
				"<ProgramLine><ProgramElement><ModuleName>s</ModuleName><ModuleConfig><Properties><Value type='System.String'>second</Value></Properties></ModuleConfig></ProgramElement></ProgramLine>" +
				"</Program></modulemap>";
			ModuleMap map = MapRunner.Load(xml);
			Assert.Equal(2, map.Program.Count);
			string output = MapRunner.Run(map);
			Assert.True(output.IndexOf("first") < output.IndexOf("second"));
			map.Clear();
			// Clear also empties the Program lines.
			Assert.Empty(map.Program);
		}

		[Fact]
		public void ModuleConfigRoundTrip()
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" +
				"<mod name='re' type='RegExReplacer'><config><Properties><MatchPattern type='System.String'>a b</MatchPattern></Properties></config></mod>" +
				"<mod name='copy' type='RegExReplacer'/></modules></modulemap>");
			// A detached config element carries re's settings into copy; the pattern holds a space
			// to check that the text survives as written.
			XmlElement config = new XmlDocument().CreateElement("config");
			map.GetModule("re").WriteConfig(config);
			map.GetModule("copy").ReadConfig(config);
			Assert.Equal("a b", map.GetModule("copy").GetType().GetProperty("MatchPattern").GetValue(map.GetModule("copy"), null));
		}

		[Fact]
		public void UnknownModuleTypeIsReplacedOrSkippedByTheHandlers()
		{
			string file = TempFile(".xml");
			// The file names two module types that no listed library has; only the handlers decide
			// what becomes of them.
			System.IO.File.WriteAllText(file, "<modulemap>" + Libs + "<modules><mod name='a' type='NoSuchSource'/><mod name='b' type='NoSuchPrinter'/></modules></modulemap>");
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "</modulemap>");
			// NoSuchSource maps to StringSource; null for every other type leaves it unresolved.
			map.FindModuleEvent += delegate(string typeName) { return typeName == "NoSuchSource" ? "Jaldefen.Fennonia.Strings.StringSource" : null; };
			// Returning true lets loading go on, and b is then absent from the map.
			map.ModuleNotFoundEvent += delegate(string moduleName, string typeName) { return true; };
			map.LoadFromXML(file);
			Assert.Equal("StringSource", map.GetModule("a").GetType().Name);
			Assert.False(map.ContainsModule("b"));
		}

		[Fact]
		public void MapLoadedAfterAnotherRunsItsOwnNumberOfRuns()
		{
			string body = Libs + "<modules>" + Str("s", "x") + "<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='s' modto='print'/></connections></modulemap>";
			// The first map asks for two runs; the file loaded next sets no runs, and a single "x"
			// in the output shows that the count of 2 is not kept.
			ModuleMap map = MapRunner.Load("<modulemap runs='2'>" + body);
			string file = TempFile(".xml");
			System.IO.File.WriteAllText(file, "<modulemap>" + body);
			map.LoadFromXML(file);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(MapRunner.Run(map), "FennoniaString: x"));
		}

		[Fact]
		public void CoupledDelayLoopsRun()
		{
			// d1 takes s1 = d1 + d2, d2 takes s2 = d2 + s1; s2 is reached first through d2's Input.
			string output = MapRunner.Run("<modulemap runs='3'>" + Libs + "<modules>" + Scalar("i1", 1) + Scalar("i2", 10) +
				"<mod name='d1' type='Jaldefen.Fennonia.Core.DelayModule'/><mod name='d2' type='Jaldefen.Fennonia.Core.DelayModule'/>" +
				"<mod name='s1' type='Summation'/><mod name='s2' type='Summation'/><mod name='print' type='ConsolePrinter'/></modules><connections>" +
				Conn("i1", "Scalar", "d1", "Initial") + Conn("i2", "Scalar", "d2", "Initial") + Conn("d1", "Output", "s1", "a") + Conn("d2", "Output", "s1", "b") +
				Conn("d2", "Output", "s2", "a") + Conn("s1", "c", "s2", "b") + Conn("s1", "c", "d1", "Input") + Conn("s2", "c", "d2", "Input") +
				Conn("s1", "c", "print", "input") + "</connections></modulemap>");
			// Trace: d1 starts at 1 and d2 at 10. Run 1: s1 = 11, s2 = 10 + 11 = 21. Run 2: s1 =
			// 11 + 21 = 32, s2 = 21 + 32 = 53. Run 3: s1 = 32 + 53 = 85.
			Assert.Matches("(?s)Scalar: 11\\b.*Scalar: 32\\b.*Scalar: 85\\b", output);
		}

		[Fact]
		public void RunWithoutAutoExperimentIncrementLogsIntoAnEmptyLog()
		{
			// The temporary path is used as a directory holding one file, a.txt.
			string dir = TempFile("");
			System.IO.Directory.CreateDirectory(dir);
			System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "a.txt"), "");
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Int("n", 0) +
				"<mod name='dir' type='DirectoryLister'><config><Properties><DirName type='System.String'>" + dir + "</DirName></Properties></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='n' modto='dir'/><conn modfrom='dir' portfrom='FileName' modto='print'/></connections></modulemap>");
			// experimentLog is global, so entries from other tests are cleared first.
			Globals.experimentLog.Clear();
			Runtime runtime = new Runtime();
			runtime.Map = map;
			runtime.AutoExperimentIncrement = false;
			runtime.Execute(2);
			// With the increment off, two runs must give exactly one experiment, and its dir
			// item's File Name is a.txt.
			Assert.Equal("a.txt", Assert.Single(Globals.experimentLog.Experiments).Items["dir"]["File Name"].Item);
		}

		[Fact]
		public void EmptyExperimentLogIsImportedFromItsExport()
		{
			// as RunMap writes the log of a map that failed to load
			string file = TempFile(".xml");
			new ExperimentLog().ExportXML(file);
			ExperimentLog restored = new ExperimentLog();
			// The experiment added here must not survive the import of an empty log, so importing
			// replaces the log's experiments.
			restored.NewExperiment();
			restored.ImportXML(file);
			Assert.Empty(restored.Experiments);
		}

		[Fact]
		public void ModuleAddedUnderAUsedNameIsRemovedByTheNameItGets()
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Str("s", "x") + "</modules></modulemap>");
			Module copy = map.GetModule("s", typeof(Jaldefen.Fennonia.Strings.StringSource));
			// s is already taken; the check below looks the module up by copy.Name, the name it
			// holds after being added.
			map.AddModule("s", copy);
			Assert.Same(copy, map.GetModule(copy.Name));
			map.RemoveModule(copy);
			// Removing copy must leave only the original s.
			Assert.Equal(1, map.Modules.Count);
		}

		[Fact]
		public void GroupIsAddedToAMapAfterItWasSaved()
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Str("s", "x") + Int("i", 1) + "<mod name='print' type='ConsolePrinter'/></modules></modulemap>");
			// The map is saved before the group is added.
			map.SaveIntoXML(TempFile(".xml"));
			string group = TempFile(".xml");
			// The group reuses the names s and print that the map already holds, and still has to
			// bring in both modules.
			System.IO.File.WriteAllText(group, "<modulegroup groupname='g'><libraries><lib>Strings.dll</lib><lib>Elementals.dll</lib></libraries><modules>" + Str("s", "y") + "<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='s' modto='print'/></connections></modulegroup>");
			Assert.Equal(2, ModuleGroup.LoadFromXML(group, map).Modules.Count);
		}

		[Fact]
		public void FormsHostClosesWhenTheFormOfAnotherThreadCloses()
		{
			// As in RunMap: the host runs on a thread of its own, a renderer's window on another, handling its messages until closed.
			FormsHost host = null;
			// The host needs an STA thread for its message loop; host is set on that thread, so
			// the loop below polls until it is set.
			Thread hostThread = new Thread(delegate() { host = new FormsHost(); host.CloseWithLastForm = true; Application.Run(host); });
			hostThread.SetApartmentState(ApartmentState.STA);
			hostThread.Start();
			// RunMap waits for the host before the modules make their windows.
			while (host == null) Thread.Sleep(10);
			// The form pumps its own messages for about half a second before it closes.
			Thread window = new Thread(delegate() { Form form = new Form(); form.Show(); for (int i = 0; i < 50; i++) { Thread.Sleep(10); Application.DoEvents(); } form.Close(); });
			window.Start();
			Assert.True(window.Join(10000));
			// The host's Application.Run must return after the other thread's form closes, because
			// CloseWithLastForm is set.
			Assert.True(hostThread.Join(5000));
		}
	}
}
