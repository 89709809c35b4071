/*
 * UI automation tests that drive the FoldTech workflow through FlaUI and check what it produces.
 * Most tests fold a part for a given machine configuration and may change settings in a bend's
 * panel or the sheaf editor. They then either regenerate the XML output and inspect its FZ entries
 * under Lati, or compare simulations or dumps. Helpers come from the static Utils import, along
 * with the shared paths tData, fluxDataPath and tempPath. GenerateXML must run before the XML is
 * loaded from Output/Code, where the file is named after the input part.
 */
using System;
using System.Linq;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using Flit;
using static FluxTester.Utils;
namespace FluxTester; 

partial class FoldTech {
	[Test (4024, "FZ23 should be output in the NC, when there no change in composition and there is only change in offset", Type = TestType.FoldTech)]
	public void Test_C84516 () {
		PerformFoldTech (tData + "06.04.dxf", "112002");
		AutomationElement bNav = ExpandBendNavigator ();
		// Selects bend "3" in the expanded navigator, then opens that bend's Blank-holder panel,
		// whose combo and offset box are edited below.
		MouseClick (bNav.FindFirstDescendant (a => a.ByName ("3")).GetClickablePoint ());
		MouseClickAtNavigator ("3", "Blank-holder");
		var glob = WaitForGlob (null, 5);
		var typeCombobox = glob.FindFirstChild (a => a.ByAutomationId ("UJawKind").And (a.ByControlType (ControlType.ComboBox))).AsComboBox ();
		typeCombobox.Select ("Tool change (FZ23)");
		var offsetTextbox = glob.FindFirstChild ("JawOffset").AsTextBox ();
		offsetTextbox.Text = "58";
		// Return commits the typed offset before the panel is left and output is generated.
		Type (KeyShort.RETURN);
		glob.FindFirstChild ().Click ();
		GenerateXML ();
		var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/06.04.xml");
		// Takes the first NumeroFz equal to 23 anywhere under Lati and reads the Par9 beside it in
		// the same FZ. If there is no FZ23, FirstOrDefault yields null and .Value throws, so the
		// test fails before the assertion.
		var par9 = xml.Element ("Lati").Descendants ("NumeroFz").Where (a => a.Value == "23").Select (a => a.Parent.Element ("Par9")).FirstOrDefault ().Value;
		// This is an exact text comparison, so output formatted as "58.0" would not match.
		Assert.True (par9 == "58", "Offset is set as 58 in NC(FZ23 par9)");
	}

	[Test (4025, "C15569: Flux should output correct FZ1 par1 (flange length) in the NC for 7030 machine", Type = TestType.FoldTech)]
	public void Test_C120074 () {
		PerformFoldTech (tData + "C120074.dxf", "112003");
		GenerateXML ();
		var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/C120074.xml");
		// Last picks the final FZ1 in document order across all sides; if there is no FZ1, Last
		// throws instead of returning null.
		var par1 = xml.Element ("Lati").Descendants ("NumeroFz").Where (a => a.Value == "1").Last ().Parent.Element ("Par1").Value;
		Assert.True (par1 == "101.13", "Flange length is output as 101.13(FZ1 par1)");
	}

	[Test (4026, "C12389: Flux should output correct BX axis movement in FZ13 for radius bends when gripper surface changes", Type = TestType.FoldTech)]
	public void Test_C120073 () {
		// The machine is configured before the .fx file is opened, and the output is then
		// generated straight from the opened file without a PerformFoldTech call.
		ConfigureMachine ("110002");
		OpenFile (tData + "C120073.fx", false);
		GenerateXML ();
		var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/C120073.xml");
		// Only the first FZ13 in the output is checked.
		var par1 = xml.Element ("Lati").Descendants ("NumeroFz").Where (a => a.Value == "13").Select (a => a.Parent.Element ("Par1")).FirstOrDefault ().Value;
		Assert.True (par1 == "318.82", "Flux outputs correct BX axis movement in FZ13(318.82)");
	}

