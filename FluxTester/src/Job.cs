/*
 * Drives the nesting job editor through UI Automation and checks the results on screen, in
 * exported files and through script queries. Each test opens the application with a job file or a
 * new job, clicks or types its way through the parts, sheets and layouts pages, and then asserts
 * on element counts, reference text files or values returned by Utils.RunScriptWithOutput. The
 * static helpers below are shared by the tests: they create a job, switch to the layouts page,
 * wait for nesting to produce a layout, and read part tiles from the Add dialog. The Add dialog
 * helpers parse each tile's multi-line Name, with the part name on the first line, WxH on the
 * second and the quantity on the third. The constructor sets up two test machines and Dispose
 * removes them and the temp file, so that work happens once per fixture instance.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Flit;
using FluxTester.FluxCut;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.AutomationElements.PatternElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using static FluxTester.FluxCut.CutUtils;
using MenuItem = FlaUI.Core.AutomationElements.MenuItem;

namespace FluxTester
{
	[TestFixture(1500, "Nesting Job Tests", Module = "FluxCut", Subsystem = "NestJob")]
	internal class Job : IDisposable
	{
		private const string TESTMACHINEID1 = "2230001";
		private const string TESTMACHINEID2 = "97";
		private const string FXFILE = "123.fx";

		public Job()
		{
			// Both machines are configured before any test runs; the measure point tests depend on
			// TESTMACHINEID2 being installed.
			Utils.ConfigureMachine(TESTMACHINEID1, "", "");
			Utils.ConfigureMachine(TESTMACHINEID2, "", "");
		}

		public void Dispose()
		{
			// Mirrors the constructor and also deletes the shared temp file that tests such as
			// Test_C150733 compare against.
			Utils.UninstallMachine(TESTMACHINEID1);
			Utils.UninstallMachine(TESTMACHINEID2);
			Utils.DeleteTempFile();
		}

		[Test(401, "Adding and deleting layouts", Type = TestType.AUTOMATIC)]
		public void Test_C150732()
		{
			// Tracks the layout count through adds and removes: 1 at the start, 1 + 6 = 7 after
			// the adds, 7 - 3 = 4 after the removes, then 3.
			Utils.OpenJobOrLayout(Utils.tData + "TwinJob.fxjob");
			// The job window is found as the parent of the "parts" tab, so later lookups by
			// automation id stay inside that window.
			var jobWin = Utils.MainWin.FindFirstDescendant(a => a.ByName("parts")).Parent;
			jobWin.FindFirstChild(a => a.ByName("layouts")).Click();
			// The count is read again from the live list on each call, so every assertion sees the
			// state after the preceding clicks.
			int layoutsCount() => jobWin.FindFirstChild("cPatternsList").FindAllChildren().Length;

			var cAddLayout = jobWin.FindFirstChild("cAddLayout");
			var cRemovePattern = jobWin.FindFirstChild("cRemovePattern");

			Assert.True(layoutsCount() == 1, "layoutsCount () == 1");
			for (int i = 0; i < 6; i++)
				cAddLayout.Click();
			Assert.True(layoutsCount() == 7, "layoutsCount () == 7");

			for (int i = 0; i < 3; i++)
				cRemovePattern.Click();
			Assert.True(layoutsCount() == 4, "layoutsCount () == 4");

			var rnd = new Random();
			// rnd.Next(3) yields 0, 1 or 2, so one of the first three of the four remaining
			// layouts is selected before it is removed.
			jobWin.FindFirstChild("cPatternsList").FindChildAt(rnd.Next(3)).Click();
			cRemovePattern.Click();
			Assert.True(layoutsCount() == 3, "layoutsCount () == 3");
		}

		[Test (402, "Moving layouts", Type = TestType.AUTOMATIC)]
		public void Test_C150733()
		{
			Utils.OpenJobOrLayout(Utils.tData + "TwinJob.fxjob");
			var jobWin = Utils.MainWin.FindFirstDescendant(a => a.ByName("parts")).Parent;
			jobWin.FindFirstChild(a => a.ByName("layouts")).Click();
			jobWin.FindFirstChild("cAddLayout").Click();

			jobWin.FindFirstChild("cMoveUpBtn").Click();
			// The assertion that follows compares a reference file with temp.txt under
			// Utils.tempPath, which this dump of the first layout is relied on to produce.
			Utils.DumpAutomationElement(jobWin.FindFirstChild("cPatternsList").FindFirstChild(), null);
			Assert.AreTextFilesEqual(Utils.tData + "Test_C150733/test.txt", Utils.tempPath + "temp.txt");

			// Moving the same layout back down must give the second reference dump, so the two
			// clicks are checked as a pair.
			jobWin.FindFirstChild("cMoveDownBtn").Click();
			Utils.DumpAutomationElement(jobWin.FindFirstChild("cPatternsList").FindFirstChild(), null);
			Assert.AreTextFilesEqual(Utils.tData + "Test_C150733/testDown.txt", Utils.tempPath + "temp.txt");
		}

		[Test(1528, "Selecting 'New Job' toolbar button opens a pop-up dialog", Type = TestType.AUTOMATIC)]
		public void Test_C122130()
		{
			Utils.OpenFlux();
			Utils.MainWin.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("new job")).Click();
			Assert.IsNotNull(Utils.MainWin.FindFirstChild(a => a.ByName("NewJobDlg")), "New job dialog is not found");
		}
		[Test(1529, "In 'New Job' dialog without adding mandatory fields clicking 'Cancel' should close the dialog", Type = TestType.AUTOMATIC)]
		public void Test_C122132()
		{
			Utils.OpenFlux();
			Utils.MainWin.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("new job")).Click();
			var dlg = Utils.MainWin.FindFirstChild(a => a.ByName("NewJobDlg"));

			Assert.True(dlg != null, "dlg != null");

			// The condition also requires the Button control type so that only the dialog's Cancel
			// button matches the name.
			dlg.FindFirstChild(a => a.ByName("Cancel").And(a.ByControlType(FlaUI.Core.Definitions.ControlType.Button))).Click();
			Assert.True(Utils.MainWin.FindFirstChild(a => a.ByName("NewJobDlg")) == null, "New job dialog is not closed");
		}
		[Test(1530, "Save Parts(s) from the job", Type = TestType.AUTOMATIC)]
		public void Test_C200408()
		{
			Utils.OpenFlux();
			var job = CreateNewJob();

			string[] parts =
			[
				FXFILE,
				"InnerContour.fx"
			];
			NestingUtils.AddPartsOrLayouts(NestingUtils.ELoadOption.Part, parts);

			Utils.FindElement(() => job.FindFirstChild(a => a.ByName("parts"))).Click();
			// Clicking the Name cell gives the table focus, so the Ctrl+A that follows selects
			// every part row before the save.
			job.FindFirstChild(a => a.ByClassName("PartsTable")).FindFirstChild().FindFirstChild(a => a.ByName("Name")).Click();
			Utils.Type('a', Utils.KeyShort.CONTROL);
			job.FindFirstChild("cSavePart").Click();

			var dlg = Utils.FindElement(() => job.FindFirstChild(a => a.ByName("Select Folder")));
			dlg.FindFirstChild(a => a.ByControlType(FlaUI.Core.Definitions.ControlType.ComboBox).And(a.ByName("Folder:"))).Click();
			// The folder combo box receives a Windows-style path; path[..^1] drops the final
			// character, since tempPath is otherwise joined directly to file names, e.g. tempPath
			// + "123.fx".
			var path = Utils.tempPath.Replace('/', '\\');
			Utils.Type(path[..^1]);
			Utils.FindElement(() => Utils.MainWin.FindFirstDescendant(a => a.ByName("Select Folder").And(a.ByClassName("Button")))).Click();

			foreach (var part in parts)
			{
				var filePath = Utils.tempPath + part;
				// Saving runs asynchronously, so each file is waited for before the existence
				// assertion, and the files are deleted afterwards so later runs start without
				// them.
				Utils.WaitForFileExists(filePath);
				Assert.True(File.Exists(filePath), "File.Exists (file)");
				Thread.Sleep(500);
			}

			foreach (var part in parts) File.Delete(Utils.tempPath + part);
		}

		[Test(1531, "Add and delete parts in the job", Type = TestType.AUTOMATIC)]
		public void Test_C122176()
		{
			Utils.OpenFlux();
			var job = CreateNewJob();

			bool hasFailed = job is null;
			// The result is recorded before the failure check, so it is reported as passed or
			// failed whichever branch follows.
			Utils.SetResult(122175, Utils.runID, hasFailed ? Utils.TestStatus.Failed : Utils.TestStatus.Passed);
			if (hasFailed) Assert.Fail("New job window not opened");

			string[] parts =
			[
				FXFILE,
				"InnerContour.fx"
			];
			NestingUtils.AddPartsOrLayouts(NestingUtils.ELoadOption.Part, parts);
			Utils.FindElement(() => job.FindFirstChild(a => a.ByName("parts"))).Click();

			var partsTable = job.FindFirstChild(a => a.ByClassName("PartsTable")).FindFirstChild();

			for (var i = 0; i < parts.Length; i++)
				Assert.IsNotNull(partsTable.FindFirstChild(a => a.ByName(parts[i].Replace(".fx", ""))), "Part is not added");

			// Each click on the remove button is followed by a check that the matching part row is
			// gone, taking the parts in reverse order: "InnerContour" is checked first, then the
			// FXFILE part.
			foreach (var part in parts.Reverse())
			{
				job.FindFirstChild("cPartRemoveBtn").Click();
				Assert.True(partsTable.FindFirstChild(a => a.ByName(part.Replace(".fx", ""))) == null,
					"partsTable.FindFirstChild (a => a.ByName (part.Replace (\".fx\", \"\"))) is null");
			}
		}

		[Test(1532, "Increase the quantity of the part", Type = TestType.AUTOMATIC)]
		public void Test_C122179()
		{
			Utils.OpenJobOrLayout(Utils.tData + "TwinJob.fxjob");
			var mainWin = Utils.MainWin;
			var job = mainWin.FindFirstChild("NewJobWindow");
			// The 'p' shortcut switches the job window to its parts page before the new parts are
			// added.
			Utils.Type('p');

			string[] parts =
			[
				FXFILE,
				"InnerContour.fx"
			];
			NestingUtils.AddPartsOrLayouts(NestingUtils.ELoadOption.Part, parts);

			var partsTable = Utils.FindElement(() => job.FindFirstChild(a => a.ByClassName("PartsTable").And(a.ByControlType(FlaUI.Core.Definitions.ControlType.Custom)))).FindFirstChild();

			var children = partsTable.FindAllChildren();
			// Each part row ends in a CheckBox child, so the checkbox positions mark row
			// boundaries in the flat child list of the table.
			var checkboxIndices = children
				.Select((el, index) => new { el, index })
				.Where(x => x.el.ClassName == "CheckBox")
				.Select(x => x.index)
				.ToList();

			// Runs parts.Length + 1 = 3 times, covering the part already in TwinJob plus the two
			// added ones; at least three checkbox rows must exist.
			for (int i = 0; i < parts.Length + 1; i++)
			{
				// The quantity cell is located 5 children before the row's checkbox and clicked 40
				// pixels to the left of its clickable point; the typed values are 10, 20 and 30.
				var pos = partsTable.FindChildAt(checkboxIndices[i] - 5).GetClickablePoint();
				Utils.MouseClick(new Point(pos.X - 40, pos.Y));
				Thread.Sleep(500);
				Utils.MouseClick(Mouse.Position, true);
				Utils.Type((((i + 1) * 10)).ToString());
			}

			// Clicks the child just after the second-to-last checkbox; a conversion prompt may
			// appear and is dismissed only if present.
			partsTable.FindChildAt(checkboxIndices[^2] + 1).Click();
			mainWin.FindFirstDescendant(a => a.ByName("Ignore and convert all"))?.Click();

			job.FindFirstChild(a => a.ByName("layouts")).Click();
			WaitTillNestingCompletes();

			// The first nesting gives 5 parts. After the layout is removed and nesting reruns, 60
			// = 10 + 20 + 30 parts are expected, with a 7 timeout instead of the default 6.
			CheckPartsCountInLayout(5);

			job.FindFirstChild("cRemovePattern").Click();
			job.FindFirstChild("cNesting").Click();

			WaitTillNestingCompletes(7);
			CheckPartsCountInLayout(60);
		}

		[Test(1534, "Add and delete sheets in the sheets tab of a new job", Type = TestType.AUTOMATIC)]
		public void Test_C150396()
		{
			Utils.OpenFlux();
			var job = CreateNewJob();

			job.FindFirstChild(a => a.ByName("sheets")).Click();

			var cAddSheet = job.FindFirstChild("cAddSheet");
			var cDelSheet = job.FindFirstChild("cDelSheet");

			for (int i = 0; i < 5; i++)
				cAddSheet.Click();
			var sheetsTable = job.FindFirstChild(a => a.ByClassName("SheetsTable")).FindFirstChild();
			// A new job's sheets table is expected to hold one "3000x1500" sheet already, so five
			// adds give 6 and six deletes give 0.
			Assert.True(sheetsTable.FindAllChildren(a => a.ByName("3000x1500")).Length == 6,
				"sheetsTable.FindAllChildren (a => a.ByName (\"3000x1500\")).Length == 6");

			for (int i = 0; i < 6; i++)
				cDelSheet.Click();
			Assert.True(sheetsTable.FindAllChildren(a => a.ByName("3000x1500")).Length == 0,
				"sheetsTable.FindAllChildren (a => a.ByName (\"3000x1500\")).Length == 0");
		}

		[Test(1535, "Export remainder sheet", Type = TestType.AUTOMATIC)]
		public void Test_C162420()
		{
			try
			{
				Utils.OpenJobOrLayout(Utils.tData + "TwinJob.fxjob");

				// A remainder sheet is created in the open job and then the Layout menu's export
				// command writes it as DXF for comparison with the reference file.
				SkeletonCut.CreateRemainderSheet(500, true, true);
				Utils.MouseClick(Utils.MeasurePtToPixel(new Utils.Measure(15.5, 15.5, 0)));

				var job = Utils.WaitForGlob();
				job.FindFirstChild(a => a.ByName("Layout")).Click();
				job.FindFirstDescendant(a => a.ByName("Export Remainder Sheets...")).Click();
				Utils.FindElement(() => Utils.MainWin.FindFirstDescendant(a => a.ByName("Save As")));
				var expPath = Utils.tempPath + "test.dxf";

				job.FindFirstDescendant(a => a.ByClassName("Button").And(a.ByName("Save"))).Click();
				Utils.WaitForFileExists(expPath);
				Assert.AreTextFilesEqual(Utils.tData + "Test_C162420/test_ExportRemSheet.dxf", expPath);
			}
			finally
			{
				// The exported DXF is deleted in finally so a failed comparison still leaves no
				// file for the next run.
				File.Delete(Utils.tempPath + "test.dxf");
			}
		}

		[Test(1536, "Import remainder sheet", Type = TestType.AUTOMATIC)]
		public void Test_C162522()
		{
			Utils.OpenJobOrLayout(Utils.tData + "TwinJob.fxjob");

			var job = Utils.MainWin.FindFirstChild("NewJobWindow");
			// The 'l' shortcut opens the layouts page; the job starts with 5 parts in its first
			// layout.
			Utils.Type('l');
			CheckPartsCountInLayout(5);

			job.FindFirstChild(a => a.ByName("sheets")).Click();

			job.FindFirstChild("cDelSheet").Click();
			// A confirmation may appear when the sheet is deleted; the null-conditional click
			// answers Yes only if it does.
			Utils.MainWin.FindFirstChild().FindFirstChild(a => a.ByClassName("Button").And(a.ByName("Yes")))?.Click();

			job.FindFirstChild("cImportSheet").Click();
			Thread.Sleep(1000);
			// Imports the same reference DXF that Test_C162420 compares against, typed with
			// backslashes into the file dialog.
			Utils.Type((Utils.tData + "Test_C162420/test_ExportRemSheet.dxf").Replace('/', '\\'));

			Utils.MainWin.FindFirstChild().FindFirstChild(a => a.ByClassName("Button").And(a.ByName("Open"))).Click();

			Thread.Sleep(500);
			var sheetsTable =
				job.FindFirstChild(a => a.ByClassName("SheetsTable"))
					.FindFirstChild();

			// The imported remainder sheet is expected as a single "1460.85x1500" entry, and
			// renesting on it is expected to fit 4 parts rather than the 5 seen before.
			Assert.True(sheetsTable.FindAllChildren(a => a.ByName("1460.85x1500")).Length == 1,
				"sheetsTable.FindAllChildren (a => a.ByName (\"1460.85x1500\")).Length == 1");

			job.FindFirstChild(a => a.ByName("layouts")).Click();
			WaitTillNestingCompletes();

			CheckPartsCountInLayout(4);
		}

		[Test(3527, "Set the priority for the part")]
		public void Test_C122180()
		{
			Utils.OpenJobOrLayout(Utils.tData + "NestingJobSample.fxjob");
			var parts = new string[] { "BigCircle", "Rectangle(400x200)", "Square(250x250)" };
			// Each inner array gives the priorities for BigCircle, Rectangle(400x200) and
			// Square(250x250) in that order, for one nesting run.
			var sequence = new List<string[]>
			{
				new[]
				{
					"1",
					"2",
					"3"
				},
				new[]
				{
					"2",
					"1",
					"3"
				},
				new[]
				{
					"3",
					"2",
					"1"
				},
				new[]
				{
					"0",
					"1",
					"2"
				}
			};

			for (var x = 0; x < sequence.Count; x++)
			{
				var job = GetNewJobWindow();
				job.FindFirstChild(a => a.ByName("parts")).Click();
				var partsTable = Utils.FindElement(() => job.FindFirstChild(a => a.ByClassName("PartsTable").And(a.ByControlType(FlaUI.Core.Definitions.ControlType.Custom)))).FindFirstChild();
				for (var i = 0; i < 3; i++)
				{
					// The row is found by the part's Name in the flat child list; the priority
					// cell is the child 3 positions after it and is double-clicked to edit.
					var partRow = Array.FindIndex(partsTable.FindAllChildren(), a => a.Name == parts[i]);
					partsTable.FindChildAt(partRow + 3).DoubleClick();
					Utils.MouseClick(Mouse.Position, true);
					Utils.Type(sequence[x][i] ?? "");
				}
				
				SwitchToLayoutPage();

				// Every existing layout is selected with Ctrl+A and deleted before renesting, so
				// only layouts from the new priorities are checked.
				Utils.FindElement(() => job.FindFirstChild("cPatternsList").FindFirstChild()).Click();
				Utils.Type("a", Utils.KeyShort.CONTROL);
				Utils.Type(Utils.KeyShort.DELETE);
				job.FindFirstChild("cNesting").Click();

				var allPatterns = Utils.FindElements(() => job.FindFirstChild("cPatternsList").FindAllChildren());
				for (var i = 0; i < allPatterns.Length; i++)
				{
					allPatterns[i].Click();
					// Reference names use 1-based counters; for example the second layout of the
					// third sequence is checked against "test_SetPriority3-2".
					Nesting.CheckPartsInLayout("C122180", $"test_SetPriority{x + 1}-{i + 1}");
				}
			}
		}

		[Test(3528, "Set the part rotation")]
		public void Test_C122181()
		{ 
			Utils.OpenJobOrLayout(Utils.tData + "AsymmetricalPolygon.fxjob");
			var job = GetNewJobWindow();
			job.FindFirstChild(a => a.ByName("parts")).Click();
			var partsTableScrollViewer = Utils.FindElement(() => job.FindFirstChild(a => a.ByClassName("PartsTable")).FindFirstChild(a => a.ByClassName("ScrollViewer"))); 
			var consent = partsTableScrollViewer.FindFirstChild(a => a.ByClassName("Image"));
			// The part may show an image that needs a conversion prompt answered before the table
			// can be edited; the prompt is handled only when the image is present.
			if (consent is not null)
			{
				consent.Click();
				Utils.MainWin.FindFirstChild()
					.FindFirstChild(a => a.ByClassName("ScrollViewer"))
					.FindFirstChild(a => a.ByName("Ignore and convert")).Click();
			}
			// Each pass opens the context menu on TextBlock 15 of the parts table and picks menu
			// item x, so the menu must have at least six items.
			for (var x = 0; x < 6; x++)
			{
				job.FindFirstChild(a => a.ByName("parts")).Click();
				job.FindFirstChild(a => a.ByClassName("PartsTable")).FindFirstChild(a => a.ByClassName("ScrollViewer")).FindAllChildren(a => a.ByClassName("TextBlock"))[15].Click();
				job.FindFirstDescendant(a => a.ByClassName("ContextMenu")).AsMenu().Items[x].AsMenuItem().Click();
				SwitchToLayoutPage();
				Utils.FindElement(() => job.FindFirstChild("cPatternsList").FindFirstChild()).Click();
				// Only the first layout is removed before renesting, and the reference name uses
				// the 0-based x, e.g. "test_SetRotation0".
				job.FindFirstChild("cPatternsList").FindFirstChild().Click();
				job.FindFirstChild("cRemovePattern").Click();
				job.FindFirstChild("cNesting").Click();
				WaitTillNestingCompletes();
				Nesting.CheckPartsInLayout("C122181", $"test_SetRotation{x}");
			}
		}

		[Test(3529, "Group different parts")]
		public void Test_C122182()
		{
			Utils.OpenJobOrLayout(Utils.tData + "NestingJobSample.fxjob");
			var parts = new string[] { "BigCircle", "Rectangle(400x200)", "Square(250x250)" };
			var sequence = new List<string[]>
			{
				new[]
				{
					"1",
					"2",
					"3"
				},
				new[]
				{
					"2",
					"1",
					"3"
				},
				new[]
				{
					"3",
					"2",
					"1"
				},
				new[]
				{
					"0",
					"1",
					"2"
				}
			};

			for (var x = 0; x <sequence.Count; x++)
			{
				var job = Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
				job.FindFirstChild(a => a.ByName("parts")).Click();
				Thread.Sleep(1000);
				var partsTable = Utils.FindElement(() => job.FindFirstChild(a => a.ByClassName("PartsTable").And(a.ByControlType(FlaUI.Core.Definitions.ControlType.Custom)))).FindFirstChild();
				for (var i = 0; i < 3; i++)
				{
					var partRow = Array.FindIndex(partsTable.FindAllChildren(), a => a.Name == parts[i]);
					// Same flow as Test_C122180, but the edited cell is 6 children after the part
					// row, and the outcome is checked against the "test_LayoutGroup" references.
					partsTable.FindChildAt(partRow + 6).DoubleClick();
					Utils.MouseClick(Mouse.Position, true);
					Utils.Type(sequence[x][i] ?? "");
				}
				SwitchToLayoutPage();

				Utils.FindElement(() => job.FindFirstChild("cPatternsList").FindFirstChild()).Click();
				Utils.Type("a", Utils.KeyShort.CONTROL);
				Utils.Type(Utils.KeyShort.DELETE);
				job.FindFirstChild("cNesting").Click();

				var allPatterns = Utils.FindElements(() => job.FindFirstChild("cPatternsList").FindAllChildren());
				for (var i = 0; i < allPatterns.Length; i++)
				{
					allPatterns[i].Click();
					Nesting.CheckPartsInLayout("C122182", $"test_LayoutGroup{x + 1}-{i + 1}");
				}
			}
		}

		[Test(3530, "Cut/Copy & Paste parts in layout sheets")]
		public void C145731()
		{
			Utils.OpenJobOrLayout(Utils.tData + "AsymmetricalPolygon.fxjob");
			var job = Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
			job.FindFirstChild(a => a.ByName("parts")).Click();
			var partsTableScrollViewer = job.FindFirstChild(a => a.ByClassName("PartsTable"))
				.FindFirstChild(a => a.ByClassName("ScrollViewer"));

			var consent = partsTableScrollViewer.FindFirstChild(a => a.ByClassName("Image"));
			if (consent is not null)
			{
				consent.Click();
				Utils.MainWin.FindFirstChild()
					.FindFirstChild(a => a.ByClassName("ScrollViewer"))
					.FindFirstChild(a => a.ByName("Ignore and convert"))?.Click();
			}

			SwitchToLayoutPage();
			Thread.Sleep(2000);

			Utils.Type(Utils.KeyShort.ESCAPE);
			// The same sheet point (50, 90) is clicked in both halves, so the copy and the cut
			// both act on the part found there.
			var point = Utils.MeasurePtToPixel(new Utils.Measure(50, 90));
			Utils.MouseClick(point);
			Utils.Type("c", Utils.KeyShort.CONTROL);
			Utils.Type("v", Utils.KeyShort.CONTROL);
			// After Ctrl+C and Ctrl+V the pasted part must stay within the sheet bounds before the
			// layout is compared with its reference.
			Assert.True(Nesting.AreAllPartsNestedWithinSheet(false), "Nesting.AreAllPartsNestedWithinSheet ()");
			Nesting.CheckPartsInLayout("C145731", "test_CopyPaste");

			SwitchToLayoutPage();

			// The layout is removed and nested again so the cut/paste half starts from a fresh
			// layout rather than one holding the pasted copy.
			job.FindFirstChild("cRemovePattern").Click();
			job.FindFirstChild("cNesting").Click();
			Thread.Sleep(2000);

			Utils.Type(Utils.KeyShort.ESCAPE);
			Thread.Sleep(500);
			Utils.MouseClick(point);
			Utils.Type("x", Utils.KeyShort.CONTROL);
			Utils.Type("v", Utils.KeyShort.CONTROL);
			Assert.True(Nesting.AreAllPartsNestedWithinSheet(false), "Nesting.AreAllPartsNestedWithinSheet ()");
			Nesting.CheckPartsInLayout("C145731", "test_CutPaste");
		}
		[Test(3531, "Search the parts by its name in add button", Type = TestType.AUTOMATIC)]
		public void Test_C200439()
		{
			OpenJob("NestingJobSample.fxjob");

			var mainWin = Utils.MainWin;
			var job = mainWin.FindFirstChild("NewJobWindow");
			job.FindFirstChild(a => a.ByName("parts")).Click();
			var partsTableScrollViewer = job
				.FindFirstChild(a => a.ByClassName("PartsTable"))
				.FindFirstChild(a => a.ByClassName("ScrollViewer"));

			List<string> pyCommand =
			[
				"StringBuilder sb = new ();",
				"foreach (var part in Flux.JobEditor.Current.Job.Parts) sb.Append(part.Name + \",\");",
				"var result = sb.ToString();"
			];

			// The script appends a comma after each part name, so RemoveEmptyEntries drops the
			// trailing empty entry: "A,B," gives ["A", "B"].
			var partNames = Utils.RunScriptWithOutput(pyCommand).Split(',', StringSplitOptions.RemoveEmptyEntries);
			Utils.Type(Utils.KeyShort.ESCAPE);
			Utils.Type('a');
			var searchBox = GetSearchBox().FindFirstChild(a => a.ByClassName("TextBox")).AsTextBox();
			// Duplicate names are searched once; every tile shown for a name must carry exactly
			// that name.
			foreach (var uniquePartName in partNames.Distinct())
			{
				searchBox.Text = uniquePartName;
				var addPartNames =
					ExtractPartNames(GetParts());
				Assert.True(addPartNames.All(addPartName => addPartName == uniquePartName),
					"addPartNames.All (addPartName => addPartName == uniquePartName)");
			}

			foreach (var partName in partNames.Distinct())
			{
				// Upper- and lower-case queries must yield the same list of names, so search is
				// checked to ignore case.
				searchBox.Text = partName.ToUpper();
				var parts = GetParts();
				searchBox.Text = partName.ToLower();
				var addPartNames = GetParts();
				Assert.AreEqual(
					ExtractPartNames(parts),
					ExtractPartNames(addPartNames)
				);
				
			}

			// An empty query must list every part, a string of symbols must list none, and the
			// literal "Search Parts" text must match nothing but a part of that name.
			searchBox.Text = "";
			var addPartNames1 = ExtractPartNames(GetParts());
			Assert.True(partNames.All(partName => addPartNames1.Contains(partName)),
				"partNames.All (partName => addPartNames1.Contains (partName))");

			searchBox.Text = "ahsk%$$^%^&";
			Assert.True(GetParts().Length == 0,
				"GetParts ().Length == 0");
			const string query = "Search Parts";
			searchBox.Text = query;
			var parts1 = GetParts();
			Assert.True(parts1.Length == 0 || ExtractPartNames(parts1).All(a => a == query),
				"parts.Length == 0 || ExtractPartNames (parts).All (a => a == query)");
		}

		[Test(3532, "Sorting the parts by their name in the Add", Type= TestType.AUTOMATIC)]
		public void Test_C200440()
		{
			OpenAddDialog("NestingJobSample.fxjob");
			var comboBox = GetComboBox();
			comboBox.Select("Name");
			// Strings are compared with the default comparer, the same one IsSorted uses to build
			// its sorted copy.
			SortAscendingly(true);
			var ascSort =
				IsSorted(ExtractPartNames(GetParts()));
			SortAscendingly(false);
			var descSort =
				IsSorted(ExtractPartNames(GetParts()), false);
			Assert.True( ascSort && descSort,
				"ascSort && descSort");
		}

		[Test(3533, "Sorting the parts by their area in the Add", Type = TestType.AUTOMATIC)]
		public void Test_C200441()
		{
			OpenAddDialog("NestingJobSample.fxjob");
			var comboBox = GetComboBox();
			comboBox.Select("Area");

			SortAscendingly(true); 
			var ascParts = GetParts();
			
			SortAscendingly(false);
			var descParts = GetParts();
			
			Assert.True(ascParts != descParts, 
				"ascParts != decParts");
			
			SortAscendingly(true);
			// Area is not shown on the tiles, so it is recomputed as width times height from each
			// tile's size line.
			var ascSort = IsSorted(GetMeasurementProducts()); 
			
			SortAscendingly(false);
			var descSort = IsSorted(GetMeasurementProducts(), false); 
				
			Assert.True(ascSort && descSort, 
				"ascSort && descSort");
		}

		[Test(3534, "Sorting the parts by their width in the Add", Type = TestType.AUTOMATIC)]
		public void Test_C200442()
		{
			OpenAddDialog("NestingJobSample.fxjob");
			var comboBox = GetComboBox();
			comboBox.Select("Width");
			SortAscendingly(true);
			var ascSort =
				IsSorted(GetMeasurements(false));
			SortAscendingly(false);
			var descSort =
				IsSorted(GetMeasurements(false), false);
			Assert.True( ascSort && descSort,
				"ascSort && descSort");
		}

		[Test(3535, "Sorting the parts by their height in the Add", Type = TestType.AUTOMATIC)]
		public void Test_C200443()
		{
			OpenAddDialog("NestingJobSample.fxjob");
			var comboBox = GetComboBox();
			comboBox.Select("Height");
			SortAscendingly(true);
			var ascSort =
				IsSorted(GetMeasurements());
			SortAscendingly(false);
			var descSort =
				IsSorted(GetMeasurements(), false);
			Assert.True( ascSort && descSort,
				"ascSort && descSort");
		}

		[Test(3536, "Sorting the parts by their remaining quantity in the Add", Type = TestType.AUTOMATIC)]
		public void Test_C200444()
		{
			OpenAddDialog("NestingJobSample.fxjob");
			var comboBox = GetComboBox();
			comboBox.Select("Remaining Quantity");
			SortAscendingly(true);
			var ascSort =
				IsSorted(GetJobQuantityAsInt());
			SortAscendingly(false);
			var descSort =
				IsSorted(GetJobQuantityAsInt(), false);
			Assert.True(ascSort && descSort,
				"ascSort && descSort");
		}

		[Test(3537, "Add dialog thumbnail shows search bar, filters, and sort options.", Type = TestType.AUTOMATIC)]
		public void Test_C200446()
		{
			OpenAddDialog("NestingJobSample.fxjob");
			var mainWin = Utils.MainWin;
			Assert.IsNotNull(GetSearchBox(),
				"Search Box not found");
			Assert.IsNotNull(mainWin.FindFirstDescendant(a => a.ByName("Ascending")),
				"Sort option not found");
			var comboBoxItems = GetComboBox().Items;
			// Each combo box item must exist; the message names the item.
			foreach (var comboBoxItem in comboBoxItems)
				Assert.IsNotNull(comboBoxItem, comboBoxItem.Name + " element not found");
		}

		[Test(3545, "Measure point at the inside corner", Type = TestType.AUTOMATIC)]
		public void Test_C240196()
		{ 
			OpenCutFile("measurePointSample.fx");
			// Line detection is enabled on machine 97 while the sample part is open, and only then
			// is the job using the measure points opened.
			EnableDetectLine(Utils.MainWin, TESTMACHINEID2);
			OpenCutFile("MeasurePointsTestJob.fxjob");

			var glob = LayoutGlob.Open();
			glob.ClickChangeMeasurePoints();
			List<Utils.Measure> measurements =
			[
				new(25.8, 225.8)
			];
			// The measurement is converted to a screen pixel before clicking; NC output is then
			// compared with the "innercorner" reference.
			Utils.MouseClick(Utils.MeasurePtsToPixel(measurements)[0]);
			ValidateNC(ECutTestType.FJob, "innercorner", "Test_C240196");
		}

		[Test(3546, "Measure point inside a round hole", Type = TestType.AUTOMATIC)]
		public void Test_C240197()
		{ 
			OpenCutFile("measurePointSample.fx");
			EnableDetectLine(Utils.MainWin, TESTMACHINEID2);
			OpenCutFile("MeasurePointsTestJob.fxjob");

			var glob = LayoutGlob.Open();
			glob.ClickChangeMeasurePoints();
			List<Utils.Measure> measurements =
			[
				new(41, 352)
			];
			Utils.MouseClick(Utils.MeasurePtsToPixel(measurements)[0]);
			ValidateNC(ECutTestType.FJob, "roundhole", "Test_C240197");
		}

		[Test(3547, "Reloading part after setting measure point", Type = TestType.AUTOMATIC)]
		public void Test_C240199()
		{
			var filename = Utils.tempPath + "MPTJ.fxjob";
			
			OpenCutFile("measurePointSample.fx");
			EnableDetectLine(Utils.MainWin, TESTMACHINEID2);
			OpenCutFile("MeasurePointsTestJob.fxjob");
				
			Thread.Sleep(500);
			// Alt+F then 'a' opens Save As, the new path is typed, and Alt+S saves, so the later
			// reload reads this copy instead of the test data file.
			Utils.Type('f', Utils.KeyShort.ALT);
			Utils.Type('a');
			Thread.Sleep(500);
			Utils.Type(filename);
			Utils.Type('s', Utils.KeyShort.ALT);
			Thread.Sleep(500);
				
			var glob = LayoutGlob.Open();
			glob.ClickChangeMeasurePoints();
			List<Utils.Measure> measurements =
			[
				new(25.8, 225.8)
			];
			// Two measure points are set, at the inside corner and in the round hole, before the
			// part is saved and closed.
			Utils.MouseClick(Utils.MeasurePtsToPixel(measurements)[0]);
			measurements =
			[
				new(41, 352)
			];
			Utils.MouseClick(Utils.MeasurePtsToPixel(measurements)[0]);
			Utils.SaveThisPart();
			Utils.ClosePart();

			// Reopening the saved copy checks that both measure points survive a reload, and the
			// copy is deleted afterwards.
			Utils.OpenJobOrLayout(filename);
			Thread.Sleep(500);
			ValidateNC(ECutTestType.FJob, "reload", "Test_C240199");
			File.Delete(filename);

		}
		/// <summary>
		/// Starts the application when it is not running, then clicks the toolbar's new job button.
		/// A non-empty name is typed into the dialog and OK is pressed. When the dialog is not
		/// found, both steps are skipped and the method still waits for the job window.
		/// </summary>
		internal static AutomationElement CreateNewJob(string name = "")
		{
			if (!Utils.IsRunning()) Utils.OpenFlux();

			var mainWin = Utils.MainWin;
			mainWin.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("new job")).Click();
			var dlg = mainWin.FindFirstChild(a => a.ByName("NewJobDlg"));

			if (dlg != null && !string.IsNullOrEmpty(name)) Utils.Type(name);

			dlg?.FindFirstChild(a => a.ByName("OK").And(a.ByControlType(FlaUI.Core.Definitions.ControlType.Button)))
				.Click();
			return Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
		}

		public static void CheckPartsCountInLayout(int expectedPartsCount, int layoutIdx = 0)
		{
			// Clicking a layout's image makes it the current layout, so the script reads the part
			// count of that layout; layoutIdx counts from 0.
			Utils.MainWin.FindFirstChild("NewJobWindow")
				.FindFirstChild("cPatternsList").FindChildAt(layoutIdx)
				.FindFirstChild(a => a.ByClassName("Image")).Click();
			// The count comes back as a string, so the expected value is compared as a string too.
			Assert.AreEqual(Utils.RunScriptWithOutput("var result = Flux.Layout.Current.PartCount.ToString();"),
				expectedPartsCount.ToString());
		}

		/// <summary>
		/// Keeps only the first line of each tile name and drops its first three characters; a
		/// first line shorter than three characters makes the slice throw.
		/// </summary>
		private static string[] ExtractPartNames(AutomationElement[] parts)
			=> parts.Select(a => a.Name.Split('\n', 2)[0][3..]).ToArray();

		/// <summary>
		/// Returns the first combo box anywhere under the main window, which in the Add dialog is
		/// the sort field selector.
		/// </summary>
		private static ComboBox GetComboBox() => Utils.FindElement(() => Utils.MainWin 
			.FindFirstDescendant(a => a.ByControlType(FlaUI.Core.Definitions.ControlType.ComboBox))).AsComboBox();

		/// <summary>
		/// Reads the tile's second line as WxH; "400x200" gives 400 for width and 200 for height.
		/// float.Parse follows the current culture's decimal separator.
		/// </summary>
		private static float[] GetMeasurements(bool height = true)
		{
			var parts = GetParts();
			var len = parts.Length;
			var measurement = new float[len];
			for (int i = 0; i < len; i++)
			{
				var size = parts[i].Name.Split('\n', 3)[1].Split('x');
				measurement[i] = float.Parse(height ? size[1] : size[0]);
			}

			return measurement;
		}

		/// <summary>
		/// Polls without pause or timeout until the job window has at least one child, so its tabs
		/// are loaded before the caller clicks them.
		/// </summary>
		private static AutomationElement GetNewJobWindow()
		{
			AutomationElement job;
			do
			{
				job = Utils.MainWin.FindFirstChild("NewJobWindow");
			} while (job.FindAllChildren().Length == 0);

			return job;
		}

		private static AutomationElement GetSearchBox() => Utils.FindElement(() => Utils.MainWin
			.FindFirstDescendant(a => a.ByClassName("FXSearchBox")));

		/// <summary>
		/// The "Ascending" toggle controls sort direction; SortAscendingly sets its state directly
		/// rather than clicking it.
		/// </summary>
		private static CheckBox GetSortToggleCheckBox() => Utils.MainWin
			.FindFirstDescendant(a => a.ByName("Ascending")).AsCheckBox();

		/// <summary>
		/// Tiles are read from the first ScrollViewer under the main window, so this expects the
		/// Add dialog's list to be the first one in tree order.
		/// </summary>
		private static AutomationElement[] GetParts()
			=> Utils.MainWin
				.FindFirstDescendant(a => a.ByClassName("ScrollViewer"))
				.FindAllChildren(a => a.ByClassName("TextBlock"));

		/// <summary>
		/// Compares the array with an ordered copy of itself. Equal neighbours keep their order
		/// because OrderBy is stable, so duplicates still count as sorted, and an empty array is
		/// sorted.
		/// </summary>
		private static bool IsSorted<T>(T[] array, bool ascending = true) where T : IComparable<T> 
			=> array.SequenceEqual(ascending
			? array.OrderBy(x => x)
			: array.OrderByDescending(x => x));

		/// <summary>
		/// Escape clears any open prompt so that 'a' reaches the job window and opens the Add
		/// dialog.
		/// </summary>
		private static void OpenAddDialog(string fileName)
		{
			OpenJob(fileName);
			Utils.Type(Utils.KeyShort.ESCAPE);
			Utils.Type('a');
		}

		private static void OpenJob(string fileName)
			=> Utils.OpenJobOrLayout(Utils.tData + fileName);

		private static void SortAscendingly(bool b)
		{
			var sortToggle = GetSortToggleCheckBox();
			sortToggle.IsToggled = b;
		}

		/// <summary>
		/// Nesting is treated as finished once the first layout appears in cPatternsList; waitTime
		/// is passed to Utils.FindElement as its timeout.
		/// </summary>
		internal static void WaitTillNestingCompletes(int waitTime = 6)
		{
			var newJobWin = Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
			Utils.FindElement(
				() => newJobWin.FindFirstChild("cPatternsList").FindFirstChild(),
				timeout: waitTime,
				timeOutMsg: "Nesting did not complete within the given timeout time. So kindly increase it."
			);
		}

		private static void SwitchToLayoutPage()
		{
			// Escape first so a pending edit or popup does not swallow the 'l' shortcut; the page
			// counts as open once the add layout button is found.
			Utils.Type(Utils.KeyShort.ESCAPE);
			var newJobWindow = Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
			Utils.Type('l');

			Utils.FindElement(() => newJobWindow.FindFirstChild("cAddLayout"), timeOutMsg: "Layout page was not opened");
		}
		internal static AutomationElement GetPartsTable(AutomationElement job = null)
		{
			// With no job passed in, the current job window is looked up; the table's first child
			// holds the rows.
			job ??= Utils.MainWin.FindFirstChild("NewJobWindow");
			return job.FindFirstChild(a => a.ByClassName("PartsTable")).FindFirstChild();
		}

		internal static float[] GetMeasurementProducts()
		{
			// Widths and heights come from two separate reads of the tiles, so the list must not
			// change in between; a 400x200 tile gives 80000.
			var measurements = GetMeasurements(false);
			var heights = GetMeasurements();
			return measurements.Select((w, i) => w * heights[i]).ToArray();
		}

		internal static int[] GetJobQuantityAsInt()
		{
			var parts = GetParts();
			var len = parts.Length;
			var jobQuantity = new int[len];
			for (int i = 0; i < len; i++)
			{
				// Takes the third line and parses from the first '-' or '+' to its end; "+5" gives
				// 5 and "-3" gives -3, while a line with neither gives 0. The text after the sign
				// must be a plain integer.
				var qtySection = parts[i].Name.Split('\n', 4)[2];
				var symbolIdx = qtySection.IndexOfAny(['-', '+']);
				jobQuantity[i] = symbolIdx >= 0 ? int.Parse(qtySection[symbolIdx..]) : 0;
			}

			return jobQuantity;
		}
	}
}
