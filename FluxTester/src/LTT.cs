/*
 * LaserCut (LTT) settings tests for the FluxCut module that drive the application UI through FlaUI
 * and compare the generated NC output. The outer class prepares a test machine before the fixture
 * and removes it afterwards. Each test in the nested fixture follows the same path: open a data
 * file, type 'l', restore defaults, open the settings panel, change one control, close the panel,
 * usually recompute tooling, then call Tooling.CheckNC with a case id and an output name. The
 * static helpers at the end do the panel navigation, so every test relies on the panel's child
 * order staying fixed.
 */
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using System.Threading;

namespace FluxTester
{
    class LTT
    {
        /// <summary>
        /// Built from Utils.tempPath. CleanUp deletes the same path, but it rebuilds the string
        /// rather than using this field.
        /// </summary>
        public static string tempPng = Utils.tempPath + "test.png";
        public static string tempTxt = Utils.tempPath + "temp.txt";

        /// <summary>
        /// The same constant goes to both ConfigureMachine and UninstallMachine, so setup and
        /// teardown always act on one machine id.
        /// </summary>
        const string testMachineID = "97";

        [FixtureInitialize]
        public void Init() => Utils.ConfigureMachine(testMachineID, "", "");

        [FixtureCleanUp]
        public void CleanUp()
        {
            // This is the same path as tempPng. It is deleted before the machine is uninstalled.
            Utils.DeleteTempFile(Utils.tempPath + "test.png");
            Utils.UninstallMachine(testMachineID);
        }


