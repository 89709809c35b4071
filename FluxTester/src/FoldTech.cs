/*
 * UI automation tests that drive the running Flux application's fold tooling through FlaUI, mixing
 * mouse and keyboard input with in-app scripts that read or set part state. Most tests start from
 * Utils.PerformFoldTech, which returns the part window, then open a property panel with
 * Utils.WaitForGlob and check either its child controls or a string built by
 * Utils.RunScriptWithOutput. Some tests wrap their work in a Utils.TmpMachine using block. Tests
 * that change machine settings or options on disk delete those files and reload the machine in a
 * finally block, so a failed assertion does not leave altered settings for later tests.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Tools;
using FlaUI.UIA3;
using Flit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FluxTester;

[TestFixture(5, "Fold tooling tests", Module = "Fold Tech", Skip = false)]
partial class FoldTech
{
    [TestInitialize]
    public void Setup() {}

    /// <summary>
    /// Marked as the fixture-level initializer, so the Flux data reset here comes before the tests
    /// of this class rather than before each one.
    /// </summary>
    [FixtureInitialize]
    public static void PreSetup() => Utils.ResetFluxData();

    [FixtureCleanUp]
    public void TearDown() {}

    [Test(3, "Fold gripper glob should be opened when gripper is selected", Type = TestType.Crash)]
    public void Test_C56196()
    {
        // The machine scope is held by a using block, so its disposal runs even when an assertion
        // inside throws.
        using (new Utils.TmpMachine("112004"))
        {
            var win = Utils.PerformFoldTech($"{tData}00.35.dxf", "112004");
            // The view is set before the model point is projected to a pixel, because the
            // projection depends on the current camera; reordering these calls would click a
            // different spot.
            Utils.ChangeSceneView(Utils.View.Left, -60, 45);
            var newPt = new Utils.Measure(-715, -168, -13);
            var v = Utils.MeasurePtToPixel(newPt);
            Utils.MouseClick(v, true);
            var glob = Utils.WaitForGlob(win);
            Assert.IsNotNull(glob.FindFirstChild(cf => cf.ByName("Gripper: L1")), "Gripper glob not opened.");
        }
    }

    [Test(4, "Flux should switch b/w single and dual station setup when gripper type is changed between sides")]
    public void Test_C59662()
    {
        using (new Utils.TmpMachine("110005"))
        {
            var win = Utils.PerformFoldTech($"{tData}00.35.dxf", "110005");
            Utils.ChangeSceneView(Utils.View.Top, -60, 45);
            Utils.SelectFoldGripper();
            var glob = Utils.WaitForGlob(win);
            // Both combo boxes are chosen by index, not by text, so a change in item order in the
            // panel changes what this test selects.
            glob.FindFirstChild("PerSideGripper").AsComboBox().Select(0);
            glob.FindFirstChild("Gripper").AsComboBox().Select(2);
            Utils.RenderSceneToFile($"{tempPath}temp.png");
            Assert.AreBitmapsEqual($"{tData}Test_C59662/A.png", $"{tempPath}temp.png", 98);
        }
    }

    [Test(47, "C22618: Correct gripper should be displayed in fold tech simulation when gripper type is changed", Skip = true, Type = TestType.Crash)]
    public void Test_C122258()
    {
        var win = Utils.PerformFoldTech($"{tData}XHC-2-00019.stp", "112003");
        var nav = Utils.ExpandBendNavigator();
        // The F11 key press is sent only when the window's height equals its parent's height.
        if (win.ActualHeight == win.Parent.ActualHeight)
            Utils.Type(FlaUI.Core.WindowsAPI.VirtualKeyShort.F11);
        nav.FindFirstDescendant(i => i.ByName("1")).DoubleClick();
        var glob = Utils.WaitForGlob(win);
        Assert.IsNotNull(glob.FindFirstChild(i => i.ByName("Bend 1")), "Bend glob not opened.");
        glob.FindFirstChild(cf => cf.ByName("Side")).Click();
        var s = Utils.WaitForGlob(win).FindFirstDescendant(c => c.ByName("Edit Sequence..."));
        Assert.IsNotNull(s, "");
        s.Click();
        // The first child of the window's first child is expected to be the button labelled "L1
        // later >>"; the equality check fails before the click if another element comes first.
        var f = win.FindFirstChild().FindFirstChild();
        Assert.AreEqual(f.Name, "L1 later >>");
        f.Click();

        // FindElement takes a lambda so the lookup can be repeated; the short sleep after the
        // click gives the UI time before the gripper is selected.
        Utils.FindElement(() => nav.FindFirstDescendant(c => c.ByName("5"))).Click();
        Thread.Sleep(250);
        Utils.SelectFoldGripper();
        var glob1 = Utils.WaitForGlob(win);
        Assert.IsNotNull(glob1.FindFirstChild(i => i.ByName("Gripper: L2")), "Gripper glob not opened.");

        var c = glob1.FindFirstChild(c => c.ByClassName("ComboBox")).AsComboBox();
        var se = new List<string>();
        // The item texts are gathered so the presence of "Horizontal" is asserted before selecting
        // it, giving a clearer failure than a failed Select.
        foreach (var item in c.Items)
            se.Add(item.Text);
        Assert.True(se.Contains("Horizontal"));
        c.Select("Horizontal");
        c.Collapse();
        glob1.FindFirstChild().Click();
        // The script reads the gripper kind of the third fold operation (index 2) and returns it
        // as text, so the check covers the part model and not only the combo box display.
        Assert.AreEqual(Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.FoldTech.Ops[2].Section.Gripper.Kind.ToString();"), "Horizontal");
    }

    [Test(163, "Flux should open fold report when report icon is selected in workflow panel", Type = TestType.EndToEnd)]
    public void Test_C144488()   
    {
        // The settings string sets the fold report format to HTML, which is why the report is then
        // looked for in a browser window whose title contains 00.01.html.
        var window = Utils.PerformFoldTech($"{Utils.tData}00.01.dxf", "112003", "(FluxSettings){Fold:{Outputs:{ FoldRepFormat:HTML }}}");
        window.Focus();
        // After "w" the workflow panel is expected to show a "repeat" child, and after "c" a
        // "Fold\nOutputs" child; each assertion confirms the previous key took effect.
        Utils.Type("w");
        var workFlow = Utils.FindElement(() => window.FindFirstChild("WorkflowPanel"));
        Assert.IsNotNull(workFlow.FindFirstChild(a => a.ByName("repeat")), "workflow panel not opened.");
        workFlow.Focus();
        Utils.Type("c");
        Thread.Sleep(500);
        Assert.IsNotNull(workFlow.FindFirstChild(c => c.ByName("Fold\nOutputs")), "Fold outputs not generated.");
        // The last child of the workflow panel is clicked, relying on that control being last in
        // the panel.
        workFlow.FindAllChildren().Last().Click();
        Thread.Sleep(500);
        
        // The finally block restores machine 112003 whether or not the browser checks pass, so
        // settings.curl does not survive into later tests.
        try
        {
            // A separate UIA3Automation object is used to search the whole desktop, since the
            // report opens in another process outside the Flux window tree.
            using (var auto = new UIA3Automation())
            {
                var win1 = Utils.FindElement(() => auto.GetDesktop().FindFirstChild(cf => cf.ByClassName("Chrome_WidgetWin_1")));
                Assert.IsNotNull(win1, "Chromium browser not opened.");
                Thread.Sleep(1000);
                Assert.True(win1.Name.Contains("00.01.html"));
                var b = win1.FindFirstDescendant(i => i.ByName("Tab bar"));
                // When a tab bar exists only the report's tab is closed; otherwise the whole
                // browser window is closed.
                if (b != null)
                    b.FindFirstDescendant(cf => cf.ByName("00.01.html")).FindFirstChild(a => a.ByName("Close tab")).Click();
                else
                    win1.AsWindow().Close();
            }
        }
        finally
        {
            window.Focus();
            workFlow.FindFirstChild().Click();   // Close Workflow panel
            // The settings file is deleted first and the machine reloaded next, so the reload
            // reads the state without that file.
            File.Delete($@"{fluxDataPath}machine\112003\settings.curl");
            Utils.RunScript("Flux.Machine.Reload (112003);");    // Reset settings
        }
    }


    [Test(199, "Bend tech should be created only for the bends skipped in fold tech", Type = TestType.Regression)]
    public void Test_C148372()
    {
        Utils.ConfigureMachine("120057");
        var win = Utils.PerformFoldTech($"{Utils.tData}01.01.sldprt", "112003"); 
        Assert.IsNotNull(win, "Fold tooling not created.");
        win.Focus();
        Utils.Type("b");
        Thread.Sleep(1000);
        // Each BendTech operation's State is appended with no separator, so the expected text must
        // match the whole ordered sequence; a state holding several flag values prints them
        // comma-separated, as in "NoACB, BGVeryPoor".
        var s = Utils.RunScriptWithOutput("var result = \"\"; foreach (var op in Flux.PartEditor.Current.Part.BendTech.Ops){result+=op.State.ToString();}");
        Assert.AreEqual("SkippedSkippedSkippedSkippedSkippedNoACB, BGVeryPoorBGMissing", s);
    }

    [Test(200, "Bend tech should be created only for the bends skipped (manually) in fold tech", Type = TestType.Regression)]
    public void Test_C148373()
    {
        var win = Utils.PerformFoldTech($"{Utils.tData}03.01.dxf", "112003"); 
        Assert.IsNotNull(win, "Fold tooling not created.");
        Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.FoldTech.Ops[0], Flux.EModifiers.None);");
        var glob = Utils.WaitForGlob(win);
        // Two passes: each checks that the panel shows "Bend 1", clicks Skip Bend, selects the
        // first fold operation again and fetches a new panel reference, since the old one is not
        // reused after the skip.
        foreach (var i in Enumerable.Range(0, 2))
        {
            Assert.IsNotNull(glob.FindFirstChild(i => i.ByName("Bend 1")), "Bend 1 glob not opened.");
            glob.FindFirstDescendant(c => c.ByName("Skip Bend")).Click();
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.FoldTech.Ops[0], Flux.EModifiers.None);");
            glob = Utils.WaitForGlob(win);
        }
        win.Focus();
        Utils.Type("b");
        Thread.Sleep(1000);
        var s = Utils.RunScriptWithOutput("var result = \"\"; foreach (var op in Flux.PartEditor.Current.Part.BendTech.Ops){result+=op.State.ToString();}");
        // Contains only requires six consecutive Skipped states somewhere in the string; other
        // states before or after them do not fail the check.
        Assert.True(s.Contains("SkippedSkippedSkippedSkippedSkippedSkipped"));

    }

    [Test(201, "C30199: Bend tech should be created only for the bends skipped in fold tech when a bend sequence is set", Type = TestType.Closecase)]
    public void Test_C148374()
    {
        // The options text is passed to ConfigureMachine for machine 120057; the finally block
        // deletes that machine's options.ini and reloads it so later tests do not inherit these
        // options.
        Utils.ConfigureMachine("120057", machineOptions: "[Data]\nVersion = 2\nName = 5130 6A B23\nBendGuard = 1\nBendAidLeft = 1\nBendAidRight = 1\nACBClassic = 1\nACBWireless = 1\nFastPressSpeed = 0\nIAxis = 2\nACBLaser = 0");
        try
        {
            var win = Utils.PerformFoldTech($"{Utils.tData}z14.fx", "112003");
            Assert.IsNotNull(win, "Fold tooling not created.");
            Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.FoldTech.Ops[12], Flux.EModifiers.None);");
            var bendGlob = Utils.WaitForGlob(win);
            foreach (var i in Enumerable.Range(0, 3))
            {
                Assert.IsNotNull(bendGlob.FindFirstChild(i => i.ByName("Bend 13")), "Bend 13 glob not opened.");
                bendGlob.FindFirstDescendant(c => c.ByName("Skip Bend")).Click();
                // The loop waits until the old panel is no longer available before selecting
                // again, so WaitForGlob cannot return the stale panel from the previous pass.
                Retry.WhileTrue(() => bendGlob.IsAvailable);
                Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.FoldTech.Ops[12], Flux.EModifiers.None);");
                bendGlob = Utils.WaitForGlob(win);
            }
            win.Focus();
            Utils.Type("b");
            // Waiting for the docs panel entry with this exact title gives bend tech time to
            // finish before its operation states are read.
            var win2 = Utils.FindElement(() => Utils.MainWin.FindFirstChild("DocsPanel").FindFirstChild(c => c.ByName("z14 • St37 • 1mm • 5130 6A B23")));
            var s = Utils.RunScriptWithOutput("var result = \"\"; foreach (var op in Flux.PartEditor.Current.Part.BendTech.Ops){result+=op.State.ToString();}");
            // With thirteen skips requested on operation index 12, the expected string is thirteen
            // Skipped states followed by the states of the remaining operations, each flag set
            // printed comma-separated.
            Assert.AreEqual("SkippedSkippedSkippedSkippedSkippedSkippedSkippedSkippedSkippedSkippedSkippedSkippedSkippedBGPoorBGSingle, TippingBackDieCrash, OverbendCrash, BGPoor", s);
        }
        finally
        {
            File.Delete($"{fluxDataPath}machine/120057/options.ini");   // reset the settings
            Utils.RunScript("Flux.Machine.Reload (120057);");
        }
    }

    [Test(209, "C30458: Unnecessary warning should NOT be displayed in tooltip", Type = TestType.Closecase)]
    public void Test_C149207()
    {
        var win = Utils.PerformFoldTech($"{tData}EWR_140x50_1440.geo", "112003"); 
        Utils.ChangeSceneView(Utils.View.Top, -60, 45);
        var pt = new Utils.Measure(860, -420, 0);
        var v = Utils.MeasurePtToPixel(pt);
        win.Focus();
        Utils.MouseMove(v);
        Thread.Sleep(1000);
        // The dump is then read back from temp.txt; string array Contains compares whole lines, so
        // the test fails only if a line is exactly "Warning".
        Utils.DumpAutomationElement(win.FindFirstChild());
        Assert.False(File.ReadAllLines($"{tempPath}temp.txt").Contains("Warning"));
    }

    [Test(238, "C13168: Z tooling should not be created when bend angle is > 75 deg", Type = TestType.Functional)]
    public void Test_C118024()
    {
        // The file is opened before the temporary machine scope begins; only the scripts and bend
        // edits run inside it.
        var win = Utils.OpenFile($"{Utils.tData}C13168.geo");
        using (new Utils.TmpMachine("110005"))
        {
            // The first bendline entity in the drawing is selected by script, which opens its
            // panel without locating it on screen.
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities.First(a=>a is Flux.E2Bendline), Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob(win);
            // Each Next click moves the panel to a further bendline, whose angle box is fetched
            // again because the previous text box belongs to the old view; 76 and -76 both exceed
            // 75 degrees in magnitude.
            glob.FindFirstChild(c=>c.ByName("Next")).Click();
            var bendbox = glob.FindFirstChild(c => c.ByControlType(ControlType.Edit)).AsTextBox();
            bendbox.Text = "76";
            Utils.Type(Utils.KeyShort.RETURN);
            glob.FindFirstChild(c => c.ByName("Next")).Click();
            bendbox = glob.FindFirstChild(c => c.ByControlType(ControlType.Edit)).AsTextBox();
            bendbox.Text = "-76";
            Utils.Type(Utils.KeyShort.RETURN);

            string[] script = [
                "var part = Flux.PartEditor.Current.Part; part.DoFoldTo3D();",
                "part.DoSwitchToFolding (Flux.EDoFlags.Default, Flux.FoldMachine.Get(\"110005\"));",
                "Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;"
                ];
            // The three script lines run in order: fold to 3D, switch to folding on machine
            // 110005, then show the fold view, so fold operations exist before they are read.
            Utils.RunScript(script);
            var st = Utils.RunScriptWithOutput("var result = \"\"; Flux.PartEditor.Current.Part.FoldTech.Ops.ToList().ForEach(a=> result += a.IsSkipped.ToString());");
            // One IsSkipped value is appended per fold operation; "FalseFalseTrue" means three
            // operations where only the third is skipped.
            Assert.AreEqual("FalseFalseTrue", st);
        }
    }

    [Test(239, "Z tooling should not be created when distance b/w bends is > 2*Thickness", Type = TestType.Functional)]
    public void Test_C118025()
    {
        var win = Utils.OpenFile($"{Utils.tData}C13168.geo");
        using (new Utils.TmpMachine("110005"))
        {
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities.First(a=>a is Flux.E2Bendline), Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob(win);
            glob.FindFirstChild(c=>c.ByName("Next")).Click();
            // The sketch command is clicked through its clickable point and a mouse click rather
            // than the element's own Click.
            var cmdBtn = win.FindFirstChild("CmdBar").FindFirstChild(c=>c.ByName("sketch")).GetClickablePoint();
            Utils.MouseClick(cmdBtn);
            // The "dY" label is found with retries and its parent taken, so the first edit box is
            // the distance field beside that label.
            var ds = Retry.Find(()=> win.FindFirstDescendant(i=>i.ByName("dY")), Utils.RetrySettings()).Parent;
            var vText = ds.FindAllChildren(c=>c.ByControlType(ControlType.Edit))[0].AsTextBox();
            vText.Text = "1";
            Utils.Type(Utils.KeyShort.RETURN);

            string[] script = [
                "var part = Flux.PartEditor.Current.Part; part.DoFoldTo3D();",
                "part.DoSwitchToFolding (Flux.EDoFlags.Default, Flux.FoldMachine.Get(\"110005\"));",
                "Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;"
                ];
            Utils.RunScript(script);
            var st = Utils.RunScriptWithOutput("var result = \"\"; Flux.PartEditor.Current.Part.FoldTech.Ops.ToList().ForEach(a=> result += a.IsSkipped.ToString());");
            Assert.AreEqual("FalseFalseTrue", st);
        }
    }

    [Test(240, "C15467: Flux should NOT crash when extend hem option is selected", Type = TestType.EndToEnd)]
    public void Test_C84365()
    {
        Utils.OpenFlux();
        using (new Utils.TmpMachine("110005"))
        {
            var win = Utils.PerformFoldTech($"{Utils.tData}C15467.dxf", "110005");
            var nav = Utils.ExpandBendNavigator();
            // The click point takes its X from the operation "2" column and its Y from the
            // Blank-holder row, hitting the cell where they meet.
            var op2 = nav.FindFirstDescendant(c=>c.ByName("2")).GetClickablePoint();
            var op2BlankHolder = nav.FindFirstDescendant(c=>c.ByName("Blank-holder")).GetClickablePoint();
            Utils.MouseClick(new (op2.X, op2BlankHolder.Y));
            var glob = Utils.WaitForGlob(win);
            // The Advanced section is opened only when Extended Hem is not already visible, so the
            // same path works in either panel state.
            if (glob.FindFirstChild(c=> c.ByName("Extended Hem")) == null)
                glob.FindFirstChild(c => c.ByName("Advanced")).Click();
            var ext = glob.FindFirstChild(c => c.ByName("Extended Hem"));
            Assert.True(ext != null);
            ext.AsCheckBox().IsChecked = true;
            Assert.False(Utils.FluxCrashed());
        }
    }

    [Test(241, "C11980: Acute angle bend should be completed at the back of the jaw", Type = TestType.Regression)]
    public void Test_C120055()
    {
        using (new Utils.TmpMachine("110005"))
        {
            var win = Utils.PerformFoldTech($"{Utils.tData}C11980.step", "110005");
            var nav = Utils.ExpandBendNavigator();
            var op5 = nav.FindFirstDescendant(c=>c.ByName("5"));
            var op5BlankHolder = nav.FindFirstDescendant(c=>c.ByName("Blank-holder"));
            Utils.MouseClick(new (op5.GetClickablePoint().X, op5BlankHolder.GetClickablePoint().Y));
            var slider = nav.FindFirstChild(c => c.ByClassName("Slider")).AsSlider();
            // The slider is set to 86 percent of its maximum; for example, a maximum of 200 gives
            // a value of 172.
            slider.Value = slider.Maximum * 0.86;
            Utils.ChangeSceneView(Utils.View.Left, -60, 45);
            Utils.ZoomScene(0, 0, 0, 2);
            Utils.RenderSceneToFile();
            // RenderSceneToFile is called without a path here, and the image compared is test.png
            // in the temporary folder.
            Assert.AreBitmapsEqual($"{Utils.tData}Test_C120055.png", $"{tempPath}test.png", 97);
        }
    }

    [Test(242, "C31016: Flux should NOT crash when rotor is selected", Type = TestType.Closecase)]
    public void Test_C149342()
    {
        using (new Utils.TmpMachine("112004"))
        {
            var win = Utils.PerformFoldTech($"{Utils.tData}01.01.sldprt", "112004");
            var nav = Utils.ExpandBendNavigator();
            // Bends 6 and then 5 are skipped, waiting after each click until the panel closes
            // before opening the next bend, so each double-click opens a fresh panel.
            nav.FindFirstDescendant(c => c.ByName("6")).DoubleClick();
            var glob = Utils.WaitForGlob(win);
            glob.FindFirstDescendant(c => c.ByName("Skip Bend")).Click();
            Retry.WhileTrue(() => glob.IsAvailable);
            nav.FindFirstDescendant(c => c.ByName("5")).DoubleClick();
            glob = Utils.WaitForGlob(win);
            glob.FindFirstDescendant(c => c.ByName("Skip Bend")).Click();
            Retry.WhileTrue(() => glob.IsAvailable);
            nav.FindFirstDescendant(c => c.ByName("4")).DoubleClick();
            Utils.ChangeSceneView(Utils.View.Left, -60, 45);
            var v = Utils.MeasurePtToPixel(new Utils.Measure(-63, -822, 275.8));
            // The projected point is moved 100 pixels down on screen before the click, so the
            // click lands below the measured point.
            v.Offset(0, 100);
            Utils.MouseClick(v);
            Assert.False(Utils.FluxCrashed());
        }
    }
}
