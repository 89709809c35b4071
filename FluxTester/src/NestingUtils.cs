/*
 * Drives a nesting application's user interface through FlaUI to build nesting jobs for tests and
 * then checks what they produce. A test normally calls CreateNewJob first, which opens the job
 * window. It then sets options, sheets and parts in that window and generates layouts. Last,
 * NestingAssert has the application dump its results through scripts and compares the dumped files
 * with reference files. Almost every lookup goes through JobWin, so these methods expect the job
 * window to be open. Single-key shortcuts such as 'p', 'l' and 's' are typed before a page's table
 * or list is read, and part cells are reached by fixed offsets from the part's name cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FlaUI.Core.AutomationElements;
using FluxTester.FluxCut;
using SysIO = System.IO;

namespace FluxTester;

// ============================================================
// Nesting tests utilities 
// ------------------------------------------------------------
// Responsibilities:
//   1. Job lifecycle          — create, configure options & sheets
//   2. Parts management       — discover, configure, add/remove
//   3. Layout operations      — generate layouts, NC output
//   4. Layout verification    — check results, summaries, NC files
//   5. Internal helpers       — element finding, text/combo/check writes
// ============================================================

internal static class NestingUtils
{
    /// <summary>
    /// Picks which add command AddPartsOrLayouts clicks: cAddPartBtn, cAddNestedLytBtn,
    /// cAddAssembly or cImportCSV.
    /// </summary>
    internal enum ELoadOption { Part, Layout, Assembly, CSV }
    /// <summary>
    /// Picks which script AssertNestJob runs to dump results into the temp folder before the
    /// comparison.
    /// </summary>
    internal enum EValidationType { NCFiles, PartsInLayouts, NestJobData }

    // ========================================================
    // 1. JOB LIFECYCLE — create job, configure options & sheets
    // ========================================================

    // ----------------- Window / element roots

    static AutomationElement Main =>
        Utils.MainWin;

    /// <summary>
    /// Each access searches again for NewJobWindow, retrying with the same 0.2, 5 and true
    /// arguments used elsewhere, so a job window that was reopened is picked up.
    /// </summary>
    static AutomationElement JobWin =>
        Utils.FindElement (() => Main.FindFirstChild ("NewJobWindow"), 0.2, 5, true);

    // ----------------- New job (dialog version)

    public static void CreateNewJob (
        string machineId  = "97. FX-Laser",
        string jobName     = "NONAME",
        string material    = "Steel",
        string thickness   = "1.5mm",
        string laserPage   = "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★"
    ) {

        // The application is opened only when it is not already running, so a second call reuses
        // the open instance.
        if (!Utils.IsRunning ())
            Utils.OpenFlux ();

        Main.FindFirstChild ("CmdBar").FindFirstChild (c => c.ByName ("new job")).Click ();

        // The dialog is awaited first; each field below is then found with the same retry and
        // written or selected from the method's arguments.
        var dlg = Utils.FindElement (() => Main.FindFirstChild (c => c.ByName ("NewJobDlg")), 0.2, 5, true);
        Utils.FindElement (() => dlg.FindFirstChild ("cName"),      0.2, 5, true).AsTextBox ().Text     = jobName;
        Utils.FindElement (() => dlg.FindFirstChild ("cMachine"),   0.2, 5, true).AsComboBox ().Select (machineId);
        Utils.FindElement (() => dlg.FindFirstChild ("cMaterial"),  0.2, 5, true).AsComboBox ().Select (material);
        Utils.FindElement (() => dlg.FindFirstChild ("cThickness"), 0.2, 5, true).AsTextBox ().Text     = thickness;
        Utils.FindElement (() => dlg.FindFirstChild ("cLaserPage"), 0.2, 5, true).AsComboBox ().Select (laserPage);
        // OK closes the dialog, and the job tab is then selected so that later calls such as
        // ConfigureJobOptions find their controls in JobWin.
        Utils.FindElement (() => dlg.FindFirstChild ("cOK"),        0.2, 5, true).DoubleClick();

        SelectTab ("job");
    }

    // ----------------- Job configure

    public static void ConfigureJobOptions (
        string partSpacing     = "10",
        string corner          = "Bottom left",
        bool   nestInHoles     = true,
        bool   spreadOut       = false,
        bool   noAlongSlats    = false,
        bool   minimizePatterns = false ) {

        // The spacing box has no name of its own, so it is taken as the second TextBox child
        // (index 1). Another TextBox placed before it would shift this choice.
        Utils.FindElement (() => JobWin.FindAllChildren (c => c.ByClassName ("TextBox"))[1], 0.2, 5, true).AsTextBox ().Text     = partSpacing;
        Utils.FindElement (() => JobWin.FindFirstChild  ("cCorners"),           0.2, 5, true).AsComboBox ().Select (corner);
        Utils.FindElement (() => JobWin.FindFirstChild ("cNestInHoles"),        0.2, 5, true).AsCheckBox ().IsToggled = nestInHoles;
        Utils.FindElement (() => JobWin.FindFirstChild ("cSpreadOut"),          0.2, 5, true).AsCheckBox ().IsToggled = spreadOut;
        Utils.FindElement (() => JobWin.FindFirstChild ("cNoAlongSlats"),       0.2, 5, true).AsCheckBox ().IsToggled = noAlongSlats;
        // The automation id is matched exactly as written here, so the checkbox is found only
        // under this spelling.
        Utils.FindElement (() => JobWin.FindFirstChild ("cMinmizePatterns"),    0.2, 5, true).AsCheckBox ().IsToggled = minimizePatterns;
    }

    // ----------------- Sheets

    internal sealed record SheetConfig (
        string Size            = "3000x1500",
        int    Quantity        = 100,
        int    Priority        = 1,
        string Margins         = "10,10,10,10",
        string RollingDirection = "None" );

    /// <summary>
    /// Types 's' and then fills the first sheet row by keyboard. Cell 6 is clicked to start
    /// editing, and four values are typed, each followed by TAB. With the defaults these are
    /// "3000x1500", "100", "1" and "10,10,10,10".
    /// </summary>
    public static void ConfigureSheet (SheetConfig config) {

        Utils.Type ('s');
        // The first child of SheetsTable is the row, and its children are the flat list of cells
        // that the indexes 6 and 10 below refer to.
        var cells = Utils.FindElement (() => JobWin.FindFirstChild (c => c.ByClassName ("SheetsTable")).FindFirstChild ()).FindAllChildren ();
        Utils.FindElement (() => cells[6]).Click ();

        foreach (var v in new string[] { config.Size, config.Quantity.ToString (), config.Priority.ToString (), config.Margins }) {
            Utils.Type (v);
            Utils.Type (Utils.KeyShort.TAB);
        }

        // Cell 10 opens the rolling direction choice. The entry whose name equals RollingDirection
        // is clicked only if it is found, and ESCAPE then ends the edit.
        Utils.FindElement (() => cells[10]).Click ();
        Utils.FindElement (() => JobWin.FindFirstDescendant (c => c.ByName (config.RollingDirection)))?.Click ();
        Utils.Type (Utils.KeyShort.ESCAPE);
    }

    // ========================================================
    // 2. PARTS MANAGEMENT — discover, configure, add/remove
    // ========================================================

    // ----------------- Public part configuration

    internal sealed record PartConfig (
        int    Quantity  = 1,
        int    Priority  = 0,
        string Rotation   = "Free",
        string Grain      = "None",
        int    Group      = 0,
        bool   TwinLine   = false );

    // ----------------- Add & configure

    public static void AddAndConfigureParts (IReadOnlyDictionary<string, PartConfig> parts) {
        // A null or empty dictionary returns before any key is typed.
        if (parts is not { Count: > 0 }) return;
        Utils.Type ('p');
        // All files are added in one dialog before any row is edited, because EditPartConfig
        // throws when a part's row is not yet in the table.
        AddParts (parts.Keys, CutUtils.CutFilesPath);
        foreach (var (file, cfg) in parts)
            EditPartConfig (file, cfg);
    }

    // ----------------- Layout generation

    public static void LayoutCreation (bool genNC = false, int delay = 10) {

        // The 'l' key is sent only when cMoveUpBtn is not a child of the job window. When that
        // button is present, the current page is kept.
        if (Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild ("cMoveUpBtn") is null)
            Utils.Type ('l');

        Thread.Sleep (1000);
        // The fixed one-second sleeps on either side of the wait give the view time to switch and
        // settle. A delay of zero or less skips waiting for Stop.
        if (delay > 0) WaitForStopToFinish (delay);
        Thread.Sleep (1000);

        if (genNC) {
            // NC output is generated only on request, and a "Yes" confirmation is clicked if one
            // is present.
            Utils.FindElement (() => JobWin.FindFirstChild ("cNCOutput").AsButton ()).Click ();
            Main.FindFirstDescendant (c => c.ByName ("Yes"))?.Click ();
        }
    }

    /// <summary>
    /// Unlike LayoutCreation, this always types 'l', answers any "Yes" prompt, waits and then
    /// generates NC output.
    /// </summary>
    public static void GenerateLayouts (int delay = 10) {

        Utils.Type ('l');
        Thread.Sleep (1000);
        
        Main.FindFirstDescendant (c => c.ByName ("Yes"))?.Click ();
        if (delay > 0) WaitForStopToFinish (delay);

        // Generate NC
        Utils.FindElement (() => JobWin.FindFirstChild ("cNCOutput").AsButton ()).Click ();
        Main.FindFirstDescendant (c => c.ByName ("Yes"))?.Click ();
    }

    /// <summary>
    /// Looks for a Stop button once. When one is found, Utils.WaitWhileTrue is called with the
    /// given delay, and when none is found it returns at once.
    /// </summary>
    static void WaitForStopToFinish (int delay = 10) {
        var stopBtn = Utils.FindElement (() => Main.FindFirstDescendant (c => c.ByName ("Stop")));
        if (stopBtn is not null) Utils.WaitWhileTrue (() => stopBtn is not null, delay);
    }

    // ----------------- Existing state management

    public static Dictionary<string, PartConfig> GetExistingPartRowMap () {
        
        Utils.Type ('p');
        Thread.Sleep (1000);
        
        var table  = Utils.FindElement (() => JobWin.FindFirstChild (c => c.ByClassName ("PartsTable")).FindFirstChild ());
        var cells  = WaitForRows (table);
        var result = new Dictionary<string, PartConfig> (); 

        // Part names are keyed through Normalize, so "C:/parts/Plate.DXF" and "plate" land on the
        // same key "plate". A later row with the same key overwrites an earlier one.
        for (int i = 0; i < cells.Length; i++) {
            var name = cells[i].Name ?? "";
            if (string.IsNullOrWhiteSpace (name)) continue;

            var key = Normalize (name);
            int n = i + 1;
            
            // Each part row is a name cell followed by eight cells, the last the twin-line CheckBox,
            // so the name at i puts the row start at n = i + 1 and the CheckBox at n + 7. Any other
            // cell (a header, quantity or rotation cell) has no CheckBox there and is skipped, as
            // are rows too short to hold all seven fields.
            if (n + 7 >= cells.Length || cells[n + 7].ClassName != "CheckBox") continue;

            try {
                // Cells that do not parse fall back to the PartConfig defaults: quantity 1,
                // priority 0, rotation "Free", grain "None", group 0 and twin-line off.
                int q  = int.TryParse (cells[n + 2].Name, out var qv) ? qv : 1;
                int p  = int.TryParse (cells[n + 3].Name, out var pv) ? pv : 0;
                var r  = cells[n + 4].Name ?? "Free";
                var g  = cells[n + 5].Name ?? "None";
                int gr = int.TryParse (cells[n + 6].Name, out var gv) ? gv : 0;
                bool tl = cells[n + 7].AsCheckBox ()?.IsToggled ?? false;

                // Any exception while reading a row's cells drops that row from the map instead of
                // stopping the scan.
                result[key] = new PartConfig (q, p, r, g, gr, tl);
            }
            catch {}
        }
        return result;
    }

    // ----------------- Configure a specific part

    public static void EditPartConfig (string file, PartConfig cfg) {

        // A blank name returns without typing 'p' or touching the table.
        if (string.IsNullOrWhiteSpace (file)) return;

        Utils.Type ('p');
        // FindPartRow returns the index just after the name cell. Offsets +2 to +7 are then
        // written, and offsets +0 and +1 are left as they are.
        var (cells, idx) = FindPartRow (file);

        if (cells is null || idx < 0)
            throw new InvalidOperationException ($"Part '{file}' not found in the Parts table");

        SetText  (cells[idx + 2], cfg.Quantity);
        SetText  (cells[idx + 3], cfg.Priority);
        SetCombo (cells[idx + 4], cfg.Rotation);
        SetCombo (cells[idx + 5], cfg.Grain);
        SetText  (cells[idx + 6], cfg.Group);
        SetCheck (cells[idx + 7], cfg.TwinLine);
        
        // ESCAPE ends the last cell edit after all six fields are written.
        Utils.Type (Utils.KeyShort.ESCAPE);
    }

    // ----------------- Handle warnings — detect and ignore them

    public static void IgnorePartWarnings (out bool ignored) {

        // The out flag reports whether an "Ignore and convert" or "Ignore and convert all" button
        // was clicked.
        ignored = false;
        Utils.Type ('p');

        var table = Utils.FindElement (() => JobWin.FindFirstChild (c => c.ByClassName ("PartsTable")).FindFirstChild ());
        // The cells are read once, before the loop, and the same array is searched for each serial
        // label.
        var cells = WaitForRows (table);
        int serial = 1;

        while (!ignored) {
            // Rows are visited by their serial labels "1.", "2.", and so on. The cell just before
            // each label is clicked to bring up that part's warning. The method returns when the
            // next label is missing.
            int index = Array.FindIndex (cells, r => r.Name == $"{serial}.");
            if (index < 0) return;

            cells[index - 1].Click ();

            var ignoreAll = Main.FindFirstDescendant (a => a.ByName ("Ignore and convert all"));
            // "Ignore and convert all" ends the method at once. A single "Ignore and convert" sets
            // the flag, which ends the loop after this pass.
            if (ignoreAll is not null) {
                ignoreAll.Click ();
                ignored = true;
                return;
            }

            var ignore = Main.FindFirstDescendant (a => a.ByName ("Ignore and convert"));
            if (ignore is not null) {
                ignore.Click ();
                ignored = true;
            }
            serial++;
        }
    }

    // ========================================================
    // 3. LAYOUT OPERATIONS — generate layouts, NC output
    // ========================================================

    // ----------------- Layouts — add via file dialog

    public static void AddPartsOrLayouts (ELoadOption option = ELoadOption.Part, params string[] parts) {

        Utils.Type ('p');
        AutomationElement main = Utils.MainWin;
        
        // Each file that exists is quoted and followed by a space, for example "\"C:\\cut\\a.dxf\"
        // \"C:\\cut\\b.dxf\" ", and the trailing space is trimmed before typing. Names whose files
        // do not exist are dropped.
        System.Text.StringBuilder files = new ();
        foreach (var part in parts) {
            var partPath = SysIO.Path.Combine (CutUtils.CutFilesPath, part);
            if (SysIO.File.Exists (partPath))
                files.Append ($"\"{partPath}\" ");
        }
        
        // When none of the names exist, the method throws before any dialog is opened.
        if (files.Length == 0) throw new Exception ("Invalid file paths!");

        var addItem = option switch {
            ELoadOption.Part     => "cAddPartBtn",
            ELoadOption.Layout  => "cAddNestedLytBtn",
            ELoadOption.Assembly => "cAddAssembly",
            ELoadOption.CSV      => "cImportCSV",
            _ => throw new ArgumentException ("Invalid load option")
        };

        Thread.Sleep (500);
        Utils.FindElement (() => main.FindFirstDescendant (addItem)).Click ();
        // Waiting for the "Open" element makes sure the file dialog is up before its "File name:"
        // combo box is searched for.
        Utils.FindElement (() => main.FindFirstDescendant (c => c.ByName ("Open")));
        
        Utils.FindElement (() => main.FindFirstChild ()
            .FindFirstChild ()
            .FindFirstDescendant (a => a.ByName ("File name:")
                                    .And (a.ByClassName ("ComboBox"))), 0.2, 8, true)
            .Click ();
        Utils.Type (files.ToString ().Trim ());
        Thread.Sleep (300);
        // RETURN submits the whole quoted list, so the dialog receives every file in one
        // selection.
        Utils.Type (Utils.KeyShort.RETURN);
        
        // Verify
        var missing = parts.Where (a => SysIO.File.Exists (SysIO.Path.Combine (CutUtils.CutFilesPath, a)) && FindPartRow (a).cells == null).ToArray ();
        // For a Part load, any existing requested file that still has no row is re-submitted. This
        // recursion has no limit, so a file that never appears keeps it going.
        if (option == ELoadOption.Part && missing.Length > 0) AddPartsOrLayouts (ELoadOption.Part, missing);
    }

    // ----------------- Renesting

    internal static void Renest (CutUtils.RenestOption option = CutUtils.RenestOption.Cancel) {

        Thread.Sleep (300);

        // Whether the job window is open is checked before ESCAPE is sent, because that choice
        // decides both the path to the layouts and which menu key is pressed.
        var newJobWin = Utils.MainWin.FindFirstChild ("NewJobWindow");
        bool isJobWin = newJobWin is not null;

        Utils.Type (Utils.KeyShort.ESCAPE);

        if (!isJobWin) Utils.SwitchPartView (Utils.EPartView.Layout);
        else newJobWin.FindFirstChild (a => a.ByName ("layouts")).Click ();

        Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("nesting"))).Click ();
        // This waits until a menu item appears, so the key typed below lands in the opened nesting
        // menu.
        Utils.FindElement (() => Utils.MainWin.FindFirstChild ().FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.MenuItem)));

        // The menu letters differ by one between the two views. For example, SpreadPartsAlongX
        // sends 'd' with the job window open and 'c' without it. Any other option, Cancel
        // included, sends 'g' or 'f'.
        var key = option switch {
            CutUtils.RenestOption.PackRemSheetArea  => isJobWin ? 'a' : 'f',
            CutUtils.RenestOption.RearrangeToCreateRemSheet  => isJobWin ? 'b' : 'a',
            CutUtils.RenestOption.RearrangeToFullSheet => isJobWin ? 'c' : 'b',
            CutUtils.RenestOption.SpreadPartsAlongX   => isJobWin ? 'd' : 'c',
            CutUtils.RenestOption.SpreadPartsAlongY   => isJobWin ? 'e' : 'd',
            CutUtils.RenestOption.SpreadPartsAlongXY  => isJobWin ? 'f' : 'e',
            _ => isJobWin ? 'g' : 'f'
        };
        
        Utils.Type (key);
    }
    
    // ============================================================
    // 4. LAYOUT VERIFICATION — check results, summaries, NC files
    // ============================================================
    internal static class NestingAssert {

        // ----------------- Summary checks

        public static void VerifyRemainderSheetSize (string expected) {
            // Reads the Text of the first LaserText step in the current layout and compares only
            // its last space-separated word. For example, "Remainder 1200x1500" gives "1200x1500".
            var result = Utils.RunScriptWithOutput ("var result = ((Flux.LaserText)(Flux.Layout.Current.AllSteps.OfType<Flux.LaserText>().First())).Text;");
            Flit.Assert.AreEqual (expected, result.Split (' ').Last ());
        }

        public static void VerifyLayoutCount (int expected) {
            
            Utils.Type ('l');
            // The layout count is the number of children in cPatternsList after 'l' is typed.
            var count = JobWin.FindFirstChild ("cPatternsList").FindAllChildren ().Length;
                
            Flit.Assert.AreEqual (expected, count);
        }
        
        /// <summary>
        /// Reads summary lines by position: child 0 holds parts, 2 sheets, 8 scrap and 9
        /// utilization. The first space-separated word is compared, so "12 parts" gives "12". For
        /// utilization the text after the last colon is used, trimmed, so "Utilization: 78%" gives
        /// "78%". Scrap and utilization are checked only when they are given.
        /// </summary>
        public static void VerifySummary (int parts, int sheets, string? scrap = null, string? utilz = null) {
            JobWin.FindFirstChild (c => c.ByName ("summary")).Click ();
            Flit.Assert.True (parts.ToString () == JobWin.FindChildAt (0).Name.Split (' ')[0]);
            Flit.Assert.True (sheets.ToString () == JobWin.FindChildAt (2).Name.Split (' ')[0]);
            if (scrap is not null) Flit.Assert.AreEqual (scrap, JobWin.FindChildAt (8).Name.Split (' ')[0]);
            if (utilz is not null) Flit.Assert.AreEqual (utilz, JobWin.FindChildAt (9).Name.Split (':').Last ().Trim ());
        }

        // ----------------- NC file output verification

        internal static void AssertNestJob (
            EValidationType type,
            CutUtils.ECutTestType testType,
            [System.Runtime.CompilerServices.CallerMemberName] string folderName = "",
            bool closeFlux = true ) {

            // The folder name defaults through CallerMemberName to the calling test's name, which
            // ties each test to its own reference subfolder. An empty job name becomes "NONAME",
            // the same default CreateNewJob uses.
            var jobName    = Utils.RunScriptWithOutput ("var result = Flux.NestJob.Current.Name;");
            if (string.IsNullOrEmpty (jobName)) jobName = "NONAME";
            var tempPath   = Utils.tempPath + folderName;
            // The temp folder is deleted and created again, so only files from this run are
            // compared.
            if (SysIO.Directory.Exists (tempPath)) SysIO.Directory.Delete (tempPath, true);
            SysIO.Directory.CreateDirectory (tempPath);

            switch (type) {
                case EValidationType.NCFiles:       ScriptNC (ref folderName, ref tempPath, ref jobName); break;
                case EValidationType.NestJobData:   ScriptNestJobData (ref folderName, ref tempPath, ref jobName); break;
                case EValidationType.PartsInLayouts: ScriptParts (ref folderName, ref tempPath, ref jobName); break;
            }

            // Each produced file is compared with the file of the same name in the reference
            // folder for testType and folderName, and the temp folder is then removed.
            foreach (var file in SysIO.Directory.GetFiles (tempPath))
                Flit.Assert.AreTextFilesEqual (SysIO.Path.Combine (CutUtils.GetRefFolderPath (testType), folderName, SysIO.Path.GetFileName (file)), file);
            
            SysIO.Directory.Delete (tempPath, true);
            if (closeFlux) Utils.CloseFlux ();
        }
        
        static void ScriptNC (ref string folderName, ref string tempPath, ref string jobName) {
            
            // Testing is switched on only while each pattern's layout has its author and output
            // folder set and its code generated. Every layout writes into the per-test folder.
            Utils.RunScript ([
                "Flux.FX.Testing = true;",
                "var patterns = Flux.NestJob.Current.Patterns;",
                "for (int i = 0; i < patterns.Count; i++) { " +
                " var lay = patterns[i].Layout;" +
                $" lay.Author = \"FluxTest\"; lay.Config.Settings.Outputs.LayoutCodeDestination = \"C:/ProgramData/Lanmetec/temp/{folderName}\";" +
                " Flux.ProgOutput.GenerateLayoutCode (lay);" +
                "}",
                "Flux.FX.Testing = false;"
            ]);
            
            // Add jobname to file
            foreach (var path in SysIO.Directory.GetFiles (tempPath)) {
                
                var fileName = SysIO.Path.GetFileName (path);
                
                // Generated files whose names start with '_' get the job name prepended. For
                // example, "_A" becomes "NONAMEjob"… in the NONAME case, "_A" becomes "NONAME_A",
                // which keeps the file names in step with the reference files.
                if (fileName.StartsWith ('_'))
                    SysIO.File.Move (path, tempPath + "/" + jobName + fileName);
            }
        }

        static void ScriptNestJobData (ref string folderName, ref string tempPath, ref string jobName) {
            // Prepares the current nest job and saves it as "{jobName}.txt" in the per-test
            // folder.
            Utils.RunScript ([
                "Flux.FX.Testing = true;",
                "var nestJob = Flux.NestJob.Current;",
                "nestJob.PrepToSaveTestRestults ();",
                $"Flux.AuCurl.Save (nestJob, \"C:/ProgramData/Lanmetec/temp/{folderName}/{jobName}.txt\");"
            ]);
        }
        
        static void ScriptParts (ref string folderName, ref string tempPath, ref string jobName) {
            // Dumps each pattern's layout into its own file numbered from zero, for example
            // "NONAME_0.txt" and "NONAME_1.txt".
            Utils.RunScript ([
                "var patterns = Flux.NestJob.Current.Patterns;",
                "for (int i = 0; i < patterns.Count; i++) { " +
                " StringBuilder sb = new ();" +
                $" patterns[i].Layout.Dump (sb);" +
                $" File.WriteAllText (\"C:/ProgramData/Lanmetec/temp/{folderName}/{jobName}_\" + i + \".txt\", sb.ToString());" +
                "}"
            ]); 
        }
    }

    // ============================================================
    // 5. INTERNAL HELPERS — element finding, text/combo/check writes
    // ============================================================

    static void SelectTab (string name) =>
        Utils.FindElement (() => JobWin.FindFirstChild (c => c.ByName (name)), 0.2, 5, true).Click ();

    /// <summary>
    /// Drops the folder and extension, trims, and lowercases, so " C:/x/Plate.DXF" gives "plate".
    /// </summary>
    static string Normalize (string file) =>
        SysIO.Path.GetFileNameWithoutExtension (file).Trim ().ToLowerInvariant ();

    static AutomationElement[] WaitForRows (AutomationElement pane, int timeoutSec = 5) {
        AutomationElement[]? rows = null;
        // Polls every 0.1 seconds, up to timeoutSec, until the pane has at least one child. After
        // a timeout the last result is returned, and it can be empty.
        FlaUI.Core.Tools.Retry.WhileFalse (
            () => { rows = pane.FindAllChildren (); return rows is { Length: > 0 }; },
            TimeSpan.FromSeconds (timeoutSec), TimeSpan.FromSeconds (0.1));
        return rows ?? [];
    }

    /// <summary>
    /// Returns the table cells and the index just after the first cell whose normalized name
    /// matches, or (null, -1) when no cell matches. For a name at index 10 the start is 11, and
    /// cells 11 to 18 must exist, so the array needs more than 18 cells. Otherwise the method
    /// throws.
    /// </summary>
    static (AutomationElement[]? cells, int rowStart) FindPartRow (string file) {
        
        Thread.Sleep (1000);
        var partList = Utils.FindElement (() => JobWin.FindFirstChild (c => c.ByClassName ("PartsTable")).FindFirstChild (c => c.ByClassName ("ScrollViewer")));
        var cells    = WaitForRows (partList);
        var key      = Normalize (file);

        int row = Array.FindIndex (cells, r => Normalize (r.Name ?? "") == key);
        if (row < 0) return (null, -1);

        int start = row + 1;
        if (start + 7 >= cells.Length) throw new InvalidOperationException ("Unexpected Parts table structure");
        return (cells, start);
    }

    static void AddParts (IEnumerable<string> parts, string? baseFolder = null) {

        if (parts is null) return;
        Thread.Sleep (1000);
        Utils.Type ('p');

        // Relative names are joined to baseFolder, or to Utils.tData when it is null. Rooted paths
        // are kept as they are, and files that do not exist are dropped.
        var folder = baseFolder ?? Utils.tData;
        var files  = parts.Select (p => SysIO.Path.IsPathRooted (p) ? p : SysIO.Path.Combine (folder, p))
                          .Where (SysIO.File.Exists)
                          .ToArray ();
        if (files.Length == 0) throw new SysIO.FileNotFoundException ("No valid part files found to add");

        Utils.FindElement (() => Main.FindFirstDescendant ("cAddPartBtn")).Click ();
        Utils.FindElement (() => Main.FindFirstDescendant (c => c.ByName ("Open")));

        // Navigate the dialog to the parts folder
        for (int i = 0; i < 6; i++) Utils.Type (Utils.KeyShort.TAB);
        Utils.Type (Utils.KeyShort.RETURN);
        // The names typed at the end are bare file names, so they resolve against the folder typed
        // here.
        Utils.Type (folder);
        Utils.Type (Utils.KeyShort.RETURN);

        var fileNameBox = Utils.FindElement (() => Main.FindFirstChild ()
            .FindFirstChild ()
            .FindFirstDescendant (a => a.ByName ("File name:")
                                    .And (a.ByClassName ("Edit"))), 0.2, 8, true);
        fileNameBox.Click ();
        // Each file name is quoted and the names are joined by spaces, so one RETURN adds them
        // all.
        Utils.Type (string.Join (" ", files.Select (f => $"\"{SysIO.Path.GetFileName (f)}\"")));
        Utils.Type (Utils.KeyShort.RETURN);
    }
    
    // ----------------- Write helpers

    static void SetText (AutomationElement cell, object value) {
        // A click starts the cell edit, and the value's text is typed over it. The short sleep
        // lets the cell take the input before the next write.
        cell.Click ();
        Utils.Type (value.ToString ()!);
        Thread.Sleep (100);
    }

    static void SetCombo (AutomationElement cell, string value) {
        // The click opens the choice list. The entry with the matching name is then searched for
        // anywhere in the job window, and nothing is clicked when it is absent.
        cell.Click ();
        JobWin.FindFirstDescendant (c => c.ByName (value))?.Click ();
        Thread.Sleep (100);
    }

    static void SetCheck (AutomationElement cell, bool value) {
        // The cell is clicked only for true. The toggle pattern is then used only when the box is
        // enabled and its state differs, so an already matching state is left alone.
        if (value) cell.Click ();
        var cb = cell.AsCheckBox ();
        if (cb?.IsEnabled == true && cb.IsToggled != value) cb.Toggle ();
        Thread.Sleep (100);
    }
}
