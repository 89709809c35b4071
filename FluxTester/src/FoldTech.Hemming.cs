/*
 * Automated UI checks for Flux's folding technology, driven through FlaUI against the running
 * application. Most tests load a part with Utils.PerformFoldTech (file, machine id, optional
 * settings text) or Utils.OpenFile, open the bend navigator, and edit bends or grippers in a glob
 * panel. Each then asserts on a tooltip or glob control, or passes the path of a reference .nc,
 * .sim or XML output file to a Utils checker. Tests that pass settings text delete that machine's
 * settings.curl in a finally block and run a FoldMachine.Reload script, so cleanup happens even
 * when an assertion throws.
 */
using System.Linq;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3;
using Flit;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using FlaUI.Core.Definitions;
using Clipboard = System.Windows.Clipboard;

namespace FluxTester;

internal partial class FoldTech
{
    [Test (3006, "C34926: Flux should perform 'heel hemming' when ENW300 tool is not in the machine inventory", Type = TestType.Verification)]
    public void Test_C150588 ()
    {
        // The try/finally makes the settings cleanup below run whether the checks pass or throw.
        try {
            // The FENWTools inventory in this settings text lists five ENW tools and leaves ENW300
            // out, which is the condition under test.
            var s = "(FoldCAMSettings){ TBCPusher:True OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ ZbwBLPosition:Backward ZbwBRPosition:Backward } MCConfig:{ FENWTools:[ ENW110-50 ENW110-40 ENW110-30 ENW200 ENW120 ] } }";
            var rt = Utils.PerformFoldTech (tData + "Test_C150588/C150588.dxf", "112003", s);
            var wn = Utils.ExpandBendNavigator ();
            // The navigator's bend "2" is clicked before the blank-holder cell of the same bend,
            // so the glob that opens belongs to bend 2.
            wn.FindFirstDescendant (a => a.ByName ("2")).Click ();
            Utils.MouseClickAtNavigator ("2", "Blank-holder");
            var g = Utils.WaitForGlob (rt);
            // 'Horn Retract' is used as a probe: if it can't be found, the advanced section is
            // taken as collapsed and is opened. Without this, the null check on 'Hem with ENW300'
            // would also pass just because the section was hidden.
            if (g.FindFirstDescendant (a => a.ByName ("Horn Retract")) == null)
                g.FindFirstChild (a => a.ByName ("Advanced")).Click ();
            // The option must be absent from the whole glob tree, advanced section included.
            Assert.True (g.FindFirstDescendant (a => a.ByName ("Hem with ENW300")) == null);
            // Nothing was edited here, so Escape is sent rather than clicking the glob's first
            // child, as the editing tests do. Code and simulation output are then checked against
            // reference files.
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.CheckFoldCode (tData + "Test_C150588/C150588.nc");
            Utils.CheckFoldSim (tData + "Test_C150588/C150588.sim");
        }
        finally {
            // Deletes machine 112003's settings.curl, then reloads that machine through a script
            // so later tests don't start with the settings passed above.
            File.Delete (fluxDataPath + "machine/112003/settings.curl");
            Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
        }
    }

