/*
 * UI automation tests that drive the Flux bend tools inventory dialog through FlaUI. They open the
 * dialog with Utils.OpenFluxDlg, filter tools by typing into its search box, and then click
 * length, import or save controls. Results are checked in one of two ways: by the names of UI
 * elements, or by reading the saved bendtools/1/inventory.curl file and searching it for a whole
 * inventory line. The lengths grid is always taken to be the dialog's last child of class
 * ScrollViewer. The file-based tests expect the OW201 tool to start from the counts shown in their
 * strings, so any save made before them changes what they see.
 */
namespace FluxTester;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.Core.WindowsAPI;
using Flit;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using Keys = System.Windows.Forms.Keys;


partial class BendToolInventory {
    /// <summary>
    /// Imports a custom DXF tool that has a windowed segment. It then checks at four points that no
    /// plain "400" length appears: after clicking near C400, after Reset to Zero plus Add One Set,
    /// after reopening the Custom catalog, and in the Segments combo box of a mount that uses the
    /// tool.
    /// </summary>
    [Test (6022, "Windowless segment should NOT be added to the tool pieces when a custom tool with windowed segment is imported")]
    public void Test_C149297 ()  { /* Windowless segment should NOT be added to the tool pieces when a custom tool with windowed segment is imported */
        var win = Utils.MainWin;
        var dlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        Assert.IsNotNull (dlg, "Bend tools dialog not opened.");
        dlg.FindFirstDescendant (a => a.ByAutomationId ("btnActions")).Click (); Thread.Sleep (100);
        // The import item is looked up from the main window, not from the dialog, because the menu
        // it appears in is not found under the dialog.
        win.FindFirstDescendant (a => a.ByName ("G  Import from DXF")).Click (); Thread.Sleep (400);

        // The dialog's first child is expected to be the file Open window that the import opens.
        var fd = dlg.FindFirstChild ();
        Assert.AreEqual (fd.Name, "Open");
        // Clicking the file name edit box gives it focus, so the keystrokes that follow type the
        // path into it.
        fd.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit"))).Click ();
        Utils.Type (Utils.tData + @"test_c149297\OW200_C.dxf");
        Utils.Type (Utils.KeyShort.RETURN);

        // The window that reviews the import is a top-level child of the main window, found by its
        // name.
        var imp = Utils.FindElement (() => win.FindFirstChild (a => a.ByName ("BToolArvDlg")));
        Assert.IsNotNull (imp.FindFirstDescendant (a => a.ByAutomationId ("cLImported")), "Imported Tools not displayed.");
        Assert.IsNotNull (imp.FindFirstDescendant (a => a.ByName("OW200 Custom")), "");
        imp.FindFirstChild ("cConfirm").Click (); Thread.Sleep (400);

        // The first descendant of control type Custom is taken to be the search box.
        var search = dlg.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom));
        Assert.IsNotNull (search, "Search bar not displayed.");
        search.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "OW200/S";
        // A null result means the lengths grid has no element named "400".
        Assert.AreEqual (dlg.FindAllChildren (a => a.ByClassName ("ScrollViewer")).Last ().FindFirstChild (a => a.ByName ("400")), null);
        var s1 = dlg.FindAllChildren (a => a.ByClassName ("ScrollViewer")).Last ().FindFirstChild (a => a.ByName ("C400"));
        Assert.IsNotNull (s1, "Window segment not displayed.");
        // The click lands 150 pixels left of C400's clickable point. Point.Offset changes pos in
        // place, and the check that follows confirms the click added no windowless "400" entry.
        var pos = s1.GetClickablePoint ();
        pos.Offset (-150, 0);
        Utils.MouseClick (pos);
        Assert.AreEqual (dlg.FindAllChildren (a => a.ByClassName ("ScrollViewer")).Last ().FindFirstChild (a => a.ByName ("400")), null);

        // Reset to Zero followed by Add One Set rebuilds the lengths from the standard set, which
        // must also leave out "400".
        dlg.FindFirstChild (a => a.ByName ("Reset to Zero")).Click ();
        dlg.FindFirstChild (a => a.ByName ("Add One Set")).Click ();
        Assert.AreEqual (dlg.FindAllChildren (a => a.ByClassName ("ScrollViewer")).Last ().FindFirstChild (a => a.ByName ("400")), null);
        dlg.FindFirstChild ("btnSave").Click ();
        dlg.FindFirstChild ("cCloseBtn").Click ();

        // Reopening the dialog and selecting the "00. Custom" catalog checks the saved state
        // rather than the in-memory edit.
        dlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        var cbCat = dlg.FindFirstChild ("cbCatalogs").AsComboBox ();
        cbCat.Select ("00. Custom");
        cbCat.Collapse ();
        Assert.AreEqual (dlg.FindAllChildren (a => a.ByClassName ("ScrollViewer")).Last ().FindFirstChild (a => a.ByName ("400")), null);
        dlg.FindFirstChild ().Click ();
        // Runs bend tech on a sample part, swaps its first mount to OW200 Custom, and selects that
        // mount by script so its editor panel appears.
        Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
        Utils.ReplaceBendMount ("OW200 Custom", 0, 0);
        Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None)");
        var edlg = Utils.WaitForGlob (win);
        edlg.FindFirstChild (a => a.ByName ("Segments")).Click ();
        // Clicking Segments replaces the panel, so it is waited for a second time before the combo
        // box is read.
        edlg = Utils.WaitForGlob (win);
        var cb = edlg.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
        cb.Expand ();
        foreach (var i in cb.Items)
            Assert.False (i.Name == "400");
        cb.Collapse ();
        Utils.CloseGlob (edlg);

        // Flushes the tool index and unloads the machine, so the imported tool does not carry into
        // later tests.
        Utils.RunScript ("Flux.BTLIndex.Flush (); Flux.Machine.UnloadAll ();");
    }

    /// <summary>
    /// Left-clicking the count cell next to L17/L27/WL raises it from "2 ×" to "3 ×". Clicking the
    /// same point with the extra flags lowers it back to "2 ×". The change is then discarded.
    /// </summary>
    [Test (6023, "ACB disk inventory can be increased or decreased with left or right mouse click respectively", Type = TestType.Manual)]
    public void Test_C149337 ()  { /* ACB disk inventory can be increased or decreased with left or right mouse click respectively */
        var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened.");
        bToolsDlg.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "ow200,r6,h217.5";
        // Polls every 0.2 s for up to 2 s until the filtered tool entry appears. The result is not
        // kept.
        Retry.WhileNull (() => bToolsDlg.FindFirstChild (a => a.ByName ("OW200/S R6/86 H217.5")), TimeSpan.FromSeconds (2), TimeSpan.FromSeconds (0.2));
        AutomationElement lastsb = bToolsDlg.FindAllChildren ().Last ();
        Assert.AreEqual (lastsb.ClassName, "ScrollViewer");
        var l17 = lastsb.FindFirstChild (a => a.ByName ("L17/L27/WL"));
        var siblings = lastsb.FindAllChildren ();
        // The count cell is the sibling just before the L17/L27/WL label. Its index is reused
        // after each click to read the refreshed cell.
        int i1 = siblings.ToList ().IndexOf (l17) - 1;
        var l17AC1 = siblings [i1];
        Assert.AreEqual (l17AC1.Name, "2 ×");
        var l17AC1p1 = l17AC1.GetClickablePoint ();
        int l17AC1Width = l17AC1.BoundingRectangle.Width;
        // Finds the x midpoint of the gap between the count cell's clickable point plus its width
        // and the label's clickable point. For example, with a count at x 100, width 30 and a
        // label at 200, this gives 100 + (200 - 100 - 30) / 2 = 135, and the click lands at 139.
        int l17WLp1x = l17AC1p1.X + (l17.GetClickablePoint ().X - l17AC1p1.X - l17AC1Width) / 2;
        var l17AC1p2 = new Point (l17WLp1x + 4, l17AC1p1.Y);
        Utils.MouseClick (l17AC1p2); Thread.Sleep (100);
        // The child list is fetched again after each click so that the cell names reflect the
        // update.
        lastsb = bToolsDlg.FindAllChildren ().Last ();
        siblings = lastsb.FindAllChildren ();
        l17AC1 = siblings [i1];
        Assert.AreEqual (l17AC1.Name, "3 ×");
        Utils.MouseClick (l17AC1p2, false, true); Thread.Sleep (100);
        lastsb = bToolsDlg.FindAllChildren ().Last ();
        siblings = lastsb.FindAllChildren ();
        l17AC1 = siblings [i1];
        Assert.AreEqual (l17AC1.Name, "2 ×");
        bToolsDlg.FindFirstChild ().Click ();
        // Clicking the dialog's first child brings up a notification bar with a "!" marker.
        // Discard drops the count change, leaving the inventory as it was.
        var notifyBar = bToolsDlg.FindFirstChild ();
        Assert.AreEqual (notifyBar.FindFirstChild ().Name, "!");
        notifyBar.FindFirstChild (a => a.ByName ("Discard")).Click ();
    }

    /// <summary>
    /// Opens Change Tool on the first mount of a bend-tech part. It checks that Flux has not
    /// crashed before checking that the replace dialog opened.
    /// </summary>
    [Test (6024, "Flux should NOT crash when 'change tool' option is selected")]
    public void Test_C150502 ()  { /* Flux should NOT crash when 'change tool' option is selected */
        Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
        Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
        var el = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
        Assert.IsNotNull (el, "Change tool button not found");
        el.Click ();
        // The replace dialog is a top-level child of the main window, found by its name.
        var ctdlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (a => a.ByName ("BReplaceToolDlg")));
        Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");
        Assert.IsNotNull (ctdlg, "Replace tool dialog not opened");
        ctdlg.AsWindow ().Close ();
    }

    /// <summary>
    /// Adds a 150 length to OW201 and saves. In the expected line, "150" has no count prefix and
    /// sits between 2x100 and 2x200, so a single added piece is written alone and in length order.
    /// </summary>
    [Test (6025, "'Add length' can be used to add custom tool lengths of the selected tool", Type = TestType.Manual)]
    public void Test_C84542 ()  { /* 'Add length' can be used to add custom tool lengths of the selected tool */
        var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");
        var textsearch = bToolsDlg.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom));
        Assert.IsNotNull (textsearch, "Search bar not displayed.");
        textsearch.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "OW201,H119.8,R0.5";
        AutomationElement addLength = bToolsDlg.FindFirstDescendant (a => a.ByName ("Add _Length"));
        addLength.Click ();
        Utils.Type ("150");
        Utils.Type (Utils.KeyShort.RETURN);
        var tSave = Utils.FindElement (() => bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("btnSave")));
        tSave.Click ();
        // The save writes inventory.curl, so the test waits until the file can be opened before
        // reading it.
        Utils.WaitForFileAccess (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        string test = File.ReadAllText (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        string searchString = "OW201/K R0.5/86 H119.8\"=2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,150,2x200,2x300,4x500,2xL100,2xR100";
        Assert.True (test.Contains (searchString));
    }

    /// <summary>
    /// Adds 225 twice, saving after each add. The expected "2x225" shows that the second add raised
    /// the count of the existing entry instead of creating a second 225 entry.
    /// </summary>
    [Test (6026, "'Add length' option should not create a new tool length if it already exists", Type = TestType.Manual)]
    public void Test_C84543 ()  { /* 'Add length' option should not create a new tool length if it already exists */
        var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");
        var textsearch = bToolsDlg.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom));
        Assert.IsNotNull (textsearch, "Search bar not displayed.");
        textsearch.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "OW201,H119.8,R0.5";
        AutomationElement addLength = bToolsDlg.FindFirstDescendant (a => a.ByName ("Add _Length"));
        addLength.Click ();
        Utils.Type ("225");
        Utils.Type (Utils.KeyShort.RETURN);
        var tSave = Utils.FindElement (() => bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("btnSave")));
        tSave.Click ();
        // The Add Length button is found again after the save instead of reusing the earlier
        // element.
        addLength = bToolsDlg.FindFirstDescendant (a => a.ByName ("Add _Length"));
        addLength.Click ();
        Utils.Type ("225");
        Utils.Type (Utils.KeyShort.RETURN);
        tSave = Utils.FindElement (() => bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("btnSave")));
        tSave.Click ();
        string searchString = "OW201/K R0.5/86 H119.8\"=2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x225,2x300,4x500,2xL100,2xR100";
        Utils.WaitForFileAccess (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        string test = File.ReadAllText (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        Assert.True (test.Contains (searchString));
    }

    /// <summary>
    /// Adds 123.4 and then 123.5. The expected line keeps them as two separate single entries,
    /// showing that lengths differing by 0.1 stay distinct.
    /// </summary>
    [Test (6027, "'Add length' should allow tool length increments of 0.1mm  (min length 5)", Type = TestType.Manual)]
    public void Test_C84545 ()  { /* 'Add length' should allow tool length increments of 0.1mm  (min length 5) */
        var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");
        var textsearch = bToolsDlg.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom));
        Assert.IsNotNull (textsearch, "Search bar not displayed.");
        textsearch.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "OW201,H119.8,R0.5";
        AutomationElement addLength = bToolsDlg.FindFirstDescendant (a => a.ByName ("Add _Length"));
        addLength.Click ();
        Utils.Type ("123.4");
        Utils.Type (Utils.KeyShort.RETURN);
        var tSave = Utils.FindElement (() => bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("btnSave")));
        tSave.Click ();
        addLength = bToolsDlg.FindFirstDescendant (a => a.ByName ("Add _Length"));
        addLength.Click ();
        Utils.Type ("123.5");
        Utils.Type (Utils.KeyShort.RETURN);
        tSave = Utils.FindElement (() => bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("btnSave")));
        tSave.Click ();
        string searchString = "OW201/K R0.5/86 H119.8\"=2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,123.4,123.5,2x200,2x300,4x500,2xL100,2xR100";
        Utils.WaitForFileAccess (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        string test = File.ReadAllText (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        Assert.True (test.Contains (searchString));
    }

    /// <summary>
    /// One set raises most standard lengths by one: 2x30 becomes 3x30 and 2xL100 becomes 3xL100. It
    /// raises 25 and 500 by two, so 4x25 becomes 6x25. It leaves the leading "2" and the 10, 15 and
    /// 20 entries at their starting values.
    /// </summary>
    [Test (6028, "'Add one set' option should add one set of standard lengths for the selected tool", Type = TestType.Manual)]
    public void Test_C84540 ()  { /* 'Add one set' option should add one set of standard lengths for the selected tool */
        var bToolsDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
        Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");
        var textsearch = bToolsDlg.FindFirstDescendant (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom));
        Assert.IsNotNull (textsearch, "Search bar not displayed.");
        textsearch.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text = "OW201,H119.8,R0.5";
        AutomationElement addOneSet = bToolsDlg.FindFirstDescendant (a => a.ByName ("Add One Set"));
        addOneSet.Click ();
        var tSave = Utils.FindElement (() => bToolsDlg.FindFirstDescendant (a => a.ByAutomationId ("btnSave")));
        tSave.Click ();
        Utils.WaitForFileAccess (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        string test = File.ReadAllText (Utils.fluxDataPath + @"bendtools/1/inventory.curl");
        string searchString = "OW201/K R0.5/86 H119.8\"=2,2x10,2x15,2x20,6x25,3x30,3x35,3x40,3x45,3x50,3x100,3x200,3x300,6x500,3xL100,3xR100";
        Assert.True (test.Contains (searchString));
    }
}
