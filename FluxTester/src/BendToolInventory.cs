using System;
using System.IO;
using System.Linq;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Tools;
using Flit;

namespace FluxTester;

[TestFixture (10, "Bend Tool Inventory Tests", Module = "SelveNia")]
partial class BendToolInventory {
	[TestInitialize]
	private void Setup ()
	{
		Utils.OpenFlux (false, "");
	}

	[TestCleanUp]
	private void tearDown ()
	{
		// Nothing to clean up if the main window never opened. Without this guard the cleanup
		// would throw and hide the test's own failure.
		if (Utils.MainWin == null) return;

		var bToolsDlg = Utils.MainWin.FindFirstChild (a => a.ByName ("BToolsDlg"));
		// The dialog may already be closed by the test, hence the null-conditional.
		bToolsDlg?.FindFirstChild ("cCloseBtn").Click (false);

		// Removes the inventory file that the zero-stock tests write when they save, so later
		// tests start with stock again.
		File.Delete(fluxDataPath + "/bendtools/1/inventory.curl");

		Utils.RunScript ("Flux.BToolLibrary.Unload (1);");
		// Uninstalls library 0 and waits on script output, so the uninstall is finished before the
		// next test opens Flux.
		Utils.RunScriptWithOutput ("Flux.BToolLibrary.Uninstall (0, true); var result = \"done\";");
	}

	[FixtureInitialize]
	private void PreSetup()
	{
		// Runs once per fixture so every test starts from the same Flux data.
		Utils.ResetFluxData();
	}

	[Test (81, "Flux should NOT crash on discarding changes to the name of a named tool list", Type = TestType.Crash)]
	public void Test_C118017()
	{
		/*
		    Initial Setup:
			1.Copy attached tool list XXX.btoolsfile into C:\ProgramData\...\Flux Data\Bendtools\Lists\
			2.Start Flux
		    Steps¶

			1.File->Open=>Flux DB=>Bend Tools
			2.Select tool list Untitled
			3.Click on add tool button and in the resulting dialog select OW201 and type 52 and click ok
			4.Then select "Add All"
			5.Then select XXX tool list
			6.Then click on rename tool list
			7.Enter "Untitled2" and click OK
			8.In the popup select "Discard"
			9.Then File->Open=>Flux DB=>Bend Tools
		*/
		// Prep
		string fileContents = "(BToolList){ Guid:9aba5c80-6710-4263-8a4a-c4595db7d10d  Machines:[ 120057] " +
		                      "Data:< \"2c6243e8 - 4eb7 - 494a - a17d - 7c28d666bc1c | OW201 / K R1 / 86 H120\"=2,2x10," +
		                      "2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100,4xG25,4xG25/26 " +
		                      "\"a258b3a8 - 91cf - 4865 - a0a4 - d631a869b6fd | EV004 W12 / 30 R1\"=2,2x10,2x15,2x20,4x25," +
		                      "2x30,2x35,2x40,2x45,2x50,6x100,2x200,2x300,4x500,4xV25 >}";

		// The list file name becomes the list name shown in the dropdown, which is why "C144528"
		// is selected below.
		File.WriteAllText (fluxDataPath + "Bendtools/Lists/C144528.btools",fileContents);
		// Flushes the cached lists so the new file is picked up without restarting Flux.
		Utils.RunScriptWithOutput("Flux.BToolLists.Flush (); var result = \"done\";");

		// Test steps
		var window = Utils.MainWin;
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);

		// Re-fetched as the main window's first child, which is expected to be the open bend-tools
		// dialog.
		bToolsDlg = window.FindFirstChild();
		var combobox = bToolsDlg.FindFirstChild("cbCollection").AsComboBox();

		combobox.Select("C144528");
		combobox.Collapse();

		bToolsDlg.FindFirstChild("imgRename").Click(false);// pencil icon
		// Gives the rename text box time to appear after the pencil click.
		System.Threading.Thread.Sleep(200);
		bToolsDlg.FindFirstChild("txtRename").AsTextBox().Text = "Untitled2";
		bToolsDlg.FindFirstChild("imgOK").Click(false);

		var txtbox = bToolsDlg.FindFirstChild(a => a.ByClassName("FXSearchBox")).FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox();
		txtbox.Text = "OW201,R1,H120";

		// "Add all" button
		bToolsDlg.FindFirstChild(a => a.ByName("Add All")).Click(false);

