/*
 * UI-automation tests that drive the Flux application through FlaUI to check bend-tooling
 * behaviour in the die, mount and bend-line globs, the replace-tool dialog, the bend settings and
 * the bend navigator tooltips. Most tests run bend tech on a sample file for machine 120057,
 * select a part element by running a script inside Flux, wait for the glob panel and then assert
 * that named elements are present or absent. Tooltip and settings checks dump an automation
 * element and then compare Utils.tempPath temp.txt with an expected text file, so each dump must
 * come directly before its comparison. Test_C148136 writes imported tools into the bendtools
 * folder under Utils.fluxDataPath and deletes those files in its finally block.
 */
using System.IO;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using Flit;

namespace FluxTester
{
	partial class GlobTests
	{
		/// <summary>
		/// Imports two ARV tools into the bend tool database under a temporary machine with IAxis =
		/// 0. It then swaps the die to an imported tool and checks that the die glob offers no DV
		/// Shift.
		/// </summary>
		[Test (2099, @"DV Shift option should NOT be displayed in die glob when machine I axis is set to None", Type = TestType.SemiAutomated)]
		public void Test_C148136 ()
		{
			// The finally block closes Flux and deletes both curl files even when an assertion
			// fails, so the imported tools do not carry over into later tests.
			try {
				Utils.OpenFlux (false, "");
				// Machine definition text for the temporary machine 120057; the line that matters
				// here is IAxis = 0.
				string iaxis = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nACBLaser = 1\r\nIAxis = 0";
				using (new Utils.TmpMachine ("120057", "", iaxis)) {
					var win = Utils.MainWin;
					var bTools = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
					Assert.IsNotNull (bTools, "Bend tools dialog not opened");
					bTools.FindFirstDescendant (e => e.ByAutomationId ("btnActions")).Click (false);
					win.FindFirstDescendant (e => e.ByName ("F  Import from ARV")).Click (false);
					// Polls for the Windows Open dialog as a child of the bend tools dialog, using
					// the same 0.2 and 5 arguments as the other waits in this file.
					var openWin = Utils.FindElement (() => bTools.FindFirstChild (q => q.ByName ("Open")), 0.2, 5);
					openWin.FindFirstDescendant (q => q.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox).And (q.ByName ("File name:"))).Click (false);
					openWin.FindFirstDescendant (q => q.ByName ("All locations")).Click (false);
					// Typing the folder path and pressing Return moves the Open dialog to the
					// test-data folder before any file is picked.
					Utils.Type (Utils.tData + "BendTooling\\Test_C150533");
					Utils.Type (Utils.KeyShort.RETURN);
					// The file-name box is looked up again after Return rather than reusing the
					// element found before navigation.
					Utils.FindElement (() => openWin.FindFirstDescendant (q => q.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox).And (q.ByName ("File name:"))), 0.2, 5).Click (false);
					// Two quoted names in the file-name box select both ARV files in one import.
					Utils.Type (@"""Multi-V_H30_W7_4_84_2462304_V140.arv"" ""Multi-V_H30_W12_84_2462304_V140.arv""");
					Utils.Type (Utils.KeyShort.RETURN);

					var dlg = Utils.FindElement (() => win.FindFirstChild (e => e.ByName ("BToolArvDlg")), 0.2, 5);
					Assert.IsNotNull (dlg, "Import tool dialog not opened");
					dlg.FindFirstChild (e => e.ByName ("Confirm")).Click (false);

					// Confirms that the import reached disk by searching the inventory file for
					// the imported tool family name.
					Assert.True (File.ReadAllText (Utils.fluxDataPath + "bendtools/0/inventory.curl").Contains ("Multi-V H30"));

					bTools.FindFirstChild ().Click (false);
					// Flux is closed here, and the next call starts the bend-tech run on 00.01.dxf
					// for machine 120057.
					Utils.CloseFlux ();

					var fWin = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
					// Selects the first die mount of operation index 1 through a script, which
					// opens the die glob without clicking in the 3D view.
					Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0], Flux.EModifiers.None)");
					var glob = Utils.WaitForGlob (null, 5);
					Assert.IsNotNull (glob.FindFirstDescendant (e => e.ByName ("CDW16")), "Die glob not opened");
					var tBtn = Utils.WaitForGlob (null, 5).FindFirstDescendant (e => e.ByName ("Change Tool"));
					Assert.IsNotNull (tBtn, "Change tool button not found");
					tBtn.Click (false);

