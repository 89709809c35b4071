/*
 * Drives the desktop application through UI automation to check when the unsaved-changes prompt
 * appears and what each answer does. A one-time fixture setup resets the application data and
 * computes the .fx files that several tests later open from the temp folder, so those tests depend
 * on it having run first. Most tests open a part, use a script to select an upper mount or a
 * bendline, and press a button in the panel that appears so the part becomes dirty. They then
 * close the part, the window or the application and inspect the main window's first child as the
 * prompt. A prompt is recognised by its first child being named "?" and its second being named
 * "Unsaved Changes". Tests that expect the application to exit then wait for it to stop running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Flit;

using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;

using static FluxTester.Utils;
namespace FluxTester;

[TestFixture (2, "Unsaved changes dialog", Module = "Other Tests")]
	public class UnsavedChanges
	{
		/// <summary>
		/// Static copies of the Utils paths, read once when the class is first used. Later changes
		/// to the Utils values do not reach them. tData supplies the source drawings, and tempPath
		/// receives the computed files.
		/// </summary>
		private static string tempPath = Utils.tempPath;
		private static string tData = Utils.tData;
		private static string fluxPath = Utils.fluxPath;
		private static string fluxDataPath = Utils.fluxDataPath;
		/// <summary>
		/// The per-test hooks are empty; each test opens its own file or starts its own session.
		/// </summary>
		[TestInitialize]
		public void Setup ()
		{

		}
		[FixtureInitialize]
		public static void PreSetup ()
		{
			Utils.ResetFluxData ();
			Utils.FlushTempPath ();
			// The 06.02a copy lets the fourth compute use a different first argument while still
			// producing a separate 06.02a.fx, so 06.02.fx is not overwritten; the copy is deleted
			// once that output is available.
			File.Copy (tData + "06.02.dxf", tData + "06.02a.dxf", true);
			// Each compute is followed by WaitForFileAccess with a limit of 10, so the next step
			// and later tests do not open an output file that is still being written.
			Utils.AutoCompute ("120057", tData + "00.01.dxf", false, tempPath);
			Utils.WaitForFileAccess (tempPath + "00.01.fx", 10);
			Utils.AutoCompute ("120057", tData + "00.07.dxf", false, tempPath);
			Utils.WaitForFileAccess (tempPath + "00.07.fx", 10);
			Utils.AutoCompute ("120057", tData + "06.02.dxf", false, tempPath);
			Utils.WaitForFileAccess (tempPath + "06.02.fx", 10);
			Utils.AutoCompute ("112003", tData + "06.02a.dxf", false, tempPath);
			Utils.WaitForFileAccess (tempPath + "06.02a.fx", 10);
			File.Delete (tData + "06.02a.dxf");
		}
		[TestCleanUp]
		public void TearDown ()
		{

		}
		[Test (18, "Unsaved changes dialog should be displayed when a part is dirty(with changes) after NC code is generated", Type = TestType.Integration)]
		public void Test_C122189 ()
		{
			var win = OpenFile (Utils.tempPath + "00.07.fx", adminMode: false);
			// Selecting the first operation's upper mount through a script opens a panel;
			// WaitForGlob returns that panel, waiting up to 5 for it.
			RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
			var win2 = Utils.WaitForGlob (win, 5);
			// The Remove button may only be reachable after expanding Advanced; Advanced is
			// clicked only when Remove cannot be found, so the lookup below succeeds either way.
			if (win2.FindFirstDescendant (a => a.ByName ("Remove")) == null)
				win2.FindFirstChild (a => a.ByName ("Advanced")).Click ();
			win2.FindFirstDescendant (a => a.ByName ("Remove")).Click ();
			// Requesting NC code on the dirty part raises a prompt, which is answered Yes before
			// the part is closed.
			win.FindFirstDescendant (a => a.ByName ("nc-code")).Click ();
			// The fixed pause gives the prompt time to open; without it, FindFirstChild could
			// return a different element and the name check would fail.
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			dlg.FindFirstChild (a => a.ByName ("Yes")).Click ();
			Thread.Sleep (500);
			// Per the test title, the part stays dirty after NC generation, so closing it must
			// still raise the Unsaved Changes prompt.
			ClosePart (false);
			Thread.Sleep (300);
			dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			// Answering No dismisses the prompt without taking the Save As path that Yes leads to
			// in Test_C122207.
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
		}
		[Test (19, "Unsaved changes dialog should be displayed when closing modified part fx files", Type = TestType.Integration | TestType.Extended)]
		public void Test_C122163 ()
		{
			var win = OpenFile (Utils.tempPath + "00.01.fx", adminMode: false);
			RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
			var win2 = Utils.WaitForGlob (win, 5);
			// The selected mount's panel must list an OW202/S child before its tool is flipped;
			// the empty message gives no extra text on failure.
			Assert.IsNotNull (win2.FindFirstChild (a => a.ByName ("OW202/S")), "");
			if (win2.FindFirstDescendant (a => a.ByName ("Flip Tool")) == null)
				win2.FindFirstChild (a => a.ByName ("Advanced")).Click ();
			win2.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			ClosePart (false);
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
		}
		[Test (20, "Unsaved changes dialog should be displayed when closing Flux", Type = TestType.Unit | TestType.Extended)]
		public void Test_C122164 ()
		{
			var win = OpenFile (tempPath + "06.02.fx", adminMode: false);
			RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
			var win2 = Utils.WaitForGlob (win, 5);
			if (win2.FindFirstDescendant (a => a.ByName ("Flip Tool")) == null)
				win2.FindFirstChild (a => a.ByName ("Advanced")).Click ();
			win2.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			// The panel is closed before Alt+F4, so the keystroke is sent with only the main
			// window left.
			CloseGlob (win2);
			Type (FlaUI.Core.WindowsAPI.VirtualKeyShort.F4, KeyShort.ALT);
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
			// After No, the application should exit; WaitWhileTrue keeps polling IsRunning until
			// it returns false.
			WaitWhileTrue (IsRunning);
		}
		[Test (271, "Unsaved changes dialog should be displayed when an fx file with changes is closed via closeinteractive fxcmd", Type = TestType.Interactive)]
		public void Test_C122153 ()
		{
			FXInteractive (tempPath + "06.02.fx");
			var win = MainWin;
			// The script clears the NoDirtyPrompt debug flag so the prompt is not suppressed, then
			// selects the mount. The trailing result assignment gives RunScriptWithOutput a value
			// to return within 5000.
			RunScriptWithOutput ("Flux.Debug.SetBool (Flux.EDbg.NoDirtyPrompt, false); Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None); var result = \"done\";", 5000);
			var win2 = Utils.WaitForGlob (win, 5);
			if (win2.FindFirstDescendant (a => a.ByName ("Flip Tool")) == null)
				win2.FindFirstChild (a => a.ByName ("Advanced")).Click ();
			win2.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			CloseGlob (win2);
			// The command file asks the application to close the interactive job. It has no Force
			// line, so the dirty part must trigger the prompt before closing.
			RunFXCommand (tempPath + "closeinteractive.fxcmd", "[Header]\r\n" +
				"Type=FluxCommandFile\r\n" +
				"[Command]\r\n" +
				"Type=CloseInteractive\r\n" +
				"JobId=CloseInteractive\r\n" +
				"JobToClose=Interactive", false, false);
			Thread.Sleep (700);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
			// Polls every 0.2 s for up to 2 s until no Flux process remains. If the process is
			// gone, App and MainWin are cleared so later tests do not use dead handles, and the
			// test passes without reading the response file.
			Retry.WhileTrue (() => Process.GetProcessesByName ("Flux").Length > 0, TimeSpan.FromSeconds (2), TimeSpan.FromSeconds (0.2));
			if (Process.GetProcessesByName ("Flux").Count() == 0)
			{
				App = null;
				MainWin = null;
				return; // OK
			}
			// If the application is still running after No, no element named "?" may remain under
			// the main window.
			if (IsRunning ())
			{
				dlg = win.FindFirstChild ();
				Assert.True (dlg.FindFirstChild (a => a.ByName ("?")) == null, "dlg.FindFirstChild (a => a.ByName (\"?\")) == null");
			}
			// The response file must exist and report Completed=1. It is deleted afterwards so the
			// next close test reads a fresh one.
			Assert.True (System.IO.File.Exists (tempPath + "closeinteractive.fxresp"), "File.Exists (tempPath + \"closeinteractive.fxresp\")");
			Assert.True (System.IO.File.ReadAllText (tempPath + "closeinteractive.fxresp").Contains ("Completed=1"), "File.ReadAllText (tempPath + \"closeinteractive.fxresp\").Contains (\"Completed=1\")");
			System.IO.File.Delete (tempPath + "closeinteractive.fxresp");
		}
		[Test (272, "Unsaved changes dialog should NOT be displayed when an fx file with changes is closed via closeinteractive with force=1 fxcmd",
			Type = TestType.Interactive)]
		public void Test_C122154 ()
		{
			FXInteractive (tempPath + "06.02.fx");
			RunScriptWithOutput ("Flux.Debug.SetBool (Flux.EDbg.NoDirtyPrompt, false); Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None); var result = \"done\";", 5000);
			// Unlike the previous test, WaitForGlob is passed null here instead of a window.
			var win2 = Utils.WaitForGlob (null, 5);
			if (win2.FindFirstDescendant (a => a.ByName ("Flip Tool")) == null)
				win2.FindFirstChild (a => a.ByName ("Advanced")).Click ();
			win2.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			CloseGlob (win2);
			// Force=1 is the only difference from Test_C122153's command, and with it no prompt is
			// expected, so nothing is clicked before waiting for the exit.
			RunFXCommand (tempPath + "closeinteractive.fxcmd", "[Header]\r\n" +
				"Type=FluxCommandFile\r\n" +
				"[Command]\r\n" +
				"Type=CloseInteractive\r\n" +
				"JobId=CloseInteractive\r\n" +
				"JobToClose=Interactive\r\n" +
				"Force=1", false, false);
			Thread.Sleep (700);
			Retry.WhileTrue (() => Process.GetProcessesByName ("Flux").Length > 0, TimeSpan.FromSeconds (2), TimeSpan.FromSeconds (0.2));
			if (Process.GetProcessesByName ("Flux").Count() == 0)
			{
				App = null;
				MainWin = null;
				return; // OK
			}
			if (IsRunning ())
				Assert.True (MainWin.FindFirstChild ().FindFirstChild (a => a.ByName ("?")) == null, "dlg.FindFirstChild (a => a.ByName (\"?\")) == null");
			Assert.True (System.IO.File.Exists (tempPath + "closeinteractive.fxresp"), "File.Exists (tempPath + \"closeinteractive.fxresp\")");
			Assert.True (System.IO.File.ReadAllText (tempPath + "closeinteractive.fxresp").Contains ("Completed=1"), "File.ReadAllText (tempPath + \"closeinteractive.fxresp\").Contains (\"Completed=1\")");
			System.IO.File.Delete (tempPath + "closeinteractive.fxresp");
		}
		[Test (21, "Unsaved changes dialog should NOT be displayed when there are no changes to the fx file using shortcut keys", Type = TestType.Unit | TestType.Extended)]
		public void Test_C122165 ()
		{
			var window = OpenFile (tempPath + "06.02.fx", adminMode: false);
			// Waits up to 5 for the recompute button in CmdBar, so Alt+F4 is sent only once the
			// file has finished opening.
			FindElement (() => window.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")), timeout: 5);
			Type (FlaUI.Core.WindowsAPI.VirtualKeyShort.F4, KeyShort.ALT);
			// A timeout while waiting for the exit becomes an explicit failure message rather than
			// an exception.
			try
			{
				WaitWhileTrue (IsRunning);
			}
			catch (TimeoutException)
			{
				Assert.Fail ("Flux not closed on alt-f4");
			}
		}
		[Test (22, "Unsaved changes dialog should NOT be displayed when there are no changes to the fx file", Type = TestType.Unit | TestType.Extended)]
		public void Test_C187992 ()
		{
			var window = OpenFile (tempPath + "06.02a.fx", adminMode: false);
			ClosePart (false);
			try
			{
				// Polls every 0.1 s for up to 2 s until the ScrollViewer has no children, meaning
				// the part has closed. On timeout, the test passes anyway as long as no Unsaved
				// Changes element exists, so a slow close alone does not fail it.
				Retry.WhileFalse (() => { var num = window.FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindAllChildren ().Count (); return num == 0; }, TimeSpan.FromSeconds (2), TimeSpan.FromSeconds (0.1), throwOnTimeout: true);
			}
			catch (TimeoutException)
			{
				Assert.True (window.FindFirstDescendant (a => a.ByName ("Unsaved Changes")) == null, "window.FindFirstDescendant (a => a.ByName (\"Unsaved Changes\")) == null");
			}
		}
		[Test (23, "Unsaved changes dialog should be displayed for non FX parts", Type = TestType.Unit | TestType.Extended)]
		public void Test_C122166 ()
		{
			// Computing the .dxf directly gives a part that has never been saved as .fx.
			var window = PerformBendTech (tData + "06.02.dxf", "120057", "");
			RunScript ("Flux.FX.DeveloperMC = false;");
			Type ('w', KeyShort.CONTROL);
			// The element named "?" is searched for anywhere below the window for up to 5, and its
			// parent is taken as the dialog, rather than assuming the dialog is the first child.
			var nameElm = FindElement (() => window.FindFirstDescendant (a => a.ByName ("?")), timeout: 5);
			var dlg = nameElm.Parent;
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
		}
		[Test (24, "Unsaved changes dialog should be displayed for non FX parts using shortcut keys", Type = TestType.Unit | TestType.Extended)]
		public void Test_C187993 ()
		{
			var window = PerformBendTech (tData + "06.02.dxf", "120057", "");
			Type (FlaUI.Core.WindowsAPI.VirtualKeyShort.F4, KeyShort.ALT);
			try
			{
				var nameElm = FindElement (() => window.FindFirstDescendant (a => a.ByName ("?")), timeout: 5);
				var dlg = nameElm.Parent;
				Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
				dlg.FindFirstChild (a => a.ByName ("No")).Click ();
			}
			finally
			{
				// App is cleared whether or not the checks pass, because the Alt+F4 session is
				// expected to end.
				App = null;
			}
		}
		[Test (25, "Unsaved changes dialog should be displayed when there are changes to the 2d model (drawing) in a 2d part using shortcut keys", Type = TestType.Acceptance)]
		public void Test_C122187 ()
		{
			var win = OpenFile (tData + "06.02.dxf", adminMode: false);
			// The first bendline in the drawing is selected; First throws if the drawing has none.
			// Deleting it in the next step dirties the 2d model.
			RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities.First(a=>a is Flux.E2Bendline), Flux.EModifiers.None)");
			var win2 = Utils.WaitForGlob (win, 5);
			win2.FindFirstDescendant (a => a.ByName ("Delete")).Click ();
			Thread.Sleep (200);
			Type (FlaUI.Core.WindowsAPI.VirtualKeyShort.F4, KeyShort.ALT);
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
			WaitWhileTrue (IsRunning);
		}
		[Test (26, "Unsaved changes dialog should be displayed when there are changes to the 2d model (drawing) in a 2d part", Type = TestType.Unit | TestType.Extended)]
		public void Test_C187996 ()
		{
			var win = OpenFile (tData + "06.02.dxf", adminMode: false);
			RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities.First(a=>a is Flux.E2Bendline), Flux.EModifiers.None)");
			var win2 = Utils.WaitForGlob (win, 5);
			win2.FindFirstDescendant (a => a.ByName ("Delete")).Click ();
			Thread.Sleep (200);
			ClosePart (false);
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
		}
		[Test (27, "Unsaved changes dialog should mention all the parts with changes", Type = TestType.Interactive)]
		public void Test_C122190 ()
		{
			// Two parts are opened; the window returned by the second call is used to find the
			// prompt.
			PerformBendTech (tData + "06.02.dxf", "120057", "");
			var win = PerformFoldTech (tData + "08.24.dxf", "112003", "");
			Type (FlaUI.Core.WindowsAPI.VirtualKeyShort.F4, KeyShort.ALT);
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			// The dump of the dialog is read back from temp.txt, and both part names must appear
			// in it.
			DumpAutomationElement (dlg);
			string text = File.ReadAllText (tempPath + "temp.txt");
			Assert.True (text.Contains ("06.02"), "text.Contains (\"06.02\")");
			Assert.True (text.Contains ("08.24"), "text.Contains (\"08.24\")");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
			WaitWhileTrue (IsRunning);
		}
		[Test (28, "Unsaved changes dialog should be displayed when 'View -> Close all window' is selected.", Type = TestType.Interactive)]
		public void Test_C122191 ()
		{
			PerformBendTech (tData + "06.02.dxf", "120057", "");
			var win = PerformFoldTech (tData + "08.24.dxf", "112003", "");

			FlaUI.Core.AutomationElements.AutomationElement temp = win.FindFirstChild ("mMainMenu");
			var menu = temp.AsMenu ();
			var viewMenu = menu.Items.Find (a => a.AutomationId == "menuView").AsMenuItem ();
			viewMenu.Expand ();
			viewMenu.Items.Find (a => a.AutomationId == "menuCloseAllWindows").AsMenuItem ().Click ();
			// The current first child is remembered, and polling every 0.1 s for up to 3 s
			// continues until it changes, which marks the prompt opening without relying on a
			// fixed pause.
			temp = win.FindFirstChild ();
			Retry.WhileTrue (() => win.FindFirstChild () == temp, TimeSpan.FromSeconds (3), TimeSpan.FromSeconds (0.1));
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			DumpAutomationElement (dlg);
			string text = File.ReadAllText (tempPath + "temp.txt");
			Assert.True (text.Contains ("06.02"), "text.Contains (\"06.02\")");
			Assert.True (text.Contains ("08.24"), "text.Contains (\"08.24\")");
			dlg.FindFirstChild (a => a.ByName ("No")).Click ();
		}
		[Test (46, "Save file dialog should be displayed when yes is selected in unsaved changes dialog.", Type = TestType.Integration)]
		public void Test_C122207 ()
		{
			var win = OpenFile (tData + "06.02.dxf", adminMode: false);
			RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities.First(a=>a is Flux.E2Bendline), Flux.EModifiers.None)");
			var win2 = Utils.WaitForGlob (win, 5);
			win2.FindFirstDescendant (a => a.ByName ("Delete")).Click ();
			Thread.Sleep (200);
			ClosePart (false);
			Thread.Sleep (300);
			AutomationElement dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.FindFirstChild ().Name, "?");
			Assert.AreEqual (dlg.FindAllChildren ()[1].Name, "Unsaved Changes");
			// Yes must lead to a Save As window as the main window's first child; Cancel then
			// closes it without saving.
			dlg.FindFirstChild (a => a.ByName ("Yes")).Click ();
			Thread.Sleep (500);
			dlg = win.FindFirstChild ();
			Assert.AreEqual (dlg.Name, "Save As");
			dlg.FindFirstChild (a => a.ByName ("Cancel")).Click ();
		}
		[Test (214, "Unsaved changes dialog should be displayed when 'Cell config' is edited.", Type = TestType.Unit | TestType.Extended)]
		public void Test_C122213 ()
		{
			OpenFlux (admin: false);
			var temp = MainWin;
			temp.Focus ();
			// One retry setting is shared by each Find below, so every menu and dialog lookup
			// polls instead of failing on the first miss.
			var retry = Utils.RetrySettings ();
			temp.FindFirstDescendant (a => a.ByAutomationId ("menuEdit")).Click ();
			Retry.Find (() => temp.FindFirstDescendant (a => a.ByAutomationId ("menuDatabase")), retry).Click ();
			Retry.Find (() => temp.FindFirstDescendant (a => a.ByName ("Machines").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.MenuItem))), retry).Click ();
			var machineDB = Retry.Find (() => temp.FindFirstChild (a => a.ByName ("MachineDBDlg")), retry);
			machineDB.FindFirstChild ("cInstalledFrame").FindFirstChild (a => a.ByName ("121100")).Click ();
			Retry.Find (() => machineDB.FindFirstChild (a => a.ByName ("Cell Configuration")), retry).Click ();
			var axisLimits = Retry.Find (() => temp.FindFirstChild (a => a.ByName ("CellAxisLimits")), retry);
			var combo = axisLimits.FindFirstChild ("RegripSide").AsComboBox ();
			// Changing RegripSide to Left makes the axis limits dirty. The dropdown is collapsed
			// so the Close button can be clicked.
			combo.Select ("Left");
			combo.Collapse ();
			axisLimits.FindFirstChild ("cCloseBtn").Click ();
			// The warning is found through its child named "!", and its parent must hold the
			// not-saved message.
			var tempEm = Retry.Find (() => axisLimits.FindFirstDescendant (a => a.ByName ("!")), retry);
			var last = tempEm.Parent;
			Assert.IsNotNull (last.FindFirstDescendant (a => a.ByName ("Changes to the Axis Limits have not been saved.")), "");
			// Discard drops the edit before the machine database dialog is closed, so the cell
			// configuration is left as it was.
			last.FindFirstChild (a => a.ByName ("Discard")).Click ();
			machineDB.FindFirstChild ("cCloseBtn").Click ();
		}
		[Test (215, "Part should not be closed when 'Cancel' is selected in unsaved changes dlg", Type = TestType.Interactive)]
		public void Test_C122230 ()
		{
			PerformBendTech (tData + "00.01.dxf", "120057", "");
			var window = MainWin;
			window.Focus ();
			// Ctrl+W is sent to the freshly computed, never-saved part, which must raise the
			// prompt.
			Type ('w', KeyShort.CONTROL);
			var temp = Retry.Find (() => window.FindFirstDescendant (a => a.ByName ("?")), Utils.RetrySettings ());
			temp = temp.Parent;
			Assert.IsNotNull (temp.FindFirstDescendant (a => a.ByName ("The part has been modified.")), "");
			temp.FindFirstChild (a => a.ByName ("Cancel")).Click ();
			var panel = window.FindFirstChild ("DocsPanel");
			// After Cancel, DocsPanel must still hold at least one child, showing the part was not
			// closed.
			Assert.True (panel.FindAllChildren ().Length > 0, "docPanel.FindAllChildren ().Length > 0");
		}
	}
