/*
 * Drives the bending application through UI automation and its embedded C# script runner to check
 * simulation, deposit, gripper-database, grip-plane and pinch-correction behaviour. Each test
 * loads a part or diagram, either through Utils helpers that open files or run bend tech on a
 * machine, or through script lines executed inside the application. It then reads state back from
 * on-screen panels (globs), from a script variable named result that comes back as a string, or
 * from a temp file that a script writes and the test polls for. Tests re-fetch the glob with
 * WaitForGlob after each action before reading it again. Temporary machines and copied gripper
 * folders are scoped with using or finally, so their cleanup runs even when an assertion throws.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using Flit;
using System;
using System.Collections.Generic;

namespace FluxTester
{
    partial class BendCell
    {
        [Test (6005, "Robot should NOT jump when robot axis value is edited from 'infeasible' (over-travel error) to 'feasible'", Type = TestType.Draft)]
        public void Test_C149271 () {
            var w = Utils.OpenFile (tData + "bendtooling/test_C149271/c30726.fxdiag", false);
            // The camera is fixed here so the scene rendered at the end is comparable with the
            // stored reference image.
            Utils.ChangeSceneView (Utils.View.Left, -60, 45);
            w.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("R2")).Click (false);
            // With R2 selected, these two keystrokes are expected to open its waypoints glob,
            // which the assertion below checks by the glob's title.
            Utils.Type ('e');
            Utils.Type ('w');
            var glob = Utils.WaitForGlob (w);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Waypoints • R2")), "Waypoints glob not opened");
            // The slider is set to 1 before the edit. The TextBox at index 2 is the third one in
            // UI tree order, so reordering the panel's fields would retarget the edit.
            glob.FindFirstChild (a => a.ByClassName ("Slider")).AsSlider ().Value = 1;
            glob.FindAllChildren (a => a.ByClassName ("TextBox"))[2].AsTextBox ().Text = "234";
            // Pressing Return commits the value and is expected to raise the Check Waypoints
            // dialog handled next.
            Utils.Type (Utils.KeyShort.RETURN);
            // Polls once a second for up to five seconds, because the dialog appears
            // asynchronously after the edit is committed.
            var retrySetting = new FlaUI.Core.Tools.RetrySettings () {
                Timeout = TimeSpan.FromSeconds (5),
                Interval = TimeSpan.FromSeconds (1)
            };
            var check = FlaUI.Core.Tools.Retry.Find (() => w.FindFirstDescendant (a => a.ByName ("Check Waypoints")), retrySetting);
            Assert.IsNotNull (check, "Check waypoints dialog is not opened");
            // OK is a sibling of the element named Check Waypoints, so it is reached through
            // Parent rather than searched for directly.
            check.Parent.FindFirstChild (a => a.ByName ("OK")).Click (false);
            glob = Utils.WaitForGlob (w);
            // Reading the same third text box again after the dialog closes shows whether the
            // edited value 234 was kept rather than reverted.
            Assert.AreEqual (glob.FindAllChildren (a => a.ByClassName ("TextBox"))[2].AsTextBox ().Text, "234");
            Utils.RenderSceneToFile ();
            // The render is expected at tempPath + "test.png"; the scene must match the stored
            // image of the non-jumped robot.
            Assert.AreBitmapsEqual (tData + "bendtooling/test_C149271/c30726.png", tempPath + "test.png", 98);

        }

        [Test (6006, "Part deposit tab should be removed when deposit is removed", Type = TestType.Regression)]
        public void Test_C144946 () {
            // Creates the bend setup for machine 121100 and returns the main window, whose
            // Navigator lists deposits as D1, D2 and so on.
            var w = Utils.PerformBendTech (tData + "00.01.dxf", "121100");
            w.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("D1")).DoubleClick (false);
            var glob = Utils.WaitForGlob (w);

            // The first ComboBox child of the D1 glob is the deposit type. Switching it to Manual
            // is what makes the Add button available.
            var depositType = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
            depositType.Select ("Manual");
            glob = Utils.WaitForGlob (w);
            // Each Add creates one more deposit, and the glob is re-fetched after each one. The
            // later checks expect both D2 and D3 to exist after these two clicks.
            glob.FindFirstDescendant (a => a.ByName ("Add")).Click (false);
            glob = Utils.WaitForGlob (w);
            glob.FindFirstDescendant (a => a.ByName ("Add")).Click (false);
            glob = Utils.WaitForGlob (w);
            Utils.CloseGlob (glob);

            w.FindFirstChild ("Navigator").FindFirstDescendant (a => a.ByName ("D2")).DoubleClick (false);
            glob = Utils.WaitForGlob (w);

            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("D2")), "Glob not opened");
            var removeBtn = glob.FindFirstDescendant (a => a.ByName ("Remove"));
            // On D2, Remove must be disabled, so only the last-added deposit can be removed here.
            Assert.False (removeBtn.AsButton ().IsEnabled, "removeBtn.AsButton ().IsEnabled");
            // The ">" button steps the glob to the next deposit, which must be D3, where Remove
            // becomes enabled.
            glob.FindFirstChild (a => a.ByName (">")).Click (false);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("D3")));
            removeBtn = glob.FindFirstDescendant (a => a.ByName ("Remove"));
            Assert.True (removeBtn.AsButton ().IsEnabled, "removeBtn.AsButton ().IsEnabled");
            // After D3 is removed, the glob is expected to fall back to D2, which shows that the
            // removed deposit's tab is gone.
            removeBtn.Click (false);
            glob = Utils.WaitForGlob (w);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("D2")));
        }

        [Test (6007, "Custom gripper DB for machine", Type = TestType.Approved)]
        public void Test_C144830 () {
            // Creates a temporary machine 121102 from the stored settings and options text; it is
            // disposed when the using block ends.
            using (new Utils.TmpMachine ("121102", System.IO.File.ReadAllText (Utils.tData + "bendtooling/selvotro/CustomGripperDB/MC/settings.curl"), System.IO.File.ReadAllText (Utils.tData + "bendtooling/selvotro/CustomGripperDB/MC/options.ini"))) {
                // Points the machine at the custom gripper folder by appending a GripperSource
                // line. This must happen before the machines are unloaded and the part is set up,
                // so the option can be read when the machine loads.
                System.IO.File.AppendAllLines (fluxDataPath + "machine/121102/options.ini", new List<string> { "GripperSource = " + tData + "bendtooling\\Selvotro\\CustomGripperDB" });
                // Unloads all machines so that machine 121102 is loaded again, with the new
                // option, when bend tech is performed next.
                Utils.RunScriptWithOutput ("Flux.Machine.UnloadAll (); var result = \"done\";", 5000);
                Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121102");
                var tempFile = tempPath + "temp.txt";
                // Removes any stale output so the polling below cannot pass on a file from an
                // earlier run.
                if (System.IO.File.Exists (tempFile)) System.IO.File.Delete (tempFile);
                // The script concatenates every gripper name with no separator and writes the
                // result to tempFile. The reference file must therefore hold exactly that joined
                // text.
                var commands = new List<string> {
                    "var b = Flux.BCupGrip.GetAll(false);",
                    "var s = \"\";",
                    "foreach(var i in b) { s+= i.Name;}",
                    "System.IO.File.WriteAllText(@\"" + tempFile + "\", s);"
                };
                Utils.RunScript (commands);
                // RunScript returns no value, so the test waits for the file the script writes,
                // polling every second for up to ten seconds.
                FlaUI.Core.Tools.Retry.WhileFalse (() => System.IO.File.Exists (tempFile), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (1));
                Assert.AreTextFilesEqual (tData + "bendtooling/test_c144830.txt", tempFile);

                //Open another machine after custom gripper DB is active - gripper DB should also change. Asked in SETDEV-2146
                Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121100");
                // Deleted before rerunning the same commands, so the wait below sees only output
                // produced for machine 121100.
                System.IO.File.Delete (tempFile);
                Utils.RunScript (commands);
                FlaUI.Core.Tools.Retry.WhileFalse (() => System.IO.File.Exists (tempFile), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (1));
                Assert.AreTextFilesEqual (tData + "bendtooling/test_c144830a.txt", tempFile);
            }
        }

        [Test (6008, "Changes to custom gripper DB of a machine should NOT affect the standard gripper DB ", Type = TestType.Approved)]
        public void Test_C144921 () {
            try {
                using (new Utils.TmpMachine ("121102", System.IO.File.ReadAllText (Utils.tData + "bendtooling/selvotro/CustomGripperDB/MC/settings.curl"), System.IO.File.ReadAllText (Utils.tData + "bendtooling/selvotro/CustomGripperDB/MC/options.ini"))) {
                    // The test works on a copy named CustomGripperDBTest, so deleting grippers and
                    // flushing does not alter the CustomGripperDB reference data.
                    System.IO.Directory.CreateDirectory (Utils.tData + "bendtooling\\Selvotro\\CustomGripperDBTest");
                    System.IO.Directory.CreateDirectory (Utils.tData + "bendtooling\\Selvotro\\CustomGripperDBTest\\Models");
                    foreach (var item in System.IO.Directory.GetFiles (Utils.tData + "bendtooling\\Selvotro\\CustomGripperDB")) {
                        // Each path is rewritten by replacing the folder name. Overwrite is true
                        // so leftovers from an interrupted run are replaced.
                        System.IO.File.Copy (item, item.Replace ("CustomGripperDB", "CustomGripperDBTest"), true);
                    }
                    foreach (var item in System.IO.Directory.GetFiles (Utils.tData + "bendtooling\\Selvotro\\CustomGripperDB\\Models")) {
                        System.IO.File.Copy (item, item.Replace ("CustomGripperDB", "CustomGripperDBTest"), true);
                    }
                    System.IO.File.AppendAllLines (fluxDataPath + "machine/121102/options.ini", new List<string> { "GripperSource = " + Utils.tData + "bendtooling\\Selvotro\\CustomGripperDBTest" });
                    Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121102");
                    var tempFile = tempPath + "temp.txt";
                    if (System.IO.File.Exists (tempFile)) System.IO.File.Delete (tempFile);
                    // The second line disables the first gripper, deletes unused entries, flushes
                    // the changes and then re-reads the list, so A.txt reflects the database after
                    // deletion.
                    var commands = new List<string> {
                    "var b = Flux.BCupGrip.GetAll(false);",
                    "b[0].IsEnabled = false; Flux.BCupGrip.DeleteUnused(); Flux.BCupGrip.Flush();b = Flux.BCupGrip.GetAll(false);",
                    "var s = \"\";",
                    "foreach(var i in b) { s+= i.Name;}",
                    "System.IO.File.WriteAllText(@\"" + tempFile + "\", s);"
                    };
                    Utils.RunScript (commands);
                    FlaUI.Core.Tools.Retry.WhileFalse (() => System.IO.File.Exists (tempFile), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (1));
                    Assert.AreTextFilesEqual (tData + "bendtooling/test_c144921/A.txt", tempFile);

                    // Drops the mutating line, leaving only list-and-write commands, so the later
                    // runs only read the databases.
                    commands.RemoveAt (1);
                    // Closes the part before listing again, so B.txt shows what the custom
                    // database holds after the earlier flush.
                    Utils.ClosePart (true);
                    System.IO.File.Delete (tempFile);
                    Utils.RunScript (commands);
                    FlaUI.Core.Tools.Retry.WhileFalse (() => System.IO.File.Exists (tempFile), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (1));
                    Assert.AreTextFilesEqual (tData + "bendtooling/test_c144921/B.txt", tempFile);
                    //Finally delete the custom DB and check if it falls back to standard DB.
                    System.IO.Directory.Delete (Utils.tData + "bendtooling\\Selvotro\\CustomGripperDBTest", true);
                    // Machine 121100 is opened after the custom copy has been deleted, so C.txt
                    // captures which gripper list is active for it.
                    Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121100");
                    System.IO.File.Delete (tempFile);
                    Utils.RunScript (commands);
                    FlaUI.Core.Tools.Retry.WhileFalse (() => System.IO.File.Exists (tempFile), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (1));
                    Assert.AreTextFilesEqual (tData + "bendtooling/test_c144921/C.txt", tempFile);
                }
            } finally {
                // Runs even when an assertion fails, so the copied database never survives into
                // later runs.
                if (System.IO.Directory.Exists (tData + "bendtooling\\Selvotro\\CustomGripperDBTest")) System.IO.Directory.Delete (tData + "bendtooling\\Selvotro\\CustomGripperDBTest", true);
            }
        }

        [Test (6009, "Part should NOT be offset in simulation after die is changed", Skip = true, Type = TestType.FailsInAire)]
        public void Test_C145112 () {
            // The script folds the part to 3D, switches it to bending on 121100, and simulates op
            // 0 to the Bending phase at parameter 1. It then replaces the tools with the die found
            // in the tool library and reads the part transform.
            var commands = new List<string> {
            "var part = Flux.FX.LoadPart (@\""+ tData + "00.01.dxf\"); part.DoFoldTo3D();",
                "part.DoSwitchToBending (Flux.EDoFlags.Default, Flux.BendMachine.Get(\"121100\"));",
                "var t = part.BendTech;",
                "t.SimulateTo(t.Ops[0], Flux.EBPhase.Bending, 1);",
                "var mounts = new Flux.BendMount[1];",
                "mounts[0] = t.Ops[0].Setup.Mounts[1];",
                "t.Ops[0].Setup.ReplaceTools (mounts, new List<Flux.BAdapter>(), new List<Flux.BendMount>(), new Flux.BendMount[0], new Dictionary<Flux.BendMount, Flux.Point3>(), Flux.BToolLibrary.FindTool(\"EV W12/84 R1\"), false);",
                "var result +=  part.BendTech.SimStep.PartXfm (1).ToString ();"
        };

            var b = Utils.RunScriptWithOutput (commands);
            Assert.AreEqual (b, "0,-0.707107,0.707107,0,-1,0,0,0,0,-0.707107,-0.707107,0,250,33.90973,63.296873,1,3");
        }

        [Test (6010, "Simulation of BG fingers -> BGs should move back by 5mm to the final ref position", Type = TestType.Regression)]
        public void Test_C122296 () {
            // Samples the first back gauge's Y at DownPinch halfway through, and again at the
            // start of GaugeRetract. The two values are joined with a comma into result.
            var commands = new List<string> ();
            commands.Add ("var part = Flux.FX.LoadPart (@\"" + tData + "00.01.dxf\"); part.DoFoldTo3D ();");
            commands.Add ("part.DoSwitchToBending (Flux.EDoFlags.Default, Flux.BendMachine.Get(\"121100\"));");
            commands.Add ("var t = part.BendTech;");
            commands.Add ("t.SimulateTo(t.Ops[0], Flux.EBPhase.DownPinch, 0.5);");
            commands.Add ("var result = part.BendTech.SimStep.GaugePos(0.5)[0].Y.ToString ();");
            commands.Add ("t.SimulateTo(t.Ops[0], Flux.EBPhase.GaugeRetract, 0);");
            commands.Add ("result += \",\" + part.BendTech.SimStep.GaugePos(0)[0].Y.ToString ();");
            var result = Utils.RunScriptWithOutput (commands);
            var bg = result.Split (',');
            // The retract move is the second value minus the first, rounded. For example, 100.2
            // and 105.1 give 4.9, which rounds to 5 and passes.
            Assert.AreEqual (Math.Round (double.Parse (bg[1]) - double.Parse (bg[0])), 5d);
        }

        [Test (6011, "Press beam should move down from mute point only after BG has retracted", Type = TestType.Regression)]
        public static void Test_C122297 () {
            Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121100");
            Utils.ChangeSceneView (Utils.View.Left, -60, 45);
            Utils.ZoomScene (0, 0, 100, 6);
            // Hides the bend guard, simulates op 0 into Bending, and concatenates the ToString of
            // every step of that op in sequence.
            var commands = new List<string> {
                "var t = Flux.PartEditor.Current.Part.BendTech;",
                "t.Settings.View.ShowBendGuard = Flux.EShading.Off;",
                "t.SimulateTo (t.Ops[0], Flux.EBPhase.Bending, 0);",
                "var result = \"\"; foreach (var i in t.Ops[0].Steps) {result += i.ToString();}"
            };
            var result = Utils.RunScriptWithOutput (commands);
            // The expected sequence puts DownMute and DownPinch before GaugeRetract, and
            // GaugeRetract before Bending. Any reordering of the steps breaks the exact string
            // match.
            Assert.AreEqual (result, "BendOp #0 (UID=1)[PreBendSafe]BendOp #0 (UID=1)[FrontOfStation]BendOp #0 (UID=1)[PartInsert]BendOp #0 (UID=1)[DownMute]BendOp #0 (UID=1)[DownPinch]BendOp #0 (UID=1)[GaugeRetract]Bend#1:BendingBendOp #0 (UID=1)[OverBending]BendOp #0 (UID=1)[Decompress]Bend#1:UpOpenBendOp #0 (UID=1)[PostBendSafe]");
        }

        [Test (6012, "Flux should NOT report an incorrect gripper - part collision", Type = TestType.Approved)]
        public static void Test_C145110 () {
            var w = Utils.OpenFile (Utils.tData + "bendtooling/c29204.fxdiag", false);
            // The script references the application's dll, derived by swapping exe for dll in
            // fluxPath, so the recompute dialog type resolves; it then opens that dialog for the
            // current part.
            Utils.RunScript ("#r \"" + fluxPath.Replace ("exe", "dll") + "\" \n Flux.App.BRecomputeDlg.Run(Flux.PartEditor.Current.Part);");
            // The element named Recompute is located with retries, and its Parent is the dialog
            // that holds the mOK button.
            var glob = FlaUI.Core.Tools.Retry.Find (() => w.FindFirstDescendant (a => a.ByName ("Recompute")), Utils.RetrySettings (0.2, 5)).Parent;
            glob.FindFirstChild ("mOK").Click (false);
            var result = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[0].CState.ToString();");
            // After recompute, the first regrip's state must be GripperWeak rather than a
            // collision state.
            Assert.True ("GripperWeak" == result, "\"GripperWeak\" == t");
        }

        [Test (6013, "Grip plane should be changed in the corresponding cell op when 'Set grip plane' is performed in a bend op", Type = TestType.Approved)]
        public static void Test_C150370 () {
            try {
                var w = Utils.OpenFile (Utils.tData + "bendtooling/c32395.fxdiag", false);
                // Makes op 3 the simulated op and selects the cell gripper, which opens the
                // Gripper glob for that op.
                Utils.RunScript ("var t = Flux.PartEditor.Current.Part.BendTech; t.SimOp = t.Ops[3]; Flux.Hub.SetSelection (t.Cell.GripperBC, Flux.EModifiers.None);");
                var glob = Utils.WaitForGlob (w);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
                // Set Grip Plane may be hidden under Advanced, so Advanced is clicked only when
                // the button is not already visible.
                if (glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")) == null) glob.FindFirstChild (a => a.ByName ("Advanced")).Click (false);
                // With Testing on, TestPickObject supplies the object that Set Grip Plane would
                // otherwise pick with the mouse, here UID 9.
                Utils.RunScript ("var t = Flux.PartEditor.Current.Part.BendTech; Flux.FX.Testing = true; Flux.Lux.TestPickObject = t.Model.GetByUID (9);");
                glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")).Click (false);
                // Testing is switched off before moving to op 1, so the next selection and glob
                // open behave normally.
                Utils.RunScript ("Flux.FX.Testing = false; var t = Flux.PartEditor.Current.Part.BendTech; t.SimOp = t.Ops[1]; Flux.Hub.SetSelection (t.Cell.GripperBC, Flux.EModifiers.None);");
                glob = Utils.WaitForGlob (w);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
                if (glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")) == null) glob.FindFirstChild (a => a.ByName ("Advanced")).Click (false);
                Utils.RunScript ("var t = Flux.PartEditor.Current.Part.BendTech; Flux.FX.Testing = true; Flux.Lux.TestPickObject = t.Model.GetByUID (3);");
                glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")).Click (false);
                var result = Utils.RunScriptWithOutput (
                    "Flux.FX.Testing = false; var result = \"\"; var t = Flux.PartEditor.Current.Part.BendTech; result += t.Cell.Pickup.GripperPlane.ToString() + t.Ops[0].GripperPlane.ToString() + t.Cell.Regrips[0].GripperPlane.ToString() + t.Ops[3].GripperPlane.ToString();");
                // Pickup and op 0 must show plane #3, and regrip 0 and op 3 must show plane #9.
                // This shows each setting reached the cell op paired with its bend op and did not
                // leak to the other pair.
                Assert.True (result == "E3Plane #3E3Plane #3E3Plane #9E3Plane #9", "t == \"E3Plane #3E3Plane #3E3Plane #9E3Plane #9\"");
            } finally {
                // Closes the part even after a failure, so the diagram does not stay open for
                // following tests.
                Utils.ClosePart (true);
            }
        }

        [Test (6014, "Manual pinch point correction should be saved in the fx file", Type = TestType.Draft)]
        public void Test_C150392 () {
            var commands = new List<string> ();
            commands.Add ("var p = Part.Load (@\"" + Utils.tData + "bendtooling/C32375.fx\");");
            commands.Add ("p.BendTech.Ops[0].Settings.RamPinchCorrect = 0.24f;");
            commands.Add ("p.SaveFX (@\"" + tempPath + "C32375-m.fx\");");
            Utils.RunScript (commands);
            // The save runs inside the application, so the file is polled for before the next
            // script tries to load it.
            Utils.WaitForFileExists (tempPath + "C32375-m.fx");
            commands = new List<string> ();
            commands.Add ("var p = Part.Load (@\"" + tempPath + "C32375-m.fx\");");
            commands.Add ("var result = p.BendTech.Ops[0].Settings.RamPinchCorrect.ToString();");
            // Reloading the saved copy and reading "0.24" shows that the manual correction
            // round-trips through the file.
            Assert.True (Utils.RunScriptWithOutput (commands) == "0.24", "Utils.RunScriptWithOutput (commands) == \"0.24\"");
        }

        [Test (6015, "Pinch point correction should be set to 0.1 when regrip before the bend is switched to 'clamp' regrip", Type = TestType.Approved)]
        public void Test_C150393 () {
            var commands = new List<string> ();
            commands.Add ("var p = Part.Load (@\"" + Utils.tData + "bendtooling/C32375.fx\");");
            commands.Add ("p.BendTech.Ops[0].Settings.RamPinchCorrect = 0.24f;");
            commands.Add ("p.SaveFX (@\"" + tempPath + "C32375-m.fx\");");
            Utils.RunScript (commands);
            Utils.WaitForFileExists (tempPath + "C32375-m.fx");
            commands.Clear ();
            commands.Add ("var p = Flux.Part.LoadFX (@\"" + tempPath + "C32375-m.fx\");");
            // Regrips 0 and 2 are switched to Clamp and then saved. Regrip 2 sits before op 3,
            // which is where the automatic value is expected.
            commands.Add ("p.BendTech.Cell.Regrips[0].Flavor = Flux.BCRegrip.EFlavor.Clamp;");
            commands.Add ("p.BendTech.Cell.Regrips[2].Flavor = Flux.BCRegrip.EFlavor.Clamp;");
            commands.Add ("p.SaveFX (@\"" + tempPath + "C32375-m1.fx\");");
            Utils.RunScript (commands);
            Utils.WaitForFileExists (tempPath + "C32375-m1.fx");
            commands.Clear ();
            commands.Add ("var p = Part.Load (@\"" + tempPath + "C32375-m1.fx\");");
            commands.Add ("var result = p.BendTech.Ops[0].Settings.RamPinchCorrect.ToString() + p.BendTech.Ops[3].Settings.RamPinchCorrect.ToString();");
            // The two ToString results are joined. "0.240.1" means op 0 kept its manual 0.24 and
            // op 3 was set to 0.1 by the clamp switch.
            Assert.True (Utils.RunScriptWithOutput (commands) == "0.240.1", "Utils.RunScriptWithOutput (commands) == \"0.240.1\"");
        }

        [Test (6016, "Pinch point correction should be set to 0 when regrip before the bend is switched from 'clamp' to 'station' regrip", Type = TestType.Approved)]
        public void Test_C150394 () {
            var commands = new List<string> ();
            commands.Add ("var p = Part.Load (@\"" + Utils.tData + "bendtooling/C32375.fx\");");
            commands.Add ("p.BendTech.Ops[0].Settings.RamPinchCorrect = 0.24f;");
            commands.Add ("p.SaveFX (@\"" + tempPath + "C32375-m.fx\");");
            Utils.RunScript (commands);
            Utils.WaitForFileExists (tempPath + "C32375-m.fx");
            commands.Clear ();
            commands.Add ("var p = Flux.Part.LoadFX (@\"" + tempPath + "C32375-m.fx\");");
            commands.Add ("p.BendTech.Cell.Regrips[0].Flavor = Flux.BCRegrip.EFlavor.Clamp;");
            commands.Add ("p.BendTech.Cell.Regrips[2].Flavor = Flux.BCRegrip.EFlavor.Clamp;");
            commands.Add ("p.SaveFX (@\"" + tempPath + "C32375-m1.fx\");");
            Utils.RunScript (commands);
            Utils.WaitForFileExists (tempPath + "C32375-m1.fx");
            commands.Clear ();
            commands.Add ("var p = Flux.Part.LoadFX (@\"" + tempPath + "C32375-m1.fx\");");
            // Switching regrip 2 back to Station is read in the same script without saving. Op 3's
            // correction is expected to drop from 0.1 to 0.
            commands.Add ("p.BendTech.Cell.Regrips[2].Flavor = Flux.BCRegrip.EFlavor.Station;");
            commands.Add ("var result = p.BendTech.Ops[3].Settings.RamPinchCorrect.ToString();");
            Assert.True (Utils.RunScriptWithOutput (commands) == "0", "Utils.RunScriptWithOutput (commands) == \"0\"");
        }
    }
}
