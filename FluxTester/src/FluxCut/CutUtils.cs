using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using Flit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Application = FlaUI.Core.Application;

namespace FluxTester.FluxCut;

/// <summary>
/// Test helpers for the cutting module: open part and job files, drive recompute and clone dialogs,
/// run scripts in the program and compare results with stored reference files.
/// </summary>
public static class CutUtils {
    #region paths initializations

    private static readonly string sCutBasePath = Path.Combine(Utils.tData, "FluxCut");
    private static readonly string sCutFilespath = CombineWithBaseFolder("PartFiles");
    private static readonly string sRegressionPath = CombineWithBaseFolder("Regression");


    private static readonly string sFBasePath = CombineWithBaseFolder("Functional");
    private static readonly string sFBevelPath = Path.Combine(sFBasePath, "Bevel");
    private static readonly string sFJobPath = Path.Combine(sFBasePath, "Job");
    private static readonly string sFLTTPath = Path.Combine(sFBasePath, "LTT");
    private static readonly string sFNestingPath = Path.Combine(sFBasePath, "Nesting");
    private static readonly string sFSequencingPath = Path.Combine(sFBasePath, "Sequencing");
    private static readonly string sFSkeletonCutPath = Path.Combine(sFBasePath, "SkeletonCut");
    private static readonly string sFToolingPath = Path.Combine(sFBasePath, "Tooling");
    private static readonly string sFShortcutKeysPath = Path.Combine(sFBasePath, "ShortcutKeys");

    private static readonly string sSmokeBasePath = CombineWithBaseFolder("Smoke");
    private static readonly string sSmokeJobPath = Path.Combine(sSmokeBasePath, "Job");
    private static readonly string sSmokeLayoutPath = Path.Combine(sSmokeBasePath, "Layout");
    private static readonly string sSmokeToolingPath = Path.Combine(sSmokeBasePath, "Tooling");
    private static readonly string sSmokeNestingPath = Path.Combine(sSmokeBasePath, "Nesting");
    private static readonly string sSmokeSequencePath = Path.Combine(sSmokeBasePath, "Sequence");
    private static readonly string sSmokeBevelPath = Path.Combine(sSmokeBasePath, "Bevel");

    public static string CutFilesPath => sCutFilespath;
    public static string StdCutMachineID { get; } = "97";

    /// <summary>
    /// Maps each test type to its reference folder. SmokeWorkflow has no entry, so GetRefFolderPath
    /// falls back to the cut base folder for it.
    /// </summary>
    private static readonly Dictionary<ECutTestType, string> sRefFolderPaths = new() { { ECutTestType.Regression, sRegressionPath }, { ECutTestType.FBevel, sFBevelPath }, { ECutTestType.FJob, sFJobPath }, { ECutTestType.FLTT, sFLTTPath }, { ECutTestType.FNesting, sFNestingPath }, { ECutTestType.FSequencing, sFSequencingPath }, { ECutTestType.FSkeletonCut, sFSkeletonCutPath }, { ECutTestType.FTooling, sFToolingPath }, { ECutTestType.SmokeJob, sSmokeJobPath }, { ECutTestType.SmokeLayout, sSmokeLayoutPath }, { ECutTestType.SmokeTooling, sSmokeToolingPath }, { ECutTestType.FShortcut, sFShortcutKeysPath }, { ECutTestType.SmokeNesting, sSmokeNestingPath }, { ECutTestType.SmokeSequence, sSmokeSequencePath }, { ECutTestType.SmokeBevel, sSmokeBevelPath } };

    #endregion

    #region utils

