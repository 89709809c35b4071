/*
 * Runs Flux in its B23 edition and checks that it handles a bending-tools JSON file. The fixture
 * setup writes "B23" into the flavor file next to the executable. It also makes sure a D: drive
 * exists, mapping a temp folder with subst if needed, and builds the D:/SaveData tree plus an
 * option file. Fixture cleanup puts back the saved flavor text, deletes the created folders and
 * removes any drive mapping it made. The one test launches Flux, checks that the last
 * console-history line has no "error", and compares the generated inventory file, minus its first
 * two lines, to an expected copy.
 */
using Flit;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FlaUI.Core.Tools;

namespace FluxTester
{
    [TestFixture(19, "B23 TecZoneBend tests", Module = "Bend Tech", Skip = true)]
    class B23Tests
    {
        static string fluxPath = Utils.fluxPath,
	        fluxDataPath = Utils.fluxDataPath,
	        resources = Utils.resources,
	        tempPath = Utils.tempPath,
	        tData = Utils.tData;
        
        /// <summary>
        /// Set only when PreSetup creates the subst mapping, so cleanUp removes a D: mapping only
        /// if this fixture made it.
        /// </summary>
        bool virtualD = false;
        /// <summary>
        /// Replaced in PreSetup by the flavor file's existing text, which cleanUp writes back.
        /// </summary>
        string flavor = "Flux";

        [TestInitialize]
        void Setup ()
        {
        }

        [TestCleanUp]
        void tearDown ()
        {
            // Each test starts Flux itself, so closing it here leaves no instance running into the
            // next test.
            Utils.CloseFlux ();
        }

        [FixtureInitialize]
        void PreSetup () 
        {
            Utils.CloseFlux ();
            
            // string.Replace changes every "exe" in the path, e.g. "C:/Flux/Flux.exe" becomes
            // "C:/Flux/Flux.flavor".
            string flavorFile = fluxPath.Replace ("exe", "flavor");
            flavor = File.ReadAllText (flavorFile);
            File.WriteAllText (flavorFile, "B23");
            int n = 0;
            while (!File.Exists (flavorFile) && n < 10)
            {
                Thread.Sleep (1000);
                n++;
            }
            
            if (!Directory.Exists ("D:/"))
            {
                Directory.CreateDirectory (Utils.tempPath + "d");
                ProcessStartInfo info = new ProcessStartInfo ();
                info.FileName = "subst";
                // Maps drive d: onto the temp folder "d" so the fixed D:/ paths below resolve.
                info.Arguments = "d: " + Utils.tempPath + "d";
                Process process = new Process ();
                process.StartInfo = info;
                process.Start ();
                virtualD = true;
                // Polls every second for up to ten seconds and carries on without throwing if d:
                // never appears.
                Retry.WhileFalse (() => Directory.Exists ("d:"), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (1), throwOnTimeout: false);
            }
            
            Directory.CreateDirectory ("D:/SaveData/Flux/Machine");
            Directory.CreateDirectory ("D:/SaveData/Flux/Machine/120057");
            using (var fileStream = File.Create ("D:/SaveData/Flux/Machine/120057/marker.bin"))
            {
                Directory.CreateDirectory("D:/SaveData");
                Directory.CreateDirectory("D:/SaveData/OptionsCodes");
                File.Copy(tData + "Test_C144489/TecZoneBend.opt", "D:/SaveData/OptionsCodes/TecZoneBend.opt", true);
                Directory.CreateDirectory ("D:/SaveData/Flux/Bendtools");
                Directory.CreateDirectory ("D:/SaveData/Flux/Bendtools/1");
                using (var fileStrem = File.Create ("D:/SaveData/Flux/Bendtools/1/marker.bin"))
                {
                    Directory.CreateDirectory ("D:/SaveData/Flux/Bendtools/Lists");
                    Thread.Sleep (2000);
                }
            }
        }
        
        [FixtureCleanUp]
        void cleanUp () 
        {
            string flavorFile = fluxPath.Replace ("exe", "flavor");
            File.Delete (flavorFile);
            File.WriteAllText (flavorFile, flavor);
            
            // Deletes the whole trees recursively, including anything that was there before the
            // fixture ran.
            Directory.Delete ("D:/SaveData", true);
            Directory.Delete ("C:/MMI", true);
            if (virtualD)
            {
                ProcessStartInfo info = new ProcessStartInfo ();
                info.FileName = "subst";
                // The /d switch removes the d: mapping made in PreSetup.
                info.Arguments = "d: /d";
                Process process = new Process ();
                process.StartInfo = info;
                process.Start ();
            }
        }
        
        private void OpenTecZoneBend () 
        {
            // Guards that the flavor file still holds "B23", so Flux starts in the right edition.
            Assert.AreEqual (File.ReadAllText (fluxPath.Replace ("exe", "flavor")), "B23");
            Utils.OpenFlux (false);
        }
        
        // B23 edition should parse the bendingtools.json file correctly without errors.
        [Test(164, "Flux B23 edition should parse the bendingtools.json file correctly without errors", Type = TestType.Flux)]
        public void Test_C144489 () 
        {
            Directory.CreateDirectory ("c:\\mmi\\localsettings");
            File.Copy (tData + "Test_C144489/TecZoneBendBendingTools.json", "c:/mmi/localsettings/TecZoneBendBendingTools.json", true);
            // Removing any old inventory means the file read after Flux closes must have been
            // written during this run.
            if (File.Exists ("D:/Savedata/flux/bendtools/1/inventory.curl"))
                File.Delete ("D:/Savedata/flux/bendtools/1/inventory.curl");
            Thread.Sleep (4000);
            
            OpenTecZoneBend ();
            Thread.Sleep (4000);
            // The path is put inside a verbatim @"..." literal in the script, so backslashes in
            // tempPath pass through unescaped.
            Utils.RunScript ("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\")");
            Assert.True (File.Exists (tempPath + "temp.txt"));
            Assert.False (File.ReadAllLines (tempPath + "temp.txt").Last ().Contains ("error"));
            Utils.CloseFlux ();
            
            var lines = File.ReadAllLines ("D:/Savedata/flux/bendtools/1/inventory.curl").ToList ();
            // Only lines from the third onward are compared, e.g. a 10-line inventory leaves 8
            // lines to match the expected file.
            lines.RemoveRange (0, 2);
            File.WriteAllLines (tempPath + "test.txt", lines);
            Assert.AreTextFilesEqual (tData + "Test_C144489/inventory.curl", tempPath + "test.txt");
        }
    }
}
