/*
 * Smoke and regression tests for bend tooling: the double-V adapter's DV Shift option, station
 * switching, tool changes, box safety mode, machine installation and the flip-tool option. Each
 * test drives the Flux UI through FlaUI lookups, clicks and typed keys, and it reads or changes
 * the part model by sending script strings to Utils.RunScript. Many tests follow the same path:
 * select an object by script, wait for the glob panel, open Advanced only if the wanted button is
 * not already visible, then assert that an element is present or absent. Scripts that end by
 * assigning a variable named result are sent through RunScriptWithOutput, and the tests compare
 * the values they get back. Some tests compare a dumped automation tree in temp.txt against
 * expected text files under tData.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.Core.WindowsAPI;
using Flit;
using System.Linq;
using System.Windows;
using Button = FlaUI.Core.AutomationElements.Button;
using Clipboard = System.Windows.Clipboard;
using TextBox = FlaUI.Core.AutomationElements.TextBox;
using TreeItem = FlaUI.Core.AutomationElements.TreeItem;

namespace FluxTester;

partial class GlobTests
{
	/// <summary>
	/// Mounts an adapter on the die, changes it to the DV H50 tool, then checks that DV Shift
	/// appears and that clicking it moves the bending step's axis.
	/// </summary>
	[Test (313, "'DV shift' option should be displayed when double V adapter is mounted with only one die", Type = TestType.Smoke)]
	public void Test_C122268 ()
	{
		Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");

		// select die
		Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a=> a.Tool is Flux.BDie),Flux.EModifiers.None)");
		// Each WaitForGlob call here uses a five-second timeout, and the glob is fetched again
		// after every action that changes the selection or the tooling.
		var glob = Utils.WaitForGlob (timeout: 5);

		// open advanced menu
		if (glob.FindFirstDescendant (cf => cf.ByName ("Add Adapter")) == null)
			glob.FindFirstChild (cf => cf.ByName ("Advanced")).Click ();

		// mount adapter
		glob.FindFirstDescendant (cf => cf.ByName ("Add Adapter")).Click ();

		// change tool
		glob = Utils.WaitForGlob (timeout: 5);
		// The lookup is passed as a lambda, so FindElement evaluates it itself instead of
		// receiving an element that was already resolved.
		Utils.FindElement (() => glob.FindFirstDescendant (cf => cf.ByName ("Change Tool"))).Click ();

		var replaceTool = Utils.FindElement (() => Utils.MainWin.FindFirstChild (cf => cf.ByName ("BReplaceToolDlg")));
		var scrollViewer = Utils.FindElement (() => replaceTool.FindFirstChild (cf => cf.ByClassName ("ScrollViewer").And (cf.ByControlType (ControlType.Pane))));
		// A fixed one-second pause comes before reading the tool list; a missing tile would make
		// GetClickablePoint fail on null.
		Thread.Sleep (1000);
		// The tile's accessible name holds two label lines joined by a newline.
		var p = scrollViewer.FindFirstChild (cf => cf.ByName ("DV H50\nH50")).GetClickablePoint ();
		// Moves the click point upward by 40 scaled by Utils.DPI, for example 60 at a DPI factor
		// of 1.5, so the click lands above the label point.
		p.Offset (0, -40 * Utils.DPI);
		Utils.MouseClick (p);

		// select adapter
		Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a=> a.Tool is Flux.BDie),Flux.EModifiers.None)");
		// Uses the same selection script as for the die; the Advanced check below tests for Remove
		// instead of Add Adapter.
		glob = Utils.WaitForGlob (timeout: 5);

		// open advanced menu
		if (glob.FindFirstDescendant (cf => cf.ByName ("Remove")) == null)
			glob.FindFirstChild (cf => cf.ByName ("Advanced")).Click ();

		// check 'DV shift' option
		var dvShiftOption = glob.FindFirstDescendant (cf => cf.ByName ("DV Shift"));
		// The presence check runs before the click, so a missing option fails with this message
		// instead of a null reference.
		Assert.IsNotNull (dvShiftOption, "DV shift button not displayed");

		// check whether DV shift of 1 mm was applied
		var before = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();");
		dvShiftOption.Click ();
		var after = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();");
		Assert.True (before != after, "before != after");
	}

	/// <summary>
	/// Loads a saved diagram and expects no DV Shift option for the selected die.
	/// </summary>
	[Test (314, "'DV shift' option should not be displayed when double V adapter is mounted with two dies", Type = TestType.Smoke)]
	public void Test_C122269 ()
	{
		// select die
		Utils.OpenFile (Utils.tData + "bendtooling/test_c122269.fxdiag");
		Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a=> a.Tool is Flux.BDie),Flux.EModifiers.None)");
		var glob = Utils.WaitForGlob (timeout: 5);

		// open advanced menu
		if (glob.FindFirstDescendant (cf => cf.ByName ("Remove")) == null)
			glob.FindFirstChild (cf => cf.ByName ("Advanced")).Click ();

		// check 'DV shift' option
		var dvShiftOption = glob.FindFirstDescendant (cf => cf.ByName ("DV Shift"));
		// FindFirstDescendant yields null when nothing matches, so equality with null means the
		// option is absent.
		Assert.AreEqual (dvShiftOption, null);
	}

	/// <summary>
	/// Same steps as test 314 on a different diagram; the only check is that DV Shift is absent.
	/// </summary>
	[Test (315, "Foldbar should not protrudes through the die while using DV adapter", Type = TestType.Smoke)]
	public void Test_C122270 ()
	{
		// select die
		Utils.OpenFile (Utils.tData + "bendtooling/test_c122270.fxdiag");
		Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts.First (a=> a.Tool is Flux.BDie),Flux.EModifiers.None)");
		var glob = Utils.WaitForGlob (timeout: 5);

		// open advanced menu
		if (glob.FindFirstDescendant (cf => cf.ByName ("Remove")) == null)
			glob.FindFirstChild (cf => cf.ByName ("Advanced")).Click ();

		// check 'DV shift' option
		var dvShiftOption = glob.FindFirstDescendant (cf => cf.ByName ("DV Shift"));
		Assert.AreEqual (dvShiftOption, null);
	}

	[Test (316, "Station with DV adapter - Flux should perform DV shift when a bend op is switched from station 1 to 2 in", Type = TestType.Smoke)]
	public void Test_C122272 ()
	{
		// select op
		Utils.OpenFile (Utils.tData + "bendtooling/test_c122269.fxdiag");
		// Selects the first op itself instead of a mount, so the glob shows op properties such as
		// Station.
		Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0], Flux.EModifiers.None)");
		var glob = Utils.WaitForGlob (timeout: 5);
		var station = glob.FindFirstChild (cf => cf.ByName ("Station"));
		Assert.IsNotNull (station, "");
		var before = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();");
		// The combo box is taken as the child right after the Station label, so this relies on the
		// label and its editor being adjacent children of the glob.
		var rows = glob.FindAllChildren ().ToList ();
		var cb = rows [rows.IndexOf (station) + 1].AsComboBox ();
		cb.Select ("1");
		var after = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();");
		Assert.True (before != after, "before != after");
	}

	/// <summary>
	/// Adds a punch and die to op 2, swaps the die, then checks the tooltip dump and the console
	/// history for the radius/deduction message.
	/// </summary>
	[Test (2062, "Bend radius/deduction should be changed when switching between stations in a DV setup", Type = TestType.Regression)]
	public void Test_C122121 ()
	{
		var app = Utils.PerformBendTech (Utils.tData + "BendTooling/Test_C122121/Test_TOPS.fx", "120057");

		var tblNavigator = Utils.ExpandBendNavigator ();
		// Finds the navigator row for op 2 by its text; the point is kept for hovering later.
		var rowOp2 = tblNavigator.FindFirstDescendant (cf => cf.ByText ("2"));
		var rowOp2Point = rowOp2.GetClickablePoint ();
		Utils.MouseClick (rowOp2Point);
		// Menu item names keep their accelerator prefixes, such as "_B  Mount", and must match
		// exactly.
		app.FindFirstChild ("CmdBar").FindFirstChild (cf => cf.ByName ("add")).Click ();
		app.FindFirstDescendant (cf => cf.ByName ("_B  Mount")).Click ();
		app.FindFirstDescendant (cf => cf.ByName ("_C  Punch + Die")).Click ();

		// Ops[1] is the second op, matching the row clicked above.
		Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0], Flux.EModifiers.None)");
		var wnd = Utils.WaitForGlob (timeout: 5);

		// change die
		var changeToolBtn = wnd.FindFirstDescendant (cf => cf.ByName ("Change Tool"));
		Assert.IsNotNull (changeToolBtn, "Change tool button not found");
		changeToolBtn.Click ();
		var replaceTool = Utils.FindElement (() => Utils.MainWin.FindFirstChild (cf => cf.ByName ("BReplaceToolDlg")));
		Assert.IsNotNull (replaceTool, "Replace tool dialog not opened");
		var searchTxt = replaceTool.FindFirstChild (cf => cf.ByClassName ("FXSearchBox")).FindFirstChild (cf => cf.ByControlType (ControlType.Edit)).AsTextBox ();
		// Typing into the search box filters the die list; the 100 ms sleep gives it time to
		// update before the first entry is read.
		searchTxt.Text = "EV005,r1.6";
		Thread.Sleep (100);
		var tblDies = replaceTool.FindFirstChild (cf => cf.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
		// This offset is a fixed 50 upward and is not scaled by DPI, unlike the DV H50 click.
		tblDies.Offset (0, -50);
		Utils.MouseClick (tblDies);

		// Hovering back over op row 2 makes its tooltip appear.
		Utils.MouseMove (rowOp2Point);

		// tool tip opened
		var tip = Retry.Find (() => app.Parent.FindFirstChild (cf => cf.ByClassName ("Popup")), Utils.RetrySettings (timeout: 5));
		Utils.DumpAutomationElement (tip);
		// DumpAutomationElement output is compared through temp.txt, so this comparison must come
		// before temp.txt is reused below.
		Assert.AreTextFilesEqual (Utils.tData + "BendTooling/Test_C122121/airgapToolTip.txt", Utils.tempPath + "temp.txt");
		// The history dump writes to the same temp.txt; WaitForFileExists is called before the
		// file is read.
		Utils.RunScriptWithOutput ($"Flux.MConsole.DumpHistory (@\"{Utils.tempPath}temp.txt\"); var result = \"done\";");
		Utils.WaitForFileExists ();
		Assert.True (File.ReadAllText (Utils.tempPath + "temp.txt").Contains ("Bend radii and/or deductions were changed for some bends"), "File.ReadAllText (tempPath + \"temp.txt\").Contains (\"Bend radii and/or deductions were changed for some bends\")");
	}

	/// <summary>
	/// Dumps the Bend Settings glob and compares it with a stored expected file; test 2064 repeats
	/// this with different geometry and expected output.
	/// </summary>
	[Test (2063, "Flux should NOT use BOX safety mode unnecessarily for hem bends", Type = TestType.Regression)]
	public void Test_C144628 ()
	{
		var app = Utils.PerformBendTech (Utils.tData + "BendTooling/Test_C144628/TBF-0154.geo", "120057");

		app.FindFirstDescendant (cf => cf.ByName ("settings")).Click ();
		app.FindFirstDescendant (cf => cf.ByName ("A  Bend Settings")).Click ();
		// Takes the app's first child as the settings glob window; the assert only confirms it
		// holds a Bend Settings element.
		var glob = app.FindFirstChild ().AsWindow ();
		Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Bend Settings")), "");
		Utils.DumpAutomationElement (glob);
		Assert.AreTextFilesEqual (Utils.tData + "BendTooling/Test_C144628/boxSafetyMode.txt", Utils.tempPath + "temp.txt");

		// close glob
		app.FindFirstDescendant (cf => cf.ByAutomationId ("cCloseBtn")).Click ();
	}

	[Test (2064, "Flux should use BOX safety mode for hem bends when necessary", Type = TestType.Regression)]
	public void Test_C144629 ()
	{
		var app = Utils.PerformBendTech (Utils.tData + "BendTooling/Test_C144629/TBF-0154N.geo", "120057");

		app.FindFirstDescendant (cf => cf.ByName ("settings")).Click ();
		app.FindFirstDescendant (cf => cf.ByName ("A  Bend Settings")).Click ();
		var glob = app.FindFirstChild ().AsWindow ();
		Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Bend Settings")), "");
		Utils.DumpAutomationElement (glob);
		Assert.AreTextFilesEqual (Utils.tData + "BendTooling/Test_C144629/boxSafetyMode.txt", Utils.tempPath + "temp.txt");

		// close glob
		app.FindFirstDescendant (cf => cf.ByAutomationId ("cCloseBtn")).Click ();
	}

	/// <summary>
	/// Installs a machine from the Machines dialog and checks that a Toolmaster checkbox appears.
	/// </summary>
	[Test (2067, "Tool master check box should be displayed in the machine configuration dialog", Type = TestType.Regression)]
	public void Test_C144650 ()
	{
		try
		{
			Utils.OpenFlux ();
			var machines = Utils.OpenFluxDlg (Utils.FluxDBDlg.Machines);
			// The search text filters the available list before the machine is picked by its
			// display name.
			machines.FindFirstChild (cf => cf.ByClassName ("FXSearchBox")).FindFirstChild (cf => cf.ByControlType (ControlType.Edit)).AsTextBox ().Text = "120077";
			var macTool11 = machines.FindFirstChild ("cAvailable").FindFirstDescendant (cf => cf.ByName ("TruBend 5170 (6-axes) B23"));
			macTool11.Click ();
			var installBtn = machines.FindFirstChild ("cInstall");
			// Install is asserted enabled only after a machine has been selected.
			Assert.True (installBtn.IsEnabled, "installBtn.IsEnabled");
			installBtn.Click ();

			var cbToolmaster = machines.FindFirstChild (cf => cf.ByName ("Toolmaster"));
			Assert.IsNotNull (cbToolmaster, "Toolmaster checkbox not displayed");
		}
		finally
		{
			// ResetFluxData runs in finally, so it is called even when an assertion fails.
			Utils.ResetFluxData ();
		}
	}

	/// <summary>
	/// Same install steps as test 2067, then checks the Installed frame for an entry named by the
	/// searched id.
	/// </summary>
	[Test (2068, "Machine should show up immediately in 'Installed' list when it is installed", Type = TestType.Regression)]
	public void Test_C150722 ()
	{
		try
		{
			Utils.OpenFlux ();
			var machines = Utils.OpenFluxDlg (Utils.FluxDBDlg.Machines);
			machines.FindFirstChild (cf => cf.ByClassName ("FXSearchBox")).FindFirstChild (cf => cf.ByControlType (ControlType.Edit)).AsTextBox ().Text = "120077";
			var macTool11 = machines.FindFirstChild ("cAvailable").FindFirstDescendant (cf => cf.ByName ("TruBend 5170 (6-axes) B23"));
			macTool11.Click ();
			var installBtn = machines.FindFirstChild ("cInstall");
			Assert.True (installBtn.IsEnabled, "installBtn.IsEnabled");
			installBtn.Click ();

			var mac = machines.FindFirstChild ("cInstalledFrame").FindFirstChild (cf => cf.ByName ("120077"));
			Assert.IsNotNull (mac, "Installed machine not displayed");
		}
		finally
		{
			Utils.ResetFluxData ();
		}
	}

	/// <summary>
	/// Imports a custom tool from DXF, swaps it onto the first mount of a bent part, and checks for
	/// the Flip Tool option.
	/// </summary>
	[Test (2096, "Flux should display 'flip tool' option for custom tools which are not symmetric", Type = TestType.Regression)]
	public void Test_C120091 ()
	{
		try
		{
			Utils.OpenFlux ();
			var w = Utils.MainWin;
			var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");
			bToolsDlg.FindFirstDescendant (cf => cf.ByAutomationId ("btnActions")).Click ();
			// The import menu item is looked up on the main window instead of inside the tools
			// dialog.
			w.FindFirstDescendant (cf => cf.ByName ("G  Import from DXF")).Click ();
			var res = Utils.FindElement (() => bToolsDlg.FindFirstChild (cf => cf.ByName ("Open")));
			// The file dialog is driven by typing: the folder path into the location box, then the
			// file name, each confirmed with Return.
			res.FindFirstDescendant (cf => cf.ByName ("All locations")).Click ();
			Utils.Type (Utils.tData);
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.FindElement (() => res.FindFirstDescendant (cf => cf.ByControlType (ControlType.Edit).And (cf.ByName ("File name:"))))
				.Click ();
			Utils.Type ("OW320 Cut R0.5_90 H100.dxf");
			Utils.Type (Utils.KeyShort.RETURN);

			var toolArv = Utils.FindElement (() => w.FindFirstChild (cf => cf.ByName ("BToolArvDlg")));
			Assert.IsNotNull (toolArv, "Import tool dialog not opened");
			toolArv.FindFirstChild (cf => cf.ByName ("Confirm")).Click ();
			bToolsDlg.FindFirstChild ().Click (); // close dlg

			var app = Utils.OpenFile (Utils.tData + "00.01.dxf");
			Utils.SelectBendline (1);
			var bendglob = Utils.WaitForGlob (app);
			Assert.IsNotNull (bendglob, "Bendline glob not opened.");

			var txtBendAngle = bendglob.FindFirstChild ("BendAngle").AsTextBox ();
			// Tab commits the -88 angle before Escape leaves the glob.
			txtBendAngle.Text = "-88";
			Utils.Type (Utils.KeyShort.TAB);
			Utils.Type (Utils.KeyShort.ESCAPE);

			Utils.Type ("b");

			// select die
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None)");
			bendglob = Utils.WaitForGlob (timeout: 5);

			// change tool
			var changeToolBtn = bendglob.FindFirstDescendant (cf => cf.ByName ("Change Tool"));
			Assert.IsNotNull (changeToolBtn, "Change tool button not found");
			changeToolBtn.Click ();
			var replaceTool = Utils.FindElement (() => Utils.MainWin.FindFirstChild (cf => cf.ByName ("BReplaceToolDlg")));
			Assert.IsNotNull (replaceTool, "Replace tool dialog not opened");
			replaceTool.FindFirstChild (cf => cf.ByClassName ("FXSearchBox"))
				.FindFirstChild (cf => cf.ByControlType (ControlType.Edit)).AsTextBox ().Text = "OW320,R0.5";
			Thread.Sleep (100);
			var tblDies = replaceTool.FindFirstChild (cf => cf.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
			// Here the point moves 50 downward, the opposite of the die swap in test 2062.
			tblDies.Offset (0, 50);
			Utils.MouseClick (tblDies);

			// select tool arv
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None)");

			// check flip tool option
			Assert.IsNotNull (bendglob.FindFirstDescendant (cf => cf.ByName ("Flip Tool")), "Flip tool option not displayed.");
		}
		finally
		{
			// Flux is closed before the two tool files under bendtools/0 are deleted.
			Utils.CloseFlux ();
			File.Delete (Utils.fluxDataPath + "bendtools/0/inventory.curl");
			File.Delete (Utils.fluxDataPath + "bendtools/0/bendtools.curl");
		}
	}
}