    /// <summary>
    /// Job and layout extensions go through the job/layout opener; every other extension uses the
    /// plain file opener. The name is resolved under CutFilesPath, so pass a name relative to that
    /// folder.
    /// </summary>
    public static void OpenCutFile(string filename) {
        string extn = Path.GetExtension(filename);
        // With no extension there is no way to pick an opener, so this fails early instead of
        // opening the wrong way.
        if (string.IsNullOrEmpty(extn)) throw new ArgumentException("Filename do not have an extension.");

        AutomationElement? win = extn switch {
            ".fxlyt" or ".fxlytdiag" or ".fxjob" or ".fxjobdiag" => Utils.OpenJobOrLayout(Path.Combine(CutFilesPath, filename)),
            _ => Utils.OpenFile(Path.Combine(CutFilesPath, filename), false),
        };
        // A null window means the open did not produce a window, so it is reported as a missing
        // file.
        if (win == null) throw new FileNotFoundException($"{filename} is not found!");
    }

    public static string GetRefFolderPath(ECutTestType pathEnum) => sRefFolderPaths.TryGetValue(pathEnum, out var path) ? path : sCutBasePath;

    // Joins a folder name onto the cut test-data root, i.e. sCutBasePath.
    private static string CombineWithBaseFolder(string filename) => Path.Combine(sCutBasePath, filename);

    /// <summary>
    /// Clones the laser page under a new name and returns the page names found in brackets on the
    /// 2mm sheet entries under the "1.0038" tree node. The names are read from UI elements before
    /// ESCAPE is sent.
    /// </summary>
    public static IEnumerable<string> CloneLaserPage(string clonedLTTName) {
        Utils.Type('l');// change to job tab page
        Utils.Type('k');
        // Short pause so the tab switch finishes before the laser page is searched for.
        Thread.Sleep(500);
        //cut page opened
        var laserPge = Utils.FindElement(() => Utils.MainWin.FindFirstDescendant(cf => cf.ByClassName("LaserPageView")), timeout: 5);

        laserPge.FindFirstChild("cCloneBtn").Click(false);
        //clone page options dlg
        var cloneDlg = Utils.MainWin.FindFirstChild(cf => cf.ByName("ClonePageDlg"));
        cloneDlg.FindFirstChild("cNCName").AsTextBox().Text = clonedLTTName;
        cloneDlg.FindFirstChild("cOK").Click(false);
        //cloned LT with all sheet sizes
        var tree = Utils.MainWin.FindFirstDescendant(cf => cf.ByClassName("TreeView"));
        var cloneLTT = tree.FindFirstChild(cf => cf.ByName("1.0038"));
        var sheets = cloneLTT.FindAllChildren().Where(a => a.Name.Contains("2mm"));
        // Takes the text between the first pair of brackets, e.g. "Sheet 2mm (P12)" gives "P12". A
        // name with no '(' throws.
        var clonePages = sheets.Select(a => a.Name.Split('(', ')')[1]).ToList();
        Utils.Type(Utils.KeyShort.ESCAPE);
        return clonePages;
    }

    internal enum RecomputeOption {
        RetoolAllElements,
        ToolOnlyUntooledElements,
        Sequence,
        Routing,
        Cancel
    }

