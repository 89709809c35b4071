/*
 * UI automation regression tests for the bend setup screen, driven through FlaUI and through
 * scripts run inside the application. Each test opens a part for a machine id with
 * Utils.PerformBendTech and selects the first upper mount by script. It then waits for the glob
 * panel and either asserts that named controls are present or absent, or renders the scene and
 * compares it with a reference bitmap. Machine folders, catalogs and config files made for a test
 * are removed through using declarations or explicit File.Delete calls.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using Flit;

namespace FluxTester;

[TestFixture(14, "Bend setup tests", Module = "Bend Tech")]
class BendSetup
{
    [TestInitialize]
    private void Setup()
    {

    }

    [TestCleanUp]
    private void tearDown()
    {

    }


    [FixtureInitialize]
    private void PreSetup()
    {
        // Runs once before the fixture's tests, so every test starts from the same reset data
        // rather than cleaning up after each other.
        Utils.ResetFluxData();
    }


    [Test(121, "Flux should flip the ACB sensor disk when flipping an ACB segment", Type = TestType.Regression)]
    public void Test_C123215()
    {
        // Machine options in INI form for machine 120057, handed to ConfigureMachine with the
        // settings string below.
        string optionsString = $"[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
        // Doubled braces escape literal braces in the interpolated string, producing
        // (FluxSettings){Bend:{ ACBSystems:[Wireless Classic] }}.
        string settingsString = $"(FluxSettings){{Bend:{{ ACBSystems:[Wireless Classic] }}}}";
        Utils.ConfigureMachine("120057", settingsString, optionsString);
        AutomationElement window = Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
        Utils.ChangeSceneView(Utils.View.Left, -60, 45);
        // Selecting the upper mount through a script avoids clicking in the 3D scene and makes the
        // mount glob appear.
        Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a =>a.IsUpper), Flux.EModifiers.None)");
        AutomationElement globs = Utils.WaitForGlob(window);
        globs.FindFirstChild(a => a.ByName("Segments")).Click();
        // The panel is fetched again because clicking Segments replaces its content.
        globs = Utils.WaitForGlob(window);
        ComboBox combo = globs.FindFirstChild(a => a.ByClassName("ComboBox")).AsComboBox();

        // The loop has no count limit and ends only when the combo's selected item is named
        // G25/WL. Each Remove click is followed by 200 ms so the combo can update before it is
        // read again.
        while (combo.SelectedItem.Name != "G25/WL")
        {
            globs.FindFirstDescendant(a => a.ByName("Remove")).Click();
            Thread.Sleep(200);
        }
        globs.FindFirstDescendant(a => a.ByName("Flip Segment")).Click();

        // The comparison below reads the rendered image from Utils.tempPath + "test.png".
        Utils.RenderSceneToFile();
        // The machine config files and loaded machines are cleared before the assertion, so
        // cleanup happens before the comparison can end the test.
        File.Delete($"{Utils.fluxDataPath}machine/120057/settings.curl");
        File.Delete($"{Utils.fluxDataPath}machine/120057/options.ini");
        Utils.RunScript("Flux.Machine.UnloadAll ();");
        Assert.AreBitmapsEqual($"{Utils.tData}test_c123215/expected.png", Utils.tempPath + "test.png", 99);
    }
    [Test(120, "Flux should snap tools to the center of the ram when positioning them manually", Type = TestType.Regression)]
    public void Test_C123213()
    {
        // Raw string literal. It is passed to PerformBendTech as settings and turns on a glass
        // machine frame for the render.
        string setting = """
                (FluxSettings){ 
                  Bend:{ 
                    View:{ 
                      ShowBMachineFrame:Glass    }
                  }
                }

                """;
        AutomationElement window = Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057", setting);
        Utils.MouseMove(window.BoundingRectangle.Location);
        Thread.Sleep(500);
        Utils.ChangeSceneView(Utils.View.Front, -60, 45);
        Utils.ZoomExtents();

        // When the window is exactly as tall as its parent, F11 is sent before the mount is
        // selected.
        if (window.Parent.ActualHeight == window.ActualHeight)
            Utils.Type(VirtualKeyShort.F11);
        Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a =>a.IsUpper), Flux.EModifiers.None)");
        AutomationElement globs = Utils.WaitForGlob(window);
        // Fields are picked by position, so the third TextBox must be the station field. If the
        // glob's control order changes, this writes to the wrong field.
        var stationticks = globs.FindAllChildren(a => a.ByClassName("TextBox"));
        stationticks[2].AsTextBox().Text = "800";
        Utils.Type(Utils.KeyShort.ESCAPE);
        Utils.ZoomScene(-780, -30, 320);
        // Two scene coordinates are converted to screen pixels and used as the start and end of a
        // drag.
        List<Utils.Measure> measures = [new (-645, -30, 321), new (-82, -30, 321)];
        var points = Utils.MeasurePtsToPixel(measures);
        // A static FlaUI setting that slows pointer movement. It is not restored, so it stays in
        // effect for later tests in the same process.
        FlaUI.Core.Input.Mouse.MovePixelsPerMillisecond = 0.7;
        Utils.MouseClick(points[0]);
        Utils.MouseMove(points[0]);
        FlaUI.Core.Input.Mouse.Down();
        Thread.Sleep(300);
        Utils.MouseMove(points[1]);
        Thread.Sleep(300);
        // The scene is rendered while the button is still held, capturing the tool where it
        // snapped during the drag. The mouse is released only afterwards.
        Utils.RenderSceneToFile();
        FlaUI.Core.Input.Mouse.Up();
        File.Delete($"{Utils.fluxDataPath}machine/120057/settings.curl");
        Utils.RunScript("Flux.Machine.UnloadAll();");
        Assert.AreBitmapsEqual($"{Utils.tData}test_c123213/centerSnap.png", Utils.tempPath + "test.png", 95);
    }

    [Test(124, "Moving stations to a new setup", Type = TestType.Unstable)]
    public void Test_C122060()
    {
        AutomationElement window = Utils.PerformBendTech($"{Utils.tData}zbend.geo", "120057");
        Utils.RunScript($"Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First (a=>a.IsUpper), Flux.EModifiers.None)");
        AutomationElement globs = Utils.WaitForGlob(window);
        globs.FindFirstChild(a => a.ByName("Tool Station")).Click();
        Thread.Sleep(200);
        globs.FindFirstDescendant(a => a.ByName("New Setup")).Click();
        Thread.Sleep(400);
        Utils.RunScript($"Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0], Flux.EModifiers.None)");
        globs = Utils.WaitForGlob(window);


        Assert.IsNotNull(globs.FindFirstChild(a => a.ByName("Setup")));
        ComboBox comboBox = globs.FindFirstChild(a => a.ByClassName("ComboBox")).AsComboBox();
        Assert.AreEqual(comboBox.SelectedItem.Name, "1");

        // Walks two levels up from the element named "1" so that the captured rectangle covers its
        // surrounding navigator area.
        AutomationElement twoNaviEle = window.FindFirstDescendant(cf => cf.ByName("1")).Parent.Parent;
        Utils.CaptureAutomationElement(twoNaviEle.BoundingRectangle);
        Assert.AreBitmapsEqual(Utils.tData + "test_C122060/navigator.png", Utils.tempPath + "test.png", 98);
        Utils.SetResult(121848, Utils.runID, Utils.TestStatus.Passed, "");
    }

    [Test(126, "Flip tool option should not displayed in punch glob for machines with 'dontautoflip' enabled", Type = TestType.Long)]
    public void Test_C123214()
    {
        // Both temporary catalogs live for the whole test and are disposed after the loop, not per
        // machine.
        using var machineCatTemp = new Utils.TmpCatalog(2);
        using var optionsCatTemp = new Utils.TmpCatalog(41);
        // One machine id per line. An empty file runs no checks and the test passes.
        var machineIds = File.ReadAllLines($"{Utils.tData}Test_C123214/DontFlip.txt");
        foreach (var machineId in machineIds)
        {

            // Declared inside the loop, so each machine's temporary folder is disposed at the end
            // of its iteration, after ClosePart.
            using var machineFolder = new Utils.TmpMachine(machineId);
            AutomationElement window = Utils.PerformBendTech($"{Utils.tData}00.01.dxf", machineId);
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First (a=>a.IsUpper), Flux.EModifiers.None)");

            AutomationElement globs = Utils.WaitForGlob(window);
            Assert.IsNotNull(globs.FindFirstChild(a => a.ByName("Tool Station")));
            // FindFirstDescendant returns null when nothing matches. Comparing with null asserts
            // that Flip Tool is absent anywhere under the panel.
            Assert.AreEqual(globs.FindFirstDescendant(a => a.ByName("Flip Tool")), null);
            Utils.ClosePart();
        }
    }

    [Test(168, "'Clamp' option in mount glob and 'Clamp' glob should NOT be displayed for machines without clamps or with ONE style clamp", Type = TestType.Regression)]
    public void Test_C144530()
    {
        using var machineFolder = new Utils.TmpMachine("120315");
        AutomationElement window = Utils.PerformBendTech($"{Utils.tData}00.01.dxf", "120315");
        Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
        AutomationElement globs = Utils.WaitForGlob(window);
        Assert.AreEqual(globs.FindFirstChild(a => a.ByName("Clamps")), null);
    }

    [Test(169, "'Clamp' option in mount glob and 'Clamp' glob should be displayed for machines with tool clamps", Type = TestType.Regression)]
    public void Test_C144531()
    {
        // The second argument supplies machine settings that make tool clamps visible. The next
        // test uses the same machine with them hidden.
        using var machineFolder = new Utils.TmpMachine("120405", "(FluxSettings){ Bend:{ View:{ ShowBClamps:True}}}");
        AutomationElement window = Utils.PerformBendTech($"{Utils.tData}00.01.dxf", "120405");
        Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
        AutomationElement globs = Utils.WaitForGlob(window);
        Assert.IsNotNull(globs.FindFirstChild(a => a.ByName("Clamps")));
        globs.FindFirstChild(a => a.ByName("Clamps")).Click();
        Thread.Sleep(300);
        // The window's first child is taken as the new panel directly, instead of calling
        // WaitForGlob. The 300 ms sleep is the only wait for it to appear.
        globs = window.FindFirstChild();
        Assert.IsNotNull(globs.FindFirstChild(a => a.ByName("Clamp")));
    }

    [Test(170, "'Clamp' option in mount glob and 'Clamp' glob should NOT be displayed when tool clamps are invisible", Type = TestType.Regression)]
    public void Test_C144532()
    {
        using var machineFolder = new Utils.TmpMachine("120405", "(FluxSettings){ Bend:{ View:{ ShowBClamps:False}}}");
        AutomationElement window = Utils.PerformBendTech($"{Utils.tData}00.01.dxf", "120405");
        Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
        AutomationElement globs = Utils.WaitForGlob(window);
        Assert.AreEqual(globs.FindFirstChild(a => a.ByName("Clamps")), null);
    }
}
