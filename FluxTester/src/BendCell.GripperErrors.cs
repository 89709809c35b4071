/*
 * Remote UI tests for the BendCell fixture that drive the Flux application through FlaUI and check
 * gripper, regrip, tooling and diagram behaviour. Most tests load a part with
 * Utils.PerformBendTech or Utils.OpenFile, open a glob panel, change a setting in it, and then
 * read the result back. The result is read by hovering over a bend navigator cell to find a
 * tooltip, by checking that a named control is absent, or by dumping state and comparing it with a
 * reference file under tData. A navigator cell is hit by taking X from a column label and Y from a
 * row label. Each test reopens and re-fetches any glob it needs after a change.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Flit;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;

namespace FluxTester;

internal partial class BendCell
{
    /// <summary>
    /// Picks a listed gripper, sets a value of 240 in the reopened gripper glob, then hovers the
    /// P/Gripper navigator cell. The parent of the tooltip is dumped and compared with a reference
    /// text file, so any change in the tooltip's layout or wording fails the test.
    /// </summary>
    [Test (2106, "'No material under suction cup error' should NOT be displayed for magnetic grippers", Type = TestType.Remote)]
    public void Test_C145346()
    {
        Utils.PerformBendTech (tData + "00.01.dxf", "121100");
        var     		win	= Utils.MainWin;

        Utils.SelectBendCellGripper();
        AutomationElement	glob	= Utils.WaitForGlob (win, 5);
        Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
        // Index 0 takes the first combo box among the glob's direct children; the gripper list is
        // expected to come first in child order.
        ComboBox		ol	= glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[0].AsComboBox();

        ol.Select ("620x40-7-M40");
        ol.Collapse();

        // The gripper glob is opened and fetched again after the selection, so later lookups use
        // the new panel and not the old glob reference.
        Utils.SelectBendCellGripper();
        glob = Utils.WaitForGlob (win, 5);
        // Index 1 is the second TextBox among the glob's direct children, so this depends on the
        // panel's control order. Return commits the typed value.
        glob.FindAllChildren (a => a.ByClassName ("TextBox"))[1].AsTextBox().Text = "240";
        Utils.Type (Utils.KeyShort.RETURN);

        var		nav	= Utils.ExpandBendNavigator();
        // The two lookups give the X of the "P" column and the Y of the "Gripper" row; together
        // they point at the cell where that step meets the gripper row.
        int		px	= nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint().X;
        int		py	= nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint().Y;
        // The pointer is parked at the screen origin first, so the next move is a fresh arrival on
        // the cell.
        Utils.MouseMove (new Point (0, 0));
        Utils.MouseMove(px, py);
        AutomationElement	toolTip	= Utils.FindTooltip ("125 kg");
        Utils.DumpAutomationElement (toolTip.Parent, null);
        Assert.AreTextFilesEqual (tData + "Test_C149276/toolTip.txt", tempPath + "temp.txt");

    }

    /// <summary>
    /// Double-clicks navigator step "1" to open its bend glob and checks that no "Flip Part"
    /// control exists anywhere inside it.
    /// </summary>
    [Test (2107, "Flip part option should not be displayed in a bend glob for bend cell tooling", Type = TestType.Remote)]
    public void Test_C119939()
    {
        Utils.PerformBendTech (tData + "00.01.dxf", "121100");
        var		win	= Utils.MainWin;
        var		nav	= Utils.ExpandBendNavigator();
        nav.FindFirstDescendant (a => a.ByName ("1")).DoubleClick();
        AutomationElement	glob	= Utils.WaitForGlob (win, 5);
        Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 1")), "Bend glob not opened");
        Assert.True (glob.FindFirstDescendant (a => a.ByName ("Flip Part")) == null, "g.FindFirstDescendant (a => a.ByName (\"Flip Part\")) == null");
    }

    /// <summary>
    /// After a gripper is picked, one position field is set to -400 and the P/Gripper cell is
    /// hovered; a tooltip reporting no material under the magnetic sensor must appear.
    /// </summary>
    [Test (2108, "'No material under magnetic sensor error' should be displayed for magnetic grippers when no magnetic sensor is touching the part", Type = TestType.Remote)]
    public void Test_C149276()
    {
        Utils.PerformBendTech (tData + "00.01.dxf", "121100");
        var     		win	= Utils.MainWin;
        Utils.SelectBendCellGripper();
        var			glob		    = Utils.WaitForGlob (win, 5);
        var			gripper		    = glob.FindFirstChild (a => a.ByName ("Gripper"));
        Assert.IsNotNull (gripper,      "Gripper glob not opened");
        ComboBox		ol	= glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[0].AsComboBox();

        ol.Select ("620x40-7-M40");
        ol.Collapse();

        Utils.SelectBendCellGripper();
        // Here the glob reference from before the second SelectBendCellGripper call is reused
        // rather than fetched again.
        var pos = glob.FindFirstChild (a => a.ByName ("Position"));
        var kids = glob.FindAllChildren ().ToList();
        // The edited box is found by its place in the flat child list: it is the third child after
        // the "Position" label. For example, if the label is at index 5, the box at index 8 is
        // used.
        var pos2 = kids[kids.IndexOf (pos) + 3];
        pos2.AsTextBox().Text = "-400";
        Utils.Type (Utils.KeyShort.RETURN);

        var		nav	= Utils.ExpandBendNavigator();
        int		px	= nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint().X;
        int		py	= nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint().Y;
        Utils.MouseMove (new Point (0, 0));
        Utils.MouseMove(px, py);
        Assert.IsNotNull (Utils.FindTooltip ("No material under magnetic sensor"), "Tooltip not displayed.");

    }


    /// <summary>
    /// Turns on "Use Jaw Grip", clicks the P/Gripper cell, and checks that the gripper glob then
    /// has no "Grip Other Side" control.
    /// </summary>
    [Test (2114, "Grip other side option should not be displayed in gripper glob for jaw grippers", Type = TestType.Remote)]
    public void Test_C145592()
    {
        var     win	= Utils.PerformBendTech (tData + "00.01.dxf", "121100");
        Utils.SelectBendCellGripper();
        AutomationElement	glob	= Utils.WaitForGlob (win, 5);
        Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
        // "Advanced" is clicked only when the option is not found, so the section is expanded only
        // when its contents are hidden.
        if (glob.FindFirstDescendant (a => a.ByName ("Use Jaw Grip")) == null)
            glob.FindFirstChild (a => a.ByName ("Advanced")).Click();
        glob.FindFirstDescendant (a => a.ByName ("Use Jaw Grip")).Click();

        var		nav	= Utils.ExpandBendNavigator();
        int		px	= nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint().X;
        int		py	= nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint().Y;
        Utils.MouseClick (px, py, false);
        // The same check-then-expand step runs again after the cell click, using "Set Grip Plane"
        // to tell whether the advanced part is shown.
        if (glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")) == null)
            glob.FindFirstChild (a => a.ByName ("Advanced")).Click();
        Assert.True (glob.FindFirstDescendant (a => a.ByName ("Grip Other Side")) == null, "glob.FindFirstDescendant (a => a.ByName (\"Grip Other Side\")) == null");
    }

    /// <summary>
    /// Imports a gripper file through the Bend Grippers dialog, runs bend tech on a heavy part,
    /// selects the imported gripper and expects the P/Robot cell tooltip to report the overload
    /// figure.
    /// </summary>
    [Test (2115, "Flux should re calculate robot overload when gripper is changed and report robot overload error if required", Type = TestType.Remote)]
    public void Test_C145594()
    {
        try {
        Utils.OpenFlux (false);

        var     		win	= Utils.MainWin;
        var		        dlg	= Utils.OpenFluxDlg (Utils.FluxDBDlg.BendGrippers);

        Assert.IsNotNull (dlg, "Bend grippers dialog not opened");
        dlg.FindFirstDescendant (a => a.ByName ("Import...")).Click();

        // The Open dialog is looked up through FindElement with a lookup delegate rather than with
        // a single direct call.
        var		openDlg	    = Utils.FindElement (() => win.FindFirstChild (a => a.ByName ("Open")));
        // Clicking "All locations" moves input to the folder path, and typing the folder followed
        // by Return moves there. The file name is then typed into the "File name:" edit box.
        openDlg.FindFirstDescendant (a => a.ByName ("All locations")).Click();
        Utils.Type (tData + "Test_C145594");
        Utils.Type (Utils.KeyShort.RETURN);
        Utils.FindElement (() => openDlg.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit).And (a.ByName ("File name:")))).Click();
        Utils.Type ("NicerDicerPlus.fxbgrip");
        Utils.Type (Utils.KeyShort.RETURN);
        var		gripperDlg	= Utils.FindElement (() => win.FindFirstDescendant (a => a.ByName ("BGripperImportDlg")));
        Assert.IsNotNull (gripperDlg, "Import tool dialog not opened");
        gripperDlg.FindFirstChild (a => a.ByName ("OK")).Click();
        // Escape closes the grippers dialog before the part is loaded.
        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.PerformBendTech (tData + "Test_C145594\\BM60_6bends__heavy_duty.geo", "121100");
        Utils.SelectBendCellGripper();
        var glob = Utils.WaitForGlob (win, 5);
        Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
        // The Filtered check box is cleared before the imported gripper is picked from the first
        // combo box.
        glob.FindFirstChild (a => a.ByName ("Filtered")).AsCheckBox().IsToggled = false;
        ComboBox		ol	= glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[0].AsComboBox();

        ol.Select ("NicerDicerPlus");
        ol.Collapse();

        var		nav	= Utils.ExpandBendNavigator();
        int		px	= nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint().X;
        int		py	= nav.FindFirstDescendant (a => a.ByName ("Robot")).GetClickablePoint().Y;
        Utils.MouseMove (new Point (0, 0));
        Utils.MouseMove(px, py);
        Assert.IsNotNull (Utils.FindTooltip ("Robot overload (107%)"), "Tooltip not displayed.");

        }
        finally
        {
            // The finally block deletes these two files from the BGrippers data folder even when
            // an assert fails, so the import does not carry over into later tests. File.Delete
            // does not throw when the file is already gone.
            File.Delete (Utils.fluxDataPath + "BGrippers/custom.curl");
            File.Delete (Utils.fluxDataPath + "BGrippers/priority.csv");
        }
    }

    /// <summary>
    /// Checks that the suction Type dropdown is shown for regrip R1 at first and is gone once the
    /// regrip method is switched to Clamp+Station.
    /// </summary>
    [Test (4506, "C29876: Suction cup type dropdown should not be displayed if regrip method is set to Clamp+Station", Type = TestType.Remote)]
    public void Test_C149371()
    {
        var     win	= Utils.PerformBendTech (tData + "RG001.geo", "121100");
        win.FindFirstDescendant (a => a.ByName ("R1")).DoubleClick();
        var		glob	= Utils.WaitForGlob (win, 5);
        glob.FindFirstChild (a => a.ByName ("RG-Stations")).Click();
        // Each click replaces the glob's content, so the glob is fetched again before any further
        // lookup.
        glob            = Utils.WaitForGlob (win, 5);
        if (glob.FindFirstChild (a => a.ByName ("Type")) == null)
            glob.FindFirstChild (a => a.ByName ("Suction")).Click();
        Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Type")), "Type dropdown not displayed");
        glob.FindFirstChild (a => a.ByName ("Regrip R1")).Click();
        glob            = Utils.WaitForGlob (win, 5);
        glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox().Select ("Clamp+Station");
        glob.FindFirstChild (a => a.ByName ("RG-Stations")).Click();
        glob            = Utils.WaitForGlob (win, 5);
        // "Import..." is used as the sign that the Suction section is expanded; "Suction" is
        // clicked only when it is missing.
        if (glob.FindFirstDescendant (a => a.ByName ("Import...")) == null)
            glob.FindFirstChild (a => a.ByName ("Suction")).Click();
        Assert.True (glob.FindFirstChild (a => a.ByName ("Type")) == null, "reGrip.FindFirstChild (a => a.ByName (\"Type\")) == null");
    }

    /// <summary>
    /// Hovers the step 3/Punch cell and expects no collision tooltip. It then clicks the "Insert
    /// part first" option in that step's gauge glob and expects the collision tooltip to appear.
    /// </summary>
    [Test (4507, "C30064: Flux should use insert part first to avoid collisions in auto tooling", Type = TestType.Remote)]
    public void Test_C149368()
    {
        var		win	= Utils.PerformBendTech (tData + "C149368.geo", "121100");
        var		nav	= Utils.ExpandBendNavigator();
        int		px	= nav.FindFirstDescendant (a => a.ByName ("3")).GetClickablePoint().X;
        int		py	= nav.FindFirstDescendant (a => a.ByName ("Punch")).GetClickablePoint().Y;
        Utils.MouseMove (new Point (px, py));
        Assert.True (Utils.FindTooltip ("Punch collides with part") == null, "Utils.FindTooltip (\"Punch collides with part\") == null");
        // The click target keeps the X of column 3 but takes its Y from the "Gauges" row, which
        // opens that step's gauge glob.
        Utils.MouseClick (new Point (px, nav.FindFirstDescendant (a => a.ByName ("Gauges")).GetClickablePoint().Y), false);
        var		glob	= Utils.WaitForGlob();
        glob.FindFirstChild (a => a.ByName ("Insert part first")).Click();
        Utils.MouseMove(new Point (px, py));
        Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part"), "Tooltip not displayed");
    }

    /// <summary>
    /// Saves the name of the selected gripper, runs recompute with the keep-gripper box checked,
    /// reopens the gripper glob and checks that the name has not changed.
    /// </summary>
    [Test (4508, "C30615: Recompute should NOT reset the gripper changes when 'don't change gripper' is enabled in recompute dlg", Type = TestType.Remote)]
    public void Test_C149305()
    {
        Utils.OpenFile (Utils.tData + "C149305.fx", false);
        Utils.SelectBendCellGripper();
        var     glob	= Utils.WaitForGlob();
        ComboBox		ol	= glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[0].AsComboBox();
        var     name	= ol.SelectedItem.Name;

        Utils.MainWin.FindFirstDescendant (a => a.ByName ("recompute")).Click();
        // The element found here is the keep-gripper check box itself; its parent is the dialog
        // that holds the "mOK" button.
        var dlg = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByAutomationId ("cKeepGripper")));
        dlg.AsCheckBox().IsToggled = true;
        dlg.Parent.FindFirstChild ("mOK").Click();
        Utils.SelectBendCellGripper();
        glob	= Utils.WaitForGlob();
        var		ol1	= Utils.FindElement (() => glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[0].AsComboBox());
        // This reads the combo box found in the glob reopened after recompute.
        var     name1 = ol1.AsComboBox().SelectedItem.Name;
        Assert.True (name == name1, "name == name1");
    }

    /// <summary>
    /// Hovers the R2/Robot cell of a saved file and checks that no axes-overtravel tooltip is
    /// shown.
    /// </summary>
    [Test (4509, "C30564: Flux should NOT program excessive pull back when swiveling in 'front'", Type = TestType.Remote)]
    public void Test_C149225()
    {
        Utils.OpenFile (Utils.tData + "C149225.fx", false);
        var		nav	= Utils.ExpandBendNavigator();
        int		px	= nav.FindFirstDescendant (a => a.ByName ("R2")).GetClickablePoint().X;
        int		py	= nav.FindFirstDescendant (a => a.ByName ("Robot")).GetClickablePoint().Y;
        Utils.MouseMove (new Point (px, py));
        Assert.True (Utils.FindTooltip ("Robot axes overtravel") == null, "Utils.FindTooltip (\"Robot axes overtravel\") == null");
    }

    /// <summary>
    /// Selects two points on a diagram, the second with Shift held, and checks that the glob that
    /// opens has no "Remove Gap" control.
    /// </summary>
    [Test (4510, "C30094: Remove gap option should NOT be displayed for attached fxdiag.", Type = TestType.Remote)]
    public void Test_C148706()
    {
        Utils.OpenFile (Utils.tData + "C148706.fxdiag", false);
        // The measured coordinates are turned into screen pixels; the list order matters because
        // the points are used by index below.
        List<Point> pts     = Utils.MeasurePtsToPixel (
        [
            new Utils.Measure (-9.3, -8.7, 53.3),
            new Utils.Measure (276.8, -5.2, -13.1),
        ]);

        // pts[1] is clicked plainly first and pts[0] is Shift-clicked afterwards, which is the
        // order used to select both points.
        Utils.MouseClick(pts[1], false);
        Utils.MouseClick(pts[0], Utils.KeyShort.SHIFT);
        var         glob = Utils.WaitForGlob();
        Assert.True (glob.FindFirstDescendant (a => a.ByName ("Remove Gap")) == null, "glob.FindFirstDescendant (a => a.ByName (\"Remove Gap\")) == null");
    }

    /// <summary>
    /// Sets the third angle box in the Pickup glob to 180, clicks "Flip part", checks that the box
    /// still reads 180, and compares a bend tech dump with the flip reference file.
    /// </summary>
    [Test (2131, "Flip part option changes Part angle on Pickup", Type = TestType.Remote)]
    public void Test_C162588()
    {
        var			win	= Utils.PerformBendTech (tData + "00.01.dxf", "121104");
        var			nav	= Utils.ExpandBendNavigator();
        var			pt	= nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint();
        Utils.MouseClick (pt, true);
        var			glob	= Utils.WaitForGlob (win, 5);
        Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Pickup")), "Pickup glob not opened.");
        var			ang	= glob.FindAllChildren (a => a.ByClassName ("TextBox"));
        // The TextBox list is captured once, and the same element ang[2] is read again after the
        // click, so the assert checks that control rather than a newly found one.
        ang[2].AsTextBox().Text	= "180";
        glob.FindFirstChild (a => a.ByName ("Flip part")).Click();
        Assert.AreEqual (ang[2].AsTextBox().Text, "180");
        Utils.DumpBendTech ("");
        Assert.AreTextFilesEqual (tData + "flip.txt", tempPath + "temp.txt");
    }
}