	[Test (4027, "Right ZBW mount should be disabled if ACB is enabled", Type = TestType.FoldTech)]
	public void Test_C121809 () {
		// The temporary machine is limited to this block; Dispose runs even when an assertion
		// throws inside it.
		using (new TmpMachine ("110002")) {
			// Pairs each sensor with a carrier by index: Upper goes with Top and Lower with
			// Bottom.
			string[] sensors = { "Upper", "Lower" }, carriers = { "Top", "Bottom" };
			var sheaf = PerformFoldTech (tData + "00.01.dxf");
			sheaf.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByText ("settings")).Click ();
			Type ('b');
			var sed = FindElement (() => sheaf.FindFirstChild ("SheafEditor"));
			FindElement (() => sed.FindFirstDescendant (a => a.ByName ("ZBW Carriers"))).Click ();
			var zbwCarriers = sed.FindFirstChild (a => a.ByControlType (ControlType.Pane));
			// On each pass the carrier is first asserted enabled, then its paired ACB sensor is
			// clicked and the carrier must become disabled. For example, i = 0 toggles "Upper ACB
			// sensor installed" and then checks "Top Right carrier installed".
			for (int i = 0; i < 2; i++) {
				var zbwC = zbwCarriers.FindFirstChild (a => a.ByText (carriers[i] + " Right carrier installed"));
				Assert.True (zbwC.IsEnabled, "zbwC.IsEnabled");
				FindElement (() => zbwCarriers.FindFirstChild (a => a.ByText (sensors[i] + " ACB sensor installed"))).Click ();
				// The carrier is looked up again after the click, so IsEnabled is read from a
				// fresh element.
				zbwC = zbwCarriers.FindFirstChild (a => a.ByText (carriers[i] + " Right carrier installed"));
				string failMsg = "ZBW " + carriers[i] + " Right carrier is disabled";
				Assert.True (!zbwC.IsEnabled, failMsg);
			}
			sed.FindFirstChild ().Click ();
		}
	}

	[Test (4028, "C19506: Flux should allow right ZBW mount to be enabled even if ACB sensor is enabled", Type = TestType.FoldTech)]
	public void Test_C121810 () {
		using (new TmpMachine ("112003")) {
			var sheaf = PerformFoldTech (tData + "00.01.dxf");
			sheaf.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByText ("settings")).Click ();
			Type ('b');
			var sed = FindElement (() => sheaf.FindFirstChild ("SheafEditor"));
			FindElement (() => sed.FindFirstDescendant (a => a.ByName ("ZBW Carriers"))).Click ();
			var zbwMD = sed.FindFirstChild (a => a.ByControlType (ControlType.Pane));
			// Both ACB sensors are clicked here on machine 112003. Unlike the 110002 case above,
			// both right carriers must stay enabled.
			FindElement (() => zbwMD.FindFirstChild (a => a.ByText ("Lower ACB sensor installed"))).Click ();
			zbwMD.FindFirstChild (a => a.ByText ("Upper ACB sensor installed")).Click ();
			Assert.True (zbwMD.FindFirstChild (a => a.ByText ("Top Right carrier installed")).IsEnabled, "Top Right carrier is enabled");
			Assert.True (zbwMD.FindFirstChild (a => a.ByText ("Bottom Right carrier installed")).IsEnabled, "Bottom Right carrier is enabled");
			var zbwTRPosition = zbwMD.FindFirstChild (a => a.ByAutomationId ("ZbwTRPosition").And (a.ByControlType (ControlType.ComboBox))).AsComboBox ();
			Assert.True (!zbwTRPosition.IsEnabled, "ZBW Top Right mounting position cannot be changed");
			// The mounting combo must be locked and must show "Backward" as its selected item.
			Assert.True (zbwTRPosition.SelectedItem.Name.ToString () == "Backward", "ZBW Top Right position is Backward(disabled)");
			sed.FindFirstChild ().Click ();
		}
	}

	[Test (4029, "C9930: BY retraction while inserting ZBW blade, to avoid collision with previous bend", Type = TestType.FoldTech)]
	public void Test_C84488 () {
		var sheaf = PerformFoldTech (tData + "BYretractionZBW.dxf", "112003");
		FindElement (() => sheaf.FindFirstChild ("Navigator")).FindFirstDescendant (a => a.ByName ("2")).Click ();
		MouseClickAtNavigator ("2", "Blade");
		var glob = WaitForGlob (null, 5);
		// The clearance box may be hidden; clicking the "Clearance" entry brings it into the panel
		// before it is read.
		if (glob.FindFirstChild ("ZBWInsertClear") == null) glob.FindFirstChild (a => a.ByName ("Clearance")).Click ();
		var insert = glob.FindFirstChild ("ZBWInsertClear").AsTextBox ();
		double insertVal = double.Parse (insert.Text);
		// Math.Round uses banker's rounding to the nearest integer. So 37.6 and 38.5 both give 38
		// and pass, while 38.6 gives 39 and fails.
		Assert.AreEqual (38.0, Math.Round (insertVal), "Insert is set as 38 in simulation");
		glob.FindFirstChild ().Click ();
		GenerateXML ();
		var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/BYretractionZBW.xml");
		// Reads Par4 of the first FZ9 in side L1 only, so an FZ9 in another side is ignored.
		double xmlVal = double.Parse (xml.Element ("Lati").Elements ("Lato").First (a => a.Element ("NomeLato").Value == "L1").Descendants ("FZ").First (a => a.Element ("NumeroFz").Value == "9").Element ("Par4").Value);
		Assert.AreEqual (38.0, Math.Round (xmlVal), "Insert is set as 38 in xml");
	}

	[Test (4030, "C41312: Enabling and Disabling pre-bend should not change existing fold solution", Type = TestType.FoldTech)]
	public void Test_C200383 () {
		var sheaf = PerformFoldTech (tData + "C200383.dxf", "110002");
		DumpFoldTech ();
		// Keeps the first dump under a separate name, because the second DumpFoldTech overwrites
		// temp.nc. File.Copy replaces C200383.nc if it already exists from an earlier run.
		System.IO.File.Copy (tempPath + "temp.nc", tempPath + "C200383.nc", true);
		// Double-clicking bend "2" opens its panel, where the pre-bending checkbox is toggled.
		sheaf.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByText ("2")).DoubleClick ();
		var glob = WaitForGlob (null, 5);
		var prebending = glob.FindFirstChild (a => a.ByName ("Pre-bending").And (a.ByControlType (ControlType.CheckBox))).AsCheckBox ();
		prebending.Click ();
		var manBend = sheaf.FindFirstDescendant (a => a.ByText ("Manual bend"));
		// If a "Manual bend" prompt appears, its first button is clicked; the null-conditional
		// skips this step when no prompt is shown.
		manBend?.Parent.FindFirstChild (a => a.ByControlType (ControlType.Button)).Click ();
		// Forcing the checkbox on and then off leaves pre-bending disabled no matter what state
		// the click left it in. The second dump should then match the first.
		prebending.IsChecked = true;
		prebending.IsChecked = false;
		Type (KeyShort.ESCAPE);
		DumpFoldTech ();
		Assert.AreTextFilesEqual (tempPath + "temp.nc", tempPath + "C200383.nc");
	}

	[Test (4031, "C41465: Flux should not crash when part is tooled with centering preference enabled", Type = TestType.FoldTech)]
	public void Test_C188373 () {
		using (new TmpMachine ("112003", "(FoldCAMSettings) { TBCPusher:True  OpDefault:{ FGXSlack:0.05  PreferCenteringOnLSide:True } }")) {
			var r = OpenFile (tData + "01.03.geo", false);
			// The 'w' keystroke comes before WorkflowPanel is looked up. Its steps are then
			// matched by name prefix, and First throws if no step matches.
			Type ('w');
			var workflow = FindElement (() => r.FindFirstChild ("WorkflowPanel"));
			workflow.FindAllChildren ().First (a => a.Name.StartsWith ("Fold to 3D")).Click ();
			workflow.FindAllChildren ().First (a => a.Name.StartsWith ("Fold Tech")).Click ();
			Assert.False (FluxCrashed (true), "Utils.FluxCrashed ()");
			workflow.FindFirstChild ().Click ();
		}
	}

	[Test (4032, "Flux should output FZ37 when ACB is used", Type = TestType.FoldTech)]
	public void Test_C120086 () {
		using (new TmpMachine ("112004", "(FoldCAMSettings) { ZBWConfig:{ ACBLInstalled:True BGInstalled:True  AlwaysTryRecenter:True } }")) {
			PerformFoldTech (tData + "00.01.dxf");
			GenerateXML ();
			var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/00.01.xml");
			// Collects every NumeroFz value in document order across all sides, so neighbouring
			// indexes are neighbouring FZ entries.
			var fz = xml.Element ("Lati").Descendants ("NumeroFz").Select (a => a.Value).ToArray ();
			Assert.True (fz.Contains ("37"), "FZ37 is output in xml when ACB is used");
			// The range stops one short of the end, so fz37 + 1 stays in bounds. For fz =
			// {"1","37","1"} the range is {0,1}, index 1 matches, and fz[0] and fz[2] are checked.
			// If FZ37 sits at index 0, fz37 - 1 is -1 and the lookup throws.
			int fz37 = Enumerable.Range (0, fz.Length - 1).Where (a => fz[a] == "37").FirstOrDefault ();
			Assert.True (fz[fz37 + 1] == "1" && fz[fz37 - 1] == "1", "FZ37 is output in xml between two FZ1 operations");
		}
	}

	[Test (4033, "ZBW blade option should be disabled in a bend when bend length > ZBW length", Type = TestType.FoldTech)]
	public void Test_C120077 () {
		var sheaf = PerformFoldTech (tData + "C15774.dxf", "112003");
		FindElement (() => sheaf.FindFirstChild ("Navigator")).FindFirstDescendant (a => a.ByText ("11")).Click ();
		MouseClickAtNavigator ("11", "Blade");
		var glob = WaitForGlob (null, 5);
		var zbwBlade = glob.FindFirstChild (a => a.ByControlType (ControlType.CheckBox).And (a.ByName ("Use ZBW blade"))).AsCheckBox ();
		// The ZBW option must be both unchecked and disabled for bend 11.
		Assert.True (zbwBlade.ToggleState == ToggleState.Off && !zbwBlade.IsEnabled, "ZBW check box is disabled");
	}

	[Test (4034, "C20770: Flux should output FZ11 (horn expansion) in the previous side if FZ23 is being output for a side", Type = TestType.FoldTech)]
	public void Test_C118026 () {
		var sheaf = PerformFoldTech (tData + "03.06.dxf", "112003");
		sheaf.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByText ("1")).DoubleClick ();
		MouseClickAtNavigator ("1", "Blank-holder");
		var glob = WaitForGlob (null, 5);
		// The RetractHorns combo sits under "Advanced", which is clicked only when the combo is
		// not already visible.
		if (glob.FindFirstChild ("RetractHorns") == null) glob.FindFirstChild (a => a.ByText ("Advanced")).Click ();
		glob.FindFirstChild (a => a.ByAutomationId ("RetractHorns").And (a.ByControlType (ControlType.ComboBox))).AsComboBox ().Select ("Both");
		// Double-clicking bend "3" loads its settings into the same panel element, which is reused
		// without waiting again.
		sheaf.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByText ("3")).DoubleClick ();
		glob.FindFirstChild (a => a.ByAutomationId ("UJawKind").And (a.ByControlType (ControlType.ComboBox))).AsComboBox ().Select ("Tool change (FZ23)");
		glob.FindFirstChild ().Click ();
		GenerateXML ();
		var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/03.06.xml");
		// Takes the last FZ of side C1, which must be the horn expansion FZ11.
		var fz = xml.Element ("Lati").Elements ("Lato").First (a => a.Element ("NomeLato").Value == "C1").Descendants ("FZ").Last ().Element ("NumeroFz");
		Assert.True (fz.Value == "11", "FZ11 is output in side C1 as the last FZ");
	}

	[Test (4035, "Flux should NOT output a pack/split in LC part when core composition is > part length", Type = TestType.FoldTech)]
	public void Test_C118709 () {
		PerformFoldTech (tData + "Test_C118709/00.16.fx", "110002");
		GenerateXML ();
		var xml = System.Xml.Linq.XElement.Load (fluxDataPath + "/Output/Code/00.16.xml");
		// Element("Lato") looks only at the first side, so FZ12 may still appear in later sides.
		bool fzSplit = xml.Element ("Lati").Element ("Lato").Descendants ("NumeroFz").Any (fz => fz.Value == "12");
		Assert.False (fzSplit, "FZ12 split is not output for the first side");
		// Side C1 must exist and have an FZ, or First throws, and its first FZ must be the FZ12
		// split.
		fzSplit = xml.Element ("Lati").Elements ("Lato").First (a => a.Element ("NomeLato").Value == "C1").Descendants ("FZ").First ().Element ("NumeroFz").Value == "12";
		Assert.True (fzSplit, "FZ12 split is output for the side C1 as the first FZ");
	}

	[Test (3035, "C10231: Flux should change hemming position to avoid collision with bent flanges", Type = TestType.FoldTech)]
	public void Test_C84362 () {
		PerformFoldTech (tData + "Test_C84362/C84362.geo", "112003");
		// The fold simulation is checked against the stored .sim reference for this part.
		CheckFoldSim (tData + "Test_C84362/C84362.sim");
	}

	[Test (3036, "New side option should be displayed in the bend panel for a bend that is not the first bend in a side", Type = TestType.FoldTech)]
	public void Test_C30049 () {
		var sheaf = PerformFoldTech (tData + "00.01.dxf", "110001");
		var bNav = ExpandBendNavigator ();
		// Bend "2" is the second bend in its side, so its panel is the one expected to offer "New
		// Side".
		bNav.FindFirstDescendant (a => a.ByName ("2")).DoubleClick ();
		var glob = WaitForGlob (sheaf);
		var newSideBtn = glob.FindFirstDescendant (a => a.ByName ("New Side"));
		// The button's presence is asserted before it is clicked, so a missing button gives this
		// message rather than a null reference.
		Assert.IsNotNull (newSideBtn, "New side button not found");
		newSideBtn.Click ();
		CheckFoldSim (tData + "Test_C30049/C30049.sim");
	}

	[Test (3037, "Starting a new side should re-calculate backgauge position for the bend", Type = TestType.FoldTech)]
	public void Test_C30050 () {
		var sheaf = PerformFoldTech (tData + "06.02.dxf", "110001");
		var bNav = ExpandBendNavigator ();
		bNav.FindFirstDescendant (a => a.ByName ("3")).DoubleClick ();
		var glob = WaitForGlob (sheaf);
		var newSideBtn = glob.FindFirstDescendant (a => a.ByName ("New Side"));
		Assert.IsNotNull (newSideBtn, "New side button not found");
		newSideBtn.Click ();
		// After starting a new side at bend "3", the recalculated simulation must match the stored
		// reference.
		CheckFoldSim (tData + "Test_C30050/C30050.sim");
	}
}