		// The first child of the dialog is clicked to close it. Unsaved edits then raise the save
		// prompt found next.
		bToolsDlg.FindFirstChild ().Click (false);
		var dlg = bToolsDlg.FindFirstChild();

		// The prompt's first child carries the name "!", which identifies the unsaved-changes
		// warning.
		Assert.AreEqual(dlg.FindFirstChild().Name, "!");
		dlg.FindFirstChild(a => a.ByName("Discard")).Click (false);

		bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);

		// Reopening the dialog after Discard is the step that used to crash, so the crash check
		// comes right after it.
		bool crashed = Utils.FluxCrashed (true);
		Assert.False(crashed,"Utils.FluxCrashed ()");
		// Removes the list file and flushes again so the list does not leak into other tests.
		File.Delete(fluxDataPath + "Bendtools/Lists/C144528.btools");
		Utils.RunScriptWithOutput("Flux.BToolLists.Flush (); var result = \"done\";");
	}

	[Test (202, "Verify bend tool lists can be deleted", Type = TestType.Smoke)]
	public void Test_C118018()
	{
		/*
		    Initial Setup:
			1.Copy attached tool list XXX.btoolsfile into C:\ProgramData\...\Flux Data\Bendtools\Lists\
			2.Start Flux
		    Steps¶

			1.File->Open=>Flux DB=>Bend Tools
			2.Select e.g tool list XXX from dropdown box
			3.Click on tool list actions gear icon
			4.Select Delete option
			5.Click yes in the popup
		*/
		// Prep
		string fileContents = "(BToolList){ Guid:9aba5c80-6710-4263-8a4a-c4595db7d10d  Machines:[ 120057] " +
		                      "Data:< \"2c6243e8 - 4eb7 - 494a - a17d - 7c28d666bc1c | OW201 / K R1 / 86 H120\"=2,2x10," +
		                      "2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100,4xG25,4xG25/26 " +
		                      "\"a258b3a8 - 91cf - 4865 - a0a4 - d631a869b6fd | EV004 W12 / 30 R1\"=2,2x10,2x15,2x20,4x25," +
		                      "2x30,2x35,2x40,2x45,2x50,6x100,2x200,2x300,4x500,4xV25 >}";
		File.WriteAllText (fluxDataPath + "Bendtools/Lists/C144528.btools",fileContents);
		Utils.RunScriptWithOutput("Flux.BToolLists.Flush (); var result = \"done\";");

		var window = Utils.MainWin;
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);

		var combobox = bToolsDlg.FindFirstChild("cbCollection").AsComboBox();
		combobox.Select("C144528");
		combobox.Collapse();
		//Delete the tool list
		bToolsDlg.FindFirstDescendant(a => a.ByAutomationId ("btnActions")).Click (false);
		// Waits for the actions menu to open before its item is searched for.
		System.Threading.Thread.Sleep (250);
		// Menu items are looked up from the main window because the popup is not a descendant of
		// the dialog.
		window.FindFirstDescendant(a => a.ByName ("C  Delete Tool-list")).Click (false);

		var res = window.FindFirstChild ();
		// Waits for the top child of the main window to change, which means the delete
		// confirmation has opened. It polls every 0.2 s for up to 4 s and does not throw on
		// timeout, so a confirmation that never shows fails on the "?" assert below.
		Retry.WhileTrue (() => window.FindFirstChild () == res, TimeSpan.FromSeconds (4), TimeSpan.FromSeconds (0.2), false, false, "Confirmation dlg not displayed");
		res = window.FindFirstChild ();
		// "?" identifies the yes/no confirmation prompt.
		Assert.AreEqual (res.FindFirstChild ().Name, "?");
		res.FindFirstChild (a => a.ByName ("Yes")).Click (false);
		bToolsDlg.FindFirstChild ().Click (false);

		//Verify the tool list is deleted
		bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);

		bToolsDlg.FindFirstChild("cbCollection").Click (false);
		// With the dropdown open, the deleted list must not appear among the items.
		Assert.AreEqual(bToolsDlg.FindFirstChild().FindFirstChild(a => a.ByName("C144528")), null);
		// Escape closes the open dropdown so the close button can be reached.
		Utils.Type (Utils.KeyShort.ESCAPE);
		bToolsDlg.FindFirstChild("cCloseBtn").Click (false);

		// Deleting the list must also remove its file from disk.
		Assert.False(File.Exists(fluxDataPath + "Bendtools/Lists/C144528.btools"),"File.Exists (fluxDataPath + \"Bendtools/Lists/C144528.btools\")");
	}

	[Test (203, "Save button should not be displayed when there is no change to the tool list and empty tool list should not be saved", Type = TestType.Regression)]
	public void Test_C118019()
	{
	/*
		    Initial Setup: 1.Copy attached tool list untitled.btoolfile into C:\ProgramData\...\Flux Data\Bendtools\lists\
							2.Start Flux

		    Steps:

			1.Tool->Bend Tool Catalog->Manage tool inventory

			2.Select tool list Untitled from drop down

			3.Click delete icon

			4.Click on dropdown and verify there is a "Save on close" button and no "Save" button at the bottom of the screen
			   Verify  IP-09-M43-T240 IC tool is in the tool list and remove it.

			5.Verify a warning is displayed that the layer named Untitled will be deleted when dialog is closed

			6.Save is not displayed if no tools remain in the list


			Click on dropdown and verify there is a "Save" button and no "Save on close" button at the bottom of the screen

			8.Verify whenever you add a tool to tool list the tools get reordered

			9.Now selected tool list should be Untitled1 in the dropdown box at the bottom

			10.Toolboxes in left panel should contain Untitled option
		*/
		//Prep
		var window = Utils.MainWin;
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);

		// Test steps
		bToolsDlg = window.FindFirstChild();
		bToolsDlg.FindFirstDescendant(a => a.ByAutomationId ("btnActions")).Click (false);
		// Creating a second new list while the first one is empty triggers the warning checked
		// next.
		window.FindFirstDescendant(a => a.ByName ("B  New Tool-list")).Click (false);
		bToolsDlg.FindFirstChild ("btnSave").Click (false);

		bToolsDlg.FindFirstDescendant(a => a.ByAutomationId ("btnActions")).Click (false);
		window.FindFirstDescendant(a => a.ByName ("A  New Tool-list")).Click (false);
		// Utils.FindElement is used because the warning appears asynchronously.
		var tWarn = Utils.FindElement(() => bToolsDlg.FindFirstChild().FindFirstDescendant(a => a.ByName("Empty tool lists will be deleted.")));
		Assert.IsNotNull (tWarn,"Warning not displayed");

		//Add a tool and verify the save button is displayed
		bToolsDlg.FindFirstChild().FindFirstChild(a => a.ByName ("Discard")).Click (false);
		var txtbox = bToolsDlg.FindFirstChild(a => a.ByClassName("FXSearchBox")).FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox();
		txtbox.Text = "OW201,R1,H120";
		// "Add all" button, with no delay, causes a crash here - probably due to Add all doing all work in the
		// Engine thread. Reduced the chance of it occurring by storing and updating a new structure to match data, 
		// but the crash can still occur with very fast computers. .
		bToolsDlg.FindFirstChild(a => a.ByName("Add All")).Click (false);
		bToolsDlg.FindFirstChild ("btnSave").Click (false);

		// Selecting "<All Tools>" unloads the current list so its file is not locked before
		// Untitled1 is reselected.
		bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("cbCollection")).AsComboBox ().Select ("<All Tools>");// Unload the tool list to avoid locking the file

		bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("cbCollection")).AsComboBox ().Select ("Untitled1");
		// The list was just saved and reloaded with no changes, so the Save button must not exist.
		Assert.AreEqual (bToolsDlg.FindFirstChild ("btnSave"), null);
		bToolsDlg.FindFirstChild ("cCloseBtn").Click (false);

		// Recreates an empty lists folder so the Untitled lists saved here do not reach other
		// tests.
		Directory.Delete(fluxDataPath + "bendtools/lists", true);
		Directory.CreateDirectory(fluxDataPath + "bendtools/lists");
		Utils.RunScript("Flux.BToolLists.Flush ();");
		}

	[Test (102, "Selected tool information should be displayed in inventory panel ", Type = TestType.Smoke)]
	public void Test_C84526()
	{
		//Open bend tools dlg
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");

		//Search for ow200_r1
		// "2c6243e8-4eb7-494a-a17d-7c28d666bc1c"  ,"OW200/K R1.6/86 H120" = 2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100,4xG25,4xG25/26
		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("OW200_r1");
		// Waits for the search filter to apply before results are looked up.
		System.Threading.Thread.Sleep (400);

		//Select the tool and veify info is displayed
		var toolName = bToolsDlg.FindFirstChild (a => a.ByName ("OW200/K R1.6/86 H119.2"));
		// The tool info element is named by its fields joined with newlines.
		var toolInfo = bToolsDlg.FindFirstChild (a => a.ByName ("OW200_R16\n119.2\n1.6\n86\n800\n"));
		Assert.IsNotNull (toolName, "Selected tool info not displayed.");
		Assert.IsNotNull (toolInfo, "");

		bToolsDlg.FindFirstChild ().Click (false);
		}

	[Test (116, "Custom tool lengths should be displayed when adding a tool to tool list", Type = TestType.Regression)]
	public void Test_C123208()
	{
		// Initial setup:

		var part = Utils.OpenFile (Utils.tData + "00.01.dxf", false);
		Utils.OpenFile (Utils.tData + "bendtooling/c25474.fxdiag", false);

		// Steps:
		//Open bend tools dlg
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");

		//Search for ow201_r16
		// "2c6243e8-4eb7-494a-a17d-7c28d666bc1c  ,"OW201/K R1.6/86 H120" = 2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100,4xG25,4xG25/26
		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("OW201_r16");
		System.Threading.Thread.Sleep (400);

		//Verify the custom tool length is displayed
		var toolLength = bToolsDlg.FindAllChildren (a => a.ByClassName ("ScrollViewer"))[1].FindFirstChild (a => a.ByName ("400"));
		// The dialog is closed before the assert so that a failure does not leave it open for the
		// next test.
		bToolsDlg.FindFirstChild ().Click (false);
		Assert.IsNotNull (toolLength, "Custom tool length not displayed.");
		Utils.ClosePart (false);
		}

	[Test (146, "No tools should be listed when the search text does not match with any of the tools", Type = TestType.Full)]
	public void Test_C84534()
	{
		//Open bend tools dlg
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");

		//Search for invalid tool name
		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("none");
		Utils.Type (Utils.KeyShort.TAB);
		System.Threading.Thread.Sleep (400);

		//No tool is displayed
		var panes = bToolsDlg.FindAllChildren (a => a.ByClassName ("ScrollViewer"));
		// With no search results only one ScrollViewer is left. A second one appears when a tool
		// matches, as the [1] index in the custom-length test relies on.
		Assert.True (panes.Length == 1, "panes.Length == 1");
		var capture = bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).Parent.Capture ();
		// The offsets are multiplied by Utils.DPI so the sampled point stays at the same visual
		// spot at any display scaling.
		var col = capture.GetPixel (capture.Width - 2 * Utils.DPI, 2 * Utils.DPI);
		capture.Dispose ();
		bToolsDlg.FindFirstChild ("cCloseBtn").Click (false);
		// Samples one pixel near the right edge of the search box's parent, 2 DPI units in from
		// the edge and from the top. The expected ARGB value is the colour the box shows when the
		// search finds no match.
		Assert.AreEqual(col.ToArgb (), -1211097);
		}

	[Test (147, "Parts with zero inventory should be listed when searching by name in catalog when 'include tools with no inventory' is enabled", Type = TestType.Full)]
	public void Test_C84536()
	{
		//Open bend tools dlg
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");

		//Search for ow201_r1
		// "2c6243e8-4eb7-494a-a17d-7c28d666bc1c  ,"OW201/K R1.6/86 H120" = 2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100,4xG25,4xG25/26
		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("ow201_r1");
		System.Threading.Thread.Sleep (400);

		//Reset the tool inventory of the tool to zero
		bToolsDlg.FindFirstChild (a => a.ByName ("Reset to Zero")).Click (false);
		// Saves the zero inventory and writes the inventory file that tearDown later deletes.
		bToolsDlg.FindFirstChild ("btnSave").Click (false);

		bToolsDlg.FindFirstChild ().Click (false);

		// The dialog is reopened so the search runs on the saved inventory and not on unsaved
		// edits.
		bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");
		//Enable 'include tools with no inventory'
		bToolsDlg.FindFirstChild ("chkZero").AsCheckBox ().IsToggled = true;

		// Search for ow201_r1

		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("ow201_r1");
		System.Threading.Thread.Sleep (400);

		var toolName = bToolsDlg.FindFirstChild (a => a.ByName ("OW201/K R1.6/86 H119.4"));
		var toolInfo = bToolsDlg.FindFirstChild (a => a.ByName ("OW201_R16\n119.4\n1.6\n86\n800\n"));
		// ow201_r1 with 0 inventory is still listed.
		bToolsDlg.FindFirstChild ().Click (false);

		Assert.IsNotNull (toolName, "Selected tool info not displayed.");
		Assert.IsNotNull (toolInfo, "");
		}

	[Test (148, "Parts with zero inventory should not be listed when  'include tools with no inventory' is disabled", Type = TestType.Full)]
	public void Test_C84535()
	{
		//Open bend tools dlg
		var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");

		//Search for ow201_r1
		// "2c6243e8-4eb7-494a-a17d-7c28d666bc1c  ,"OW201/K R1.6/86 H120" = 2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100,4xG25,4xG25/26
		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("ow201_r1");
		System.Threading.Thread.Sleep (400);

		//Reset the tool inventory of the tool to zero
		bToolsDlg.FindFirstChild (a => a.ByName ("Reset to Zero")).Click (false);
		bToolsDlg.FindFirstChild ("btnSave").Click (false);

		bToolsDlg.FindFirstChild ().Click (false);
		bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
		Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");
		//Disable 'include tools with no inventory' is checkbox
		bToolsDlg.FindFirstChild ("chkZero").AsCheckBox ().IsToggled = false;

		//Search for ow201_r1
		bToolsDlg.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox().Enter ("ow201_r1");
		System.Threading.Thread.Sleep (400);

		//Verify the tool has zero quantity and not displayed in search results
		var toolName = bToolsDlg.FindFirstChild (a => a.ByName ("OW201/K R1.6/86 H119.4"));
		var toolInfo = bToolsDlg.FindFirstChild (a => a.ByName ("OW201_R16\n119.4\n1.6\n86\n800\n"));
		bToolsDlg.FindFirstChild ().Click (false);

		// With zero stock and the checkbox off, neither the tool name nor its info may be found.
		Assert.AreEqual (toolName, null);
		Assert.AreEqual (toolInfo, null);
		}

	[Test (181, "Flux should NOT import arv files with missing profile drawings ", Type = TestType.Regression)]
	public void Test_C144595()
	{
		// Library 0 is removed first so the directory check at the end reflects only this import.
		Utils.RunScript ("Flux.BToolLibrary.Uninstall (0, true);");
		var window = Utils.MainWin;

		//1.Flux->File->Import->ARV file (*.arv)
		window.FindFirstDescendant(a => a.ByAutomationId ("menuFile")).Click (false);
		window.FindFirstDescendant(a => a.ByAutomationId ("menuImport")).Click (false);
		// Gives the Import submenu time to open.
		System.Threading.Thread.Sleep (100);
		window.FindFirstDescendant(a => a.ByAutomationId ("menuImportBTool")).Click (false);

		//2.Select multiple files
		var ofdlg = Utils.FindElement (() => window.FindFirstChild (a => a.ByName ("Open")));
		// Two quoted paths separated by a space let the file dialog open both files at once.
		string fpath = "\"" + Utils.tData + "test_c144595\\OW_WILA_R1_28_H160.6.arv\" " + "\"" + Utils.tData + "test_c144595\\OW_WILA023_R1_86_H163.arv\"";
		ofdlg.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit"))).AsTextBox().Text = fpath;
		ofdlg.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (ControlType.Button))).Click (false);

		var bToolsDlg = Utils.FindElement (() => window.FindFirstChild (a => a.ByName ("BToolArvDlg")));
		Assert.IsNotNull (bToolsDlg.FindFirstDescendant (a => a.ByName ("Failed to Import")), "Failed to import not displayed.");
		// Both files must be listed as failed because their front profile drawing is missing.
		Assert.IsNotNull (bToolsDlg.FindFirstDescendant (a => a.ByName ("OW_WILA_R1_28_H160.6.arv (Front profile missing: 17)")), "");
		Assert.IsNotNull (bToolsDlg.FindFirstDescendant (a => a.ByName ("OW_WILA023_R1_86_H163.arv (Front profile missing: 17)")), "");
		//3.Click ok
		bToolsDlg.FindFirstChild ("cConfirm").Click (false);

		//Verify Flux does not import the file with missing profile drawing
		Assert.False(Directory.Exists(fluxDataPath + "bendtools/0"),"Directory.Exists (fluxDataPath + \"bendtools/0\")");
		}
	}