        /// <summary>
        /// The fixture is nested inside LTT, so the Init and CleanUp methods above bracket its
        /// tests.
        /// </summary>
        [TestFixture(2500, "General settings", Module = "FluxCut", Subsystem = "LTT")]
        public class GeneralSettings
        {
            /// <summary>
            /// Two passes. Pass 0 clicks the "Inner contours in CCW direction" option and writes
            /// output "test_CW". Pass 1 clicks the "Outer" option and writes "test_CCW". Each pass
            /// reopens the file and resets, so the passes do not affect each other.
            /// </summary>
            [Test(2501, "Cutting settings - Under the General LTT settings - Test1: Cut direction of contours", Type = TestType.JSON)]
            public void Test_C188361()
            {
                for (var i = 0; i < 2; i++)
                {
                    Utils.OpenFile(Utils.tData + "InnerContour.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    // The element name is built from the loop index, so a rename of either option
                    // in the UI breaks only the matching pass.
                    Utils.FindElement(() => OpenLTTSettings().FindFirstChild(e => e.ByName((i == 0 ? "Inner" : "Outer") + " contours in CCW direction"))).Click();
                    CloseLTTSetting();
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    Tooling.CheckNC("C188361", "test_" + (i == 0 ? "CW" : "CCW"));
                }
            }

            [Test(2502, "Cutting settings - Under the General LTT settings - Test3: Stitch cutting threshold distance", Type = TestType.JSON)]
            public void Test_C188368()
            {
                // Runs with i = 1 and 2 rather than 0 and 1, so the output names come out as
                // test_Stitch1 and test_Stitch2. Pass 1 writes "37" and pass 2 writes "30" into
                // the first TextBox of the panel.
                for (var i = 1; i < 3; i++)
                {
                    Utils.OpenFile(Utils.tData + "StitchCut.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    Utils.FindElement(() => OpenLTTSettings().FindFirstChild(e => e.ByClassName("TextBox"))).AsTextBox().Text = i==1?"37":"30";
                    CloseLTTSetting();
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    Tooling.CheckNC("C188368", "test_Stitch" + i.ToString());
                }
            }

            [Test(2503, "Pierce settings - Under the General LTT settings", Type = TestType.JSON)]
            public void Test_C188358()
            {
                for (var i = 0; i < 2; i++)
                {
                    Utils.OpenFile(Utils.tData + "InnerContours3.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    // Pass 0 never opens the panel, so it produces the default output.
                    // CloseLTTSetting still sends its two Escapes in that case.
                    if (i == 1) Utils.FindElement(() => OpenLTTSettings().FindFirstChild(e => e.ByName("Allow approach that is more than 0.5 distance to opposite side"))).Click();
                    CloseLTTSetting();
                    // The AppLength field is set to "25" in both passes, after the panel closes,
                    // on the part picked at these coordinates. So the only difference between
                    // dist1 and dist2 is the checkbox.
                    Tooling.LaserCutGlobForPart("InnerContours3", 50.15, 46.54).
                        FindFirstChild("AppLength").AsTextBox().Text = "25";
                    Tooling.CheckNC("C188358", "test_" + (i == 0 ? "dist1" : "dist2"));
                }
            }

            [Test(2504, "Pierce settings - Under the General LTT settings - Test2: Pierce types for open contours", Type = TestType.JSON)]
            public void Test_C188359()
            {
                for (var i = 0; i < 4; i++)
                {
                    Utils.OpenFile(Utils.tData + "OpenPolyline.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    // Picks the third ComboBox in the panel by position and selects item i. This
                    // covers items 0 to 3, named test_0 to test_3.
                    Utils.FindElement(() => OpenLTTSettings().FindAllChildren(e => e.ByClassName("ComboBox"))[2]).AsComboBox().Select(i);
                    CloseLTTSetting();
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    Tooling.CheckNC("C188359", "test_" + i.ToString());
                }
            }



            [Test(2505, "Corner processing - Under the General LTT settings", Type = TestType.JSON)]
            public void Test_C163348()
            {
                // Unlike the other tests, this one does not type 'l' before resetting.
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                ResetLTTSettings();
                var main = Utils.MainWin;
                // The second TextBox of the general panel is set to "10".
                Utils.FindElement(() => OpenLTTSettings().FindAllChildren(e => e.ByClassName("TextBox"))[1]).AsTextBox().Text = "10";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                // Clicks a model coordinate, converted to screen pixels, to bring up the
                // element-level options used below.
                Utils.MouseClick(Utils.MeasurePtToPixel(new Utils.Measure(153.946, -46.807)));
                // Gives the UI time to show that content before the three lookups under the main
                // window's first child.
                Thread.Sleep(500);
                main.FindFirstChild().FindFirstChild(e => e.ByName("Similar on all contours")).Click();
                main.FindFirstChild().FindFirstChild(e => e.ByName("Auto compute")).Click();
                main.FindFirstChild().FindFirstChild(a => a.ByClassName("ComboBox")).AsComboBox().Select("Cool");
                // No Recompute runs here. The NC is checked directly after the three UI changes.
                Tooling.CheckNC("C163348", "test_corner");
            }

            [Test(2506, "Microjoint settings - Under the General LTT settings", Type = TestType.JSON)]
            public void Test_C163349()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                Utils.Type('l');
                ResetLTTSettings();
                // The third TextBox is set to "10". The per-part WirejointOnOff checkbox is
                // switched on before the recompute, so the new value applies to that part.
                Utils.FindElement(() => OpenLTTSettings().FindAllChildren(e => e.ByClassName("TextBox"))[2]).AsTextBox().Text = "10";
                CloseLTTSetting();
                Tooling.LaserCutGlobForPart("InnerContour", 153.946, 18.168).FindFirstChild("WirejointOnOff").AsCheckBox().IsToggled = true;
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.CheckNC("C163349", "test_Microjoint");
            }


            [Test(2507, "Other settings - Under the General LTT settings", Type = TestType.JSON)]
            public void Test_C188355()
            {
                Utils.OpenFile(Utils.tData + "InnerContours3.fx");
                Utils.Type('l');
                ResetLTTSettings();
                // The fourth TextBox (index 3) is set to "15".
                Utils.FindElement(() => OpenLTTSettings().FindAllChildren(e => e.ByClassName("TextBox"))[3]).AsTextBox().Text = "15";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.CheckNC("C188355", "test_spaceBtwParts");
            }

            [Test(2508, "Other settings - Under the General LTT settings", Type = TestType.JSON)]
            public void Test_C188356()
            {
                for (var i = 0; i < 2; i++)
                {
                    Utils.OpenFile(Utils.tData + "InnerContour.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    var main = Utils.MainWin;
                    // Only pass 1 opens the panel, and it writes "0" into the sixth TextBox. Pass
                    // 0 keeps the defaults. The output name tags the two passes "(9999)" and
                    // "(0)".
                    if (i == 1) Utils.FindElement(() => OpenLTTSettings().FindAllChildren(e => e.ByClassName("TextBox"))[5]).AsTextBox().Text = "0";
                    CloseLTTSetting();
                    // The pause lets the panel close before the "traverse" button is looked up in
                    // CmdBar and clicked. No Recompute runs in this test.
                    Thread.Sleep(500);
                    main.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("traverse")).Click();
                    Tooling.CheckNC("C188356", "test_traverse" + (i == 0 ? "(9999)": "(0)"));
                }
            }


            [Test(2509, "Under the Cut Conditions - Approach Types", Type = TestType.JSON)]
            public void Test_C200258()
            {
                for (var i = 0; i < 5; i++)
                {
                    Utils.OpenFile(Utils.tData + "InnerContours3.fx");
                    Utils.Type('l');
                    // The reset runs only on the first pass. Passes 1 to 4 start from whatever
                    // approach types the previous pass left checked, so the order of the cases
                    // matters.
                    if (i == 0) ResetLTTSettings();
                    switch (i)
                    {
                        case 0:
                            // new bool[2] is { false, false }, so both named checkboxes are
                            // cleared. Every later case clears its first name and checks its
                            // second. For example, case 1 clears "Tangent" and checks "Normal".
                            SetApproachTypes(new[] { "Normal with radius", "Normal" }, new bool[2]);
                            break;
                        case 1:
                            SetApproachTypes(new[] { "Tangent", "Normal" }, new[] { false, true });
                            break;
                        case 2:
                            SetApproachTypes(new[] { "Normal", "Normal with radius" }, new[] { false, true });
                            break;
                        case 3:
                            SetApproachTypes(new[] { "Normal with radius", "Corner" }, new[] { false, true });
                            break;
                        default:
                            SetApproachTypes(new[] { "Corner", "Zero" }, new[] { false, true });
                            break;
                    }
                    CloseLTTSetting();
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    // The output names are numbered from 1: test_appType1 to test_appType5.
                    Tooling.CheckNC("C200258", "test_appType" + (i + 1));
                }
            }

            [Test(2510, "Under the Cut Conditions - Approach parameters: Length", Type = TestType.JSON)]
            public void Test_C200259()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                Utils.Type('l');
                ResetLTTSettings();
                // Passing true opens the panel through the Cut Conditions tab. From here on,
                // TextBox indices refer to that panel, not the general one.
                Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(e => e.ByClassName("TextBox"))[0]).AsTextBox().Text = "5";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.CheckNC("C200259", "test_appLength");
            }

            [Test(2511, "Under the Cut Conditions - Approach parameters: Radius", Type = TestType.JSON)]
            public void Test_C201279()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                Utils.Type('l');
                ResetLTTSettings();
                Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(e => e.ByClassName("TextBox"))[1]).AsTextBox().Text = "5";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.CheckNC("C201279", "test_appRadius");
            }

