/*
 * UI automation tests that drive the Flux bend tools dialog through FlaUI. They import custom
 * tools from DXF or ARV files, build, rename and clone tool lists, and delete a custom tool. Each
 * test opens the dialog with Utils.OpenFluxDlg, clicks btnActions and picks a popup menu entry by
 * its displayed name. It then types a path into the standard Open dialog, which appears as a child
 * of the bend tools dialog, and confirms the import dialog BToolArvDlg. Results are checked in the
 * saved bendtools.curl under fluxDataPath, in elements of the dialog, or in temp.txt under
 * tempPath. Steps are ordered by the UI's own flow, so each one waits, by a fixed sleep or by
 * Utils.FindElement retrying, for the previous one's window or menu to appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using Flit;

namespace FluxTester
{
	partial class BendToolInventory
	{
		/// <summary>
		/// Imports the DXF file without the C suffix and expects the saved tool's segment to be
		/// written with Kind:Custom.
		/// </summary>
		[Test (6017, "Flux should add horn segments as custom segments if the front profiles are not valid front profiles", Type = TestType.Manual)]
		public void Test_C144596 ()
		{
			// Popup menu items are searched from the main window, not from the dialog, so both
			// elements are needed.
			AutomationElement mainWin = Utils.MainWin;
			AutomationElement openFileDlg;

			#region Import custom tool

			AutomationElement frm = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			Assert.IsNotNull (frm, "Bend tools dialog not opened.");

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			// The sleeps give the actions menu time to open and the file dialog time to appear;
			// the steps take fixed pauses instead of waiting for elements.
			Thread.Sleep (100);
			mainWin.FindFirstDescendant (a => a.ByName ("G  Import from DXF")).Click ();
			Thread.Sleep (400);

			// The Open dialog is taken as the dialog's first child, and the name assertion stops
			// the test before a path is typed into some other window.
			openFileDlg = frm.FindFirstChild ();
			Assert.AreEqual (openFileDlg.Name, "Open");
			// The path is set straight into the File name edit box, built from Utils.tData plus a
			// folder and file under it.
			openFileDlg.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit"))).AsTextBox ().Text = Utils.tData + "test_c144595\\OW_WILA_R1_28_H160.6.dxf";
			openFileDlg.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Button))).Click ();

			// FindElement retries the lookup until the import dialog has opened after the file is
			// chosen.
			AutomationElement frm2 = Utils.FindElement (() => mainWin.FindFirstChild (a => a.ByName ("BToolArvDlg")));
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByAutomationId ("cLImported")), "Imported Tools not displayed.");
			// The imported tool is looked up by its display name, which differs from the file
			// name.
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByName ("OW/WILA R1/28 H160.6")), "");
			frm2.FindFirstChild ("cConfirm").Click ();

			// Confirming writes the inventory file, so the test waits for it, passing a limit of
			// 10, before reading it.
			Utils.WaitForFileExists (fluxDataPath + "bendtools/0/bendtools.curl", 10);

			// Index 11 is the twelfth line; ReadAllLines returns an array, so a shorter file
			// throws instead of failing the assertion.
			string s = File.ReadAllLines (fluxDataPath + "bendtools/0/bendtools.curl") [11];
			// Contains compares exactly, so the doubled spaces between fields must match the
			// written file.
			Assert.True (s.Contains ("{ Kind:Custom  Length:100  Qty:1  Shapes:["), "t.Contains (\"{ Kind:Custom  Length:100  Qty:1  Shapes:[\")");
			#endregion
		}


		/// <summary>
		/// Same steps as Test_C144596, but with the DXF file whose name ends in C, and the segment
		/// is expected as Kind:LeftEar.
		/// </summary>
		[Test (6018, "Flux should add custom horn segments as 'horn' segments if the front profiles are valid front", Type = TestType.Manual)]
		public void Test_C144597 ()
		{
			AutomationElement mainWin = Utils.MainWin; AutomationElement openFileDlg;

			#region Import custom tool

			AutomationElement frm = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			Assert.IsNotNull (frm, "Bend tools dialog not opened.");

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			Thread.Sleep (100);
			mainWin.FindFirstDescendant (a => a.ByName ("G  Import from DXF")).Click ();
			Thread.Sleep (400);

			openFileDlg = frm.FindFirstChild ();
			Assert.AreEqual (openFileDlg.Name, "Open");
			// The file name is the only input that differs from the previous test.
			openFileDlg.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit"))).AsTextBox ().Text = Utils.tData + "test_c144595\\OW_WILA_R1_28_H160.6C.dxf";
			openFileDlg.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Button))).Click ();

			AutomationElement frm2 = Utils.FindElement (() => mainWin.FindFirstChild (a => a.ByName ("BToolArvDlg")));
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByAutomationId ("cLImported")), "Imported Tools not displayed.");
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByName ("OW/WILA R1/28 H160.6")), "");
			frm2.FindFirstChild ("cConfirm").Click ();

			Utils.WaitForFileExists (fluxDataPath + "bendtools/0/bendtools.curl", 10);

			string s = File.ReadAllLines (fluxDataPath + "bendtools/0/bendtools.curl") [11];
			Assert.True (s.Contains ("{ Kind:LeftEar  Length:100  Qty:1  Shapes:["), "t.Contains (\"{ Kind:LeftEar  Length:100  Qty:1  Shapes:[\")");
			#endregion
		}

		/// <summary>
		/// Imports a custom DXF tool and then an ARV tool, checking the quantity shown for the tool
		/// after each import.
		/// </summary>
		[Test (6019, "Flux should add one set to the inventory when a custom tool is imported", Type = TestType.Broken)]
		public void Test_C144601 ()
		{
			AutomationElement mainWin = Utils.MainWin; AutomationElement openFileDlg; AutomationElement frm2;

			#region Import custom tool

			AutomationElement frm = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			// The dialog element returned by OpenFluxDlg is replaced by a lookup of BToolsDlg
			// under the main window.
			frm = mainWin.FindFirstChild (a => a.ByName ("BToolsDlg"));
			Assert.IsNotNull (frm, "Bend tools dialog not opened.");

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			Thread.Sleep (100);
			mainWin.FindFirstDescendant (a => a.ByName ("G  Import from DXF")).Click ();
			Thread.Sleep (400);

			openFileDlg = frm.FindFirstChild ();
			Assert.AreEqual (openFileDlg.Name, "Open");
			openFileDlg.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit"))).AsTextBox ().Text = Utils.tData + "test_c144595\\OW_WILA_R1_28_H160.6C.dxf";
			openFileDlg.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Button))).Click ();

			frm2 = Utils.FindElement (() => mainWin.FindFirstChild (a => a.ByName ("BToolArvDlg")));
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByAutomationId ("cLImported")), "Imported Tools not displayed.");
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByName ("OW/WILA R1/28 H160.6")), "");
			frm2.FindFirstChild ("cConfirm").Click ();

			// The second ScrollViewer child (index 1) holds the quantity entries; after the DXF
			// import a "2 ×" entry is expected.
			Assert.IsNotNull (frm.FindAllChildren (a => a.ByClassName ("ScrollViewer")) [1].FindFirstChild (a => a.ByName ("2 ×")), ""); // Image: H160.6 (2)
			#endregion

			#region Import ARV tool

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			Thread.Sleep (100);
			// The ARV import goes through the same Open and BToolArvDlg steps, with no check of
			// the imported tool's name in that dialog.
			mainWin.FindFirstDescendant (a => a.ByName ("F  Import from ARV")).Click ();
			Thread.Sleep (400);

			openFileDlg = frm.FindFirstChild ();
			Assert.AreEqual (openFileDlg.Name, "Open");
			openFileDlg.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit"))).AsTextBox ().Text = Utils.tData + "test_c144595\\OW320-F_R1_0_28_H100_1285694.arv";
			openFileDlg.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Button))).Click ();

			frm2 = Utils.FindElement (() => mainWin.FindFirstChild (a => a.ByName ("BToolArvDlg")));
			Assert.IsNotNull (frm2.FindFirstDescendant (a => a.ByAutomationId ("cLImported")), "Imported Tools not displayed.");
			frm2.FindFirstChild ("cConfirm").Click ();

			// Typing into the first TextBox filters the tool list, and the pause lets the filter
			// apply before the lookup.
			frm.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox ().Enter ("ow320");
			Thread.Sleep (300);

			Assert.IsNotNull (frm.FindFirstChild (a => a.ByName ("OW320-F R1/28 13.5/H100 1285694")), "Custom ARV tool not displayed");

			// After the ARV import the same ScrollViewer is expected to show "1 ×".
			Assert.IsNotNull (frm.FindAllChildren (a => a.ByClassName ("ScrollViewer")) [1].FindFirstChild (a => a.ByName ("1 ×")), ""); // Image: H160.6 (1)
			#endregion
		}

		/// <summary>
		/// Creates a tool list, renames it, checks the new name in the list picker before and after
		/// saving and reopening, then removes all tool lists.
		/// </summary>
		[Test (6020, "Renaming a bend tool list shoule be visible immediately", Type = TestType.Regression)]
		public void Test_C144631 ()
		{
			AutomationElement mainWin = Utils.MainWin;
			AutomationElement frmToolBend = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			frmToolBend.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			Thread.Sleep (100);
			mainWin.FindFirstDescendant (a => a.ByName ("B  New Tool-list")).Click ();
			Thread.Sleep (250);

			frmToolBend.FindFirstChild ("chkZero").AsCheckBox ().IsToggled = true;
			// The filter takes comma-separated terms, and Add All adds what the filter leaves
			// visible.
			frmToolBend.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox ().Enter ("ow201,r1,h120");
			Thread.Sleep (250);
			frmToolBend.FindFirstChild (a => a.ByName ("Add All")).Click ();

			// Rename is done with keystrokes into the focused field, and RETURN commits the name.
			frmToolBend.FindFirstChild ("imgRename").Click ();
			Thread.Sleep (100);
			Utils.Type ("A-renamed");
			Utils.Type (Utils.KeyShort.RETURN);
			Thread.Sleep (250);

			// Opening cbCollection exposes the lists as ListBoxItem descendants, so the new name
			// can be found without closing the dialog.
			frmToolBend.FindFirstChild ("cbCollection").Click ();
			Thread.Sleep (100);
			Assert.IsNotNull (frmToolBend.FindFirstDescendant (a => a.ByClassName ("ListBoxItem").And (a.ByName ("A-renamed"))), "Tool list not renamed immediately");
			#region Clean up

			// Escape closes the drop-down; clicking the dialog's first child then brings up a save
			// prompt, which the next lines find as the first child again.
			Utils.Type (Utils.KeyShort.ESCAPE);
			Thread.Sleep (150);
			frmToolBend.FindFirstChild ().Click ();
			Thread.Sleep (250);

			Assert.IsNotNull (frmToolBend.FindFirstChild ().FindFirstChild (a => a.ByName ("!")), "Save changes dialog not displayed");
			frmToolBend.FindFirstChild ().FindFirstChild (a => a.ByName ("Save")).Click ();
			Thread.Sleep (300);

			// Reopening checks that the name was saved, not only shown.
			frmToolBend = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			Assert.IsNotNull (frmToolBend, "Bend tools dialog not opened.");
			frmToolBend.FindFirstChild ("cbCollection").Click ();
			Thread.Sleep (100);
			Assert.IsNotNull (frmToolBend.FindFirstDescendant (a => a.ByClassName ("ListBoxItem").And (a.ByName ("A-renamed"))), "Tool list not renamed");

			frmToolBend.FindFirstChild ("cCloseBtn").Click ();

			// Deleting and recreating the lists folder and then flushing BToolLists in Flux leaves
			// later tests with no tool lists from this one.
			Directory.Delete (fluxDataPath + "bendtools/lists", true);
			Directory.CreateDirectory (fluxDataPath + "bendtools/lists");
			Utils.RunScript ("Flux.BToolLists.Flush ();");

			#endregion
		}

		/// <summary>
		/// Imports an ARV tool, puts it in list A and its clone B, then deletes the tool and checks
		/// the message naming both lists.
		/// </summary>
		[Test (6021, "Flux should display confirmation dialog when deleting custom tools used in one or more tool lists", Type = TestType.Development)]
		public void Test_C144588 ()
		{
			var mainWin = Utils.MainWin;

			Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			var frm = mainWin.FindFirstChild (a => a.ByName ("BToolsDlg"));
			Assert.IsNotNull (frm, "Bend tools dialog not opened.");

			#region Import custom tool

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			// FindElement retries the lookup, so the menu item is clicked once it appears, in place of the
			// fixed sleeps used by the other tests.
			Utils.FindElement (() => mainWin.FindFirstDescendant (a => a.ByName ("F  Import from ARV"))).Click ();

			// Here the Open dialog is found by name with retries, instead of taking the first
			// child after a sleep.
			var openFileDialog = Utils.FindElement (() => frm.FindFirstChild (a => a.ByName ("Open")));
			openFileDialog.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit).And (a.ByName ("File name:"))).AsTextBox ().Text = Utils.tData + "test_c144588\\FEV W8_30 R1.arv";
			openFileDialog.FindFirstChild (a => a.ByName ("Open").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Button))).Click ();

			// The import dialog is confirmed without checking its contents.
			var decodeFileDlg = Utils.FindElement (() => mainWin.FindFirstChild (a => a.ByName ("BToolArvDlg")));

			decodeFileDlg.FindFirstChild ("cConfirm").Click ();
			#endregion
			#region Create Tool List A & B with custom tool

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			Utils.FindElement (() => mainWin.FindFirstDescendant (a => a.ByName ("B  New Tool-list"))).Click ();
			Utils.FindElement (() => frm.FindFirstChild (a => a.ByName ("Add All"))).Click ();

			// The new list is saved before renaming, and saved again after each rename.
			Utils.FindElement (() => frm.FindFirstChild ("btnSave")).Click ();

			Utils.FindElement (() => frm.FindFirstChild ("imgRename")).Click ();
			frm.FindFirstChild ("txtRename").AsTextBox ().Text = "A";
			frm.FindFirstChild ("imgOK").Click ();

			frm.FindFirstChild ("btnSave").Click ();

			frm.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click ();
			// Cloning copies list A, which holds the imported tool, so B also uses it.
			Utils.FindElement (() => mainWin.FindFirstDescendant (a => a.ByName ("B  Clone Tool-list"))).Click ();

			Utils.FindElement (() => frm.FindFirstChild ("txtRename")).AsTextBox ().Text = "B";
			frm.FindFirstChild ("imgOK").Click ();

			frm.FindFirstChild ("btnSave").Click ();

			// Clicking the first child closes the dialog before it is reopened.
			frm.FindFirstChild ().Click ();
			#endregion

			frm = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
			var c = frm.FindFirstChild ("cbCatalogs").AsComboBox ();
			// After the ARV import the "00. Custom" catalog must exist, or selecting it would
			// fail.
			Assert.True (c.Items.Any (a => a.Name.Equals ("00. Custom")), "catalogs.Items.Any (a => a.Name.Equals (\"00. Custom\"))");

			c.Select ("00. Custom");
			// Collapsing the combo box keeps its drop-down from covering the Delete Tool button.
			c.Collapse ();

			frm.FindFirstChild (a => a.ByName ("Delete Tool")).Click ();
			// FindElement is passed the method group and retries until the main window has a
			// child, which is taken as the Yes/No dialog.
			var yesNoDlg = Utils.FindElement (mainWin.FindFirstChild);

			// Dumps the dialog's element tree for diagnosis; it checks nothing.
			Utils.DumpAutomationElement (yesNoDlg);

			yesNoDlg.FindFirstChild (a => a.ByName ("Yes")).Click ();
			frm.FindFirstChild ().Click ();
			// The message is read from temp.txt, not from the dialog, and must match exactly, with
			// CRLF breaks and the lists in the order A, B.
			Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("This tool is used in the following tool lists:\r\n" +
				"'A'\r\n" +
				"'B'\r\n" +
				"Are you sure you want to delete this tool?"), "File.ReadAllText (tempPath + \"temp.txt\").Contains (\"This tool is used in the following tool lists:\\r\\n" +
				"'A'\\r\\n" +
				"'B'\\r\\n" +
				"Are you sure you want to delete this tool?\")");
		}
	}
}
