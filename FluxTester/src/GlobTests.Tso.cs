/*
 * Drives the Flux desktop application through FlaUI UI automation to check bend tooling and the
 * TSO batch window. Each test opens parts or dialogs, types paths into standard Windows file
 * dialogs with simulated keystrokes, and clicks controls found by name, automation id or class. It
 * then asserts on control state, checks that Flux has not crashed, or dumps a dialog or bend data
 * to temp.txt under tempPath and compares that with an expected file under tData. All tests share
 * the running application and that one temp file. Several tests close the dialogs they opened or
 * delete files in a finally block. Fixed sleeps separate typing a folder from typing file names,
 * because the file dialog must finish navigating before names are entered.
 */
using System;
using System.Threading;

using Flit;

using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;

using static FluxTester.Utils;
using Application = FlaUI.Core.Application;

namespace FluxTester;

partial class GlobTests
    {
    [Test (2121, "C38535: Flux no longer crashes while recompute with the created tool list")]
    public void Test_C161847 ()
        {
        try
            {
            // Starts from a part that has already been taken through bend tech with the given
            // machine code, and the returned main window is used for the later lookups.
            AutomationElement window = PerformBendTech (tData + @"BendTooling\Test_C161847\Bend-01.geo", "121100", "");

            AutomationElement bnav = ExpandBendNavigator ();
            AutomationElement bToolsDlg = OpenFluxDlg (FluxDBDlg.BendTools);
            Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");
            // After btnActions is clicked, the Import Tool-list item is searched for from the main
            // window rather than from bToolsDlg, and its name, including the two spaces, must
            // match exactly.
            bToolsDlg.FindFirstDescendant(a => a.ByAutomationId("btnActions")).Click();

            window.FindFirstDescendant(a => a.ByName("E  Import Tool-list")).Click ();
            // The lookup is passed as a lambda so that FindElement can evaluate it itself instead
            // of receiving a single result fixed at call time.
            AutomationElement openDlg = FindElement (() => bToolsDlg.FindFirstChild (a => a.ByName ("Open")), 0.2, 5);
            openDlg.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))).Click ();
            // Typing the full path into File name: opens the list file directly, without
            // navigating to its folder first.
            Type (tData + @"BendTooling\Test_C161847\test.btools");
            Type (KeyShort.RETURN);
            Type (KeyShort.ESCAPE);
            AutomationElement cmdbar = window.FindFirstChild ("CmdBar");
            Assert.IsNotNull (cmdbar, "CmdBar window should not be null");
            cmdbar.FindFirstChild (a => a.ByName ("recompute")).Click ();

            // cToolList is searched for under the window's first child, not directly under the
            // window.
            FindElement (() => window.FindFirstChild ().FindFirstChild (a => a.ByAutomationId ("cToolList")), 0.2, 5).Click ();

            window.FindFirstDescendant (a => a.ByAutomationId ("mOK")).Click ();

            // This script round trip, with a 5000 timeout, runs before the crash check; neither
            // its output nor the history it writes is compared here.
            RunScriptWithOutput ($@"Flux.MConsole.DumpHistory (@""{tempPath}temp.txt""); var result = ""done"";", 5000);
            Assert.False (FluxCrashed (), "FluxCrashed ()");
            }
        finally
            {
            // This runs even when a step above throws; File.Delete returns without error when the
            // file is absent, as long as its folder exists.
            System.IO.File.Delete (fluxDataPath + @"bendtools/Lists/test.btools");
            }
        }

    [Test (2122, "C41180: Flux crashes when running a TSO batch where all parts have tooling errors")]
    public void Test_C187563 ()
        {
        // Open parts are closed first when Flux is already running, so the batch starts without
        // parts left over from earlier tests.
        if (IsRunning ())
            CloseAllParts ();
        OpenFlux ();
        AutomationElement window = MainWin;
        AutomationElement tsoDlg = TSOBatch (window);
        AutomationElement tsoOpenDlg = FindElement (() => tsoDlg.FindFirstChild (a => a.ByName ("Open")), 0.2, 5);
        // Clicking All locations gives an editable location field, so typing the folder followed
        // by RETURN navigates there, and the one-second sleep gives the dialog time to list it
        // before file names are typed.
        tsoOpenDlg.FindFirstDescendant (a => a.ByName ("All locations")).Click ();
        Type (tData + @"BendTooling\Test_C187563");
        Type (KeyShort.RETURN);
        Thread.Sleep (1000);
        tsoOpenDlg.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))).Click ();
        // Both quoted names go into a single File name entry, which selects the two files at once
        // in the Windows file dialog.
        Type (@"""C187563.fx"" ""C187563a.fx""");
        Type (KeyShort.RETURN);
        AutomationElement optimizeBtn = tsoDlg.FindFirstChild (a => a.ByName ("Optimize"));
        // The test passes only if Optimize stays disabled once both parts are loaded.
        Assert.False (optimizeBtn.AsButton ().IsEnabled, "optimizeBtn.AsButton ().IsEnabled");
        tsoDlg.FindFirstChild ().Click (); // Close TSO dialog
        }

    [Test (2123, "C41179: Tso window should not close after closing all open parts")]
    public void Test_C187968 ()
        {
        OpenFile (tData + @"bendtooling/Test_C187968/00.01.fx");
        OpenFile (tData + @"bendtooling/Test_C187968/00.07.fx");
        AutomationElement window = MainWin;
        AutomationElement tsoDlg = TSOBatch (window);
        // Clicking this item adds every part opened above to the batch.
        window.FindFirstDescendant (a => a.ByName ("B  All Open Parts")).Click ();
        // The main window is focused so that each Ctrl+W goes to it rather than to the TSO dialog,
        // closing one part per keypress.
        window.Focus ();
        for (int i = 0; i < 2; i++)
            Type ('w', KeyShort.CONTROL);

        Thread.Sleep (100);
        // The dialog is searched for again by its name under the main window to prove it survives
        // both parts being closed.
        tsoDlg = FindElement (() => window.FindFirstChild (a => a.ByName ("TSOBatchDlg")), 0.2, 5);
        Assert.IsNotNull (tsoDlg, "TsoBatch dialog not displayed");
        tsoDlg.FindFirstChild ().Click (); // Close TSO dialog
        }

    [Test (2124, "C41351: Tso window should not create duplicate entries when a part has an error")]
    public void Test_C188326 ()
        {
        OpenFlux ();
        AutomationElement window = MainWin;
        AutomationElement tsoDlg = TSOBatch (window);

        // On the first pass the Open dialog is expected to be present already after TSOBatch. On
        // the second pass cAddPart is clicked after a short wait to reopen it, so the same folder
        // and files are added a second time.
        for (int i = 0; i < 2; i++)
            {
            if (i == 1)
                {
                Thread.Sleep (500);
                tsoDlg.FindFirstChild ("cAddPart").Click ();
                }

            AutomationElement tsoOpenDlg = FindElement (() => tsoDlg.FindFirstChild (a => a.ByName ("Open")), 0.2, 5);
            tsoOpenDlg.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))).Click ();
            Type (tData + @"BendTooling\Test_C188326");
            Type (KeyShort.RETURN);
            Thread.Sleep (1000);
            Type (@"""Test.fx""""TestForm.fx""");
            Type (KeyShort.RETURN);
            }

        Thread.Sleep (500);
        // The assertion reads tempPath temp.txt, so this dump must land there; the 500 ms wait
        // lets the part list settle first.
        DumpAutomationElement (tsoDlg);
        Assert.AreTextFilesEqual (tData + @"BendTooling/Test_C188326/tso.txt", tempPath + @"temp.txt");
        tsoDlg.FindFirstChild ().Click (); // Close TSO dialog
        }

    [Test (2125, "C41178: Skipped parts can be removed from the tso batch")]
    public void Test_C188329 ()
        {
        OpenFlux ();
        AutomationElement window = MainWin;
        AutomationElement tsoDlg = TSOBatch (window);
        AutomationElement tsoOpenDlg = FindElement (() => tsoDlg.FindFirstChild (a => a.ByName ("Open")), 0.2, 5);
        tsoOpenDlg.FindFirstDescendant (a => a.ByName ("All locations")).Click ();
        Type (tData + @"BendTooling\Test_C188326");
        Type (KeyShort.RETURN);
        Thread.Sleep (1000);
        tsoOpenDlg.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))).Click ();
        Type (@"""TestForm.fx""");
        Type (KeyShort.RETURN);
        var Parts = tsoDlg.FindFirstChild ("cParts");
        // The list is clicked first, then the item named 1 is selected, so that Remove acts on
        // that entry.
        Parts.Click ();
        Parts.FindFirstDescendant (a => a.ByName ("1")).Click ();
        tsoDlg.FindFirstChild (a => a.ByName ("Remove")).Click ();
        Thread.Sleep (500);
        DumpAutomationElement (tsoDlg);
        Assert.AreTextFilesEqual (tData + @"BendTooling/Test_C188329/tso.txt", tempPath + @"temp.txt");
        tsoDlg.FindFirstChild ().Click (); // Close TSO dialog
        }

    [Test (2126, "Reopening a TSO file updates the optimization status in the TSO batch window")]
    public void Test_C200594 ()
        {
        try
            {
            OpenFlux ();
            AutomationElement window = MainWin;
            AutomationElement tsoDlg = TSOBatch (window);
            AutomationElement res = FindElement (() => tsoDlg.FindFirstChild (a => a.ByName ("Open")), 0.2, 5);
            // Both the dialog and its File name field are waited for here, whereas other tests
            // look the field up at once.
            FindElement (() => res.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))), 0.2, 5).Click ();
            Type (tData + @"BendTooling\Test_C200594");
            Type (KeyShort.RETURN);
            Thread.Sleep (1000);
            Type (@"""part1.fx"" ""part2.fx""");
            Type (KeyShort.RETURN);
            tsoDlg.FindFirstChild (a => a.ByName ("Optimize")).Click ();
            tsoDlg.FindFirstChild (a => a.ByName ("Save Results")).Click ();
            res = FindElement (() => tsoDlg.FindFirstChild (a => a.ByName ("Save As")), 0.2, 5);
            FindElement (() => res.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))), 0.2, 5).Click ();
            Type (tempPath);
            Type (KeyShort.RETURN);
            Thread.Sleep (1000);
            // The name is typed without an extension and reopened below as C200594.tso, so this
            // save relies on the extension being added.
            Type ("C200594");
            Type (KeyShort.RETURN);
            Thread.Sleep (250);
            tsoDlg.FindFirstChild ().Click (); // Close tso window
            // Ctrl+O uses the main Open command rather than the batch dialog, checking that a
            // saved TSO file loads back into the batch window.
            Type ('o', KeyShort.CONTROL);
            res = FindElement (() => window.FindFirstChild (a => a.ByName ("Open")), 0.2, 5);
            FindElement (() => res.FindFirstDescendant (a => a.ByControlType (ControlType.Edit).And (a.ByName ("File name:"))), 0.2, 5).Click ();
            Type (tempPath);
            Type (KeyShort.RETURN);
            Thread.Sleep (1000);
            Type ("C200594.tso");
            Type (KeyShort.RETURN);
            Thread.Sleep (1000);

            // The dialog is found directly, with no wait, after the one-second sleep above.
            tsoDlg = window.FindFirstChild(a => a.ByName("TSOBatchDlg"));
            DumpAutomationElement(tsoDlg);
            Assert.AreTextFilesEqual(tData + @"BendTooling/Test_C200594/tso.txt", tempPath + @"temp.txt");
            }
        finally
            {
            // Runs whether or not the comparison passes.
            FlushTempPath ();
            }
        }

    [Test (2127, "C41306: Issues with mixed setup diebending / forming", Type = TestType.Learning)]
    public void Test_C188337 ()
        {
        AutomationElement window = OpenFile (tData + @"BendTooling/Test_C188337/SamplePartLormevex_07.fxdiag");
        AutomationElement bnav = ExpandBendNavigator ();
        // Double-clicking the navigator text 4 opens the glob for bend 4, which WaitForGlob then
        // returns.
        bnav.FindFirstDescendant (a => a.ByText ("4")).DoubleClick ();
        AutomationElement glob = WaitForGlob (window);
        Assert.IsNotNull (glob, "Bend 4 glob not opened.");
        // Selects the entry named 2 in the glob's first ComboBox, and the resulting bend data
        // dumped to temp.txt is compared with the expected file.
        ComboBox diesCombo = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
        diesCombo.Select ("2");
        DumpBendTech ();
        Assert.AreTextFilesEqual (tData + @"BendTooling/Test_C188337/test.txt", tempPath + @"temp.txt");
        glob.FindFirstChild ().Click (); // Close glob dialog
        }

    [Test (5000, "C37245: Flux should not crash when opening MetaCAM 3D model", Type = TestType.Crash)]
    public void Test_C200309 ()
        {
        // The crash check runs straight after each open, so a failure points at the file just
        // opened.
        OpenFile (tData + "FLANGE-UP.3d", false);
        Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");
        OpenFile (tData + "FLANGE-DOWN.3d", false);
        Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");
        }

    [Test (5001, "Flux should process parts with bend count more than 60")]
    public void Test_C200300 ()
        {
        AutomationElement window = OpenFile (tData + @"66bend.geo", false);
        Type ('3');
        window.FindFirstDescendant (a => a.ByName ("workflow")).Click ();
        AutomationElement panel = window.FindFirstChild (a => a.ByAutomationId ("WorkflowPanel"));
        // The item's name spans two lines joined by \n, and the text must match exactly.
        panel.FindFirstDescendant (a => a.ByName ("Bend Tech\n5130 6A B23")).Click ();
        Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");
        }

    [Test (5002, "C39002: Flux should not crash when bend tooling is created for the specified part", Type = TestType.Crash)]
    public void Test_C162441 ()
        {
        AutomationElement window = OpenFile (tData + "TIGS_171_A~6.fxdiag", false);
        ConfigureMachine ("120057");
        window.FindFirstDescendant (a => a.ByName ("workflow")).Click ();
        AutomationElement panel = window.FindFirstChild (a => a.ByAutomationId ("WorkflowPanel"));
        panel.FindFirstDescendant (a => a.ByName ("Bend Tech\n5130 6A B23")).Click ();
        Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");
        // Closes the panel through its first child, the same pattern used for the dialogs.
        panel.FindFirstChild ().Click (); 
        }

    [Test (2134, "Narrower die option should be displayed in die glob when 'flange too narrow' error is reported")]
    public void Test_C149323 ()
        {
        AutomationElement window = PerformBendTech (tData + @"bendtooling/C149323.dxf", "120057");
        
        // Selecting the second mount of the first operation's setup makes the glob appear, and
        // WaitForGlob returns it.
        RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[1], Flux.EModifiers.None);");
        var glob = WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
        Assert.IsNotNull (glob, "Change tool button not found");
        glob.Click ();
        AutomationElement replaceToolDlg = FindElement (() => MainWin.FindFirstChild (a => a.ByName ("BReplaceToolDlg")), 0.2, 5);
        Assert.IsNotNull (replaceToolDlg, "Replace tool dialog not opened");
        // The filter is the Edit inside the FXSearchBox; setting its Text narrows the tool list,
        // and the 100 ms sleep lets the list refresh.
        var toolFilter = replaceToolDlg.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByControlType (ControlType.Edit)).AsTextBox ();
        toolFilter.Text = "EV005/H";
        Thread.Sleep (100);
        // Click on the die
        var toolPoints = replaceToolDlg.FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
        toolPoints.Offset (0, -70); 
        MouseClick (toolPoints);
        // Contains is used rather than equality, so the check passes even when the state text
        // holds other words besides FlangeTooNarrow.
        var t = RunScriptWithOutput ($@"var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();", 5000);
        Assert.True (t.Contains ("FlangeTooNarrow"), @"t.Contains (""FlangeTooNarrow"")");
        // Selecting the same mount again brings up a glob that reflects the new flange state.
        RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[1], Flux.EModifiers.None);");
        var g = WaitForGlob ();
        var narrowerDie = g.FindFirstDescendant (a => a.ByName ("Narrower Die"));
        Assert.IsNotNull (narrowerDie, "Narrower Die option not displayed");
        narrowerDie.Click ();
        // After Narrower Die is applied, the refreshed glob must no longer offer the option, so
        // FindFirstDescendant has to return null.
        g = WaitForGlob ();
        Assert.True (g.FindFirstDescendant (a => a.ByName ("Narrower Die")) == null, @"g.FindFirstDescendant (a => a.ByName (""Narrower Die"")) is null");
        }
    }
