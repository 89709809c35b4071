using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Capturing;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3;
using Flit;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace FluxTester;

internal partial class Utils
{
    public static bool debugging = false;
    public static Extensions.EFlavor flavor = Extensions.EFlavor.Flux;    //Set your own flavour on which testing should be done
    public static readonly string workDir = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))!.FullName;
    public static string resources = Path.GetFullPath(workDir + "/resources/");
    internal static string tData = Path.GetFullPath(resources + "tData/");
    public static string tempPath = Path.GetFullPath("c:/programdata/lanmetec/temp/");
    public static string tempTxtFile = Path.Combine(tempPath, "temp.txt");
    public static string fluxPath = Path.GetFullPath(flavor switch
    {
        Extensions.EFlavor.Dev    => "x:/Src/bin/flux.exe",
        Extensions.EFlavor.Flux   => "c:/program files/lanmetec/Flux/bin/flux.exe",
        Extensions.EFlavor.Valdano => "c:/program files/valdano/Flux/bin/flux.exe",
        _                         => throw new NotImplementedException(),
    });
    public static string fluxDataPath = Path.GetFullPath(flavor switch
    {
        Extensions.EFlavor.Dev    => "x:/Data/",
        Extensions.EFlavor.Flux   => "c:/programdata/lanmetec/Flux/",
        Extensions.EFlavor.Valdano => "c:/programdata/valdano/Flux/",
        _                         => throw new NotImplementedException(),
    });

    internal static string runID = string.Empty;
    internal static string TestRailTool = Path.GetFullPath(Directory.GetParent(workDir) + "/libs/testrailtool.exe");
    internal static string INIPath = "c:/mm/fluxtester.ini";

    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();          // get Active window handle

    [DllImport("user32.dll")]
    static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
    // get title of window with handle

    //structs
    public readonly struct Measure(double x, double y, double z = 0)
    {
        public double X { get; } = x;
        public double Y { get; } = y;
        public double Z { get; } = z;
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct TestResult
    {
        public int CaseId;
        public TestStatus TestStatus;
        public string Message;

        public TestResult(int caseId, TestStatus status, string message)
        {
            CaseId = caseId;
            this.TestStatus = status;
            Message = message;
        }

        public override readonly string ToString() => $"{CaseId},{(int)this.TestStatus},{Message}";
    }

    /// <summary>Installs a machine for the lifetime of the object</summary>
    internal class TmpMachine : IDisposable
    {
        public string mId;
        public TmpMachine(string id, string machineSettings = "", string machineOptions = "") => ConfigureMachine(mId = id, machineSettings, machineOptions);
        public void Dispose() => UninstallMachine(mId);
    }

    /// <summary>Installs a bendtools catalog for the lifetime of the object</summary>
    internal class TmpCatalog : IDisposable
    {
        public int mId;
        public TmpCatalog(int id) => InstallCatalog(mId = id);
        public void Dispose() => DeleteCatalog(mId);
    }

    /// <summary>Reads and writes length-prefixed unicode strings on a stream</summary>
    internal class StreamString
    {
        private readonly Stream ioStream;
        private readonly UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            // Length prefix is two bytes, high byte first. A first ReadByte of -1 (end of stream)
            // makes len negative, so a closed pipe yields an empty string instead of an exception.
            var len = ioStream.ReadByte() * 256;
            if (len < 0)
                return "";
            // Low byte of the prefix. The length counts bytes, not characters, so a UTF-16 message
            // of n characters arrives with a prefix of 2n.
            len += ioStream.ReadByte();
            var inBuffer = new byte[len];
            // ReadExactly throws if the stream ends before len bytes arrive, so a short message
            // fails loudly rather than decoding a partial buffer.
            ioStream.ReadExactly(inBuffer, 0, len);
            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            var outBuffer = streamEncoding.GetBytes(outString);
            var len = outBuffer.Length;
            // The two-byte prefix cannot describe more than 65535 bytes, so longer payloads are
            // cut to that size. Cutting an odd count can split a UTF-16 character.
            if (len > ushort.MaxValue)
                len = ushort.MaxValue;
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();
            // Returns the untruncated byte count plus the two prefix bytes, so for oversized
            // strings the value is larger than what was actually written.
            return outBuffer.Length + 2;
        }
    }

    internal enum Corner
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
    }

    internal enum EPartView
    {
        Blank = 0,
        Drawing = 1,
        Model = 2,
        CutCAM = 3,
        BendCAM = 4,
        FoldCAM = 5,
        Layout = 6,
    }

    public enum FluxDBDlg
    {
        Materials = 0,
        Machines = 1,
        BendTools = 2,
        BendDeductions = 3,
        BendGrippers = 4,
        FormsAndComponents = 5,
    }

    public enum KeyShort : ushort
    {
        None = 0,
        LBUTTON = 1,
        RBUTTON = 2,
        CANCEL = 3,
        MBUTTON = 4,
        BACK = 8,
        TAB = 9,
        CLEAR = 12,
        RETURN = 13,
        ENTER = 13,
        SHIFT = 16,
        CONTROL = 17,
        Ctrl = 17,
        CTRL = 17,
        ALT = 18,
        PAUSE = 19,
        CAPITAL = 20,
        CAPSLOCK = 20,
        ESCAPE = 27,
        ESC = 27,
        SPACE = 32,
        PAGEUP = 33,
        PAGEDOWN = 34,
        END = 35,
        HOME = 36,
        LEFT = 37,
        UP = 38,
        RIGHT = 39,
        DOWN = 40,
        DELETE = 46,
        LWIN = 91,
        LSHIFT = 160,
        RSHIFT = 161,
        LCONTROL = 162,
        RCONTROL = 163,
    }

    public enum TestStatus
    {
        Passed = 1,
        Blocked = 2,
        Untested = 3,
        Retest = 4,
        Failed = 5,
        Crashed = 6,
        Skipped = 7,
    }

    internal enum View
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
        Front = 4,
        Normal = 5,
        Custom = 6,
    }

    public static bool IsRunning()
    {
        try
        {
            // HasExited can throw, for example when the process handle is inaccessible. Such
            // failures are treated as "not running".
            if (App != null && App.HasExited)
                App = null;
        }
        catch (Exception)
        {
            App = null;
        }

        return App != null;
    }

    private static Application? mApp = null;
    private static AutomationElement? mainWin = null;

    /// <summary>FluxTester monitor resolution width</summary>
    internal static double monitor = System.Windows.SystemParameters.PrimaryScreenWidth; // set this to the monitor resolution width to scale mouse movements accordingly

    private static readonly byte[] mBuffer = new byte[16];

    /// <summary>Script code declaring the pipe helper used by scripts that send a result back</summary>
    internal static string TestPipeCommand = "using System.IO.Pipes;public class StreamString {   private Stream ioStream;   private UnicodeEncoding streamEncoding;   public StreamString (Stream ioStream) {      this.ioStream = ioStream;      streamEncoding = new UnicodeEncoding ();   }   public string ReadString () {      int len = 0;      len = ioStream.ReadByte () * 256;       len += ioStream.ReadByte ();       byte[] inBuffer = new byte[len];      ioStream.Read (inBuffer, 0, len);       return streamEncoding.GetString (inBuffer);   }   public int WriteString (string outString) {     byte[] outBuffer = streamEncoding.GetBytes (outString);     int len = outBuffer.Length;     if (len > UInt16.MaxValue) len = (int)UInt16.MaxValue;     ioStream.WriteByte ((byte)(len / 256)); ioStream.WriteByte ((byte)(len & 255));     ioStream.Write (outBuffer, 0, len); ioStream.Flush (); return outBuffer.Length + 2;   }}";

    public static Application? App
    {
        get { return mApp; }
        set
        {
            mApp = value;
            if (value == null)
                mainWin = null;
        }
    }

    public static AutomationElement? MainWin
    {
        get
        {
            // The cached window is rechecked on every access. A popup, a wrong id or an empty
            // bounding box means it no longer refers to Flux's main window.
            if (mainWin == null || mainWin.ClassName == "Popup" || mainWin.AutomationId != "FXMainWin" || mainWin.BoundingRectangle.IsEmpty) // app re-started
                if (IsRunning())                                              // but is it running?
                {
                    // Creates a new UIA3 automation each time the window is looked up again, and
                    // never disposes it.
                    var desktop = new UIA3Automation().GetDesktop();
                    mainWin = desktop?.FindFirstChild("FXMainWin");
                    // If the main window cannot be found while the process is alive, App is
                    // cleared so later IsRunning calls report false.
                    if (mainWin == null || mainWin.AutomationId != "FXMainWin" || mainWin.BoundingRectangle.IsEmpty)
                        mApp = null; // Flux crashed during boot
                }

            return mainWin;
        }
        set => mainWin = value;
    }

    public static int DPI
    {
        get
        {
            using var automation = new UIA3Automation();
            int screenWidth = automation.GetDesktop().BoundingRectangle.Width;
            // Integer ratio of the physical desktop width to the logical width from WPF. Example:
            // 3840 / 1920 = 2. A ratio below 1 becomes 0 and is clamped to 1.
            int dpi = screenWidth / (int)monitor;
            return dpi == 0 ? 1 : dpi;
        }
    }

    internal static void DumpAutomationElement(AutomationElement? element, string? pathToFile = null)
    {
        if (element == null)
            return;
        if (pathToFile == null)
            pathToFile = tempPath + "temp.txt";
        var names = element.FindAllDescendants().ToList().Select(a => a.Name).ToList();
        File.WriteAllLines(pathToFile, names);
    }

    /// <summary>
    /// Check if Flux has crashed unintentionally.
    /// </summary>
    /// <param name="dump">if true, dumps the AutomationElement of the error dialog</param>
    /// <returns>true if the app crashed unintentionally, false otherwise</returns>
    public static bool FluxCrashed(bool dump = true)
    {
        if (!IsRunning()) // stop if Flux is not running
            return false;

        var hasCrashed = false;
        var mainWin = MainWin;
        if (mainWin != null)
        {
            var unHandlerError = mainWin.FindFirstDescendant(a => a.ByLocalizedControlType("dialog").And(a.ByName("Flux encountered a problem")));
            var netError = mainWin.FindFirstDescendant(a => a.ByName("Microsoft .NET"));
            hasCrashed = unHandlerError != null || netError != null;

            if (hasCrashed)
            {
                var crashDlg = unHandlerError == null ? netError : unHandlerError;
                var now = DateTime.Now;
                if (dump)
                    DumpAutomationElement(crashDlg, @"c:\programdata\lanmetec" + @"\crash" + now.Hour + "-" + now.Minute + ".txt");
            }
        }

        if (hasCrashed)
            ForceCloseFlux();

        return hasCrashed;
    }

    /// <summary>
    /// Gets the title of the window in focus, the one the user is actively working on
    /// </summary>
    private static string? GetActiveWindowTitle()
    {
        var buff = new StringBuilder(256);
        // Get the handle of the window in focus
        var hWnd = GetForegroundWindow();
        // In that window , get the window title in buff
        if (GetWindowText(hWnd, buff, 256) > 0)
            return buff.ToString();

        return null;
    }

    /// <summary>
    /// Starts Flux from its exe folder
    /// </summary>
    /// <param name="admin">Start Flux as admin</param>
    /// <param name="args">String to be added as an argument. CALL LIKE THIS (when launching directly with flux - "-part c:/...x.fx")</param>
    public static void OpenFlux(bool admin = false, string args = "")
    {
        var psi = new ProcessStartInfo { FileName = fluxPath };
        if (admin)
            psi.ArgumentList.Add(" -admin");
        // args is never null by default, so an empty string is still added as an argument.
        if (args != null)
            psi.ArgumentList.Add(args);

        if (IsRunning())
        {
            if (admin)
            {
                // Flux cannot switch into admin mode while running, so a non-admin instance is
                // told to exit and a new one is launched below.
                RunScript("if (Flux.FX.AdminMode == false) Environment.Exit (0);");
                App = null;
                Thread.Sleep(1500);
            }
        }

        if (!IsRunning())
        {
            // wait for any running instances to be closed
            Retry.WhileTrue(
                /*   Condition to check     */ () => Process.GetProcessesByName("Flux").Length != 0,
                /*   Timeout                */ TimeSpan.FromSeconds(5),
                /*   Interval between tries */ TimeSpan.FromSeconds(0.5),
                /*   Throw on timeout ?     */ false);

            App = Application.Launch(fluxPath, string.Join(" ", psi.ArgumentList)); // only if Flux is not running
        }
        else
        {
            // A second Flux process is started only when one is already running, so a command file
            // or admin restart reaches Flux through the OS; App keeps pointing at the running
            // instance.
            Process.Start(psi);
        }

        // App is null here if the launch did not yield a process, and the call throws.
        App.WaitWhileBusy(TimeSpan.FromSeconds(20));
        // This is the condition to check if the app has started.
        // Most of the time it's about finding the main window on screen?
        // In our case we ll check for the presence of command bar, but this isn't always possible

        if (args.Contains(".fxcmd") && !args.Contains("interactive"))
        {
            // no way to get MainWin for these
        }
        else
        {
            try { MainWin = App.GetMainWindow(new UIA3Automation()); }
            catch (Exception)
            {
                MainWin = null;
            }

            try
            {
                if (MainWin!.AutomationId != "FXMainWin")
                    MainWin = null;
            }
            catch (Exception)
            {
                MainWin = null;
            }

            if (MainWin != null)
            {
                // Waits up to 5 seconds for the command bar, as a sign that startup finished, and
                // throws on timeout.
                Retry.WhileNull(() => mainWin!.FindFirstChild("CmdBar"), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1));
                // With GetForegroundWindow we can check if Flux window is in focus and then use Keyboard library
                var topWindow = GetActiveWindowTitle();
                // Keyboard input goes to the foreground window, so Flux is clicked to take focus
                // when another window is on top.
                if (topWindow != MainWin.Name)
                {
                    MainWin.Click();
                }
            }

            // The ".flavor" file next to the exe must exist and have at least one line, otherwise
            // this throws.
            if (File.ReadAllLines(fluxPath.Replace(".exe", ".flavor"))[0].Equals("dev", StringComparison.CurrentCultureIgnoreCase))
                RunScript("Flux.FX.DeveloperMC = false;");
        }
    }

    internal static void ResetFluxData(bool restoreAll = false)
    {
        if (IsRunning())
        {
            CloseAllParts();
            RunScriptWithOutput("if (Flux.BA.ModalDlgs.Count > 0) Flux.BA.ModalDlgs.First ().Close (); var result = \"done\";");
        }

        if (debugging)
            return;
        // Gives a closing instance time to release its data files before they are deleted below.
        Thread.Sleep(500);                                                                            // wait for any running instance to release its resources linked to Flux data files
        File.Delete(fluxDataPath + "system\\settings.curl");                                          // reset settings
        SetFluxSettings("(FluxSettings){ Env:{ Language:EN } }");
        
        if (Directory.Exists(fluxDataPath + "Components"))
            Directory.Delete(fluxDataPath + "Components", true);
        
        if (Directory.Exists(fluxDataPath + "CellComponents"))
            Directory.Delete(fluxDataPath + "CellComponents", true);

        if (Directory.Exists(fluxDataPath + "Forming"))
            Directory.Delete(fluxDataPath + "Forming", true);

        // Throws if the bendtools folder is missing. Only catalog 1 is recreated, marked by an
        // empty marker.bin.
        Directory.Delete(fluxDataPath + "bendtools", true);                                           // restore bendtools installation
        Directory.CreateDirectory(fluxDataPath + "bendtools\\1");
        File.WriteAllText(fluxDataPath + "bendtools\\1\\marker.bin", "");                                 // install default catalog 1
        // The script is empty, so it has no result variable and returns the validation error text
        // without ever reaching Flux.
        RunScriptWithOutput("");
        if (Directory.Exists(fluxDataPath + "Bendtools\\Lists"))
            Directory.Delete(fluxDataPath + "Bendtools\\Lists", true);
        Directory.CreateDirectory(fluxDataPath + "Bendtools\\Lists");                                 // restore lib list


        // restore machine CURL settings
        if (Directory.Exists(fluxDataPath + "Machine"))
            Directory.Delete(fluxDataPath + "Machine", true);
        var bGrippersPath = fluxDataPath + "BGrippers";
        if (Directory.Exists(bGrippersPath))
            Directory.Delete(bGrippersPath, true);

        // Pause before recreating the folders that were just deleted.
        Thread.Sleep(500);
        // install machines 120057, 121100, 112003 (fold machine) and 97
        Directory.CreateDirectory(fluxDataPath + "Machine").CreateSubdirectory("120057");
        File.WriteAllText(fluxDataPath + "Machine\\120057\\marker.bin", "");
        Directory.CreateDirectory(fluxDataPath + "Machine\\121100");
        File.WriteAllText(fluxDataPath + "Machine\\121100\\marker.bin", "");
        Directory.CreateDirectory(fluxDataPath + "Machine\\112003");
        File.WriteAllText(fluxDataPath + "Machine\\112003\\marker.bin", "");
        Directory.CreateDirectory(fluxDataPath + "Machine\\97");
        File.WriteAllText(fluxDataPath + "Machine\\97\\marker.bin", "");

        //Delete custom.sdb file
        if (!IsRunning())
            File.Delete(fluxDataPath + "system/custom.sdb");

        // Update notes.ini file
        if (File.Exists(fluxDataPath + "recent/notes.ini"))
        {
            var txt = File.ReadAllText(fluxDataPath + "recent/notes.ini");
            txt = txt.Replace("Unit=inch", "Unit=mm");
            File.WriteAllText(fluxDataPath + "recent/notes.ini", txt);
        }

        // This sequence makes a running Flux drop its caches so it matches the reset files on
        // disk. Catalogs 0 to 44 are uninstalled, and the defaults are set to machines 120057 and
        // 112003, which were recreated above.
        List<string> code = ["Flux.FX.Settings = null;",
            "Flux.Component.Flush ();",
            "Flux.Machine.UnloadAll ();",
            "Flux.Experimental.Load ();",
            "for (int i = 0; i< 45; i++) { if (Flux.BToolLibrary.Get (i) != null) Flux.BToolLibrary.Uninstall (i, true);}",
            "Flux.BToolLibrary.Install (1);",
            "Flux.BToolLibrary.Unload (-1); Flux.BTLIndex.Flush (); Flux.BToolLists.Flush ();",
            "Flux.TBSBendCalc.ResetCustom (); Flux.TBSBendCalc.FlushMatlCache ();",
            "Flux.BCupGrip.Flush (); Flux.BJawGrip.Flush ();",
            "Flux.BendMachine.Default = Flux.BendMachine.Get(120057);",
            "Flux.FoldMachine.Default = Flux.FoldMachine.Get(112003);",
            "var result = \"done\";"];
        if (IsRunning())
            RunScriptWithOutput(code);
    }

    internal static void MouseClick(int x, int y, bool doubleClick = false) => MouseClick(new Point(x, y), doubleClick);
    internal static void MouseMove(Point p) => Mouse.MoveTo(p);
    internal static void MouseMove(int distX, int distY) => Mouse.MoveBy(distX, distY);

    /// <summary>
    /// Types a key, a character or a text into the window in focus, with the modifier key held if one is given
    /// </summary>
    internal static void Type(KeyShort key, KeyShort? modifier = null) => Type((VirtualKeyShort)key, modifier);
    internal static void Type(VirtualKeyShort key, KeyShort? modifier = null) => Type(() => Keyboard.Type(key), modifier);
    internal static void Type(char key, KeyShort? modifier = null) => Type(() => Keyboard.Type(key), modifier);
    internal static void Type(string text, KeyShort? modifier = null) => Type(() => Keyboard.Type(text), modifier);
    private static void Type(Action typing, KeyShort? modifier)
    {
        using (modifier is KeyShort held ? Keyboard.Pressing((VirtualKeyShort)held) : null)
            typing();
        Wait.UntilInputIsProcessed();
    }

    /// <summary>
    /// Drag and drop with the given mouse button
    /// </summary>
    internal static void DragAndDrop(Point start, Point stop, MouseButton button = MouseButton.Left, bool moveSlow = true)
    {
        using var automation = new UIA3Automation();
        AutomationElement? mainWin = null;

        if (!IsRunning()) return;

        mainWin = MainWin;
        // MainWin can be null when Flux crashed at boot, and this line then throws.
        mainWin!.SetForeground();
        Mouse.MoveTo(start);

        if (moveSlow)
            Mouse.MovePixelsPerMillisecond = 0.7;            // change mouse speed to 0.7 for a gradual movement- to avoid any dragndrop glitches with Qt
        Mouse.Down(button);
        Thread.Sleep(300);
        Mouse.MoveTo(stop);
        Thread.Sleep(300);
        Mouse.Up(button);
        Thread.Sleep(200);
        Mouse.MovePixelsPerMillisecond = 100;
    }

    /// <summary>
    /// Clicks with the modifier key held, if one is given
    /// </summary>
    internal static void MouseClick(Point point, KeyShort modifier, bool doubleClick = false)
    {
        using (modifier != KeyShort.None ? Keyboard.Pressing((VirtualKeyShort)modifier) : null)
            MouseClick(point, doubleClick);
    }

    internal static void MouseClick(Point point, bool doubleClick = false, bool rightClick = false)
    {
        if (!rightClick)
            if (doubleClick)
                Mouse.DoubleClick(point);
            else
                Mouse.Click(point);
        else
        if (doubleClick)
            Mouse.DoubleClick(point, MouseButton.Right);
        else
            Mouse.Click(point, MouseButton.Right);
    }

    /// <summary>
    /// Clicks on the navigator at the bend stage
    /// </summary>
    /// <param name="bendStage">Bend Stage to click on</param>
    /// <param name="machineComp">Machine Component to click on at the bend stage</param>
    internal static void MouseClickAtNavigator(string bendStage, string machineComp)
    {
        var navigator = ExpandBendNavigator();
        var x = navigator.FindFirstDescendant(a => a.ByName(bendStage)).GetClickablePoint().X;
        var y = navigator.FindFirstDescendant(a => a.ByName(machineComp)).GetClickablePoint().Y;
        MouseClick(new Point(x, y));
    }

    internal static void MouseMoveAtNavigator(string bendStage, string machineComp)
    {
        var navigator = ExpandBendNavigator();
        var x = navigator.FindFirstDescendant(a => a.ByName(bendStage)).GetClickablePoint().X;
        var y = navigator.FindFirstDescendant(a => a.ByName(machineComp)).GetClickablePoint().Y;
        MouseMove(new Point(x, y));
    }

    /// <summary>
    /// Sets result of a case in testrail.
    /// </summary>
    internal static void SetResult(int caseID, string runID, TestStatus status, string comment = "")
    {
        if (debugging) return;
        // A result is only reported when both a case id and a run id are known.
        if (caseID == 0 || runID == string.Empty) return;
        comment = comment.Trim('\n');
        var psi = new ProcessStartInfo
        {
            FileName = TestRailTool ?? "",
            WindowStyle = ProcessWindowStyle.Hidden
        };
        psi.ArgumentList.Add("AddResult");
        psi.ArgumentList.Add(runID ?? "");
        psi.ArgumentList.Add(caseID.ToString());
        psi.ArgumentList.Add(((int)status).ToString());
        // ArgumentList quotes each entry, so a comment containing spaces still arrives as a single
        // argument.
        psi.ArgumentList.Add(comment);                                                                // passed as a single argument to the tool
        var process = new Process
        {
            StartInfo = psi
        };
        process.Start();
        process.WaitForExit();
    }

    internal static void SetResults(List<TestResult> results)
    {
        if (debugging) return;
        if (results.Count == 0) return;
        var path = tempPath + "results.csv";

        var sb = new StringBuilder();
        results.ForEach(a => sb.AppendLine($"{a}"));
        File.WriteAllText(path, sb.ToString());
        // Waits until the CSV can be opened for writing, so the tool does not read a half-written
        // file.
        WaitForFileAccess(path);

        var psi = new ProcessStartInfo
        {
            FileName = TestRailTool ?? "",
            Arguments = "AddResults " + runID + " " + path,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        var process = new Process
        {
            StartInfo = psi
        };
        process.Start();
        process.WaitForExit();
    }

    /// <summary>
    /// nBendline is 1-based. Example: 1 selects the first bendline entity. A value of 0 or one past
    /// the count fails inside Flux with an index error.
    /// </summary>
    internal static void SelectBendline(int nBendline = 1) => RunScript($"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.Dwg.Entities.Where (a => a is Flux.E2Bendline).ToList ()[{nBendline - 1}], Flux.EModifiers.None);");

    internal static bool AutoCompute(string machineID, string partFile, bool noOutput, string tempPath)
    {
        // The INI-style command file is read by Flux. JobId is followed by a space before the
        // newline, and the ".fxresp" response file is named after the ".fxcmd" file.
        var fxCmdContents = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=AutoCompute\nJobId=autocompute \nWorkplace=" + machineID + "\nGeometryFile=" + partFile + "\n";
        if (noOutput)
            fxCmdContents += "NoOutputs=1";

        File.WriteAllText(Path.Combine(tempPath, "autocompute.fxcmd"), fxCmdContents);
        // Joined by plain concatenation, so tempPath must end with a separator.
        return RunFXCommand(tempPath + "autocompute.fxcmd");
    }

    /// <summary>
    /// Runs FXcmd from path
    /// </summary>
    /// <param name="fxCmdPath">Path to file</param>
    /// <param name="command">(optional) pass the command as a parameter (in String) instead of writing to a file</param>
    /// <param name="waitForResponse">whether to wait for response or not</param>
    /// <param name="adminMode">Whether to start Flux in Admin mode or not</param>
    /// <returns>true if command was completed, false otherwise</returns>
    internal static bool RunFXCommand(string fxCmdPath, string? command = null, bool waitForResponse = true, bool adminMode = false)
    {
        if (command != null)
        {
            File.WriteAllText(fxCmdPath, command);
            // Waits at most 2 seconds for the file to appear, and does not throw on timeout.
            Retry.WhileFalse(() => File.Exists(fxCmdPath), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(0.2));
        }

        OpenFile(fxCmdPath, adminMode);

        if (!waitForResponse)
        {
            if (fxCmdPath.Contains("interactive"))
            {
                if (App == null)
                {
                    // Waits for a Flux process to appear so an interactive session can be
                    // attached, because a process started from a command file is not tracked in
                    // App.
                    Retry.WhileTrue(() => Process.GetProcessesByName("Flux").Length == 0, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(0.2));
                    var localFlux = Process.GetProcessesByName("Flux");
                    if (localFlux.Length > 0)
                        App = Application.Attach(localFlux[0]);
                    // Reading the property forces the main window lookup after attaching.
                    var _ = MainWin;
                }
            }
            return true;
        }
        if (fxCmdPath.Contains("deletemachine"))
        {
            var contents = File.ReadAllLines(fxCmdPath);
            // Line 7 of the file is taken to hold the machine id. The command counts as done once
            // that machine folder no longer exists.
            if (Directory.Exists(fluxDataPath + "machine\\" + contents[6]))
                return false;
            return true;
        }

        // re-opening the file to make sure it's ready to be read
        var fxRespPath = fxCmdPath.Replace(".fxcmd", ".fxresp");
        Thread.Sleep(1000);
        WaitForFileAccess(fxRespPath, 20);
        var lines = File.ReadAllLines(fxRespPath);

        // Success is read only from the third line of the response file. A shorter file throws.
        return lines[2].Contains("Completed=1");
    }

    unsafe private static void Write(Stream stm, void* p, int n)
    {
        var pbyte = (byte*)p;
        // Copies n raw bytes through the shared 16-byte buffer, so n must not exceed 16. The
        // static buffer also makes concurrent calls unsafe.
        for (var i = n - 1; i >= 0; --i) mBuffer[i] = pbyte[i];
        stm.Write(mBuffer, 0, n);
    }

    /// <summary>
    /// write the contents to pipe- this will be interpreted by flux as code
    /// </summary>
    /// <param name="commands"></param>
    unsafe internal static void SubmitCommand(string? commands)
    {
        if (commands == null)
            return;
        // Always false for a non-null string, so this guard never returns.
        if (commands.GetType() != "".GetType() && commands.GetType() != new List<string> { }.GetType())
            return;

        var pipeName = "meta-flux";

        using var stream = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
        // Waits only 20 ms for Flux's pipe. If Flux is not listening, Connect throws a
        // TimeoutException to the caller.
        stream.Connect(20);

        // The pipe message is a four-byte length followed by UTF-8 bytes. This differs from
        // StreamString's two-byte UTF-16 framing used on the result pipe.
        var outBuffer = Encoding.UTF8.GetBytes(commands);
        var cbBuffer = outBuffer.Length;
        // Copies the four bytes of the int in memory order, which is little-endian on x86/x64
        // Windows.
        Write(stream, &cbBuffer, 4);
        stream.Write(outBuffer, 0, outBuffer.Length);
    }

    /// <summary>
    /// Sends a script to Flux via pipes
    /// </summary>
    /// <param name="commands"></param>
    internal static void RunScript(object? commands)
    {
        // Only a single string or a sequence of strings is accepted. Anything else is dropped
        // silently.
        if (commands is not string and not IEnumerable<string>)
            return;

        var needToStartFlux = false;
        var comandsStr = commands as string;
        string[] commandsArr = comandsStr != null ? [comandsStr] : ((IEnumerable<string>)commands).ToArray();
        // A script containing "Exit (0)" is expected to end Flux, so Flux is not started for it
        // and its exit is not reported as a crash.
        needToStartFlux = commandsArr.Any(a => a.Contains("Exit (0)"));
        if (!IsRunning() && !needToStartFlux)
            OpenFlux();
        // If Flux failed to start and App stays null, this line throws a NullReferenceException.
        App.WaitWhileBusy();
        Thread.Sleep(1000);
        if (!IsRunning())
            return;

        // create a temp file to store the contents of the command
        var path = tempPath + "script.cs";
        // All script lines go into one shared file. Concurrent calls would overwrite each other's
        // script.
        File.WriteAllLines(path, commandsArr);

        // inform flux that the file is ready to be executed
        SubmitCommand("-script[<sep>]" + path);

        App?.WaitWhileBusy(TimeSpan.FromSeconds(15)); // wait if the command has created some slow event, like new window

        // Only for debugging, in case Flux crashed during testing
        if (App.HasExited && !needToStartFlux)
        {
            App = null;
            throw new Exception("Flux crashed while running script: " + path);
        }
    }

    internal static void RunScript(IEnumerable<string> commands) => RunScript((object)commands);

    internal static void FlushTempPath()
    {
        if (Directory.Exists(tempPath))
        {
            var tempFiles = Directory.GetFiles(tempPath).ToList();
            tempFiles.ForEach(a => WaitForFileAccess(a));
            Directory.Delete(tempPath, true);
        }

        Retry.WhileTrue(() => Directory.Exists(tempPath), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(1));
        Directory.CreateDirectory(tempPath);
    }

    internal static void SetFluxSettings(string settings)
    {
        File.WriteAllText(fluxDataPath + "System/Settings.curl", settings);
        if (IsRunning())
            RunScriptWithOutput("Flux.FX.Settings = null; var result = \"done\"");
    }

    /// <summary>
    /// Closes Flux: No question asked about saving the file.
    /// </summary>
    public static void CloseFlux()
    {
        if (!IsRunning())
            return;
        MainWin.AsWindow().Close();
        Retry.WhileFalse(() => App.HasExited, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(0.1));
        App = null;
    }

    public static void ForceCloseFlux()
    {
        if (!IsRunning())
            return;
        App!.CloseTimeout = TimeSpan.FromSeconds(3);
        App.Close(true);
        Retry.WhileFalse(() => App.HasExited, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(0.1)); // takes some time
        App = null;
    }

    public static AutomationElement? OpenFluxDlg(FluxDBDlg dialog)
    {
        if (!IsRunning())
            return null;

        //find database folder
        var dbFolder = MainWin.FindFirstChild("mMainMenu");

        if (dbFolder != null)
        {
            //open relevant file
            var file = dbFolder!.FindFirstChild("menuEdit")!.AsMenuItem();
            var db = file.Items.First(a => a.AutomationId == "menuDatabase");
            db.Click();
            // Menu items appear only after the Database menu expands, so the lookup is retried.
            FindElement(() => db.FindFirstChild(a => a.ByName(Extensions.Name(dialog)))).Click();
        }

        // find result
        return FindElement(() => MainWin.FindFirstChild(a => a.ByName(Extensions.DlgName(dialog))));
    }

    /// <summary>
    /// Opens Flux file in the default folder
    /// </summary>
    /// <param name="filePath">absolute path of the part</param>
    /// <param name="adminMode">Should Flux be started in Admin mode.</param>
    /// <returns>The main window, or null if the part file is not found or is a command file.</returns>
    internal static AutomationElement? OpenFile(string filePath, bool adminMode = false)
    {
        var commands = new List<string>();
        AutomationElement? window = null;
        if (!File.Exists(filePath))
        {
            // Gives a file that is still being written 2 more seconds before giving up.
            Thread.Sleep(2000);
            if (!File.Exists(filePath))
            {
                Console.WriteLine("Part file not found.");
                return window;
            }
        }

        var isFxCmd = filePath.EndsWith(".fxcmd");
        if (isFxCmd)
        {
            // Command files are passed on the command line, so Flux runs them itself and no part
            // window is returned.
            OpenFlux(adminMode, filePath);
            return null;
        }
        if (IsRunning())
        {
            if (filePath.EndsWith(".fxdiag"))
                // closeall Parts
                CloseAllParts();
            else
            {
                // The #r reference lets the script use the Flux.App types in the next line.
                commands.Add("#r \"" + fluxPath.Replace("exe", "dll") + "\"\n");
                commands.Add("if (Flux.FX.Diagnostic) { var o = (Flux.App.MainWindow)Flux.FX.MainWin; o.CloseEditor (null, true);} var result = \"done\";");
                RunScriptWithOutput(commands);
            }
        }
        else OpenFlux();
        Thread.Sleep(500);

        commands.Clear();
        commands.Add("var part = Flux.FX.LoadPart (@\"" + filePath + "\");");
        // Parts with material "NONE" are given "DC01" before editing, so bending and folding have
        // a material.
        commands.Add("if (part.Info.MatlName == \"NONE\") part.Info.MatlName = \"DC01\"; Flux.Hub.Edit (part);");
        commands.Add("var result = \"Part Opened\";");
        RunScriptWithOutput(commands);

        // this double-checks the main window whilst sometimes after the above commands, the Xaml window is of type "Popup"
        try
        {
            _ = MainWin;
        }
        catch (Exception)
        {
            MainWin = null;
        }

        return MainWin;
    }

    internal static AutomationElement? OpenJobOrLayout(string part)
    {
        if (!File.Exists(part))
        {
            Console.WriteLine("Job or layout file not found.");
            return null;
        }
        OpenFlux(false, part);
        Thread.Sleep(500);
        List<string> commands =
        [
            "var part = Flux.PartEditor.Current.Part;",
            "if (part.Info.MatlName == \"NONE\") part.Info.MatlName = \"DC01\"; Sys.OpenForEditing(part);",
            "var result = \"Part Opened\";",
        ];
        RunScriptWithOutput(commands);

        return MainWin;
    }

    /// <summary>
    /// Opens a file in Flux and runs bendtech on it
    /// </summary>
    /// <param name="part">absolute path of the part file</param>
    /// <param name="machineID">machine to run bendtech on, empty for the default machine</param>
    /// <param name="machineSettings">curl settings to configure the machine</param>
    /// <returns>The mainwindow in frame automation element. null if the part file is not found</returns>
    internal static AutomationElement? PerformBendTech(string part, string machineID = "", string machineSettings = "")
    {
        if (!File.Exists(part)) return null;

        // An empty string means the machine's current settings are kept and it is not configured.
        if (machineSettings != "")
            ConfigureMachine(machineID, machineSettings);

        OpenFile(part);

        List<string> pCommands =
        [
            machineID != "" ? "if (BendMachine.Get(\"" + machineID + "\") == null) BendMachine.Install (\"" + machineID + "\");" : "",
            "var part = Flux.PartEditor.Current.Part; if (!part.Info.IsSrc3D) part.DoFoldTo3D();",
            "part.DoSwitchToBending (Flux.EDoFlags.Default, " + (machineID != "" ? "Flux.BendMachine.Get(\"" + machineID + "\")" : "Flux.BendMachine.Default") + ");",
            "Flux.PartEditor.Current.Skin = Flux.EPartView.BendCAM;",
            "var result = \"Bendtech created\";",
        ];
        RunScriptWithOutput(pCommands);
        // Waits for an "add" command in the command bar, taken as the sign that bend CAM is ready.
        // Throws after 5 seconds.
        FindElement(() => MainWin.FindFirstChild("CmdBar").FindAllChildren().First(a => a.Name.EqualsIC("add")));

        return MainWin;
    }

    /// <summary>
    /// Dumps the bendtech of the current part to a text file
    /// </summary>
    internal static void DumpBendTech(string test = "")
    {
        if (!IsRunning()) return;

        if (test == "")
            test = tempPath + "temp.txt";
        if (File.Exists(test))
            File.Delete(test);

        var pCommands = "var part = Flux.PartEditor.Current.Part;";
        pCommands += "using (var f = File.CreateText(@\"" + test + "\"))";
        pCommands += "part.BendTech.Dump (f);";
        pCommands += "var result = \"Done\";";
        RunScriptWithOutput(pCommands);

    }

    internal static RetrySettings RetrySettings(double interval = 0.2, double timeout = 5, bool throwOnTimeOut = true, string? timeOutMsg = null)
        => new()
        {
            Interval = TimeSpan.FromSeconds(interval),
            Timeout = TimeSpan.FromSeconds(timeout),
            ThrowOnTimeout = throwOnTimeOut,
            TimeoutMessage = timeOutMsg,
        };

    /// <summary>
    /// Opens a file in Flux and runs foldtech on it
    /// </summary>
    /// <param name="part">absolute path of the part file</param>
    /// <param name="machineID">machine to run foldtech on, NULL for default machine</param>
    /// <param name="machineSettings">curl settings to configure the machine</param>
    /// <returns>The window automation element. null if the part file is not found</returns>
    internal static AutomationElement? PerformFoldTech(string part = "", string machineID = "", string machineSettings = "")
    {
        // An empty part means work continues on the part already open in the running instance.
        if (part != "")                                                        // if part object is passed as NULL, switch to foldtech in the same open flux instance
            if (!File.Exists(part)) return null;
        if (machineID != "")                                                           // if machineID is passed as NULL, switch to foldtech in default machine in the same open flux instance
            ConfigureMachine(machineID, machineSettings);
        if (part != "")                                                        // if part object is passed as NULL, switch to foldtech in the same open flux instance
            OpenFile(part);

        List<string> commands =
        [
            "var part = Flux.PartEditor.Current.Part; if (part.Model == null && !part.Info.IsSrc3D) part.DoFoldTo3D ();",
            "part.DoSwitchToFolding (Flux.EDoFlags.Default," + (machineID != "" ? "Flux.FoldMachine.Get (\"" + machineID + "\")" : "Flux.FoldMachine.Default") + ");",
            "Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;",
            "var result = \"Foldtech created\";",
        ];
        RunScript(commands);
        FindElement(() => MainWin.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("nc-code")));

        return MainWin;
    }

    /// <summary>
    /// Saves foldtech ShinyCode To TXT File
    /// </summary>
    internal static void DumpFoldTech(string test = "")
    {
        if (!IsRunning()) return;
        if (test == "")
            test = tempPath + "temp.nc";
        // Checks the default file but deletes test, so a custom path that does not exist yet is
        // harmless, while an old custom output survives if temp.nc is absent.
        if (File.Exists(tempPath + "temp.nc"))
            File.Delete(test);
        // Testing is switched on only for the dump and turned off again in finally, even if the
        // dump throws.
        RunScript("try { Flux.FX.Testing = true; Flux.PartEditor.Current.Part.FoldTech.Dump (@\"" + test + "\"); } finally { Flux.FX.Testing = false; }");
        System.Threading.Thread.Sleep(1000);
    }

    internal static void DumpFoldSim(string test = "")
    {
        if (!IsRunning()) return;
        if (test == "")
            test = tempPath + "temp.sim";
        if (File.Exists(tempPath + "temp.sim"))
            File.Delete(test);
        RunScript("Flux.PartEditor.Current.Part.FoldTech.DumpSteps (@\"" + test + "\");");
        System.Threading.Thread.Sleep(1000);
    }

    internal static void CheckFoldCode(string refPath)
    {
        DumpFoldTech();
        Assert.AreTextFilesEqual(refPath, tempPath + "temp.nc");
    }

    internal static void CheckFoldSim(string refPath)
    {
        DumpFoldSim();
        Assert.AreTextFilesEqual(refPath, tempPath + "temp.sim");
    }

    /// <summary>
    /// Overwrites the machine curl settings to the machine the machine identified by the id measure. If machine has option curl will also configure the options.
    /// It will also be reloaded.
    /// </summary>
    /// <param name="machineID"></param>
    /// <param name="machineSettings">Machine Settings CURL String</param>
    /// <param name="machineOptions">Machine Options CURL String</param>
    internal static void ConfigureMachine(string machineID, string machineSettings = "", string machineOptions = "")
    {
        var commands = "Machine.Install (\"" + machineID + "\", true);";
        commands += "var m = Flux.BendMachine.Get (\"" + machineID + "\"); if (m != null) Flux.BendMachine.Default = m;";
        commands += "var m1 = Flux.FoldMachine.Get (\"" + machineID + "\"); if (m1 != null) Flux.FoldMachine.Default = m1;";
        commands += "var m2 = Flux.CutMachine.Get (\"" + machineID + "\"); if (m2 != null) Flux.CutMachine.Default = m2;";
        commands += "var result = \"done\";";
        RunScriptWithOutput(commands);

        // Prepared here but only sent after new settings or options are written, so Flux reloads
        // the machine from the new files.
        commands = "Flux.Machine.UnloadAll(); Flux.Machine.Reload (" + machineID + "); var result = \"Done\";";

        // Waits until Flux has created the machine folder before files are written into it.
        Retry.WhileFalse(() => File.Exists(fluxDataPath + "machine/" + machineID + "/marker.bin"), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(0.2));

        if (machineSettings != ""
            || machineOptions != "")
        {
            if (!Directory.Exists(fluxDataPath + "machine/" + machineID)) return;
            File.WriteAllText(fluxDataPath + "machine/" + machineID + "/marker.bin", "");

            if (!machineSettings.Equals(""))
            {
                File.WriteAllBytes(fluxDataPath + "machine/" + machineID + "/settings.curl", Encoding.ASCII.GetBytes(machineSettings));
                WaitForFileExists(fluxDataPath + "machine/" + machineID + "/settings.curl", 20);
            }

            if (!machineOptions.Equals(""))
            {
                File.WriteAllBytes(fluxDataPath + "machine/" + machineID + "/options.ini", Encoding.ASCII.GetBytes(machineOptions));
                WaitForFileExists(fluxDataPath + "machine/" + machineID + "/options.ini", 20);
            }

            RunScriptWithOutput(commands);
        }
    }

    /// <summary>
    /// "Uninstalling" the given machine ID.
    /// </summary>
    /// <param name="machineID"></param>
    internal static void UninstallMachine(string machineID)
    {
        var commands = "Flux.Machine.Uninstall(\"" + machineID + "\");";
        if (IsRunning())
        {
            // The uninstall is wrapped in Testing mode. When Flux is off, the folder is deleted
            // directly instead.
            commands = "Flux.FX.Testing = true; " + commands + " Flux.FX.Testing = false;";
            RunScript(commands);
        }
        else if (Directory.Exists(fluxDataPath + "machine/" + machineID))
            Directory.Delete(fluxDataPath + "machine/" + machineID, true);
    }

    /// <summary>
    /// Close the active part
    /// </summary>
    internal static void ClosePart(bool force = false)
    {
        if (!IsRunning()) return;

        CloseGlob();

        // snipping tool open and not detected by MainWin window (Detects any Xaml in Flux)
        if (MainWin.FindFirstChild() != null)
            MainWin.FindFirstChild().FindFirstChild("cCloseBtn")?.Click();

        // Opened sheaf editor
        if (MainWin.FindFirstChild("SheafEditor") != null)
            MainWin.FindFirstChild("SheafEditor").FindFirstChild("cCloseBtn").Click();

        // menubar is not null in case of pop up (find first search current only, not all children)
        var mainMenu = MainWin.FindFirstChild("mMainMenu"); // for closing in case it's hidden
        if (mainMenu != null)
        {
            var file = FindElement(() => mainMenu!.FindFirstChild("menuFile")).AsMenuItem();
            var subMenu = file.Items.First(a => a.AutomationId == "menuClose");
            if (subMenu.IsEnabled)
                subMenu.Click();                                                // no check if bendtech is in progress

            // Check for change, if any

            if (force)
            {
                var unsaved = MainWin.FindFirstChild();
                if (unsaved != null && unsaved.FindFirstChild(a => a.ByName("Unsaved Changes")) != null)
                    unsaved.FindFirstChild(a => a.ByName("No")).Click();
            }
        }
    }

    /// <summary>
    /// Closes all parts except bendTables
    /// </summary>
    internal static void CloseAllParts()
    {
        if (!IsRunning())
            return;
        CloseGlob();

        // ClosePart window
        if (MainWin!.FindFirstChild() != null)
            MainWin.FindFirstChild()!.FindFirstChild("cCloseBtn")?.Click();

        // menubar is not null in case of pop up (find first search current only, not all children)
        var mainMenu = MainWin.FindFirstChild("mMainMenu"); // for closing in case it's hidden
        // Throws after 5 seconds if there is no documents panel. An empty panel means there is
        // nothing to close.
        var docsPanel = FindElement(() => MainWin.FindFirstChild("DocsPanel"));
        if (docsPanel.FindAllChildren().Length != 0)
        {
            var view = FindElement(() => mainMenu!.FindFirstChild("menuView")).AsMenuItem();
            var closeAllWindows = view.Items.First(a => a.AutomationId == "menuCloseAllWindows");
            if (closeAllWindows.IsEnabled)
                closeAllWindows.Click();

            // check for unsaved changes??
            var unsaved = MainWin.FindFirstChild();
            if (unsaved != null && unsaved.FindFirstChild(a => a.ByName("Unsaved Changes")) != null)
                unsaved.FindFirstChild(a => a.ByName("No")).Click();
        }
    }

    internal static void RenderSceneToFile(string? file = null)
    {
        file ??= tempPath + "test.png";
        if (File.Exists(file))
        {
            WaitForFileAccess(file);
            File.Delete(file);
        }

        // Renders at 3840x2160 regardless of screen size, so images compare at a fixed resolution.
        RunScript("var scene = Flux.Lux.UIScene; var figure = Flux.Lux.RenderToFigure(scene, Flux.Geo.P2N(3840,2160), false); figure.Save(@\"" + file + "\");");

        // Waits up to 20 seconds for the image and does not throw on timeout.
        Retry.WhileFalse(() => File.Exists(file), TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(1));
        var fluxCrashed = false;
        try
        {
            fluxCrashed = FluxCrashed(false);
        }
        catch (Exception)
        {
            App = null;
            MainWin = null;
        }

        if (!fluxCrashed)
            ClosePart(true);
    }

    /// <summary>
    /// Starts flux in interactive mode with contents of the file located at the path passed as the argument.
    /// </summary>
    /// <param name="fxFilePath">Path of the file</param>
    internal static void FXInteractive(string fxFilePath)
    {
        var fxCmdContents = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=Interactive\nJobId=interactive\nPartFile=" + fxFilePath;

        File.WriteAllText(tempPath + "interactive.fxcmd", fxCmdContents);
        RunFXCommand(tempPath + "interactive.fxcmd", waitForResponse: false);

        Thread.Sleep(1000);
    }

    /// <summary>
    /// Finds the first element on the desktop with the given name, such as a tooltip.
    /// </summary>
    /// <param name="name"></param>
    internal static AutomationElement? FindTooltip(string name)
    {
        AutomationElement? tooltip = null;
        using var automation = new UIA3Automation();
        var desktop = automation.GetDesktop();
        //Find the tooltip
        var retrySettings = RetrySettings(throwOnTimeOut: false);
        // Polling is set to every 0.1 s. The default timeout stays at 5 s, and null is returned
        // rather than throwing.
        retrySettings.Interval = TimeSpan.FromSeconds(0.1);
        tooltip = Retry.Find(() => desktop.FindFirstDescendant(a => a.ByName(name)), retrySettings);
        return tooltip;
    }

    internal static void CaptureAutomationElement(Rectangle rect, string? filePath = null)
    {
        if (rect.Size == Size.Empty)
            return;

        filePath ??= tempPath + "test.png";
        if (File.Exists(filePath))
        {
            WaitForFileAccess(filePath);
            File.Delete(filePath);
        }

        // Get the image
        using CaptureImage image = FlaUI.Core.Capturing.Capture.Rectangle(rect);
        // Get image as a Bitmap
        var bitmap = image.Bitmap;
        // Save the bitmap to the path
        try
        { bitmap.Save(filePath); }
        catch
        {
            Console.WriteLine("Failed to save image.");
        }
        // dispose of the image
        image.Dispose();
    }

    internal static AutomationElement? WaitForGlob(AutomationElement? window = null, int timeout = 5)
    {
        if (window == null)
            window = MainWin;
        if (window == null)
            return null;

        AutomationElement? glob;
        var retrySettings = new RetrySettings
        {
            Interval = TimeSpan.FromSeconds(0.1),
            Timeout = TimeSpan.FromSeconds(timeout)
        };
        glob = Retry.Find(() => window.FindFirstChild("Glob"), retrySettings);

        return glob;
    }

    /// <summary>
    /// Uses Glob's special close button to close it
    /// </summary>
    /// <param name="glob"></param>
    internal static void CloseGlob(AutomationElement? glob = null)
    {
        glob ??= WaitForGlob(timeout: 1);
        // The first child of the glob is taken to be its close button.
        glob?.FindFirstChild().Click();

        if (FluxCrashed(false))
            Console.WriteLine("Flux crashed on closing the glob");
    }

    /// <summary>
    /// Waits till the file exists
    /// </summary>
    /// <param name="filePath">Path of the filee to check for</param>
    /// <param name="timeout">Timeout in seconds for aborting the check</param>
    internal static void WaitForFileExists(string? filePath = null, int timeout = 10)
    {
        filePath ??= tempPath + "temp.txt";
        Retry.WhileFalse(() => File.Exists(filePath), TimeSpan.FromSeconds(timeout), TimeSpan.FromSeconds(0.1));
    }

    /// <summary>
    /// Waits till a file is accessible
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="wait">Timeout in seconds</param>
    internal static void WaitForFileAccess(string? filePath = null, int wait = 10)
    {
        filePath ??= tempPath + "temp.txt";
        WaitForFileExists(filePath);
        // The file is opened for writing only to prove that no other process holds it. The handle
        // is closed at once.
        var getFile = Retry.WhileException(() => File.OpenWrite(filePath), TimeSpan.FromSeconds(wait), TimeSpan.FromSeconds(0.1));
        if (getFile.Success)
            getFile.Result.Close();
    }

    internal static void WaitWhileTrue(Func<bool> checkMethod, int wait = 10) => Retry.WhileTrue(checkMethod, TimeSpan.FromSeconds(wait), TimeSpan.FromSeconds(0.1));

    /// <summary>
    /// Runs a search method until result is returned without exception and ensure a timeout.
    /// </summary>
    /// <param name="searchMethod">The search method.</param>
    /// <param name="interval">default : 0.2 seconds</param>
    /// <param name="timeout">default : 5 seconds</param>
    /// <param name="throwOnTimeOut">set to <see langword="false"/> to disable throwing on timeout.</param>
    /// <param name="timeOutMsg">Message on timeout</param>
    /// <returns>the found automation element</returns>
    internal static AutomationElement? FindElement(Func<AutomationElement> searchMethod, double interval = 0.2, double timeout = 5, bool throwOnTimeOut = true, string? timeOutMsg = null)
    {
        var retrySettings = RetrySettings(interval, timeout, throwOnTimeOut, timeOutMsg);
        var output = Retry.Find(searchMethod, retrySettings);
        return output;
    }

    internal static AutomationElement?[] FindElements(Func<AutomationElement?[]> searchMethod, double interval = 0.2, double timeout = 5, bool throwOnTimeOut = true, string? timeOutMsg = null)
    {
        var retrySettings = RetrySettings(interval, timeout, throwOnTimeOut, timeOutMsg);
        var output = Retry.Find(searchMethod, retrySettings);
        return output;
    }

    /// <summary>
    /// Finds the bend navigator and expands it with the 'z' shortcut if it is collapsed
    /// </summary>
    internal static AutomationElement? ExpandBendNavigator()
    {
        if (!IsRunning())
            return null;

        // wait till navigator is found
        using var automation = new UIA3Automation();
        var retrySettings = new RetrySettings
        {
            Interval = TimeSpan.FromSeconds(0.2),
            Timeout = TimeSpan.FromSeconds(5),
            TimeoutMessage = "Navigator not found"
        };
        var window = MainWin;
        var navigator = Retry.Find(() => window.FindFirstChild("Navigator"), retrySettings);
        if (navigator == null)
            return null;

        var punch = navigator.FindFirstChild(a => a.ByName("Punch"));
        var flange = navigator.FindFirstChild(a => a.ByName("Flange"));
        // If neither item is visible the navigator is collapsed, and the 'z' shortcut expands it.
        if (punch == null && flange == null)
        {
            navigator.Focus();
            Type('z');
            Thread.Sleep(200);
        }

        return navigator;
    }

    /// <summary>
    /// Sets the viewpoint of the scene to the given view
    /// </summary>
    internal static void ChangeSceneView(View v, int angle1 = -60, int angle2 = 45)
    {
        // Each pair is the two viewpoint angles passed to Flux.Viewpoint. Normal equals the
        // default Custom angles, -60 and 45.
        var direction = v switch
        {
            View.Left => "-90, 90",
            View.Right => "-90, -90",
            View.Top => "0, 180",
            View.Bottom => "180, 0",
            View.Normal => "-60, 45",
            View.Front => "-90, 0",
            View.Custom => $"{angle1}, {angle2}",
            _ => "",
        };

        var commandss = "sc.Viewpoint = new Flux.Viewpoint (" + direction + ");";
        RunScript("var sc = Flux.Lux.UIScene;\n" + commandss);
    }

    /// <summary>
    /// Overloaded function to reduce RunScript requests
    /// </summary>
    /// <param name="angle1"></param>
    /// <param name="angle2"></param>
    internal static void ChangeSceneView(int angle1, int angle2) => ChangeSceneView(View.Custom, angle1, angle2);

    /// <summary>
    /// Installs the given bendtools catalog.
    /// </summary>
    /// <param name="catalog">Catalog ID</param>
    internal static void InstallCatalog(int catalog)
    {
        if (IsRunning())
            RunScript("Flux.BToolLibrary.Install (" + catalog + "); Flux.BTLIndex.Flush ();");
        else
        {
            var dir = fluxDataPath + @"Bendtools/" + catalog;
            // Offline install only creates the folder and an empty marker.bin, the same layout
            // ResetFluxData uses for catalog 1.
            if (!File.Exists(dir + @"\marker.bin"))
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(dir + @"\marker.bin", "");
            }
        }
    }

    /// <summary>
    /// Saves the default part as an curl in the specified location to create Expected Output
    /// </summary>
    /// <param name="file">The part file to be loaded</param>
    /// <param name="outfile">The curl file to be saved to</param>
    public static void SaveToCurl(string file, string outfile)
    {
        var commandList = new List<string>();
        // The file name is inserted as raw script code, so the caller must pass a quoted string
        // literal.
        var init = "var fx = (" + file + ");";
        var init2 = "var curl = (" + outfile + ");";
        commandList.Add(init);
        commandList.Add(init2);
        var process = "Flux.AuCurl.Save (Flux.Part.LoadFX (fx), curl);";
        commandList.Add(process);
        RunScript(commandList);
    }

    /// <summary>
    /// Compare two curl files
    /// </summary>
    /// <param name="newFile">The curl file generated in flux</param>
    /// <param name="refFile">The curl file reference file</param>
    public static bool CompareCurl(string newFile, string refFile)
    {
        var isEqual = true;                                                        //To compare the new curl with old curl.

        var oldRead = File.ReadAllLines(refFile);                                      // Due to Version Tag, comparing old CURL with flux CURL
        var newRead = File.ReadAllLines(newFile);                                      //

        // All spaces are removed, so lines that differ only in spacing compare equal.
        for (var i = 0; i < oldRead.Length; i++)
        {
            oldRead[i] = oldRead[i].Replace(" ", "");                                  //Apparently several curl lines placed are random and differs in result which ends in a fail because it compared the array
        }                                                                                   //Therefore it will be removed from comparison

        for (var i = 0; i < newRead.Length; i++)
            newRead[i] = newRead[i].Replace(" ", "");

        // Line 2 of both files must open an Info block, otherwise they count as unequal.
        // Everything up to its closing brace is skipped from the comparison.
        if ((oldRead[1].Contains("Info:{")) && (newRead[1].Contains("Info:{")))                  // comparing old line and new line
        {
            int l1 = 2, l2 = 2;                                                       //l is for the line after Info}
            while (!oldRead[l1].Equals("}"))                                               // The lists must contain Info{}
            {
                l1++;
            }
            while (!newRead[l2].Equals("}"))
            {
                l2++;
            }
            oldRead = oldRead.ToList().GetRange(l1, oldRead.Length - l1).ToArray();          // Trim the curl list to after Info{}
            newRead = newRead.ToList().GetRange(l2, newRead.Length - l2).ToArray();
        }
        else return false;

        if (!oldRead.SequenceEqual(newRead))
        {
            isEqual = false;
        }

        return isEqual;
    }

    /// <summary>
    /// Spaces are ignored, and lines holding a creation version or any "Date" are dropped before
    /// comparing.
    /// </summary>
    internal static bool CompareDLD(string refFile, string newFile)
        => File.ReadAllLines(refFile).Select(a => a.Replace(" ", ""))
            .Where(a => !a.Contains("<VersionCreated") && !a.Contains("Date"))
        .SequenceEqual(
    File.ReadAllLines(newFile).Select(a => a.Replace(" ", ""))
        .Where(a => !a.Contains("<VersionCreated") && !a.Contains("Date")));

    internal static void CompareBNC(string refFile, string newFile)
    {
        var tempFile = tempPath + @"test.tmp";
        var comms = "var reader = new Flux.BNCReader(@\"" + newFile + "\");";
        comms += "reader.Dump (@\"" + tempFile + "\", true);";
        if (!IsRunning())
            OpenFlux();
        Thread.Sleep(1000);
        RunScript(comms);
        WaitForFileExists(tempPath + "test.tmp");
        var load = File.ReadAllLines(tempFile).ToList();
        // The indices refer to the list after each removal. Example: RemoveAt(9) removes original
        // line 11, since line 5 was removed first. The dump must have at least 22 lines.
        load.RemoveAt(4);
        load.RemoveAt(9);
        load.RemoveAt(15);
        load.RemoveRange(19, 3);
        File.WriteAllLines(tempFile, load);
        Assert.AreTextFilesEqual(refFile, tempFile);
    }

    /// <summary>
    /// The first line of each report is skipped. An empty file throws.
    /// </summary>
    internal static bool CompareReport(string refFile, string newFile) => File.ReadAllLines(refFile)[1..].SequenceEqual(File.ReadAllLines(newFile)[1..]);

    /// <summary>
    /// Uninstalls given bendtools catalog permanently.
    /// </summary>
    /// <param name="catalog">Catalog ID</param>
    internal static void DeleteCatalog(int catalog)
    {
        if (IsRunning())
            RunScript("Flux.BToolLibrary.Uninstall (" + catalog + ", true); Flux.BTLIndex.Flush ();");
        else
        {
            // Flux is off, manually delete
            var dir = fluxDataPath + @"Bendtools/" + catalog;
            if (!Directory.Exists(dir))
                return;
            Directory.Delete(dir, true);
        }
    }

    internal static void ZoomExtents() => RunScript("Flux.Lux.UIScene.ZoomExtents (0.1)");

    internal static void ZoomScene(double x, double y, double z, double scale)
    {
        var pt = new Measure(x, y, z);
        List<string> commands =
        [
            "var pt = Flux.Lux.UIScene.Project (new Flux.Point3" + pt + ");",
            "var res = new Flux.Point2 ((1 + pt.X) * Flux.Lux.UIScene.Viewport.X / 2, (1 - pt.Y) * Flux.Lux.UIScene.Viewport.Y / 2);",
            "Flux.Lux.UIScene.Zoom (res," + scale + ");",
            "var result = \"Done\";",
        ];
        RunScriptWithOutput(commands);
    }

    /// <summary>
    /// This must be in pixels
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="scale"></param>
    internal static void ZoomScene(int x, int y, double scale) => RunScriptWithOutput("Flux.Lux.UIScene.Zoom (new Flux.Point2(" + x + "," + y + "), " + scale + "); var result = \"Done\"; ");

    /// <summary>
    /// Replaces AB BendMount in Setup with a tool.
    /// </summary>
    /// <param name="toolName">Tool name to replace</param>
    /// <param name="op"> Op index (Starts from 0) </param>
    /// <param name="mountIndex"> Mount Index (Starts from 0) </param>
    internal static void ReplaceBendMount(string toolName, int op = 0, int mountIndex = 0)
    {
        if (IsRunning())
        {
            List<string> commands =
            [
                "var t = Flux.PartEditor.Current.Part.BendTech;",
                "var mounts = new Flux.BendMount[1];",
                "mounts[0] = t.Ops[" + op + "].Setup.Mounts[" + mountIndex + "];",
                "t.Ops[" + op + "].Setup.ReplaceTools (mounts, new List<Flux.BAdapter>(), new List<Flux.BendMount>(), new Flux.BendMount[0], new Dictionary<Flux.BendMount, Flux.Point3>(), Flux.BToolLibrary.FindTool(\"" + toolName + "\"), false);",
                "var result = \"done\";",
            ];

            RunScriptWithOutput(commands);
        }
    } // this is ridiculously complicated for such a simple task

    public static Point MeasurePtToPixel(Measure m)
    {
        var point = Point.Empty;
        if (!IsRunning())
            return point;

        List<string> commands =
        [
            "var pt = Flux.Lux.UIScene.Project (new Flux.Point3" + m + ");",
            "var result = $\"{new Flux.Point2 ((1 + pt.X) * Flux.Lux.UIScene.Viewport.X / 2, (1 - pt.Y) * Flux.Lux.UIScene.Viewport.Y / 2)},\";",
            "result += (Flux.PartEditor.Current.Skin is Flux.EPartView.BendCAM).ToString ();",
        ];
        // The reply is expected as "x,y,bool", on the assumption that Point2 prints as "x,y".
        // Parsing drops the fraction at the '.'.
        var output = RunScriptWithOutput(commands).Split(',');

        // get the double
        double.TryParse(output[0].Split('.')[0], out var x);
        double.TryParse(output[1].Split('.')[0], out var y);

        // translate to luxpanel co ordinates
        point.X = (int)Math.Ceiling(x); point.Y = (int)Math.Ceiling(y);

        // if not bendCam, translate co-ordinates to flux's co-ordinate system
        if (bool.TryParse(output.Last(), out var yes2) && !yes2)
        {
            var bounds = MainWin.FindFirstChild(a => a.ByClassName("LuxPanel")).BoundingRectangle;
            point.Offset(bounds.X, bounds.Y);
        }

        return point;
    }

    public static List<Point> MeasurePtsToPixel(List<Measure> m)
    {
        if (File.Exists(tempPath + @"PixelOut.txt")) File.Delete(tempPath + @"PixelOut.txt");
        var points = new List<Point>();
        if (!IsRunning())
            return points;

        List<string> commands =
        [
            "var pts = new List<Flux.Point2>();",
            "var result = \"\";",
        ];

        for (var i = 0; i < m.Count; i++)
            commands.Add("pts.Add(Flux.Lux.UIScene.Project(new Flux.Point3" + m[i] + "));");
        commands.Add("foreach (var pt in pts){var res = new Flux.Point2 ((1 + pt.X) * Flux.Lux.UIScene.Viewport.X / 2, (1 - pt.Y) * Flux.Lux.UIScene.Viewport.Y / 2); result += res.ToString() + \"\\n\";}");
        commands.Add("result += Flux.Lux.UIScene.Is3DProjection.ToString ();");

        var lines = RunScriptWithOutput(commands).Trim('\n').Split('\n');
        var length = lines.Length;
        if (length == 0 || (length == 1 && lines[0] == ""))
            return points;
        var pixel = Point.Empty;
        // The last line holds the projection flag, and every line before it holds one point. Note
        // that this uses the cached mainWin field, so bounds can be null.
        if (bool.TryParse(lines.Last(), out var yes2) && !yes2)
        {
            var bounds = mainWin?.FindFirstChild(a => a.ByClassName("LuxPanel"))?.BoundingRectangle;
            pixel = new Point(bounds!.Value.X, bounds.Value.Y);
        }

        // Parse failures leave x or y as 0, and the point is still added.
        foreach (var line in lines[..^1])
        {
            // get the double
            _ = int.TryParse(line.Split(',')[0].Split('.')[0], out var x);
            _ = int.TryParse(line.Split(',')[1].Split('.')[0], out var y);

            // translate co-ordinates to flux's co-ordinate system
            points.Add(new(x + pixel.X, y + pixel.Y));
        }

        return points;
    }

    internal static string TestPipeServer()
    {
        // Accepts a single instance only. A second concurrent RunScriptWithOutput would fail to
        // create the server while another one holds the name.
        var pipeServer = new NamedPipeServerStream("flux-tester", PipeDirection.In, 1);

        // Blocks until a client connects. If the script never connects, the task never completes
        // and the wait in RunScriptWithOutput ends only through its timeouts.
        pipeServer.WaitForConnection();

        var text = "";
        try
        {
            var ss = new StreamString(pipeServer);
            text = ss.ReadString();
        }
        catch (IOException e)
        {
            Console.WriteLine("ERROR: {0}", e.Message);
        }
        pipeServer.Disconnect();
        pipeServer.Close();
        pipeServer.Dispose();
        return text;
    }

    internal static void DeleteTempFile(string? tempfile = null)
    {
        tempfile ??= tempPath + "temp.txt";
        if (File.Exists(tempfile))
            File.Delete(tempfile);
    }

    ///<summary>
    /// Sends a script to flux and gets the result back via pipes
    /// </summary>
    /// <param name="commands"></param>
    /// <param name="timeOut"></param>
    /// <returns>result from fx</returns>
    internal static string RunScriptWithOutput(object? commands, int timeOut = 5000)
    {
        string text = "";
        if (commands is not string and not IEnumerable<string>)
            return "";

        // The script opens the client end of the "flux-tester" pipe. TestPipeServer must already
        // be waiting, which is why the server task starts before RunScript.
        List<string> joiner =
        [
            TestPipeCommand,
            "var pipeClient = new NamedPipeClientStream (\".\", \"flux-tester\", PipeDirection.Out, PipeOptions.None);",
            "pipeClient.Connect (); var resultWriter = new StreamString (pipeClient);",
        ];

        if (commands is string comandsStr)
            joiner.Add(comandsStr);
        else
            joiner.AddRange((IEnumerable<string>)commands);

        // validation of the code. This is basic
        var stringCommand = string.Join("", joiner).Replace(" ", "");
        // Spaces are stripped first, so "var result =" and "var result=" both match. A script that
        // never declares result would fail on the WriteString call below, and the server would
        // wait for a connection until the timeout.
        if (!stringCommand.Contains("varresult=") && !stringCommand.Contains("stringresult;") && !stringCommand.Contains("stringresult="))
            return "Error - result variable not declared";

        // Any failure while sending the result is reported back as the exception message, so
        // callers receive an error text instead of nothing.
        joiner.Add("try { resultWriter.WriteString (result); } catch (Exception e) { resultWriter.WriteString (e.Message.ToString ()); }");
        joiner.Add("pipeClient.WaitForPipeDrain ();");
        joiner.Add("pipeClient.Close (); pipeClient.Dispose ();");

        // The server has to listen before the script runs, otherwise Connect inside Flux would
        // have no pipe to attach to.
        using var task = Task.Run(() => text = TestPipeServer());
        RunScript(joiner);

        // Waits at most timeOut milliseconds, then keeps polling for up to 60 seconds more. If the
        // task is still unfinished after that, text is returned as it stands, usually empty.
        task.Wait(timeOut);
        Retry.WhileFalse(() => task.IsFaulted || task.IsCanceled || task.IsCompleted || task.IsCompletedSuccessfully, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(0.5));
        return text;
    }

    internal static string RunScriptWithOutput(IEnumerable<string> commands, int timeOut = 5000) => RunScriptWithOutput((object)commands, timeOut);

    internal static void InstallCutMachines(params string[] cutMachines)
        => cutMachines.ToList().ForEach(mID => RunScriptWithOutput($"if (Flux.CutMachine.Get(\"{mID}\") == null) Flux.CutMachine.Install (\"{mID}\");"));

    /// <summary>
    /// This function does all the steps from binding to MC to doing NC File Creation by itself.
    /// </summary>
    internal static void NCFileCreation(string suffix = "", bool trimNC = false)
    {
        // To ensure that layout has loaded and present
        Thread.Sleep(1000);
        // Escape first clears any pending command before the view is checked.
        Type(KeyShort.ESCAPE);

        // This command is placed so that tester doesn't break if layout editor isn't showned
        if (RunScriptWithOutput("var result = Flux.PartEditor.Current.Skin.ToString();") != "Layout")
            Type('n');

        List<string> commands =
        [
            "Flux.FX.Testing = true;",
            "var lay = Flux.Layout.Current;",
            "lay.Author = \"FluxTest\";",
            "lay.Config.Settings.Outputs.LayoutCodeDestination = \"" + tempPath + "\";",
            "Flux.ProgOutput.GenerateLayoutCode (lay);",
            "Flux.FX.Testing = false;",
            "var result = lay.CodeFilePath.ToString ();",
        ];
        var path = RunScriptWithOutput(commands);

        // When no code path is reported, the file is assumed to be named after the layout with a
        // ".LST" extension in tempPath.
        if (string.IsNullOrEmpty(path))
            path = tempPath + RunScriptWithOutput("var result = Flux.Layout.Current.Name.ToString();") + ".LST";

        WaitForFileExists(path);
        var ioutPut = tempPath + "temp" + suffix + ".txt";
        File.Copy(path, ioutPut, true);
        File.Delete(path);

        if (trimNC)
        {
            var allLines = File.ReadAllLines(ioutPut);
            var begin = Array.FindIndex(allLines, line => line == "BEGIN_PROGRAMM");
            var end = Array.FindLastIndex(allLines, line => line == "ENDE_PROGRAMM");
            // Keeps only the lines from the first BEGIN_PROGRAMM to the last ENDE_PROGRAMM. If
            // either marker is missing, the index is -1 and the range is invalid or wrong.
            File.WriteAllLines(ioutPut, allLines[begin..(end + 1)]);
        }
    }

    /// <summary>
    /// Generates the bend NC code of the current part into the given file.
    /// </summary>
    /// <param name="ncFilePath"></param>
    internal static void GenBendCode(string ncFilePath)
    {
        var commands = "try { Flux.FX.Testing = true;var part = Flux.PartEditor.Current.Part;Flux.ProgOutput.GenBendCode (part, @\"" + ncFilePath + "\");} finally {Flux.FX.Testing = false;}";
        RunScript(commands);
        WaitForFileExists(ncFilePath);
    }

    internal static void SaveThisPart()
    {
        // A missing part yields an empty string or an error text, both of which differ from
        // default (null), so Ctrl+S is sent whenever Flux runs.
        if (IsRunning() && RunScriptWithOutput("var result = Flux.PartEditor.Current.Part;") != default)
            Type('s', KeyShort.CONTROL);
    }

    internal static void MoveGlob(int xOff = 1000, int yOff = 1000, AutomationElement? glob = null)
    {
        glob ??= WaitForGlob();
        if (glob == null)
            return;

        // check if it is in the way of the mouse
        var mouse = Mouse.Position;
        // A 100-pixel square around the cursor, scaled by DPI. Example: with DPI 2 it becomes
        // 200x200 physical pixels. The glob is only moved if it overlaps this square.
        var closeRegion = new Rectangle(mouse.X - 50 * DPI, mouse.Y - 50 * DPI, 100 * DPI, 100 * DPI);
        var gRegion = glob.BoundingRectangle;
        if (!gRegion.IntersectsWith(closeRegion))
            return;

        var gStart = new Point(gRegion.X + 10, gRegion.Y + 10);
        // Dragged from 10 pixels inside its top-left corner, moving right by xOff and up by yOff.
        DragAndDrop(gStart, new Point(gStart.X + xOff, gStart.Y - yOff), MouseButton.Left, false);
    }

    internal static void MoveGlob(Corner cornerPreference, AutomationElement? glob = null)
    {
        glob ??= WaitForGlob();
        var win = MainWin;
        if (glob == null || win == null)
            return;

        var gRegion = glob.BoundingRectangle;
        var fluxRegion = win.BoundingRectangle;
        var gStart = new Point(gRegion.X + 10, gRegion.Y + 10);
        // Picks a target inside the Flux window so the glob's edge lines up with the chosen
        // corner.
        var x = cornerPreference is Corner.TopRight or Corner.BottomRight ? fluxRegion.Right - gRegion.Width : fluxRegion.Left;
        var y = cornerPreference is Corner.BottomLeft or Corner.BottomRight ? fluxRegion.Bottom - gRegion.Height : fluxRegion.Top;
        var destination = new Point(x, y);
        DragAndDrop(gStart, destination, MouseButton.Left, false);
    }

    internal static void SelectFoldGripper() => RunScript("var sM = Flux.PartEditor.Current.Part.FoldTech.SimMechanism; Flux.Hub.SetSelection (sM.FindChild (\"GripperY\").SelectionProxy, Flux.EModifiers.None)");

    internal static void SetThickness(double thick) => RunScript("var part = Flux.PartEditor.Current.Part; if (!part.Info.IsSrc3D) part.DoFoldTo3D();" +
        $"if (part.BendTech is null && part.FoldTech is null) part.Info.Thickness = {thick};");
    internal static void SelectBendCellGripper() => RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Cell.GripperBC, Flux.EModifiers.None);");
    internal static void SelectBackGauge() => RunScript("var sM = Flux.PartEditor.Current.Part.FoldTech.SimMechanism; Flux.Hub.SetSelection (sM.FindChild (\"BG0Y\").SelectionProxy, Flux.EModifiers.None)");
    internal static void SelectFoldBlade(bool upper) => RunScript("var sM = Flux.PartEditor.Current.Part.FoldTech.SimMechanism; Flux.Hub.SetSelection (sM.FindChild (\"" + (upper ? "Upper" : "Lower") + "Blade\").SelectionProxy, Flux.EModifiers.None);");
    internal static void SelectBendOp(int nBend) => RunScript($"var op = Flux.PartEditor.Current.Part.BendTech.Ops[{nBend - 1}]; Flux.Hub.SetSelection (op, Flux.EModifiers.None)");

    /// <summary>
    /// This function clicks through all the buttons required to Save the XML file.
    /// Under the assumption that Workflow panel is either thick or thin and a DID XML file exists.
    /// </summary>
    internal static void GenerateXML()
    {
        //bind part to its bending machine.
        var win = MainWin;
        Type("w");
        // make sure Workflow window is displayed
        AutomationElement wf = FindElement(() => win.FindFirstChild("WorkflowPanel"));
        // The last workflow button is taken to be the one that saves the XML. The "Yes"
        // confirmation is clicked only if it appears.
        FindElement(() => wf.FindAllChildren().Last()).Click();
        win.FindFirstChild().FindFirstChild(a => a.ByClassName("Button").And(a.ByName("Yes")))?.Click();

        wf.FindFirstChild().Click();
    }

    /// <summary>
    /// Opens the TSO Batch dialog from the File > New menu and clicks Add Part.
    /// </summary>
    internal static AutomationElement? TSOBatch(AutomationElement win)
    {
        // click file
        var menubar = win.FindFirstChild("mMainMenu");
        Assert.IsNotNull(menubar, "MainMenu not displayed");

        var menu = menubar!.FindFirstChild("menuFile").AsMenuItem();
        var subMenu = menu.Items.First(a => a.AutomationId == "menuNew");
        subMenu.Click();
        FindElement(() => subMenu.FindFirstChild(a => a.ByName("TSO Batch"))).Click();

        // make sure TSO dialog is displayed
        var dialog = win!.FindFirstChild(a => a.ByName("TSOBatchDlg"));
        Assert.IsNotNull(dialog, "TsoBatch dialog not displayed");

        // Click Add Part
        dialog!.FindFirstChild(a => a.ByName("Add Part")).Click();
        return dialog;
    }

    /// <summary>
    /// Check current view of the part in display is of a certain type
    /// </summary>
    /// <param name="view">The required part view</param>
    internal static bool IsPartView(EPartView view) => RunScriptWithOutput("var result = Flux.PartEditor.Current.Skin.ToString();") == view.ToString();

    /// <summary>
    /// Switch part of view using shortcut keys
    /// </summary>
    /// <param name="view"></param>
    internal static void SwitchPartView(EPartView view)
    {
        var shortcut = view switch
        {
            EPartView.Drawing => '2',
            EPartView.Model => '3',
            EPartView.CutCAM => 'l',
            EPartView.BendCAM => 'b',
            EPartView.FoldCAM => 'f',
            EPartView.Layout => 'n',
            _ => ' ',
        };
        Type(shortcut);
    }
}
