/*
 * UI automation tests that drive a Flux bend cell through FlaUI, each tagged with a Test attribute
 * that carries a number and a description. Each test loads a part, either from a file path built
 * on tData or from a saved file, and opens a Navigator node. It then works on the element returned
 * by Utils.WaitForGlob, finding children by name or automation id and asserting on their presence,
 * their absence or the value selected. Every click that opens another glob is followed by a new
 * WaitForGlob call, and later lookups go through that newer element.
 */
using FlaUI.Core.AutomationElements;
using Flit;
using System;
using System.Linq;

namespace FluxTester;

partial class BendCell
{
    /// <summary>
    /// Passes only when neither pickup nor deposit option is found anywhere under the pallet glob,
    /// since FindFirstDescendant returns null when nothing matches.
    /// </summary>
    [Test (5036, @"Pallets which are used for sheet separators cannot be assigned to pick up or deposit", Type =TestType.Automatic)]
    public void Test_C150717()
	{
		AutomationElement bendCell = Utils.PerformBendTech (tData + "00.01.dxf", machineID:"121100");
		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("D1"));
		part.DoubleClick ();

		AutomationElement glob = Utils.WaitForGlob ();
		// The filter joins name and control type, so only a checkbox called "Add separator" is
		// matched and then toggled by a click.
		glob.FindFirstChild (a => a.ByName ("Add separator").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.CheckBox))).AsCheckBox ().Click ();
		AutomationElement separatorGlob = Utils.WaitForGlob ();
        Assert.IsNotNull(separatorGlob.FindFirstChild (a => a.ByName ("Separator")),"Separator glob is not opened");
        separatorGlob.FindFirstChild (a => a.ByName ("Pallet")).Click ();

        AutomationElement palletGlob = Utils.WaitForGlob ();
		// The absence checks below only mean something once the advanced view is shown; the
		// presence of "Save Config" is taken as the sign that it already is, so "Advanced" is
		// clicked only when it is missing.
		if (palletGlob.FindFirstChild (a => a.ByName ("Save Config")) == null)
			palletGlob.FindFirstChild (a => a.ByName ("Advanced")).Click ();

		Assert.True (palletGlob.FindFirstDescendant (a => a.ByName ("Use for Pickup")) == null , "pallet.FindFirstDescendant (a => a.ByName (\"Use for Pickup\")) == null");
		Assert.True (palletGlob.FindFirstDescendant (a => a.ByName ("Use for Deposit")) == null, "pallet.FindFirstDescendant (a => a.ByName (\"Use for Deposit\")) == null");
	}

	[Test (5037, @"Flux should NOT crash when regrip station is selected in a regrip op with jaw gripper", Type =TestType.Automatic)]
	public void Test_C122236()
	{
		AutomationElement bendCell = Utils.PerformBendTech (tData + "jaw.geo", machineID: "121100");
		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("1"));
		part.DoubleClick ();

		AutomationElement partGlob = Utils.WaitForGlob ();
		partGlob.FindFirstDescendant (a => a.ByName ("Add Regrip")).Click ();
		// FindFirstChild with no condition takes the bend cell's first child, and the entry name
		// must match exactly, including the two spaces after "A".
		bendCell.FindFirstChild ().FindFirstChild(a => a.ByName ("A  During (Parallel)")).Click ();
		partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull(partGlob.FindFirstChild (a => a.ByName ("Regrip R1")),"Regrip R1 glob not opened");
		// The bullet and space are part of the element name, so the lookup fails without them.
		partGlob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click();
        // The test's only check is Utils.FluxCrashed after the click; no glob content is verified.
        Assert.False(Utils.FluxCrashed(), "FluxCrashed ()");
	}

	[Test (5038, @"Flux should allow user to set the number of Regrip-stations used", Type =TestType.Automatic)]
	public void Test_C148118()
	{
		AutomationElement bendCell = Utils.PerformBendTech (tData + "00.01.dxf", machineID: "121100");
		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("R1"));
		part.DoubleClick ();

		AutomationElement partGlob = Utils.WaitForGlob ();
        Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("Regrip R1")),"Regrip R1 glob not opened");
        // The method is set to "Station" before the RG-Stations glob is opened.
        partGlob.FindFirstChild ("RegripMethod").AsComboBox ().Select ("Station");
        partGlob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
		partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("RG-Stations • R1")), "RG-Stations R1 glob not opened");
		FlaUI.Core.AutomationElements.ComboBox sidesCombo = partGlob.FindFirstChild ("Stations").AsComboBox ();
		// The starting value must be "Both", so the later "Left" check can only pass if the change
		// was kept.
		Assert.AreEqual (sidesCombo.SelectedItem.Name, "Both");
		sidesCombo.Select ("Left");
        // After the first child is clicked, R1 is found again in the Navigator rather than reusing
        // the earlier element, and the RG-Stations glob is reopened from scratch.
        partGlob.FindFirstChild ().Click ();
		part =bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("R1"));
		part.DoubleClick ();

		partGlob = Utils.WaitForGlob ();
		partGlob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
		partGlob = Utils.WaitForGlob ();
		// sidesCombo is looked up again in the newly opened RG-Stations glob, so this check reads
		// the value kept after the part was reopened.
		sidesCombo = partGlob.FindFirstChild ("Stations").AsComboBox ();
		Assert.AreEqual (sidesCombo.SelectedItem.Name, "Left");
	}

	[Test (5039, @"Clamp+Station regrip method should not be available if the suction cup height is changed", Type=TestType.Automatic)]
	public void Test_C149370()
	{
		AutomationElement bendCell = Utils.PerformBendTech (tData + @"RG001.geo", machineID: "121100");

		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("P"));
		part.DoubleClick ();
		AutomationElement partGlob = Utils.WaitForGlob ();
		partGlob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
		AutomationElement gripperGlob = Utils.WaitForGlob ();
		// When no "Type" element is present, "Suction" is clicked, and the assertion that follows
		// requires "Type" to have appeared.
		if (gripperGlob.FindFirstChild (a => a.ByName ("Type")) == null)
			gripperGlob.FindFirstChild (a => a.ByName ("Suction")).Click ();

		Assert.IsNotNull (gripperGlob.FindFirstChild (a => a.ByName ("Type")),"Type dropdown is not displayed");
        FlaUI.Core.AutomationElements.ComboBox cups = gripperGlob.FindFirstChild("CupType").AsComboBox();
        // SAF30 is chosen here and SAF50 later; "Clamp+Station" must be missing with the first and
        // listed with the second.
        cups.Select(@"SAF30");
        cups.Collapse ();
        gripperGlob.FindFirstChild().Click ();

		part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("R1"));
		part.DoubleClick ();
		AutomationElement regripGlob = Utils.WaitForGlob ();

		FlaUI.Core.AutomationElements.ComboBox method = regripGlob.FindFirstChild ("RegripMethod").AsComboBox ();
        method.Expand ();
		// The combo is expanded first so its entries can be searched; absence is shown by a null
		// descendant.
		Assert.True (method.FindFirstDescendant (a => a.ByName ("Clamp+Station")) == null,"rMethod.FindFirstDescendant (a => a.ByName (\"Clamp+Station\")) == null");
		method.Collapse ();

		// The same Type and Suction guard is repeated, because the reopened gripper glob may again
		// lack the "Type" element.
		regripGlob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
		gripperGlob = Utils.WaitForGlob ();
        if (gripperGlob.FindFirstChild(a => a.ByName("Type")) == null)
            gripperGlob.FindFirstChild(a => a.ByName("Suction")).Click();
        cups = gripperGlob.FindFirstChild("CupType").AsComboBox();
        cups.Select (@"SAF50");
        cups.Collapse ();
		// The regripGlob element from before is used to click "Regrip R1", and the method combo is
		// then read from the glob returned after that click.
		regripGlob.FindFirstChild (a => a.ByName ("Regrip R1")).Click ();
		regripGlob = Utils.WaitForGlob ();

        method = regripGlob.FindFirstChild("RegripMethod").AsComboBox();
        method.Expand ();
		// Presence is checked through the combo's Items rather than a descendant search.
		Assert.True (method.Items.Any (a => a.Name == @"Clamp+Station"),"rMethod.Items.Any (a => a.Name == (\"Clamp+Station\"))");
		method.Collapse ();
	}

	[Test (5040, @"For the Multigripper M for BM 150, SAXM 115 must be entered as standard", Type =TestType.Automatic)]
	public void Test_C162402()
	{
		// This test passes a different machineID from the tests above.
		AutomationElement bendCell = Utils.PerformBendTech (tData + "00.01.dxf", machineID: "121102");
		Utils.SelectBendCellGripper ();

		AutomationElement gripper = Utils.WaitForGlob ();
		Assert.IsNotNull (gripper.FindFirstChild (a => a.ByName ("Gripper")),"Gripper glob not opened");
        // "Filtered" is unticked before the gripper is chosen from the "Name" combo.
        gripper.FindFirstChild (a => a.ByName ("Filtered")).AsCheckBox ().IsToggled = false;
        FlaUI.Core.AutomationElements.ComboBox typeCombo = gripper.FindFirstChild ("Name").AsComboBox ();
        typeCombo.Select (@"MultigripperM/150");
        typeCombo.Collapse ();

        gripper.FindFirstChild (a => a.ByName ("Suction")).Click ();
        gripper = Utils.WaitForGlob ();
        FlaUI.Core.AutomationElements.ComboBox suctionCombo = gripper.FindFirstChild ("CupType").AsComboBox ();
		// No cup is selected here, so the value read is the one Flux sets after MultigripperM/150
		// is chosen and the Suction glob is opened.
		Assert.AreEqual(suctionCombo.SelectedItem.Name,"SAXM115");
	}

	[Test (5041, @"Lean Edition: can move left regrip console upto 2020mm", Type=TestType.Automatic)]
	public void Test_C162512()
	{
		Utils.OpenFlux (false);
		// The machine is installed through the machine database dialog: its id is typed into the
		// search box, the listed machine is picked from cAvailable, cInstall is clicked, and then
		// the dialog's first child.
		AutomationElement fluxdb = Utils.OpenFluxDlg (Utils.FluxDBDlg.Machines);
		fluxdb.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "121112";
		fluxdb.FindFirstChild ("cAvailable").FindFirstDescendant (a => a.ByName ("TruBend 5085 (X, 4-axis, BM60) B23")).Click ();
		fluxdb.FindFirstChild ("cInstall").Click ();
		fluxdb.FindFirstChild ().Click ();

		// The machine id is passed by position here, unlike the named machineID argument used in
		// the other tests.
		AutomationElement bendCell = Utils.PerformBendTech (tData + "sample_2.geo", "121112");
		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("P"));
		part.DoubleClick ();
		AutomationElement partGlob = Utils.WaitForGlob ();
		partGlob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
		partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("RG-Stations • P")), "RG-Stations glob not opened");
        // The pointer is moved to the clickable point of RGPositions so that a tooltip can appear.
        Utils.MouseMove (partGlob.FindFirstChild("RGPositions").GetClickablePoint());
		// The tooltip text must match exactly, double spaces and arrow included, for the limits of
		// -300 and 2020 to count as found.
		Assert.IsNotNull (Utils.FindTooltip ("-300  ►  2020"),"Left axis limits are not set from -300 to 2020");
	}

	[Test (5042, @"Changes to suction cup type in pickup stage should be reflected for all subsequent ops", Type = TestType.Automatic)]
	public void Test_C150594()
	{
		// This test opens a saved file instead of running bend tech on a drawing.
		AutomationElement bendCell = Utils.OpenFile (tData + @"705155406.fxdiag");

		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("P"));
		part.DoubleClick ();
		AutomationElement partGlob = Utils.WaitForGlob ();
		partGlob.FindFirstChild (a => a.ByName ("Gripper")).Click ();
		partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("Gripper")),"Gripper glob not opened");
        partGlob.FindFirstChild (a => a.ByName ("Suction")).Click ();
        partGlob = Utils.WaitForGlob ();
        FlaUI.Core.AutomationElements.ComboBox cups = partGlob.FindFirstChild("CupType").AsComboBox();
        // The cup type is changed in the gripper settings reached from the first op, P.
        cups.Select (@"SAXM60");
        cups.Collapse ();
		// Node "2" is clicked once, and its glob must show the "Suction" element directly.
		bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("2")).Click ();
		partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("Suction")), "Suction glob is not displayed");
		// After the navigator moves to op "2", cups is looked up again in the new glob, so this
		// check reads the cup type shown for that op.
		cups = partGlob.FindFirstChild ("CupType").AsComboBox ();
		Assert.AreEqual (cups.SelectedItem.Name, "SAXM60");
	}

	[Test (5043, @"Regrip during bend option should NOT be displayed for the regrip before/after all bend ops", Type=TestType.Automatic)]
	public void Test_C150326()
	{
		AutomationElement bendCell = Utils.PerformBendTech (tData + "00.01.dxf", machineID:"121100");
		AutomationElement part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("P"));
		part.DoubleClick ();
		AutomationElement partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("Pickup")), "Pickup glob is not opened");
		// "Flip part" is ticked on the pickup before the regrip ops are checked.
		partGlob.FindFirstChild (a => a.ByName ("Flip part").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.CheckBox))).AsCheckBox ().Click ();

		part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("R1"));
		// R1 is opened with a single click, and its glob must still be "Regrip R1".
		part.Click ();

		partGlob = Utils.WaitForGlob ();
		Assert.IsNotNull (partGlob.FindFirstChild (a => a.ByName ("Regrip R1")),"Regrip R1 glob not opened");
        FlaUI.Core.AutomationElements.ComboBox method = partGlob.FindFirstChild("RegripMethod").AsComboBox();
        method.Expand ();
		// "During Bend" must be absent from the expanded method list of R1.
		Assert.True (method.FindFirstDescendant (a => a.ByName ("During Bend")) == null, "method.FindFirstDescendant (a => a.ByName (\"During Bend\")) == null");
        partGlob.FindFirstChild ().Click ();

        part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("D1"));
		part.DoubleClick ();
		partGlob = Utils.WaitForGlob ();
		// The Regrip combo is looked up in the glob opened for D1.
		FlaUI.Core.AutomationElements.ComboBox regrip = partGlob.FindFirstChild ("Regrip").AsComboBox ();
		// Choosing "<Add...>" in D1's Regrip combo is expected to produce an R2 node, which the
		// next Navigator lookup depends on.
		regrip.Select (@"<Add...>");
		regrip.Collapse ();

		part = bendCell.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("R2"));
		part.DoubleClick ();
        partGlob = Utils.WaitForGlob ();
        // As with D1, RegripMethod is looked up in the glob opened for R2.
        method = partGlob.FindFirstChild("RegripMethod").AsComboBox();
        method.Expand ();
		// The same absence check is repeated for R2, so both regrips are covered.
		Assert.True (method.FindFirstDescendant (a => a.ByName ("During Bend")) == null, "method.FindFirstDescendant (a => a.ByName (\"During Bend\")) == null");
		method.Collapse ();
	}
}