            [Test(2512, "Under the Cut Conditions - Approach parameters: Angle", Type = TestType.JSON)]
            public void Test_C201280()
            {
                Utils.OpenFile(Utils.tData + "InnerContours3.fx");
                Utils.Type('l');
                ResetLTTSettings();
                Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(e => e.ByClassName("TextBox"))[2]).AsTextBox().Text = "45";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.CheckNC("C201280", "test_appAngle");
            }

            [Test(2513, "Under the Cut Conditions of cut types - Withdrawal settings: Length", Type = TestType.JSON)]
            public void Test_C162428()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                Utils.Type('l');
                ResetLTTSettings();
                // The sixth TextBox on the Cut Conditions panel is set to "5". In this test and
                // the next two, EscapeOnOff is switched on for the picked part after the
                // recompute.
                Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(e => e.ByClassName("TextBox"))[5]).AsTextBox().Text = "5";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.LaserCutGlobForPart("InnerContour", 107.09, 9.152).FindFirstChild("EscapeOnOff").AsCheckBox().IsToggled = true;
                Tooling.CheckNC("C162428", "test_withdrawalLength");
            }

            [Test(2514, "Under the Cut Conditions of cut types - Withdrawal settings: Radius", Type = TestType.JSON)]
            public void Test_C201281()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                Utils.Type('l');
                ResetLTTSettings();
                // The withdrawal radius is the seventh TextBox (index 6).
                Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(e => e.ByClassName("TextBox"))[6]).AsTextBox().Text = "5";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.LaserCutGlobForPart("InnerContour", 107.09, 9.152).FindFirstChild("EscapeOnOff").AsCheckBox().IsToggled = true;
                Tooling.CheckNC("C201281", "test_withdrawalRadius");
            }

            [Test(2515, "Under the Cut Conditions of cut types - Withdrawal setting: Angle", Type = TestType.JSON)]
            public void Test_C201282()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                var main = Utils.MainWin;
                Utils.Type('l');
                ResetLTTSettings();
                // Only the panel opening is passed to FindElement here. The TextBox list is read
                // once and reused, so both fields are set in a single opening.
                var arr = Utils.FindElement(() => OpenLTTSettings(true)).FindAllChildren(e => e.ByClassName("TextBox"));
                arr[5].AsTextBox().Text = "5";
                // The angle at index 7 is set together with length index 5 = "5", which the
                // withdrawal angle case uses.
                arr[7].AsTextBox().Text = "45";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.LaserCutGlobForPart("InnerContour", 107.09, 9.152).FindFirstChild("EscapeOnOff").AsCheckBox().IsToggled = true;
                Tooling.CheckNC("C201282", "test_withdrawalAngle");
            }

            [Test(2516, "Under the Cut Conditions of cut types - Pierce setting: Pierce types", Type = TestType.JSON)]
            public void Test_C200262()
            {
                for (var i = 0; i < 4; i++)
                {
                    Utils.OpenFile(Utils.tData + "InnerContour.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    // Pass 0 keeps the default pierce type. Passes 1 to 3 select that index in the
                    // first ComboBox of the Cut Conditions panel.
                    if (i != 0) Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(a => a.ByClassName("ComboBox"))[0]).AsComboBox().Select(i);
                    CloseLTTSetting();
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    Tooling.CheckNC("C200262", "test_" + i);
                }
            }

            [Test(2517, "Under the Cut Conditions of cut types - Corner Processing setting: Turn angle", Type = TestType.JSON)]
            public void Test_C200265()
            {
                Utils.OpenFile(Utils.tData + "InnerContour.fx");
                Utils.Type('l');
                ResetLTTSettings();
                // The turn angle is the eleventh TextBox (index 10) on the Cut Conditions panel.
                Utils.FindElement(()=> OpenLTTSettings(true).FindAllChildren(e=>e.ByClassName("TextBox"))[10]).AsTextBox().Text = "90";
                CloseLTTSetting();
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Tooling.CheckNC("C200265", "test_turnAngle");
            }

            [Test(2518, "Under the Cut Conditions of cut types - Corner Processing setting: Corner processing", Type = TestType.JSON)]
            public void Test_C200266()
            {
                for (var i = 0; i < 5; i++)
                {
                    Utils.OpenFile(Utils.tData + "InnerContour.fx");
                    Utils.Type('l');
                    ResetLTTSettings();
                    // Same pattern with the second ComboBox. Pass 0 is the default, and passes 1
                    // to 4 select that item.
                    if (i != 0) Utils.FindElement(() => OpenLTTSettings(true).FindAllChildren(a => a.ByClassName("ComboBox"))[1]).AsComboBox().Select(i);
                    CloseLTTSetting();
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    Tooling.CheckNC("C200266", "test_" + i);
                }
            }


            /// <summary>
            /// Types 'k', finds the LaserPageView, then clicks either the general settings button
            /// or the Cut Conditions tab's "Settings..." button. It returns the third child (index
            /// 2) of the SheafEditor window. Callers then index into that element's TextBox and
            /// ComboBox children by position.
            /// </summary>
            internal static AutomationElement OpenLTTSettings(bool cutConds = false)
            {
                Utils.Type('k');
                // The lookup is passed to Utils.FindElement as a lambda, so the page may still be
                // appearing when it runs.
                var cont = Utils.FindElement(() => Utils.MainWin.FindFirstChild().FindFirstChild(e => e.ByClassName("LaserPageView")));
                if (cutConds)
                    cont.FindFirstChild(a => a.ByClassName("TabControl")).FindFirstChild(b => b.ByName("Cut Conditions")).
                       FindFirstChild(c => c.ByName("Settings...")).Click();
                else cont.FindFirstChild("cSettingsBtn").Click();


                // The index is fixed at 2, so the editor's layout must keep the settings container
                // in that slot for every indexed lookup in the tests.
                return Utils.FindElement(() => Utils.MainWin.FindFirstChild("SheafEditor")).FindChildAt(2);
            }

            /// <summary>
            /// Clicks "Restore to Defaults..." on the LaserPageView. If a "Restore to Factory
            /// Settings" prompt then appears, it clicks "Yes". This gives every test a default
            /// baseline before its one change.
            /// </summary>
            public static void ResetLTTSettings()
            {
                var main = Utils.MainWin;
                Utils.Type('k');
                Utils.FindElement(() => main.FindFirstChild().FindFirstChild(e => e.ByClassName("LaserPageView")))
                    .FindFirstChild(a => a.ByName("Restore to Defaults...")).Click();

                // FlaUI's FindFirstChild returns null when no match exists. In that case no prompt
                // is answered and the method just returns.
                if (main.FindFirstChild().FindFirstChild(e => e.ByName("Restore to Factory Settings")) != null)
                    main.FindFirstChild().FindFirstChild(e => e.ByName("Yes")).Click();
            }

            public static void CloseLTTSetting()
            {
                // Two Escapes with a pause between, one for each level OpenLTTSettings opened. The
                // pause lets the first close take effect before the second key arrives. They are
                // sent even when the panel was never opened.
                Utils.Type(Utils.KeyShort.ESCAPE);
                Thread.Sleep(500);
                Utils.Type(Utils.KeyShort.ESCAPE);
            }


            /// <summary>
            /// types and isToggle are parallel arrays. isToggle must be at least as long as types,
            /// or the indexing fails.
            /// </summary>
            internal static void SetApproachTypes(string[] types,bool[] isToggle)
            {
                var gb = Utils.FindElement(() => OpenLTTSettings(true).FindFirstChild("ApproachTypes"));
                // Each checkbox is matched by both its name and its CheckBox class under the
                // ApproachTypes group. Only the named boxes change, and all other approach types
                // keep their current state.
                for (var i = 0; i < types.Length; i++) gb.FindFirstDescendant(c => c.ByName(types[i]).And(c.ByClassName("CheckBox"))).AsCheckBox().IsToggled = isToggle[i];
            }
        }
    }
}