    [Test (3007, "C38472: Flux crashes when trying to make fold solution for the attached part", Type = TestType.Verification)]
    public void Test_C157669 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C157669/C157669.dxf", "110001");
        var wn = Utils.ExpandBendNavigator ();
        // Reaching this line without an exception and with no crash reported is the whole check;
        // wn and rt are not otherwise used.
        Assert.False (Utils.FluxCrashed ());
    }

    [Test (3008, "C35596: Collision of blank with rotation gripper is not shown", Type = TestType.Verification)]
    public void Test_C162410 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C162410/C162410.dxf", "112004");
        var wn = Utils.ExpandBendNavigator ();
        wn.FindFirstDescendant (a => a.ByName ("U")).DoubleClick ();
        var g = Utils.WaitForGlob (rt);
        // The first Edit child of bend U's glob is set to 180, then the glob's first child is
        // clicked before the part-handling tooltip is read.
        g.FindFirstChild (a => a.ByControlType (ControlType.Edit)).AsTextBox().Text = "180";
        g.FindFirstChild ().Click ();
        Utils.MouseMoveAtNavigator ("U", "Part-handling");
        Assert.IsNotNull (Utils.FindTooltip ("Collision with rotary clamp"), "Tool tip not displayed.");
    }

    [Test (3009, "C25350: Flux should NOT use ENW for negative bend unnecessarily", Type = TestType.Verification)]
    public void Test_C148125 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C148125/C148125.dxf", "112003");
        var wn = Utils.ExpandBendNavigator ();
        wn.FindFirstDescendant (a => a.ByName ("1")).Click ();
        Utils.MouseClickAtNavigator ("1", "Blank-holder");
        var g = Utils.WaitForGlob (rt);
        // The first ComboBox in bend 1's blank-holder glob must still show 'Core composition'. The
        // tooltip must then report no blank-holder collisions.
        var bt = g.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ();
        Assert.AreEqual (bt.SelectedItem.Name, "Core composition");
        g.FindFirstChild ().Click ();
        Utils.MouseMoveAtNavigator ("1", "Blank-holder");
        Assert.IsNotNull (Utils.FindTooltip ("No collisions with blank-holders"), "Tool tip not displayed.");
    }

    [Test (3010, "C34316: Flux should report part blade crash when ENW bump bending is disabled", Type = TestType.Regression)]
    public void Test_C150551 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C150551/C150551.dxf", "110005");
        var wn = Utils.ExpandBendNavigator ();
        wn.FindFirstDescendant (a => a.ByName ("3")).DoubleClick ();
        var g = Utils.WaitForGlob (rt);
        // Bend 3 is opened, and 'Unskip Bend' is clicked so the blade collision for that bend
        // becomes visible.
        g.FindFirstDescendant (a => a.ByName ("Unskip Bend")).Click ();
        Utils.MouseMoveAtNavigator ("3", "Blade");
        Assert.IsNotNull (Utils.FindTooltip ("Collision with folding blade"), "Tool tip not displayed.");
        // This lookup starts from the root window rt instead of the navigator wn, so it matches
        // the first element named "3" anywhere in the window.
        rt.FindFirstDescendant (a => a.ByName ("3")).DoubleClick ();
        var tl = Utils.WaitForGlob (rt);
        // Setting IsChecked to true turns on the ENW tip for bend 3. The generated code is then
        // compared with the reference .nc file.
        tl.FindFirstDescendant (a => a.ByName ("Use ENW tip")).AsCheckBox().IsChecked = true;
        tl.FindFirstChild ().Click ();
        Utils.CheckFoldCode (tData + "Test_C150551/C150551.nc");
    }

    [Test (3011, "C34926: 'Hem with ENW300' option should NOT be displayed in BH glob when ENW300 is not in fold machine inventory", Type = TestType.Verification)]
    public void Test_C150583 ()
    {
        try {
            // Same settings as the heel-hemming test, with ENW300 left out of the inventory,
            // applied here to machine 110005.
            var s = "(FoldCAMSettings){ TBCPusher:True OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ ZbwBLPosition:Backward ZbwBRPosition:Backward } MCConfig:{ FENWTools:[ ENW110-50 ENW110-40 ENW110-30 ENW200 ENW120 ] } }";
            var rt = Utils.PerformFoldTech (tData + "Test_C150583/C150583.dxf", "110005", s);
            // Unlike the 112003 variant, the navigator is not expanded and no bend is clicked
            // first; the blank-holder cell of bend 2 is clicked directly.
            Utils.MouseClickAtNavigator ("2", "Blank-holder");
            var g = Utils.WaitForGlob (rt);
            if (g.FindFirstDescendant (a => a.ByName ("Horn Retract")) == null)
                g.FindFirstChild (a => a.ByName ("Advanced")).Click ();
            Assert.True (g.FindFirstDescendant (a => a.ByName ("Hem with ENW300")) == null);
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.CheckFoldCode (tData + "Test_C150583/C150583.nc");
            Utils.CheckFoldSim (tData + "Test_C150583/C150583.sim");
        }
        finally {
            // Restores machine 110005 the same way the other settings tests restore theirs.
            File.Delete (fluxDataPath + "machine/110005/settings.curl");
            Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (110005); var result = \"done\";");
        }
    }

    [Test (3012, "C34162: B37: collision between rotator axis and blank holder not detected", Type = TestType.Verification)]
    public void Test_C162407 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C162407/C162407.dxf", "112004");
        var wn = Utils.ExpandBendNavigator ();
        wn.FindFirstDescendant (a => a.ByName ("R2")).DoubleClick ();
        var g = Utils.WaitForGlob (rt);
        // FindAllDescendants returns an array in tree order; index 2 picks the third TextBox. A
        // glob with fewer than three TextBoxes throws IndexOutOfRangeException.
        g.FindAllDescendants (a => a.ByClassName ("TextBox"))[2].AsTextBox().Text = "180";
        g.FindFirstChild ().Click ();
        Utils.MouseMoveAtNavigator ("R2", "Part-handling");
        Assert.IsNotNull (Utils.FindTooltip ("Rotary clamp not holding part"), "Tool tip not displayed.");
    }

    [Test (3013, "C38095: B37: unloading of the part", Type = TestType.Manual)]
    public void Test_C158039 ()
    {
        try {
            // i runs 1 and 2, loading C158039(1).dxf and C158039(2).dxf on machine 112001, and
            // each must give rotation angle "0".
            for (var i = 1; i < 3; i++) {
                Utils.PerformFoldTech (tData + "Test_C158039/C158039(" + i + ").dxf", "112001");
                CheckRotationAngle ("0");
            }

            // With UsingKB40 set and TBCPusher off on machine 112003, the first part must give
            // "90" instead.
            var s = "(FoldCAMSettings){ UsingKB40:True TBCPusher:False OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ ZbwBLPosition:Backward ZbwBRPosition:Backward } }";
            Utils.PerformFoldTech (tData + "Test_C158039/C158039(1).dxf", "112003", s);
            CheckRotationAngle ("90");
        }
        finally {
            File.Delete (fluxDataPath + "machine/112003/settings.curl");
            Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
        }
    }

    [Test (3014, "C18119: Part BH collision is not detected", Type = TestType.Verification)]
    public void Test_C163378 ()
    {
        // An .fx file goes through PerformFoldTech here; elsewhere .fx files are opened with
        // Utils.OpenFile.
        var rt = Utils.PerformFoldTech (tData + "Test_C163378/C163378.fx", "112003");
        Utils.MouseMoveAtNavigator ("1", "Blank-holder");
        Assert.IsNotNull (Utils.FindTooltip ("Collision with upper blank-holder"), "Tool tip not displayed.");
    }

    [Test (3015, "C34428: Flux should NOT create 'spurious' skipped bends when fold tooling is performed with a manual sequence", Type = TestType.Verification)]
    public void Test_C150565 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C150565/C34428.fx", "112003");
        Utils.CheckFoldCode (tData + "Test_C150565/C150565.nc");
    }

    [Test (3016, "C39912: Unskip bend - function to unskip all bends", Type = TestType.Verification)]
    public void Test_C168034 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C168034/C34428.dxf", "112003");
        var wn = Utils.ExpandBendNavigator ();
        // The hover finds bend "2" by text, but the double-click further down finds it by name.
        // The 'Bend Skipped' tooltip confirms the bend starts out skipped before 'Unskip All
        // Bends' is used.
        Utils.MouseMove (wn.FindFirstDescendant (a => a.ByText ("2")).GetClickablePoint ());
        Assert.IsNotNull (Utils.FindTooltip ("Bend Skipped"), "Tool tip not displayed.");
        wn.FindFirstDescendant (a => a.ByName ("2")).DoubleClick ();
        var g = Utils.WaitForGlob (rt);
        g.FindFirstDescendant (a => a.ByName ("Unskip All Bends")).Click ();
        Utils.CheckFoldCode (tData + "Test_C168034/C168034.nc");
    }

    [Test (3017, "C15575: Part BH collision should not be reported when there is no collision, after editing", Type = TestType.Verification)]
    public void Test_C84374 ()
    {
        var rt = Utils.OpenFile (tData + "Test_C84374/00.30.fx");
        Utils.MouseMoveAtNavigator ("1", "Blank-holder");
        Assert.IsNotNull (Utils.FindTooltip ("Collision with upper blank-holder"), "Tool tip not displayed.");
        var wn = Utils.ExpandBendNavigator ();
        wn.FindFirstDescendant (a => a.ByName ("1")).Click ();
        Utils.MouseClickAtNavigator ("1", "Blank-holder");
        var g = Utils.WaitForGlob (rt);
        // As in the ENW300 tests, this looks for 'Horn Retract' among descendants. It is expected
        // to sit inside the advanced section.
        if (g.FindFirstDescendant (a => a.ByName ("Horn Retract")) == null)
            g.FindFirstChild (a => a.ByName ("Advanced")).Click ();
        // After the advanced section is opened, Horn Retract is set to None. The glob's first
        // child is then clicked, and the earlier collision tooltip must give way to 'No collisions
        // with blank-holders'.
        g.FindFirstDescendant (a => a.ByName ("Horn Retract")).AsComboBox ().Select ("None");
        g.FindFirstChild ().Click ();
        Utils.MouseMoveAtNavigator ("1", "Blank-holder");
        Assert.IsNotNull (Utils.FindTooltip ("No collisions with blank-holders"), "Tool tip not displayed.");
    }

    [Test (3018, "C35055: Insufficient overlapping metal sheet-vacuum not detected", Type = TestType.Verification)]
    public void Test_C162339 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C162339/C162339.ipt", "112001");
        Utils.MouseMoveAtNavigator ("1", "Part-handling");
        Assert.IsNotNull (Utils.FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
    }

    [Test (3019, "C38663: Once the air gap value is adjusted and reverted to old value, the error message is still shown", Type = TestType.Verification)]
    public void Test_C163379 ()
    {
        var rt = Utils.OpenFile (tData + "Test_C144594/01.01.fx");
        // One WindowContext, holding the opened window, is passed by ref to both calls, so the
        // second call sees whatever the first left in it. The air-gap values are tried in order:
        // 3, then 4.9.
        var context = new WindowContext { w = rt };
        CheckBendValueTooltip ("3", "Blade overload", ref context);
        CheckBendValueTooltip ("4.9", "No collision with folding blade", ref context);
    }

    [Test (3020, "Gripper type can be edited for different sides of the part", Type = TestType.Verification)]
    public void Test_C56198 ()
    {
        var rt = Utils.PerformFoldTech (tData + "00.14.dxf", "112003");
        Utils.SelectFoldGripper ();
        var g = Utils.WaitForGlob (rt);
        Assert.IsNotNull (g.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob not opened.");
        // The first ComboBox selects the side and the second, at index 1, the gripper type.
        // Indices follow the glob's child order.
        g.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ().Select ("This side");
        g.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[1].AsComboBox ().Select ("2-Surface Magnet");
        g.FindFirstChild ().Click ();
        Utils.CheckFoldCode (tData + "Test_C56198/C56198.nc");
    }

    [Test (3021, "The 'Surface' drop down should allow to choose which surface of the gripper is used for gripping", Type = TestType.Verification)]
    public void Test_C57942 ()
    {
        var rt = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
        string[] x = { "Front", "Bottom" };
        // Each pass reopens the gripper glob, because clicking its first child ends the edit. The
        // surface name doubles as the reference file name, giving Front.nc and Bottom.nc.
        for (var i = 0; i < x.Length; i++) {
            Utils.SelectFoldGripper ();
            var g = Utils.WaitForGlob (rt);
            Assert.IsNotNull (g.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob not opened.");
            g.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[1].AsComboBox ().Select (x[i]);
            g.FindFirstChild ().Click ();
            Utils.CheckFoldCode (tData + "Test_C57942/" + x[i] + ".nc");
        }
    }

    [Test (3022, "C30323: Gripper X position should be disabled when 'surface' is 'front'", Type = TestType.Verification)]
    public void Test_C149346 ()
    {
        var rt = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
        Utils.SelectFoldGripper ();
        var g = Utils.WaitForGlob (rt);
        Assert.IsNotNull (g.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob not opened.");
        g.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[1].AsComboBox ().Select ("Front");
        // Once 'Front' is selected as the surface, the first TextBox in the glob must report
        // IsEnabled false.
        Assert.True (!g.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox ().IsEnabled);
    }

    [Test (3023, "C30167: TBC 7020 - Flux should create error free tooling for attached part", Type = TestType.Verification)]
    public void Test_C148696 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C148696/Pack_Gehaeuse.geo", "112004");
        Utils.ExpandBendNavigator ();
        Utils.CheckFoldCode (tData + "Test_C148696/C148696.nc");
    }

    [Test (3024, "C17131: Air gap should be reduced for radius bends (>3) so that radius > AGt", Type = TestType.Verification)]
    public void Test_C84517 ()
    {
        var rt = Utils.PerformFoldTech (tData + "Test_C84517/C84517.dxf", "112003");
        var wn = Utils.ExpandBendNavigator ();
        wn.FindFirstDescendant (a => a.ByName ("1")).DoubleClick ();
        var g = Utils.WaitForGlob (rt);
        // The first TextBox in bend 1's glob must read "7.5".
        Assert.AreEqual (g.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox ().Text, "7.5");
    }

    [Test (4001, "Standard Air Gap for FZ3/FZ4/FZ5", Type = TestType.Verification)]
    public void Test_C84232 ()
    {
        // The same part and checks run once for each of the three machine ids.
        foreach (var machine in new[] { "110002", "112001", "112002" })
        {
            AutomationElement wn;
            Utils.PerformFoldTech (tData + "C84232.dxf", machine);
            wn = Utils.ExpandBendNavigator ();
            wn.FindFirstDescendant (a => a.ByName ("5")).DoubleClick ();
            // WaitForGlob is called here without the root window, unlike the other tests.
            var g = Utils.WaitForGlob ();
            // The AirGap field is located by automation id, not by position, and bend 5 must show
            // "11".
            Assert.True (g.FindFirstDescendant (a => a.ByAutomationId ("AirGap")).AsTextBox ()
                             .Text == "11", "Airgap is set to 11");
            Utils.GenerateXML ();
            // The XML file name matches the part's base name, C84232, under Output/Code in the
            // Flux data folder.
            var xml = XElement.Load (fluxDataPath + "/Output/Code/" + "C84232" + ".xml");
            // Element returns null for a missing level, so a missing TraiettorieFz4,
            // TraiettoriaFz4 or ListaPunti throws instead of failing the assertion. All returns
            // true when there are no Traferro elements, so every Traferro found must equal "11".
            Assert.True (xml.Element ("TraiettorieFz4").Element ("TraiettoriaFz4").Element ("ListaPunti")
                            .Descendants ("Traferro").All (a => a.Value == "11"),
                         "Airgap parameter set to 11 for each bump bend");
            // The XML is removed before the next machine's pass.
            File.Delete (fluxDataPath + "/Output/Code/" + "C84232" + ".xml");
        }
    }

    [Test (4002, "FZ14 (ENW prebend) par 1 value should be output as '- (3 - thickness)'", Type = TestType.Verification)]
    public void Test_C84235 ()
    {
        // The test runs the steps that PerformFoldTech otherwise takes as arguments one by one:
        // open, set thickness 1, choose machine 110005, then run with no arguments. Going by the
        // title, par 1 should be -(3 - 1) = -2; no line here reads it, and the check rests on the
        // reference .nc file.
        Utils.OpenFile (tData + "00.37-1.dxf");
        Utils.SetThickness (1);
        Utils.ConfigureMachine ("110005");
        Utils.PerformFoldTech ();
        Utils.CheckFoldCode (tData + "Test_C84235/C84235.nc");
    }

    [Test (4003, "C19584: B33 135° blades: Flux should set the Par 8 as \"AirGapVariation\"", Type = TestType.Verification)]
    public void Test_C116178 ()
    {
        try {
            // This settings text uses a FluxSettings root with separate Bend and Fold sections and
            // \r\n line breaks, unlike the single-line FoldCAMSettings text used in the other
            // tests.
            Utils.PerformFoldTech (tData + "00.03.dxf", "110005", "(FluxSettings){\r\n   Bend:{ ACBSystems:[ Laser Wireless Classic ] }\r\n   Fold:{\r\n      ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:False }\r\n      MCConfig:{ FCFrame:CF-B33  FUpperBlade:OBW-135  FLowerBlade:UBW-B33 } } }");
            Utils.CheckFoldCode (tData + "Test_C116178/C116178.nc");
        }
        finally {
            // Cleanup for machine 110005 runs even if the code check throws.
            File.Delete (fluxDataPath + "machine/110005/settings.curl");
            Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (110005); var result = \"done\";");
        }
    }
}
