/*
 * UI automation tests for the recompute dialog of the bend tech part editor, driven through FlaUI
 * against the running application's main window. Each test loads a part with Utils.PerformBendTech
 * and reads part state back through a script run by Utils.RunScriptWithOutput. It then opens the
 * dialog from the "recompute" command bar button, sets one option, confirms with "mOK" and
 * compares the state read afterwards with the earlier value. Several tests run the dialog twice,
 * first with the option on and expecting a change, then off and expecting the original value back.
 * Tests that copy tool files into the data folder delete them in a finally block so later tests
 * start without them.
 */
namespace FluxTester
{
	using FlaUI.Core;
	using FlaUI.Core.AutomationElements;
	using FlaUI.Core.AutomationElements.PatternElements;
	using FlaUI.Core.Conditions;
	using FlaUI.Core.Definitions;
	using FlaUI.Core.Input;
	using FlaUI.Core.Tools;
	using FlaUI.Core.WindowsAPI;
	using System;
	using Flit;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// Groups these tests as one fixture; the numbers passed to this attribute and to each Test
	/// attribute are identifiers used by the Flit runner.
	/// </summary>
	[TestFixture (24, "Recompute dialog tests", Module = "Bend Tech")]
	class Recompute
	{
		/// <summary>
		/// Copied once from Utils when the type initializes; every path below is built by plain
		/// string concatenation, so each of these values must already end with a separator.
		/// </summary>
		private static string tData = Utils.tData;
		private static string fluxDataPath = Utils.fluxDataPath;
		private static string resources = Utils.resources;
		private static string tempPath = Utils.tempPath;

		/// <summary>
		/// Fixture setup: empties the temp folder used by the setup-saving tests and resets the
		/// application data before any test here runs.
		/// </summary>
		[FixtureInitialize]
		private static void PreSetup ()
		{
			Utils.FlushTempPath();
			Utils.ResetFluxData (restoreAll: false);
		}

		/// <summary>
		/// Don't change bend sequence
		/// </summary>
		[Test (292, "Recompute - Don't change bend sequence", Type = TestType.Automatic)]
		public void Test_C123138 ()
		{
			// Loads the flat drawing and runs bend tech on it with the given argument, leaving the
			// result as the current part in the part editor.
			Utils.PerformBendTech (tData + "00.20.dxf", "120057");
			// The returned navigator element holds one child per bend, named by its position in
			// the sequence ("1", "2", ...).
			var mBendSeq = Utils.ExpandBendNavigator ();

			// The drop point is moved 50 pixels left of bend 1 so that dragging bend 2 there
			// places it before bend 1, swapping the first two bends by hand.
			var pos1 = mBendSeq.FindFirstDescendant(a => a.ByName("1")).GetClickablePoint ();
			pos1.Offset (-50, 0);
			var pos2 = mBendSeq.FindFirstDescendant(a => a.ByName("2")).GetClickablePoint ();
			Utils.DragAndDrop (pos2, pos1);

			// The UIDs of the first two operations, joined as text, act as a signature of the
			// current order; the script stores its answer in result, which comes back as a string.
			var res = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].UID.ToString() + Flux.PartEditor.Current.Part.BendTech.Ops[1].UID.ToString();");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// With mKeepSeq checked, recompute must keep the hand-made order; the OK button is a
			// sibling of the checkbox, so it is found through the checkbox's parent.
			var e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mKeepSeq"))).AsCheckBox ();
			e.IsToggled = true;
			e.Parent.FindFirstChild ("mOK").Click ();

			// Same signature as before the recompute means the swapped order survived.
			Assert.AreEqual(Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].UID.ToString() + Flux.PartEditor.Current.Part.BendTech.Ops[1].UID.ToString();"), res);

			// Second pass with the option cleared: recompute is free to choose its own order,
			// which must differ from the dragged one for this assertion to hold.
			btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mKeepSeq"))).AsCheckBox ();
			e.IsToggled = false;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.True(Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].UID.ToString() + Flux.PartEditor.Current.Part.BendTech.Ops[1].UID.ToString();") != res);
		}