    /// <summary>
    /// Opens the recompute menu and picks an entry by its accelerator key. The part view menu has
    /// one entry fewer, so the keys shift by one letter between views.
    /// </summary>
    internal static void Recompute(RecomputeOption option) {
        // Open glob panels and dialogs are closed first so the command bar button can be reached.
        Utils.CloseGlob();
        Utils.Type(Utils.KeyShort.ESCAPE);
        var isPartView = Utils.IsPartView(Utils.EPartView.Layout);
        Utils.FindElement(() => Utils.MainWin.FindFirstChild("CmdBar").FindFirstChild(cf => cf.ByName("recompute"))).Click(false);

        var keyShortcut = option switch {
            RecomputeOption.RetoolAllElements => isPartView ? 'd' : 'a',
            RecomputeOption.ToolOnlyUntooledElements => isPartView ? 'a' : 'b',
            RecomputeOption.Sequence => isPartView ? 'b' : 'c',
            RecomputeOption.Routing => isPartView ? 'c' : 'd',
            _ => isPartView ? 'd' : 'e',
        };
        //wait till dlg is opened 
        Utils.FindElement(() => Utils.MainWin.FindFirstChild().FindFirstChild(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.MenuItem)));
        Utils.Type(keyShortcut);
    }

    /// <summary>
    /// Clicks the traverse button when it is found. If the lookup throws, the 'x' shortcut is used
    /// instead. A button that is simply not found does nothing.
    /// </summary>
    internal static void ShowTraverseLines() {
        try {
            Utils.MainWin.FindFirstChild("CmdBar").FindFirstChild(cf => cf.ByName("traverse"))?.Click(false);
        }
        catch {
            Utils.Type('x');
        }
    }

    internal enum RenestOption {
        PackRemSheetArea,
        RearrangeToCreateRemSheet,
        RearrangeToFullSheet,
        SpreadPartsAlongX,
        SpreadPartsAlongY,
        SpreadPartsAlongXY,
        Cancel
    }

    /// <summary>
    /// Places exactly one copy of the current part in a new layout, switching
    /// the part to cutting first if it has no cutting technology yet, and
    /// asserts that the layout holds exactly one placement.
    ///
    /// Tradeoff: uses Layout setter, meaning that Cut Test might form of
    /// more than 1 sequence for PartFile.Index
    /// </summary>
    internal static void PerformSingletonNest() {
        // Switching to the CutCAM view first makes the program regenerate tooling before the
        // script runs.
        Utils.SwitchPartView(Utils.EPartView.CutCAM);//need to do to regenerate tooling
        const int timeout = 5000;
        string[] script = ["var part = Flux.Part.Current;",
                            "if (part.CutTech == null) part.DoSwitchToCutting ();" +
                            "else part.Layout = new Flux.Layout (part, true);",
                           "var result = part.Layout.Children.Count.ToString ();"];
        var actualChildCount = Utils.RunScriptWithOutput(script, timeout);

        // Compares against the exact text "1", since the script returns the count as a string.
        Assert.True(actualChildCount == "1",
            $"Singleton nest failed: expected exactly 1 placement, got '{actualChildCount}'.");
    }

    /// <summary>
    /// Counts the entries in the current part's cutting sequence. Throws when the script output is
    /// not an integer.
    /// </summary>
    public static int GetTotalCutSteps() {
        string[] script = ["var part = Flux.Part.Current;",
                            "var tech = part.CutTech;",
                            "var seq = tech.Sequence.ToArray ();",
                            "var result = seq.Length.ToString();"];
        return int.Parse(Utils.RunScriptWithOutput(script));
    }

    /// <summary>
    /// For enabling detect line to be checked
    /// </summary>
    public static void EnableDetectLine(AutomationElement mainWin, string machineID) {
        // The letter keys are dialog accelerators, so each one depends on the dialog opened by the
        // key before it.
        Utils.Type("d");//Tools selection dialog is opened
        Utils.Type("b");//machine database is opened
        var machineDlg = Utils.FindElement(() => mainWin.FindFirstChild(cf => cf.ByName("MachineDBDlg")));
        // Always selects machine "97", the standard test machine, whatever machineID is passed.
        // machineID is only used below to pick the sequence entry.
        machineDlg.FindFirstChild("cInstalledFrame").FindFirstChild(cf => cf.ByName("97")).Click(false);//Machine ID consider as "97" bcz of standard test machine
        machineDlg.FindFirstChild(cf => cf.ByName("DetectLine")).AsCheckBox().ToggleState = FlaUI.Core.Definitions.ToggleState.On;
        //clicking OK
        Utils.Type(Utils.KeyShort.ESCAPE);//closes Machine dlg
        Utils.Type("w");//closes Tools selection dlg

        //Recompute all elements in workflow
        Thread.Sleep(500);//sometimes dialog takes time to open
        // Relies on the recompute image being the fifth Image child of the workflow panel. A
        // change in panel layout breaks this index.
        mainWin.FindFirstChild("WorkflowPanel").FindAllChildren(cf => cf.ByClassName("Image"))[4].Click(false);//direct recompute image
        //choose the standard test machine sequence
        mainWin.FindFirstChild().FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindAllChildren().First(a => a.Name.StartsWith(machineID ?? "")).Click(false);
    }

    /// <summary>
    /// For entering material name in TextBox
    /// </summary>
    internal static void AssignMaterialToCurrentPart(string materialName)
        => Utils.RunScript($"Flux.Part.Current.MatlName = \"{materialName?.Replace("\\", "\\\\").Replace("\"", "\\\"")}\";");

    /// <summary>
    /// For entering Thickness in TextBox
    /// </summary>
    internal static void AssignThicknessToCurrentPart(double thickness)
        => Utils.RunScript($"Flux.Part.Current.Thickness = {thickness};");

    /// <summary>
    ///  Wait for the nesting finishes, within a specified timeout
    /// </summary>
    internal static void WaitTillNestingCompletes(int waitTime = 6) {
        // Nesting counts as done once the pattern list has its first child. waitTime is in
        // seconds.
        var newJobWin = Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
        Utils.FindElement(() => newJobWin.FindFirstChild("cPatternsList").FindFirstChild(), timeout: waitTime, timeOutMsg: "Nesting did not complete within the given timeout time. So kindly increase it.");
    }
    /// <summary>
    /// Checks the generated NC File is equal to respective reference file.
    /// If not validated will show up error messages.
    /// </summary>
    /// <param name="type">SubFolder name like Bevel, Tooling etc.</param>
    /// <param name="testName">A subfolder under a type.</param>
    /// <param name="filename">filename to be stored as this name  in the cliented folder</param>
    public static void ValidateNC(ECutTestType type, string filename = "test", [CallerMemberName] string testName = "", bool isRaster = false) {
        GenerateNC(isRaster);
        string folderPath = GetRefFolderPath(type);
        var refFile = Path.Combine(folderPath, testName, filename + ".txt");
        Assert.AreTextFilesEqual(refFile, Utils.tempTxtFile);
    }

    /// <summary>
    /// Generate NC File
    /// </summary>
    internal static void GenerateNC(bool nestAsSingleton = false) {
        Utils.CloseGlob();
        Utils.Type(Utils.KeyShort.ESCAPE);

        if (nestAsSingleton) PerformSingletonNest();

        Utils.SwitchPartView(Utils.EPartView.Layout);

        // The Testing flag is on only around code generation. Author and destination are fixed so
        // the generated output can be compared across runs.
        string[] script = ["Flux.FX.Testing = true;",
                           "var lay = Flux.Layout.Current;",
                           "lay.Author = \"FluxTest\";",
                           "lay.Config.Settings.Outputs.LayoutCodeDestination = \"C:/ProgramData/Lanmetec/temp/\";",
                           "Flux.ProgOutput.GenerateLayoutCode (lay);",
                           "Flux.FX.Testing = false;",
                           "var result = lay.CodeFilePath.ToString ();"];
        string generatedNcFile = Utils.RunScriptWithOutput(script);
        // When the script returns no file name, the program is assumed to have written NONAME.LST
        // to the temp folder.
        if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(generatedNcFile))) generatedNcFile = Path.Combine(Utils.tempPath, "NONAME.LST");
        Utils.WaitForFileExists(generatedNcFile);
        // The output is copied to the shared temp file and then deleted, so a later run cannot
        // pick up a stale file.
        File.Copy(generatedNcFile, Utils.tempTxtFile, true);
        File.Delete(generatedNcFile);
    }

    /// <summary>
    /// Checks the generated image is equal to reference image. 
    /// If not validated will show up error messages.
    /// </summary>
    /// <param name="type">TestType where ref path is located</param>
    /// <param name="folder">A subfolder under a type.</param>
    /// <param name="filename">filename to be stored as this name  in the cliented folder</param>
    /// <param name="tolerance">Difference between images in ref and generated image</param>
    public static void CheckLuxScreen(ECutTestType type, string filename = "test", [CallerMemberName] string folder = "", int tolerance = 95) {
        // Plain string concatenation, so tempPath needs a trailing separator.
        var tempFile = Utils.tempPath + "test.png";
        Utils.RenderSceneToFile(tempFile);
        string folderPath = GetRefFolderPath(type);
        var refFile = Path.Combine(folderPath, folder, filename + ".png");
        Assert.AreBitmapsEqual(refFile, tempFile, tolerance);
    }

    /// <summary>
    /// Compares with a reference (expected) file for the Laser cut profile data. 
    /// If not, it will show up error messages.
    /// </summary>
    /// <param name="type">SubFolder name like Bevel, Tooling etc.</param>
    /// <param name="filename">filename to be stored as this name  in the cliented folder</param>
    /// <param name="folder">A subfolder under a type.</param>
    public static void CheckLaserCutProfile(ECutTestType type, string filename = "test", [CallerMemberName] string folder = "") {
        const int timeout = 5000;
        string[] script = [
            "Flux.PartEditor.Current.Skin = Flux.EPartView.CutCAM;",
            "StringBuilder plineData  = new ();",
            "foreach (var cut in Flux.Part.Current.CutTech.CollectPlines().Skip(1)) {   plineData.Append(cut.Pline.ToString() + '\\n');}",
            "var result = plineData.ToString();"
        ];
        var actualOutput = Utils.RunScriptWithOutput(script, timeout);
        var refFile = Path.Combine(GetRefFolderPath(type), folder, filename + ".txt");
        Assert.AreTextEqual(refFile, actualOutput);
    }

    /// <summary>
    /// Compares with a reference (expected) file containing
    /// Parts in a layout.
    /// </summary>
    /// <param name="type">SubFolder name like Bevel, Tooling etc.</param>
    /// <param name="filename">filename to be stored as this name  in the cliented folder</param>
    /// <param name="folder">A subfolder under a type.</param>
    internal static void CheckPartsInLayout(ECutTestType type, string filename = "test", [CallerMemberName] string folder = "") {
        const int timeout = 5000;
        string[] script = [
            "StringBuilder layData = new ();",
            "Flux.Layout.Current.Dump (layData);",
            "var result = layData.ToString ();"
        ];
        var actualOutput = Utils.RunScriptWithOutput(script, timeout);
        var refFile = Path.Combine(GetRefFolderPath(type), folder, filename + ".txt");
        Assert.AreTextEqual(refFile, actualOutput);
    }

    /// <summary>
    ///  Compares a reference (expected) file that stores the positions of selected part(s)
    /// </summary>
    /// <param name="type">SubFolder name like Bevel, Tooling etc.</param>
    /// <param name="filename">filename to be stored as this name  in the cliented folder</param>
    /// <param name="folder">A subfolder under a type.</param>
    internal static void CheckSelectedParts(ECutTestType type, string filename = "test", [CallerMemberName] string folder = "") {
        const int timeout = 5000;
        string[] script = [
        "StringBuilder selectedParts = new ();",
        "foreach (var part in Flux.Layout.Current.Children) {   if (part.IsSelected) {      foreach (var v in part.PartOutlines) selectedParts.Append (v.ToString () + '\\n');  }}",
        "var result = selectedParts.ToString ();"
        ];
        var actualOutput = Utils.RunScriptWithOutput(script, timeout);
        var refFile = Path.Combine(GetRefFolderPath(type), folder, filename + ".txt");
        Assert.AreTextEqual(refFile, actualOutput);
    }


    public enum ECutCondition {
        Large,
        Medium,
        Small,
        Vaporize,
        Mark,
        DotMark
    }

    public enum ECutTestType {
        Regression,
        FBevel,
        FJob,
        FLTT,
        FNesting,
        FSequencing,
        FShortcut,
        FSkeletonCut,
        FTooling,
        SmokeJob,
        SmokeLayout,
        SmokeTooling,
        SmokeWorkflow,
        SmokeNesting,
        SmokeSequence,
        SmokeBevel
    }

    public static void CheckCutCondition(string expectedCutCond, int plineIndex = 0) {
        string[] script = ["var part = Flux.Part.Current;",
                           $"var lpc = (Flux.LaserPathCut)((Flux.LaserStep)part.CutTech.AllSteps.ElementAtOrDefault({plineIndex}));",
                           "var result = lpc.CC.Name.ToString();"];
        var actualCutCond = Utils.RunScriptWithOutput(script);
        // Spaces in the expected name become hyphens, e.g. "Dot mark" gives "Dot-mark".
        Assert.True(actualCutCond == expectedCutCond.Replace(" ", "-"), "Cutting condition did not match.");
    }

    public static void CheckPierceCondition(string expectedPierceCond, int plineIndex = 0) {
        string[] script = ["var part = Flux.Part.Current;",
                           $"var lpc = (Flux.LaserPathCut)((Flux.LaserStep)part.CutTech.AllSteps.ElementAtOrDefault({plineIndex}));",
                           "var result = ((Flux.TraceCut)lpc).PierceCondition.Name.ToString();"];
        var actualPierceCond = Utils.RunScriptWithOutput(script);
        // "Mark" maps to "MarkPt" and "None" to an empty name. Spaces are then removed, not
        // replaced.
        expectedPierceCond = expectedPierceCond == "Mark" ? "MarkPt" : expectedPierceCond == "None" ? "" : expectedPierceCond;
        Assert.True(actualPierceCond == expectedPierceCond.Replace(" ", ""), "Pierce condition did not match.");
    }

    public static bool AreAllPartsNestedWithinSheet(bool includeTooling = false) {
        // Chooses whether tooling counts toward each part's bound in the containment check.
        var bound = includeTooling ? $"GetNestBound ()" : "GetBoundSansTooling ()";
        string[] script = ["var lay = Flux.Layout.Current;",
                           "var sm = lay.SheetMargin;",
                           "var size = lay.SheetSize;",
                           "var bound = new Flux.Bound2 (sm.Left - 0.1, sm.Bottom - 0.1, size.X - sm.Right + 0.1, size.Y - sm.Top + 0.1);",
                           "var result = lay.Children.All (a => bound.Contains (a." + bound + ")).ToString();"];
        return bool.Parse(Utils.RunScriptWithOutput(script));
    }

    public enum EDynamics { Normal, High, Reduced }
    public enum EAcceleration { Normal, High, Reduced }
    public enum ECornerTreatment { DoNothing, Rounding, Looping, Dwell, Cool, Stop, Slowdown }
    public enum EMicrojointType { Hard, Soft, Nano }
    public enum EBevelCornerTreatment : short { SharpCorner, ConicalRounding, Looping, CylindricalRounding, ConicalPoint }
    public enum EPierce { Normal, Gentle, Mark, None }
    public enum EBeamOffset { ByController, BySoftware, None }
    public enum EApproachType { Tangent, Normal, NormalWithRadius, Corner, Zero }
    public enum EVaporize { None, Pierce, PierceAndApproach, FullLaserPath }

    /// <summary>
    /// Turns a value into display text. Multi-word values get their spaced labels and the rest use
    /// the enum name.
    /// </summary>
    public static string ParseVP(this EVaporize value) => value switch {
        EVaporize.PierceAndApproach => "Pierce & approach",
        EVaporize.FullLaserPath => "Full laser path",
        _ => value.ToString()
    };
    #endregion
}
