/*
 * Tests drive the map editor's forms directly on the test thread. WithEditor builds each editor
 * under MapRunner's console lock, undoes the console and trace redirection the editor's
 * constructor sets up, and disposes the editor with its tool windows afterwards. Open loads XML
 * text from a fresh temporary file into an unshown map window. Shown also shows the editor and
 * hands the map to its non-public ShowMap. Window events are delivered by calling the controls'
 * non-public On... methods through MapRunner.Raise, and private controls are reached through
 * Field. The settings test takes the same lock and puts the editor's config file back when it
 * ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Elementals;
using Jaldefen.Fennonia.MapEditor;
using Jaldefen.Fennonia.Strings;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;
using Editor = Jaldefen.Fennonia.MapEditor.MapEditor;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// The map editor's jobs as its main form drives them: maps (GMap) in an editor window.
	/// The editor sends the console to its Output window, so each test holds the console that MapRunner uses.
	/// </summary>
	public class MapEditorTests
	{
		/// <summary>
		/// A chain src → re → print that runs three times. The replacer turns "Hello world" into
		/// "Hello map", so a full run prints that text three times. The snap test relies on src
		/// sitting at (40, 60).
		/// </summary>
		private const string HelloMap = @"<modulemap runs='3'>
  <libraries><lib>Strings.dll</lib><lib>Elementals.dll</lib></libraries>
  <modules>
    <mod name='src' type='Jaldefen.Fennonia.Strings.StringSource' x='40' y='60'><config><Properties><Value type='System.String'>Hello world</Value></Properties></config></mod>
    <mod name='re' type='RegExReplacer' x='240' y='60'><config><Properties><MatchPattern type='System.String'>world</MatchPattern><ReplacePattern type='System.String'>map</ReplacePattern></Properties></config></mod>
    <mod name='print' type='ConsolePrinter' x='440' y='60'/>
  </modules>
  <connections>
    <conn modfrom='src' modto='re'/><conn modfrom='re' modto='print'/>
  </connections>
</modulemap>";

		/// <summary>
		/// MapRunner's private lock, read by reflection, so editor tests and MapRunner.Run never
		/// swap Console.Out at the same time.
		/// </summary>
		private static readonly object consoleLock = typeof(MapRunner).GetField("consoleLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		/// <summary>
		/// Runs the test with an editor whose console redirection is undone, the console going to output.
		/// </summary>
		private static void WithEditor(Action<Editor> test, StringWriter output = null)
		{
			lock (consoleLock)
			{
				// Read before the editor exists, because its constructor sends both streams to its
				// Output window; both are put back below.
				TextWriter oldOut = Console.Out, oldError = Console.Error;
				// Listeners that the constructor appends after this count are removed at once, so
				// none outlives this editor.
				int listeners = System.Diagnostics.Trace.Listeners.Count;
				Editor editor = new Editor(new string[0]);
				while (System.Diagnostics.Trace.Listeners.Count > listeners)
					System.Diagnostics.Trace.Listeners.RemoveAt(listeners);
				// With no writer given, the test's output goes to the console that was current
				// before the editor.
				Console.SetOut(output ?? oldOut);
				Console.SetError(oldError);
				try
				{
					test(editor);
				}
				finally
				{
					Console.SetOut(oldOut);
					// the tool windows, whose consoles once shown dispose through this thread (as the editor's OnClosed does)
					foreach (Form owned in editor.OwnedForms)
						owned.Dispose();
					// Runs after the owned forms are gone, so no tool window is left holding a
					// disposed owner.
					editor.Dispose();
				}
			}
		}

		/// <summary>
		/// Each call writes its own temporary file, so two maps opened in one test never share a
		/// file. The map gets the editor as MDI parent but is not shown.
		/// </summary>
		private static GMap Open(Editor editor, string xml)
		{
			string file = TempFile(".xml");
			File.WriteAllText(file, xml);
			GMap gMap = new GMap(editor, file);
			gMap.MdiParent = editor;
			return gMap;
		}

		/// <summary>
		/// The map opened in the shown editor, shown as the editor shows the maps it opens.
		/// </summary>
		private static GMap Shown(Editor editor, string xml)
		{
			GMap gMap = Open(editor, xml);
			editor.Show();
			// Calls the editor's non-public ShowMap, the same path the editor takes for maps it
			// opens itself.
			Raise(editor, "ShowMap", gMap);
			return gMap;
		}

		[Fact]
		public void MapLoadsAndSavesBack()
		{
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				Assert.Equal(3, gMap.ModuleMap.Modules.Count);
				Assert.Equal(2, gMap.GConnections.Count);
				// A freshly loaded map counts as unchanged.
				Assert.False(gMap.Modified);

				// The new position only reaches the reloaded map if SaveToFile writes it out.
				gMap.ModuleMap.GetModule("print").Position = new System.Drawing.Point(500, 80);
				string saved = TempFile(".xml");
				gMap.SaveToFile(saved);
				// Saving under a new path makes that path the map's file name.
				Assert.Equal(saved, gMap.FileName);
				Assert.True(gMap.MapSave);

				GMap again = Open(editor, File.ReadAllText(saved));
				Assert.Equal(new System.Drawing.Point(500, 80), again.ModuleMap.GetModule("print").Position);
				// Connections in the XML name no ports, yet they bind re's OutString to print's
				// input.
				Assert.Same(again.ModuleMap.GetModule("re").GetOutPort("OutString"),
					again.ModuleMap.GetModule("print").GetInPort("input").Link);
			});
		}

		[Fact]
		public void ModulesAreAddedAndConnected()
		{
			WithEditor(editor =>
			{
				GMap gMap = new GMap(editor);
				gMap.MdiParent = editor;
				// Adding a module to a new, empty map marks it modified.
				GModule src = gMap.AddModule("src", typeof(StringSource));
				GModule print = gMap.AddModule("print", typeof(ConsolePrinter));
				Assert.True(gMap.Modified);

				// FindPort maps a core port to the port control on its tile; the out- and in-ports
				// need the matching casts.
				GOutPort outPort = (GOutPort)src.FindPort(src.Module.GetOutPort("String"));
				GInPort inPort = (GInPort)print.FindPort(print.Module.GetInPort("input"));
				// Connecting the tiles also sets the core in-port's Link, which is what runs use.
				gMap.AddConnection(outPort, inPort);
				Assert.Same(src.Module.GetOutPort("String"), print.Module.GetInPort("input").Link);
				Assert.Single(gMap.GConnections);
			});
		}

		[Fact]
		public void IncompatiblePortsAreNotConnected()
		{
			WithEditor(editor =>
			{
				GMap gMap = new GMap(editor);
				GModule number = gMap.AddModule("number", typeof(Jaldefen.Fennonia.Numerics.ScalarSource));
				GModule re = gMap.AddModule("re", typeof(RegExReplacer));

				GOutPort outPort = (GOutPort)number.FindPort(number.Module.GetOutPort("Scalar"));
				GInPort inPort = (GInPort)re.FindPort(re.Module.GetInPort("InString"));
				// A Scalar out-port cannot feed a string in-port. The refusal throws a
				// FennoniaException and leaves both the core link and the tile connections empty.
				Assert.ThrowsAny<FennoniaException>(() => gMap.AddConnection(outPort, inPort));
				Assert.Null(re.Module.GetInPort("InString").Link);
				Assert.Empty(gMap.GConnections);
			});
		}

		[Fact]
		public void MapRunsThroughStart()
		{
			StringWriter output = new StringWriter();
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				// Start returns while the run goes on off this thread, so the state is polled for
				// up to 200 × 50 ms, 10 s.
				gMap.Start(false, false);
				for (int i = 0; i < 200 && gMap.State != MapState.Idle; i++)
					Thread.Sleep(50);
				Assert.Equal(MapState.Idle, gMap.State);
				// After the map's three runs, Step stands at 3.
				Assert.Equal(3, gMap.Step);
			}, output);
			// Splitting on "Hello map" gives one more piece than there are matches: three lines
			// give four pieces.
			Assert.Equal(3, output.ToString().Split(new string[] { "Hello map" }, StringSplitOptions.None).Length - 1);
		}

		[Fact]
		public void ShortcutKeyRunsItsMenuItem()
		{
			WithEditor(editor =>
			{
				GMap gMap = Shown(editor, HelloMap);
				// 0x100 is the Windows key-down message. PreProcessMessage gives the editor the
				// chance to treat F5 as its menu shortcut before the map sees it.
				Message key = Message.Create(gMap.Handle, 0x100, (IntPtr)Keys.F5, IntPtr.Zero);
				editor.PreProcessMessage(ref key);
				// the run's state changes wait for this thread
				for (int i = 0; i < 200 && gMap.State != MapState.Idle; i++)
				{
					// Pumping messages lets the state changes that were posted to this thread go
					// through.
					Application.DoEvents();
					Thread.Sleep(50);
				}
				Assert.Equal(3, gMap.Step);
			}, new StringWriter());
		}

		[Fact]
		public void StopEndsTheRunWithoutWaitingItsTimeout()
		{
			WithEditor(editor =>
			{
				// shown, so the tiles' state changes and progress go through Invoke to this thread
				GMap gMap = Shown(editor, HelloMap.Replace("runs='3'", "runs='1000000'"));
				// With a million runs the map is still busy when Stop is called half a second
				// later.
				gMap.Start(false, false);
				Thread.Sleep(500);
				System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
				gMap.Stop(5000);
				// Stop must end the run well before its own 5000 ms timeout.
				Assert.True(watch.ElapsedMilliseconds < 5000, "Stop waited its timeout");
				Assert.Equal(MapState.Idle, gMap.State);
			}, new StringWriter());
		}

		[Fact]
		public void ClosingAChangedMapWithoutSavingStopsItsRun()
		{
			WithEditor(editor =>
			{
				GMap gMap = Shown(editor, HelloMap.Replace("runs='3'", "runs='1000000'"));
				// Marked as changed, so closing asks whether to save.
				gMap.SetMapModified();
				gMap.Start(false, false);
				// answers No to the save prompt
				System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
				answer.Tick += delegate
				{
					// Looks through every open form for a button reading "No" once the mnemonic
					// '&' is removed. Until the prompt shows, the tick returns and the timer keeps
					// polling every 200 ms.
					Button no = Application.OpenForms.Cast<Form>().SelectMany(form => form.Controls.OfType<Button>()).FirstOrDefault(button => button.Text.Replace("&", "") == "No");
					if (no == null) return;
					answer.Stop();
					no.PerformClick();
				};
				answer.Start();
				// Close waits in the modal prompt, whose message loop is what lets the timer tick.
				gMap.Close();
				// stopped before the window goes, not left to fail on the closed window's tiles
				Assert.Equal(MapState.Idle, gMap.State);
			}, new StringWriter());
		}

		private static GModule Tile(GMap gMap, string name)
		{
			// The tile that shows the named core module.
			return gMap.FindModule(gMap.ModuleMap.GetModule(name));
		}

		[Fact]
		public void CopiedModulesArePastedWithTheirLink()
		{
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				GModule src = Tile(gMap, "src"), re = Tile(gMap, "re");
				gMap.SelectedGroup.SelectModule(src);
				gMap.SelectedGroup.SelectModule(re);
				// The connection between src and re is selected as well, so the copy carries the
				// link.
				gMap.SelectedGroup.SelectConnection(((GInPort)re.FindPort(re.Module.GetInPort("InString"))).Link);
				MapCopy copy = gMap.SelectedGroup.Copy();

				// Pasting adds copies: 3 + 2 = 5 modules and 2 + 1 = 3 connections. The pasted
				// pair becomes the selection, under names other than the originals.
				gMap.SelectedGroup.Paste(copy);
				Assert.Equal(5, gMap.ModuleMap.Modules.Count);
				Assert.Equal(2, gMap.SelectedGroup.GetModules.Count);
				Core.Module pastedSrc = null, pastedRe = null;
				foreach (GModule gm in gMap.SelectedGroup.GetModules)
					if (gm.Module is StringSource) pastedSrc = gm.Module; else pastedRe = gm.Module;
				Assert.NotEqual("src", pastedSrc.Name);
				Assert.Same(pastedSrc.GetOutPort("String"), pastedRe.GetInPort("InString").Link);
				Assert.Equal(3, gMap.GConnections.Count);
			});
		}

		[Fact]
		public void SelectAllAfterASelectionMovesEachModuleOnce()
		{
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				GModule src = Tile(gMap, "src");
				Point start = src.Location;
				gMap.SelectedGroup.SelectModule(src);
				// src is already selected before SelectAll. Moving by 10 must shift it by 10, not
				// 20, so the selection holds no module twice.
				gMap.SelectedGroup.SelectAll();
				gMap.SelectedGroup.Move(new Size(10, 0));
				Assert.Equal(start + new Size(10, 0), src.Location);
			});
		}

		[Fact]
		public void CutModulesLeaveTheMapAndPasteIntoAnother()
		{
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				gMap.SelectedGroup.SelectAll();
				// Cut empties the map of modules and connections and returns a copy. Pasted into
				// another map, that copy keeps the original names and the re → print link.
				MapCopy copy = gMap.SelectedGroup.Cut();
				Assert.Empty(gMap.ModuleMap.Modules);
				Assert.Empty(gMap.GConnections);

				GMap other = new GMap(editor);
				other.SelectedGroup.Paste(copy);
				Assert.Equal(3, other.ModuleMap.Modules.Count);
				Assert.Same(other.ModuleMap.GetModule("re").GetOutPort("OutString"),
					other.ModuleMap.GetModule("print").GetInPort("input").Link);
			});
		}

		[Fact]
		public void GroupIsSavedAndAddedFromItsFile()
		{
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				gMap.SelectedGroup.SelectModule(Tile(gMap, "src"));
				gMap.SelectedGroup.SelectModule(Tile(gMap, "re"));
				// CreateGroup puts the selected src and re into a single ModuleGroup inside the
				// map.
				gMap.SelectedGroup.CreateGroup();
				ModuleGroup group = gMap.ModuleMap.Modules.OfType<ModuleGroup>().Single();
				Assert.Equal(2, group.Modules.Count);

				string file = TempFile(".xml");
				group.Category = "Tests";
				// SaveToXml reports success with true. The category set above must travel in the
				// file.
				Assert.True(group.SaveToXml(file, "Greeting"));
				GMap other = new GMap(editor);
				// AddModuleGroup loads the group file into a tile; the tile gets an out-port
				// control from the group's modules.
				GModule added = other.AddModuleGroup("Greeting", file);
				ModuleGroup loaded = (ModuleGroup)added.Module;
				Assert.Equal(2, loaded.Modules.Count);
				Assert.Equal("Tests", loaded.Category);
				Assert.Contains(added.Controls.Cast<System.Windows.Forms.Control>(), c => c is GOutPort);
			});
		}

		[Fact]
		public void ExperimentLogIsRestoredFromItsXml()
		{
			WithEditor(editor =>
			{
				GMap gMap = Open(editor, HelloMap);
				ExperimentLog log = new ExperimentLog();
				log.NewExperiment();
				// Each experiment gets one entry for re. The second entry holds "map", which the
				// exported file must contain.
				log.WriteLog(gMap.ModuleMap.GetModule("re"), "pattern", "world");
				log.NewExperiment();
				log.WriteLog(gMap.ModuleMap.GetModule("re"), "pattern", "map");
				string file = TempFile(".xml");
				log.ExportXML(file);

				ExperimentLog restored = new ExperimentLog();
				restored.ImportXML(file);
				Assert.Equal(2, restored.Experiments.Count);
				Assert.Contains("map", File.ReadAllText(file));
			});
		}

		[Fact]
		public void ModuleDroppedOnAScrolledMapLandsAtTheDropPoint()
		{
			WithEditor(editor =>
			{
				GMap gMap = Shown(editor, HelloMap);
				// A 300 × 300 client area scrolled 150 pixels right, so client and map coordinates
				// differ by (150, 0).
				gMap.ClientSize = new Size(300, 300);
				gMap.AutoScrollPosition = new Point(150, 0);
				// the module tree's leaf that is dragged
				Raise(editor.ModuleView, "Select", new TreeNode("print2") { Tag = typeof(ConsolePrinter) });
				// DragEventArgs carries screen coordinates, so the client point (200, 100) is
				// converted first.
				Point drop = gMap.PointToScreen(new Point(200, 100));
				Raise(gMap, "OnDragDrop", new DragEventArgs(new System.Windows.Forms.DataObject("print2"), 0,
					drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move));

				GModule added = Tile(gMap, "print2");
				// The tile lands centred across the drop point and a quarter of its height above
				// it, in client coordinates. Its module position adds the scroll offset of 150.
				Point expected = new Point(200 - added.Width / 2, 100 - added.Height / 4);
				Assert.Equal(expected, added.Location);
				Assert.Equal(expected + new Size(150, 0), added.Module.Position);
			});
		}

		[Fact]
		public void ModuleDraggedWithSnapLandsOnTheGridStepsMoved()
		{
			WithEditor(editor =>
			{
				GMap gMap = Shown(editor, HelloMap);
				GModule src = Tile(gMap, "src");
				// The press at (10, 10) in the tile's content is the point that later mouse
				// offsets are measured from.
				Raise(src.GContent, "OnMouseDown", src.GContent, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
				// the mouse moved by (+49, 0) from the pressed point: with snap 10, 40 + 49 truncates to 80
				Point to = src.GContent.PointToScreen(new Point(59, 10));
				DragEventArgs drag = new DragEventArgs(new System.Windows.Forms.DataObject(gMap.SelectedGroup), 0,
					to.X, to.Y, DragDropEffects.Move, DragDropEffects.Move);
				// DragOver comes before DragDrop, as the window system delivers them.
				Raise(gMap, "OnDragOver", drag);
				Raise(gMap, "OnDragDrop", drag);
				Assert.Equal(new Point(80, 60), src.Module.Position);
			});
		}

		[Fact]
		public void SetupDialogOpensAtItsLastSize()
		{
			WithEditor(editor =>
			{
				// the module's property grid, opened and closed twice
				GModule re = Tile(Open(editor, HelloMap), "re");
				System.Drawing.Size[] sizes = new System.Drawing.Size[2];
				for (int i = 0; i < 2; i++)
				{
					// A new dialog on each pass; the second must open at the size the first closed
					// with.
					DialogSetup dialog = new DialogSetup(re);
					dialog.Show();
					sizes[i] = dialog.Size;
					dialog.Close();
				}
				Assert.Equal(sizes[0], sizes[1]);
			});
		}

		/// <summary>
		/// The experiment log's window over three experiments of re, each with a pattern and a count, all columns added.
		/// </summary>
		private static ExperimentLogView LogView(GMap gMap)
		{
			// The log is global and shared across tests. It is cleared so the view shows only
			// these three experiments, written in the order b, c, a.
			Globals.experimentLog.Clear();
			foreach (string pattern in new string[] { "b", "c", "a" })
			{
				Globals.experimentLog.NewExperiment();
				Globals.experimentLog.WriteLog(gMap.ModuleMap.GetModule("re"), "pattern", pattern);
				Globals.experimentLog.WriteLog(gMap.ModuleMap.GetModule("re"), "count", 1);
			}
			ExperimentLogView view = new ExperimentLogView();
			view.Show();
			((Button)Field(view, "addAllButton")).PerformClick();
			return view;
		}

		[Fact]
		public void RightClickOnAColumnHeaderSortsTheLog()
		{
			WithEditor(editor =>
			{
				ExperimentLogView view = LogView(Open(editor, HelloMap));
				DataGridView grid = (DataGridView)Field(view, "dataGridView");
				// Row index -1 marks the header of column 0; the right button is used.
				Raise(grid, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(0, -1, 5, 5,
					new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
				// Right-clicking sorts the rows ascending on that column, b, c, a becoming a, b,
				// c.
				Assert.Equal(new object[] { "a", "b", "c" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value));
				view.Dispose();
			});
		}

		[Fact]
		public void PointerOverTheColumnListWithoutAButtonLeavesItsOrder()
		{
			WithEditor(editor =>
			{
				ExperimentLogView view = LogView(Open(editor, HelloMap));
				ListBox list = (ListBox)Field(view, "listBox");
				string[] before = list.Items.Cast<object>().Select(item => item.ToString()).ToArray();
				Rectangle second = list.GetItemRectangle(1);
				// A move with no button pressed over the second item must not start a reorder.
				Raise(list, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, second.X + 2, second.Y + 2, 0));
				Assert.Equal(before, list.Items.Cast<object>().Select(item => item.ToString()).ToArray());
				view.Dispose();
			});
		}

		[Fact]
		public void ValuesStayUnderTheirColumnsAfterTheColumnListIsReordered()
		{
			WithEditor(editor =>
			{
				ExperimentLogView view = LogView(Open(editor, HelloMap));
				ListBox list = (ListBox)Field(view, "listBox");
				Rectangle first = list.GetItemRectangle(0), second = list.GetItemRectangle(1);
				// Pressing the second item and moving there with the left button held drags it
				// above the first.
				Raise(list, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, second.X + 2, second.Y + 2, 0));
				Raise(list, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, first.X + 2, first.Y + 2, 0));
				((Button)Field(view, "refreshButton")).PerformClick();
				DataGridView grid = (DataGridView)Field(view, "dataGridView");
				// The column whose name ends in "pattern" is found by name, since reordering
				// changes its position.
				string pattern = grid.Columns.Cast<DataGridViewColumn>().Single(column => column.Name.EndsWith("pattern")).Name;
				// After the columns are reordered and refreshed, the values still follow the
				// experiment order b, c, a under their own column.
				Assert.Equal(new object[] { "b", "c", "a" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[pattern].Value));
				view.Dispose();
			});
		}

		[Fact]
		public void SettingsAreKeptAcrossStarts()
		{
			// MEConfig writes the editor's shared settings file, so this test takes the same lock
			// the editor tests hold.
			lock (consoleLock)
			{
				// the editor's own settings file, put back afterwards
				string file = typeof(MEConfig).Assembly.Location + ".config";
				// The file's earlier contents, or null if there was none, so the finally block can
				// restore or delete it.
				string kept = File.Exists(file) ? File.ReadAllText(file) : null;
				try
				{
					MEConfig config = new MEConfig();
					config.LastMapDir = "/tmp/maps";
					foreach (string map in new string[] { "a", "b", "c", "d", "e", "b", "f" })
						config.InsertMapIntoHistory(map);
					config.OpenFiles = new string[] { "/tmp/maps/one.xml" };
					config.SetWindowDisplay(MEConfig.OUTPUT, false);
					config.SetWindowPosition(MEConfig.OUTPUT, new System.Drawing.Point(12, 34));
					config.SetWindowSize(MEConfig.OUTPUT, new System.Drawing.Size(300, 200));
					config.RemoveNodeFromExpandedNodes("");
					config.InsertNodetoExpandedNodes("Groups");

					// A new instance reads only the file, so every setter above must already have
					// saved it.
					MEConfig next = new MEConfig();
					Assert.Equal("/tmp/maps", next.LastMapDir);
					Assert.Equal(new string[] { "c", "d", "e", "b", "f" }, next.HistoryOpenedMaps);
					Assert.Equal(new string[] { "/tmp/maps/one.xml" }, next.OpenFiles);
					Assert.False(next.IsWindowDiplayed(MEConfig.OUTPUT, true));
					Assert.Equal(new System.Drawing.Point(12, 34), next.GetWindowPosition(MEConfig.OUTPUT, System.Drawing.Point.Empty));
					Assert.Equal(new System.Drawing.Size(300, 200), next.GetWindowSize(MEConfig.OUTPUT, System.Drawing.Size.Empty));

					next.InsertNodetoExpandedNodes("Groups/Tests");
					// A third instance sees both expanded nodes, in the order they were added.
					Assert.Equal(new string[] { "Groups", "Groups/Tests" }, new MEConfig().GetExpandedNodes(MEConfig.EXPANDED_NODES, null));
				}
				finally
				{
					// Puts the editor's own settings back, or removes the file if the test created
					// it.
					if (kept != null) File.WriteAllText(file, kept); else File.Delete(file);
				}
			}
		}
	}
}