		/// <summary>
		/// Don't use ACB
		/// </summary>
		[Test (293, "Recompute - Don't use ACB", Type = TestType.Automatic)]
		public void Test_C123139 ()
		{
			Utils.PerformBendTech (tData + "00.01.dxf", "120057");

			// Precondition: the first operation of this part starts with an ACB mode other than
			// None, otherwise the later "False" check proves nothing.
			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Ops[0].ACB.Mode != Flux.EACBMode.None).ToString();"), "True");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// mNoACB checked should clear the ACB mode of the first operation after recompute.
			var e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mNoACB"))).AsCheckBox ();
			e.IsToggled = true;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Ops[0].ACB.Mode != Flux.EACBMode.None).ToString();"), "False");

			btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// Clearing mNoACB and recomputing again must restore an ACB mode, showing the option
			// alone caused the change.
			e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mNoACB"))).AsCheckBox ();
			e.IsToggled = false;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Ops[0].ACB.Mode != Flux.EACBMode.None).ToString();"), "True");
		}

		/// <summary>
		/// Ignore tools from dxf/geo
		/// </summary>
		[Test (294, "Recompute - Ignore tools from dxf/geo", Type = TestType.Automatic)]
		public void Test_C123141 ()
		{
			Utils.PerformBendTech (tData + "01.06.geo", "120057");

			// Tool names of the first operation's mounts are joined with no separator; the
			// expected value is the tooling that bend tech takes from the .geo file.
			var res = Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts) {result += a.Tool.Name;};");
			Assert.AreEqual (res, "OW200/K R1/86 H120EV/H W24/80 R2.5");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// With mToolHint checked, recompute ignores the tools named in the file, so the joined
			// names must differ.
			var e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mToolHint"))).AsCheckBox ();
			e.IsToggled = true;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.True(Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts) {result += a.Tool.Name;};") != res);

			btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// Turning mToolHint off again must bring back exactly the tooling from the file.
			e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mToolHint"))).AsCheckBox ();
			e.IsToggled = false;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts) {result += a.Tool.Name;};"), res);
		}

		/// <summary>
		/// Ignore sequence from 2D
		/// </summary>
		[Test (295, "Recompute - Ignore sequence from 2D", Type = TestType.Automatic)]
		public void Test_C123143 ()
		{
			Utils.PerformBendTech (tData + "c123143.fx", "120057");

			// The UIDs of all operations in order, each followed by a space, form the sequence
			// signature taken from the saved part.
			var res = Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Ops) {result += a.UID.ToString () + \" \";};");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// cNoGEOSeq checked makes recompute disregard the stored sequence, so the signature
			// must change.
			var e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cNoGEOSeq"))).AsCheckBox ();
			e.IsToggled = true;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.True(Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Ops) {result += a.UID.ToString () + \" \";};") != res);

			btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cNoGEOSeq"))).AsCheckBox ();
			e.IsToggled = false;
			e.Parent.FindFirstChild ("mOK").Click ();

			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Ops) {result += a.UID.ToString () + \" \";};"), res);
		}

		/// <summary>
		/// Tool inventory check
		/// </summary>
		[Test (296, "Recompute - Tool inventory check", Type = TestType.Manual)]
		public void Test_C123140 ()
		{
			// The finally block removes the copied tool list even if an assertion fails, so later
			// tests do not see it.
			try {
				// Copies a tool list into the lists folder, overwriting any earlier copy.
				File.Copy (tData + "bendtooling/test_C149208/Lindl_5230.btools", fluxDataPath + "bendtools/lists/Lindl_5230.btools", true);
				// Clears loaded settings and unloads machines so they load again with the copied
				// list in place before bend tech runs.
				Utils.RunScript ("Flux.FX.Settings = null; Flux.Machine.UnloadAll ();");

				Utils.PerformBendTech (tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057");

				// Reads the pieces of the third mount (index 2) of the first setup; the part must
				// produce at least three mounts or the script fails.
				var res = Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[2].Pieces) {result += a.ToString () + \" \";};");

				var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
				btnRecompute.Click ();
				// With mCheckInventory checked, recompute limits the pieces to what the inventory
				// holds, so the pieces of that mount must change.
				var e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mCheckInventory"))).AsCheckBox ();
				e.IsToggled = true;
				e.Parent.FindFirstChild ("mOK").Click ();

				Assert.True (Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[2].Pieces) {result += a.ToString () + \" \";};") != res);

				btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
				btnRecompute.Click ();
				// Unchecking the inventory check must give back the original pieces.
				e = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mCheckInventory"))).AsCheckBox ();
				e.IsToggled = false;
				e.Parent.FindFirstChild ("mOK").Click ();

				Assert.AreEqual (Utils.RunScriptWithOutput ("var result = \"\"; foreach (var a in Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[2].Pieces) {result += a.ToString () + \" \";};"), res);
			} finally {
				File.Delete (fluxDataPath + "bendtools/lists/Lindl_5230.btools");
			}
		}

		/// <summary>
		/// Keep setup
		/// </summary>
		[Test (297, "Recompute - Keep setup", Type = TestType.Automatic)]
		public void Test_C150514 ()
		{
			Utils.PerformBendTech (tData + "00.20.dxf", "120057");
			// Selecting the first mount through the script opens the floating element that
			// Utils.WaitForGlob waits for.
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[0], Flux.EModifiers.None);");

			var glob = Utils.WaitForGlob ();
			// Flipping the tool makes the setup differ from what a fresh bend tech run would
			// produce, so keeping it can be told apart from recomputing it.
			glob.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			Utils.CloseGlob (glob);

			// Saves the modified setup and waits until the file exists, since the comparison below
			// loads it.
			Utils.RunScript ("Flux.PartEditor.Current.Part.BendTech.Setups[0].Save (@\"" + tempPath + "temp.fxbsetup\");");
			Utils.WaitForFileExists (tempPath + "temp.fxbsetup");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// mKeepSetup is a radio button; checking it tells recompute to reuse the current setup
			// unchanged.
			var dlgKeepSetup = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mKeepSetup")));
			dlgKeepSetup.AsRadioButton ().IsChecked = true;
			dlgKeepSetup.Parent.FindFirstChild ("mOK").Click ();

			// IdenticalTo against the setup loaded from the saved file must be "True" after
			// recompute.
			var res = Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].IdenticalTo (Flux.BendSetup.Load (@\"" + tempPath + "temp.fxbsetup\"))).ToString ();");
			Assert.AreEqual (res, "True");
		}

		/// <summary>
		/// Use setup from file
		/// </summary>
		[Test (298, "Recompute - Use setup from file", Type = TestType.Automatic)]
		public void Test_C150512 ()
		{
			Utils.PerformBendTech (tData + "00.20.dxf", "120057");
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[0], Flux.EModifiers.None);");

			var glob = Utils.WaitForGlob ();
			glob.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			Utils.CloseGlob (glob);

			// The flipped setup is saved to file, then bend tech runs again on the same drawing so
			// the current part has the default setup and the flip exists only in the file.
			Utils.RunScript ("Flux.PartEditor.Current.Part.BendTech.Setups[0].Save (@\"" + tempPath + "temp.bsetup\");");

			Utils.PerformBendTech (tData + "00.20.dxf", "120057");
			Utils.WaitForFileExists (tempPath + "temp.bsetup");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// Clicking mSetupFromFile opens a file dialog found as a child named "Open" of the
			// option's parent window.
			var fileSetup = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mSetupFromFile")));
			fileSetup.Click ();
			var dlgOpenFile = Utils.FindElement (() => fileSetup.Parent.FindFirstChild (a => a.ByName ("Open")));
			Assert.IsNotNull (dlgOpenFile, "File dialog not opened");

			// The filter adds the control type because the dialog, its file name field and its
			// button share names; typing the full path then pressing Open selects the setup file.
			dlgOpenFile.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).Click ();
			Utils.Type (tempPath + "temp.bsetup");
			dlgOpenFile.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (ControlType.Button))).Click ();

			fileSetup.Parent.FindFirstChild ("mOK").Click ();

			// The recomputed setup must equal the one saved in temp.bsetup, proving it was taken
			// from the file.
			var res = Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].IdenticalTo (Flux.BendSetup.Load (@\"" + tempPath + "temp.bsetup\"))).ToString ();");
			Assert.AreEqual (res, "True");
		}

		/// <summary>
		/// Use setup from part
		/// </summary>
		[Test (299, "Recompute - Use setup from part", Type = TestType.Automatic)]
		public void Test_C150513 ()
		{
			Utils.PerformBendTech (tData + "00.20.dxf", "120057");
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[0], Flux.EModifiers.None);");

			var glob = Utils.WaitForGlob ();
			glob.FindFirstDescendant (a => a.ByName ("Flip Tool")).Click ();
			Utils.CloseGlob (glob);

			// The whole part is saved, then bend tech runs again so the flipped setup is held only
			// by the saved part.
			Utils.RunScript ("Flux.PartEditor.Current.Part.SaveFX (@\"" + tempPath + "temp.fx\");");

			Utils.PerformBendTech (tData + "00.20.dxf", "120057");
			Utils.WaitForFileExists (tempPath + "temp.fx");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			var partSetup = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mSetupFromPart")));
			partSetup.Click ();
			// mSetupFromPart reveals the mParts combo box; the saved part appears there under its
			// file name, "temp".
			var cbParts = partSetup.Parent.FindFirstChild (a => a.ByAutomationId ("mParts").And (a.ByControlType (ControlType.ComboBox)));
			Assert.IsNotNull (cbParts, "Parts dropdown not displayed");

			cbParts.AsComboBox().Select ("temp");
			// The dropdown is closed before clicking OK.
			cbParts.AsComboBox().Collapse ();
			partSetup.Parent.FindFirstChild ("mOK").Click ();

			// Compares with setup 0 of the part loaded back from temp.fx.
			var res = Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].IdenticalTo (Flux.FX.LoadPart (@\"" + tempPath + "temp.fx\").BendTech.Setups[0])).ToString ();");
			Assert.AreEqual (res, "True");
		}

		/// <summary>
		/// All tools from catalog
		/// </summary>
		[Test (300, "Recompute - All tools from catalog", Type = TestType.Automatic)]
		public void Test_C150518 ()
		{
			try {
				// Installs a tool inventory for library 1 by copying a text file over
				// inventory.curl.
				File.Copy (tData + "bendtooling/test_c150518.txt", fluxDataPath + "bendtools/1/inventory.curl", true);
				// Unloads library 1 along with settings and machines so the new inventory is read
				// on the next run.
				Utils.RunScript ("Flux.FX.Settings = null; Flux.BToolLibrary.Unload (1); Flux.Machine.UnloadAll ();");

				Utils.PerformBendTech (tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057");

				var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
				btnRecompute.Click ();

				var newSetup = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("mNewSetup"))).AsRadioButton ();
				// mNewSetup must be selected for the tool source options below to apply; it is set
				// only when not already checked.
				if (!newSetup.IsChecked) newSetup.IsChecked = true;
				var catalogTools = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cAllTools"))).AsRadioButton ();
				catalogTools.IsChecked = true;
				// Choosing cAllTools removes the inventory check option from the dialog, so
				// mCheckInventory must no longer be found.
				Assert.True (catalogTools.Parent.FindFirstChild ("mCheckInventory") == null, "catalogTools.Parent.FindFirstChild (\"mCheckInventory\") == null");

				catalogTools.Parent.FindFirstChild ("mOK").Click ();
				// The first lower mount (IsUpper false) must not use an "FEV" die; First throws if
				// the setup has no lower mount.
				Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a => !a.IsUpper).Tool.Name.Contains (\"FEV\")).ToString ();"), "False");
			} finally {
				// Deletes the inventory and unloads library 1 again so later tests load it without
				// the copied file.
				File.Delete (fluxDataPath + "bendtools/1/inventory.curl");
				Utils.RunScript ("Flux.FX.Settings = null; Flux.BToolLibrary.Unload (1); Flux.Machine.UnloadAll ();");
			}
		}

		/// <summary>
		/// Tools from 'All tools'
		/// </summary>
		[Test (301, "Recompute - Tools from 'All tools'", Type = TestType.Automatic)]
		public void Test_C150515 ()
		{
			try {
				File.Copy (tData + "bendtooling/test_c150515.btools", fluxDataPath + "bendtools/lists/test_c150515.btools", true);
				// Flushes cached tool lists so the copied list is found when bend tech runs.
				Utils.RunScript ("Flux.FX.Settings = null; Flux.BToolLists.Flush (); Flux.Machine.UnloadAll ();");

				Utils.PerformBendTech (tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057");

				var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
				btnRecompute.Click ();
				var useInventory = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cInventory")));
				// cInventory makes recompute choose tools from the tool lists, here including the
				// copied one.
				useInventory.AsRadioButton ().IsChecked = true;

				useInventory.Parent.FindFirstChild ("mOK").Click ();
				// With the copied list in use, the lower mount must not be an "FEV" die.
				Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a => !a.IsUpper).Tool.Name.Contains (\"FEV\")).ToString ();"), "False");
			} finally {
				File.Delete (fluxDataPath + "bendtools/lists/test_c150515.btools");
				Utils.RunScript ("Flux.FX.Settings = null; Flux.BToolLists.Flush (); Flux.Machine.UnloadAll ();");
			}
		}

		/// <summary>
		/// Tools from file
		/// </summary>
		[Test (302, "Recompute - Tools from file", Type = TestType.Automatic)]
		public void Test_C150516 ()
		{
			Utils.PerformBendTech (tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// cToolsFromFile opens a file dialog to pick a tool list directly instead of copying
			// it into the data folder.
			var toolsFromFile = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cToolsFromFile")));
			toolsFromFile.Click ();
			var dlgOpenFile = Utils.FindElement (() => toolsFromFile.Parent.FindFirstChild (a => a.ByName ("Open")));
			Assert.IsNotNull (dlgOpenFile, "File dialog not opened");

			dlgOpenFile.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).Click ();
			// Picks the same list that Test_C150515 copies in, yet here the lower mount is
			// expected to be an "FEV" die.
			Utils.Type (tData + "bendtooling\\test_c150515.btools");
			dlgOpenFile.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (ControlType.Button))).Click ();

			toolsFromFile.Parent.FindFirstChild ("mOK").Click ();
			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a => !a.IsUpper).Tool.Name.Contains (\"FEV\")).ToString ();"), "True");
		}

		/// <summary>
		/// Selected tools
		/// </summary>
		[Test (303, "Recompute - Selected tools", Type = TestType.Automatic)]
		public void Test_C150517 ()
		{
			Utils.PerformBendTech (tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057");

			var btnRecompute = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("recompute")));
			btnRecompute.Click ();
			// Clicking cSpecific shows one dropdown for the punch and one for the die; both must
			// appear.
			var specificTools = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cSpecific")));
			specificTools.Click ();
			var toolPunch = specificTools.Parent.FindFirstChild ("cSpecificPunch");
			var toolDie = specificTools.Parent.FindFirstChild ("cSpecificDie");
			Assert.IsNotNull (toolPunch, "Punch dropdown not displayed");
			Assert.IsNotNull (toolDie, "Die dropdown not displayed");

			// Only the die is chosen; the punch dropdown is left as the dialog sets it.
			toolDie.AsComboBox ().Select ("FEV W12/30 R1");
			toolDie.AsComboBox ().Collapse ();
			specificTools.Parent.FindFirstChild ("mOK").Click ();

			// The lower mount after recompute must use the die picked in the dropdown.
			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a => !a.IsUpper).Tool.Name.Contains (\"FEV W12/30 R1\")).ToString ();"), "True");
		}
	}
}
