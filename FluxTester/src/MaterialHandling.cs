/*
 * Crash checks for material handling on machine 112003. Each test applies a settings string to the
 * machine, opens or computes a part, then sends keys and, in one test, mouse clicks in the 3D
 * view. After a pause it asserts that Flux has not crashed. The fixture resets Flux data once.
 * Teardown deletes the machine's settings.curl and reloads the machine, so no test inherits
 * another's configuration.
 */
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.UIA3;
using Flit;

namespace FluxTester {
    // Tests for the Material Handling functionality
    [TestFixture(22, "Material handling tests", Module = "Material handling")]
    class MaterialHandling {
        // TESTCODE_START

        private static string fluxPath = Utils.fluxPath;
        private static string fluxDataPath = Utils.fluxDataPath;
        private static string resources = Utils.resources;
        private static string tempPath = Utils.tempPath;
        private static string tData = Utils.tData;

        [TestInitialize()]
        private void Setup() {
        }

        [TestCleanUp()]
        void tearDown() {
            // We do not flush temppath: Results from failed test cases are filed there.
            if (File.Exists(fluxDataPath + "machine/112003/settings.curl")) File.Delete(fluxDataPath + "machine/112003/settings.curl");
            // The reload follows the deletion so the running Flux does not keep the configuration
            // from the file just removed.
            Utils.RunScript("Flux.Machine.Reload (112003);");
        }
        [FixtureInitialize()]
        void PreSetup() {
            Utils.ResetFluxData();
        }

        // Flux should not crash when material handling seq is created after performing fold tech
        [Test(188, "Flux should NOT crash when material handling sequence is created after performing fold tech ", Type = TestType.Crash)]
        public void Test_C144668() {
            string config = "(FluxSettings){ Bend: { ACBSystems:[Laser Wireless Classic] } Fold:{ " +
                            "UsingKB40: True TBCPusher:True HasFoldRobot:True OpDefault:{ FGXSlack: 0.05 } ZBWConfig: { BGInstalled: True ZbwBLPosition:Backward ZbwBRPosition:Backward } MCConfig: { FCFrame: CF-000 }}}";
            AutomationElement ReferencePart;
            ReferencePart = Utils.PerformFoldTech($@"{tData}00.01.dxf", "112003", config);
            Utils.Type("h");
            Utils.ChangeSceneView(Utils.View.Top, angle1: -60, angle2: 45);
            // Three world points are converted to screen pixels for the view set just before: two
            // at z 565 mirrored in x, and one at z 1007. Changing the view angles would move every
            // click.
            var clickpoints = Utils.MeasurePtsToPixel(new List<Utils.Measure>() { new Utils.Measure(x: -2000, y: 2000, z: 565),
                                                                                 new Utils.Measure(x: 0, y: -2000, z: 1007),
                                                                                 new Utils.Measure(x: 2000, y: 2000, z: 565) });
            // Single clicks 100 ms apart pick the points in order. Then s is typed, and 2 s are
            // allowed for a crash to show before the check.
            clickpoints.ForEach((Point => { Utils.MouseClick(Point, doubleClick: false); Thread.Sleep(100); }));

            Thread.Sleep(100);
            Utils.Type('s');
            Thread.Sleep(2000);
            Assert.False(Utils.FluxCrashed());
            Utils.CloseFlux();
        }

        // Flux should not crash when entering material handling editor
        [Test(193, "Flux should NOT crash when entering material handling editor", Type = TestType.Crash)]
        public void Test_C188007() {
            string config = "(FluxSettings){ Bend: { ACBSystems:[Laser Wireless Classic] } Fold:{ " +
                "UsingKB40: True TBCPusher:True HasFoldRobot:True OpDefault:{ FGXSlack: 0.05 } ZBWConfig: { BGInstalled: True ZbwBLPosition:Backward ZbwBRPosition:Backward } MCConfig: { FCFrame: CF-000 }}}";

            Utils.ConfigureMachine("112003", config);
            Utils.OpenFile($@"{tData}c28894.fx", false);
            Utils.Type("h");
            // The 2 s wait after typing h gives a crash time to happen before FluxCrashed is
            // checked.
            Thread.Sleep(2000);
            Assert.False(Utils.FluxCrashed());
        }

        // TESTCODE_END
    }
}
