/*
 * Tests bend setup: mounts and overrides added on a part under a temporary machine, then checked
 * by dumping the console history to a file and searching it for the expected message. AddOverride
 * holds the click sequence that adds one override and returns the glob it opens.
 */
using System;
using System.IO;
using System.Linq;
using FlaUI.Core;
using FlaUI.UIA3;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using FlaUI.Core.Definitions;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using Flit;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Reflection;

namespace FluxTester {
	using static Utils;
	using Keys = System.Windows.Forms.Keys;
	
	[TestFixture (2000, "Bend setup tests", Module = "Bend")]
	class Setup {
		static string fluxPath = Utils.fluxPath;
		static string tData = Utils.tData;
		static string fluxDataPath = Utils.fluxDataPath;
		static string resources = Utils.resources;
		static string tempPath = Utils.tempPath;

		[FixtureInitialize]
		void PreSetup () {
			FlushTempPath ();
			ResetFluxData ();
		}
		
		[Test (2000, "Mounts should not be added outside machine table", Type = TestType.Bug)]
	    void Test_C84501 ()
		{
			OpenFile (tData + "bendtooling/C16922.dxf");
			SelectBendline (3);
			var glob = WaitForGlob ();
			// The second edit box in the glob is set to "3", and Tab commits the value before the
			// glob closes.
			glob.FindAllChildren (a => a.ByControlType (ControlType.Edit)) [1].AsTextBox ().Text = "3";
			Type (KeyShort.TAB);
			glob.AsWindow ().Close ();
	
			// The temporary machine applies only inside this using block and is disposed when it
			// ends.
			using (new TmpMachine ("120057")) {
				Type ('b');
				glob = AddOverride ();
				glob.AsWindow ().Close ();
			
				var bendnavpanel = ExpandBendNavigator ();
				bendnavpanel.FindFirstDescendant (a => a.ByName ("2")).Click (false);
				AddOverride ();
				AddOverride ();
				// The history path sits in a C# verbatim string inside the script, so backslashes
				// in tempPath are not read as escapes.
				RunScriptWithOutput ("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\"); var result = \"done\";", 5000);
				WaitForFileExists ();
				Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Mount cannot be added outside machine stroke"));
			}
		}

		internal static AutomationElement AddOverride ()
		{
			var overridebtn = FindElement (() => MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("add")));
			overridebtn.Click (false);
			// Each click looks up the main window's first child again, through the FindFirstChild
			// method group, and picks its second and then third child.
			FindElement (MainWin.FindFirstChild).FindAllChildren () [1].Click (false);
			FindElement (MainWin.FindFirstChild).FindAllChildren () [2].Click (false);
		
			return WaitForGlob ();
		}
	}
}