					var rDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (e => e.ByName ("BReplaceToolDlg")), 0.2, 5);
					Assert.IsNotNull (rDlg, "Replace tool dialog not opened");
					// Search text "Multi,V12" narrows the replace list; the short sleep gives the
					// list time to update before its position is read.
					rDlg.FindFirstChild (e => e.ByClassName ("FXSearchBox")).FindFirstChild (e => e.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "Multi,V12";
					System.Threading.Thread.Sleep (100);
					// The click target is 50 pixels above the clickable point of the scroll
					// viewer's first child, so it depends on the dialog layout and row height.
					var rPoint = rDlg.FindFirstChild (e => e.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
					rPoint.Offset (0, -50);
					Utils.MouseClick (rPoint, false);
					// Selecting the die mount again refreshes the glob so it shows the replacement
					// tool.
					Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0], Flux.EModifiers.None)");

					Assert.IsNotNull (glob.FindFirstChild (e => e.ByName ("Multi-V H30")), "Die glob not opened");

					// The central check: with IAxis = 0 the glob must have no child named "DV
					// Shift".
					Assert.True (glob.FindFirstChild (e => e.ByName ("DV Shift")) == null);
				}
			} finally {
				Utils.CloseFlux ();
				Utils.DeleteTempFile (Utils.fluxDataPath + "bendtools/0/inventory.curl");
				Utils.DeleteTempFile (Utils.fluxDataPath + "bendtools/0/bendtools.curl");
			}
		}

		/// <summary>
		/// Runs the same die-glob flow twice, with IAxis = 1 and then IAxis = 2. After adding an
		/// adapter and replacing the die with a DV tool, it expects the glob to show DV Shift.
		/// </summary>
		[Test (2100, @"DV Shift option should be displayed in die glob when machine has I axis", Type = TestType.SemiAutomated)]
		public void Test_C148135 ()
		{
			for (var i = 0; i < 2; i ++) {
				string iaxis = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nACBLaser = 1\r\nIAxis = 1";
				// The second pass replaces the machine text so that only the IAxis value differs
				// from the first pass.
				if (i == 1) {
					iaxis = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nACBLaser = 1\r\nIAxis = 2";
				} 
				using (var tmPath = new Utils.TmpMachine ("120057", "", iaxis)) {
					var fWin = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
					Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0], Flux.EModifiers.None)");
					var glob = Utils.WaitForGlob (null, 5);
					Assert.IsNotNull (glob.FindFirstChild (e => e.ByName ("CDW16")), "Die glob not opened");
					// "Add Adapter" can be hidden behind the Advanced section; Advanced is clicked
					// only when the button is not already reachable.
					if (glob.FindFirstDescendant (e => e.ByName ("Add Adapter")) == null)
						glob.FindFirstChild (e => e.ByName ("Advanced")).Click (false);
					glob.FindFirstDescendant (e => e.ByName ("Add Adapter")).Click (false);
					System.Threading.Thread.Sleep (100);
					Assert.IsNotNull (glob.FindFirstChild (e => e.ByName ("EVAdaptTrumpf")), "Die glob not opened");

					glob.FindFirstDescendant (e => e.ByName ("Change Tool")).Click (false);

					// Assumes the replace-tool dialog is the first child of the bend-tech window
					// and checks this by name before using it.
					var rDlg = fWin.FindFirstChild ();
					Assert.AreEqual (rDlg.Name, "BReplaceToolDlg");
					rDlg.FindFirstChild (e => e.ByClassName ("FXSearchBox")).FindFirstChild (e => e.ByClassName ("TextBox")).AsTextBox ().Text = "DV,H50";
					System.Threading.Thread.Sleep (100);
					var rPoint = rDlg.FindFirstChild (e => e.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
					// The offset here is 70 pixels, unlike the 50 used elsewhere, so the click
					// lands on a different row above the list's first child.
					rPoint.Offset (0, -70);
					Utils.MouseClick (rPoint, false, false);
					Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0], Flux.EModifiers.None)");

					// Polls for DV Shift because the glob rebuilds after the die mount is selected
					// again.
					var got = Utils.FindElement (() => glob.FindFirstChild (e => e.ByName ("DV Shift")), 0.2, 5);
					Assert.IsNotNull (got, "DV shift option not displayed");
				}
			}
		}

		/// <summary>
		/// Hovers the gripper cell of the bend navigator for a saved diagnostic file. It checks
		/// that the tooltip text, including the part weight label, matches the expected dump.
		/// </summary>
		[Test (2087, @"Label Part Weight should be visible in error message for insufficient grip", Type = TestType.SemiAutomated)]
		public void Test_C150613 ()
		{
			var win = Utils.OpenFile (Utils.tData + "BendTooling/Test_C150613/00.24.fxdiag");
			var bnav = Utils.ExpandBendNavigator ();
			// The hover point takes its X from the "P" column and its Y from the "Gripper" row,
			// which places the mouse on the cell where they cross.
			var x = bnav.FindFirstDescendant (e => e.ByText ("P")).GetClickablePoint ().X;
			var y = bnav.FindFirstDescendant (e => e.ByText ("Gripper")).GetClickablePoint ().Y;
			Utils.MouseMove (new System.Drawing.Point (x, y));
			// The tooltip is searched for among the children of the window's parent, not inside
			// the window itself.
			var popup = Retry.Find (() => win.Parent.FindFirstChild (e => e.ByClassName ("Popup")), Utils.RetrySettings (0.2, 5));
			Utils.DumpAutomationElement (popup);
			Assert.AreTextFilesEqual (Utils.tData + "BendTooling/Test_C150613/partweightToolTip.txt", Utils.tempPath + "temp.txt");
		}

		/// <summary>
		/// Adds a punch-and-die mount at bend 2 and replaces its die with an unfiltered EV002 tool.
		/// It then checks the bend 2 tooltip and the console history for the radius/deduction
		/// change message.
		/// </summary>
		[Test (2088, @"Bend radius/deduction should be changed when switching between stations", Type = TestType.SemiAutomated)]
		public void Test_C122122 ()
		{
			var win = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			var bNav = Utils.ExpandBendNavigator ();
			var ptBend2 = bNav.FindFirstDescendant (e => e.ByText ("2")).GetClickablePoint ();
			Utils.MouseClick (ptBend2, false);
			win.FindFirstChild ("CmdBar").FindFirstChild (e => e.ByName ("add")).Click (false);
			win.FindFirstDescendant (e => e.ByName ("_B  Mount")).Click (false);
			win.FindFirstDescendant (e => e.ByName ("_C  Punch + Die")).Click (false);

			Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0], Flux.EModifiers.None)");
			var e = Utils.WaitForGlob (null, 5).FindFirstDescendant (el => el.ByName ("Change Tool"));
			Assert.IsNotNull (e, "Change tool button not found");
			e.Click (false);

			var rDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (el => el.ByName ("BReplaceToolDlg")), 0.2, 5);
			Assert.IsNotNull (rDlg, "Replace tool dialog not opened");
			// Unchecking cFilter widens the tool list so the search can reach the EV002 die; cb
			// only receives the assigned false.
			var cb = rDlg.FindFirstChild ("cFilter").AsCheckBox ().IsToggled = false;
			rDlg.FindFirstChild (e2 => e2.ByClassName ("FXSearchBox")).FindFirstChild (e2 => e2.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "EV002,H100";
			System.Threading.Thread.Sleep (100);
			var rPoint = rDlg.FindFirstChild (e2 => e2.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
			rPoint.Offset (0, -50);
			Utils.MouseClick (rPoint, false);
			//mouse hover
			Utils.MouseMove (ptBend2);

			var popup = Retry.Find (() => win.Parent.FindFirstChild (el => el.ByClassName ("Popup")), Utils.RetrySettings (0.2, 5));
			Utils.DumpAutomationElement (popup);
			Assert.AreTextFilesEqual (Utils.tData + "BendTooling/Test_C122122/airgapToolTip.txt", Utils.tempPath + "temp.txt");

			// The script dumps the console history to the same temp.txt, overwriting the tooltip
			// dump that has already been compared.
			Utils.RunScriptWithOutput ("Flux.MConsole.DumpHistory (@\"" + Utils.tempPath + "temp.txt\"); var result = \"done\";", 5000);
			Utils.WaitForFileExists (null, 10);
			Assert.True (File.ReadAllText (Utils.tempPath + "temp.txt").Contains ("Bend radii and/or deductions were changed for some bends"));
		}

		/// <summary>
		/// Checks that the inventory check option appears in the mount glob, in the segment glob
		/// and in the recompute panel.
		/// </summary>
		[Test (2090, @"Inventory check option should be displayed in mount, segment globs and recompute panel", Type = TestType.SemiAutomated)]
		public void Test_C149282 ()
		{
			var win = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			var bnav = Utils.ExpandBendNavigator ();
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
			var glob = Utils.WaitForGlob (null, 5);
			Assert.IsNotNull (glob.FindFirstChild (e => e.ByName ("Inventory check")), "Inventory check not displayed");
			// After Segments is clicked, the same glob element is expected to show its own
			// "Inventory check" child.
			glob.FindFirstChild (e => e.ByName ("Segments")).Click (false);
			Assert.IsNotNull (glob.FindFirstChild (e => e.ByName ("Inventory check")), "Inventory check not displayed");
			Utils.Type (Utils.KeyShort.ESCAPE);
			// The recompute panel labels the option "Tool inventory check", so the lookup uses
			// that name.
			win.FindFirstDescendant (e => e.ByName ("recompute")).Click (false);
			Assert.IsNotNull (win.FindFirstDescendant (e => e.ByName ("Tool inventory check")), "Inventory check not displayed");
			Utils.Type (Utils.KeyShort.ESCAPE);
		}

		/// <summary>
		/// Compares bend settings and the bend 1 tooltip against expected dumps for a Delem
		/// machine. The comparison runs first at thickness 1.6 with Standard processing, then at
		/// 1.63 with Coining.
		/// </summary>
		[Test (2111,  "Flux should display TBS calculated press force as the press force required  for Delem machines", Type = TestType.SemiAutomated)]
		public void Test_C145238 ()
		{
			var win = Utils.OpenFile (Utils.tData + "bendtooling/PressForceCheck.geo");
			string[] lines =
			{
				@"if (BendMachine.Get(""120436"") == null) BendMachine.Install (""120436"");",
				@"var part = Flux.PartEditor.Current.Part; if (!part.Info.IsSrc3D) part.DoFoldTo3D();",
				"part.Info.Thickness = 1.6; part.DoSwitchToBending (Flux.EDoFlags.Default, Flux.BendMachine.Get(\"120436\"));",
				@"Flux.PartEditor.Current.Skin = Flux.EPartView.BendCAM;"
			};
			// The script installs machine 120436 if it is missing, folds the part to 3D when the
			// source is not 3D, sets the thickness to 1.6, switches to bending on that machine and
			// shows the BendCAM view.
			Utils.RunScript (lines);
			win.FindFirstDescendant (e => e.ByName ("settings")).Click (false); // open settings
			win.FindFirstDescendant (e => e.ByName ("A  Bend Settings")).Click (false); // bend settings

			var btSetting = win.FindFirstChild ().AsWindow ();
			Assert.IsNotNull (btSetting.FindFirstChild (e => e.ByName ("Bend Settings")), "");
			Utils.DumpAutomationElement (btSetting);
			Assert.AreTextFilesEqual (Utils.tData + @"BendTooling/ErrorDetection/Test_C145238/pressforce.txt", Utils.tempPath + "temp.txt");
			Utils.Type (Utils.KeyShort.ESCAPE);

			var bnav = Utils.ExpandBendNavigator ();
			var ptBend2 = bnav.FindFirstDescendant (e => e.ByText ("1")).GetClickablePoint ();
			Utils.MouseMove (ptBend2);

			// The bend tooltip is located by its "90" text, and its parent is dumped so the whole
			// tooltip is compared.
			var popup = Utils.FindTooltip ("90");
			Utils.DumpAutomationElement (popup.Parent);
			Assert.AreTextFilesEqual (Utils.tData + @"BendTooling/ErrorDetection/Test_C145238/pressforceToolTip.txt", Utils.tempPath + "temp.txt");


			// Reopening the file resets the part before the second pass at a different thickness
			// and processing.
			win = Utils.OpenFile (Utils.tData + "bendtooling/PressForceCheck.geo");
			Utils.SetThickness (1.63);
			Utils.SelectBendline (1);

			// set processing
			var glob = Utils.WaitForGlob (win, 5);
			Assert.IsNotNull (glob.FindFirstChild (e => e.ByName ("Bend-line")), "");
			var combo = glob.FindFirstChild (e => e.ByClassName ("ComboBox")).AsComboBox ();
			Assert.IsNotNull (combo, "Processing dropdown not displayed");

			var selItem = combo.SelectedItem;
			// Standard must be the default processing before it is changed to Coining; the second
			// set of expected files reflects Coining.
			Assert.AreEqual (selItem.Name, "Standard");
			combo.Select ("Coining");

			Utils.Type (Utils.KeyShort.ESCAPE);
			Utils.Type ('b');

			win.FindFirstDescendant (e => e.ByName ("settings")).Click (false);
			win.FindFirstDescendant (e => e.ByName ("A  Bend Settings")).Click (false);

			btSetting = win.FindFirstChild ().AsWindow ();
			Assert.IsNotNull (btSetting.FindFirstChild (e => e.ByName ("Bend Settings")), "");
			Utils.DumpAutomationElement (btSetting);
			Assert.AreTextFilesEqual (Utils.tData + @"BendTooling/ErrorDetection/Test_C145238/pressforce1.txt", Utils.tempPath + "temp.txt");
			Utils.Type (Utils.KeyShort.ESCAPE);

			bnav = Utils.ExpandBendNavigator ();
			ptBend2 = bnav.FindFirstDescendant (e => e.ByText ("1")).GetClickablePoint ();
			Utils.MouseMove (ptBend2);

			popup = Utils.FindTooltip ("90");

			Utils.DumpAutomationElement (popup.Parent);
			Assert.AreTextFilesEqual (Utils.tData + @"BendTooling/ErrorDetection/Test_C145238/pressforceToolTip1.txt", Utils.tempPath + "temp.txt");
		}

		/// <summary>
		/// Runs bend tech on a Z-bend part for machine 120057, opens the glob for element "3" by
		/// double-clicking it and checks that no Coining option is shown.
		/// </summary>
		[Test (4505, @"Coining option should NOT be displayed for Z bends", Type = TestType.SemiAutomated)]
		public void Test_C122228 ()
		{
			var win = Utils.PerformBendTech (Utils.tData + @"ZBend.geo", "120057");
			win.FindFirstDescendant (e => e.ByName ("3")).DoubleClick (false);
			var glob = Utils.WaitForGlob (win, 5);
			Assert.True (glob.FindFirstChild (e => e.ByName ("Coining")) == null);
		}
	}
}
