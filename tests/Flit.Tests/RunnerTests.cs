/*
 * Runs fixtures of known behavior through TestRunner and checks what it reports. Gather, Told,
 * Answer and FailedFile come from the RunnerTest base class. Told collects the (phase, name, id)
 * calls made to the monitor, and Answer decides what the monitor returns. The tests check the
 * order of lifecycle calls, the outcome given to expected exceptions, tags, skips and throwing
 * setup or cleanup, stopping on failure, the failed file, the skip file, the callback overload of
 * RunTests, and the two list modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flit;
using Xunit;
using Assert = Xunit.Assert;

namespace FlitTests;

public class RunnerTests : RunnerTest
{
    [TestFixture(900, "Sample fixture", Module = "Sample")]
    public class SampleFixture
    {
        [Test(901, "passes")]
        public void Passes() { }

        [Test(902, "fails")]
        public void Fails() => Flit.Assert.Fail("broken");
    }

    [TestFixture(910, "Lifecycle", Module = "Order")]
    public class Lifecycle : IDisposable
    {
        /// <summary>
        /// Static, because the runner creates the fixture instance itself. The Fact clears it
        /// before the run.
        /// </summary>
        public static readonly List<string> Log = new();

        [FixtureInitialize] public void FixtureInitialize() => Log.Add("FixtureInitialize");
        [TestInitialize] public void TestInitialize() => Log.Add("TestInitialize");
        [Test(911, "test")] public void Test() => Log.Add("Test");
        [TestCleanUp] public void TestCleanUp() => Log.Add("TestCleanUp");
        [FixtureCleanUp] public void FixtureCleanUp() => Log.Add("FixtureCleanUp");
        /// <summary>
        /// Dispose is logged last, after FixtureCleanUp.
        /// </summary>
        public void Dispose() => Log.Add("Dispose");
    }

    [TestFixture(930, "Expectations", Module = "Run")]
    public class Expectations
    {
        [Test(931, "expected thrown")]
        [ExpectedException("System.InvalidOperationException")]
        public void Thrown() => throw new InvalidOperationException();

        [Test(932, "expected not thrown")]
        [ExpectedException("System.InvalidOperationException")]
        public void NotThrown() { }

        [Test(933, "expected with the wrong tag")]
        [ExpectedException("System.InvalidOperationException", TestTag = "mine")]
        public void WrongTag() => throw Tagged("other");

        [Test(934, "expected with its tag")]
        [ExpectedException("System.InvalidOperationException", TestTag = "mine")]
        public void RightTag() => throw Tagged("mine");

        [Test(935, "crashes")]
        public void Crashes() => throw new ArgumentException("bad");

        [Test(936, "skipped", Skip = true)]
        public void Skipped() { }

        private static Exception Tagged(string tag)
        {
            var e = new InvalidOperationException();
            // The runner compares the "TestTag" entry in the exception's Data with the TestTag of
            // the ExpectedException attribute.
            e.Data["TestTag"] = tag;
            return e;
        }
    }

    [TestFixture(940, "Broken constructor", Module = "Run")]
    public class BrokenConstructor
    {
        /// <summary>
        /// The constructor throws, so the fixture crashes before any test can run.
        /// </summary>
        public BrokenConstructor() => throw new InvalidOperationException("no fixture");

        [Test(941, "never runs")]
        public void NeverRuns() { }
    }

    [TestFixture(950, "Broken initialize", Module = "Throw")]
    public class BrokenInitialize
    {
        [FixtureInitialize] public void FixtureInitialize() => throw new InvalidOperationException("no setup");
        [Test(951, "never runs")] public void NeverRuns() { }
    }

    [TestFixture(955, "Broken cleanup", Module = "Throw")]
    public class BrokenCleanUp : IDisposable
    {
        /// <summary>
        /// Static so the Fact can see it after the runner has disposed the instance. The Fact
        /// resets it before each run.
        /// </summary>
        public static bool Disposed;
        [Test(956, "passes until its cleanup")] public void Passes() { }
        [TestCleanUp] public void TestCleanUp() => throw new InvalidOperationException("no test cleanup");
        [FixtureCleanUp] public void FixtureCleanUp() => throw new InvalidOperationException("no fixture cleanup");
        public void Dispose() => Disposed = true;
    }

    [Fact]
    public void GatheredFixtureRunsAndTellsTheMonitorEachPhase()
    {
        var runner = Gather("Sample");
        runner.RunTests();

        Assert.Equal(new[]
        {
            (TestRunner.Phase.FixturePrefix, "Sample fixture [Sample]", 900),
            (TestRunner.Phase.TestExecute, "passes", 901),
            (TestRunner.Phase.TestPassed, "passes", 901),
            (TestRunner.Phase.TestExecute, "fails", 902),
            (TestRunner.Phase.TestFailed, "fails", 902),
            (TestRunner.Phase.RunComplete, "", 0),
        }, Told.ToArray());
        // LastException holds the most recent failure, here the Fail("broken") from test 902.
        Assert.Equal("broken", runner.LastException.Message);
        // After the run, the failed file is rewritten to hold the ids of the tests that failed.
        Assert.Equal(new[] { "902" }, File.ReadAllLines(FailedFile));
    }

    [Fact]
    public void LifecycleMethodsRunInOrderAndTheSuffixNamesTheFixtureId()
    {
        Lifecycle.Log.Clear();
        Gather("Order").RunTests();

        Assert.Equal(new[] { "FixtureInitialize", "TestInitialize", "Test", "TestCleanUp", "FixtureCleanUp", "Dispose" }, Lifecycle.Log);
        Assert.Contains((TestRunner.Phase.FixtureSuffix, "Lifecycle [Order]", 910), Told);
    }

    [Fact]
    public void ExpectedExceptionsTagsSkipsAndBrokenFixturesGiveTheirPhases()
    {
        var runner = Gather("Run");
        runner.RunTests();

        // Ids 900-level fixtures and tests differ, so keying by id maps each test, and fixture
        // 940, to its final phase.
        var outcome = Told.Where(a => a.Phase != TestRunner.Phase.TestExecute && a.Phase != TestRunner.Phase.FixturePrefix).ToDictionary(a => a.Id, a => a.Phase);
        Assert.Equal(TestRunner.Phase.TestPassed, outcome[931]);
        Assert.Equal(TestRunner.Phase.TestFailed, outcome[932]);
        Assert.Equal(TestRunner.Phase.TestCrash, outcome[933]);
        Assert.Equal(TestRunner.Phase.TestPassed, outcome[934]);
        Assert.Equal(TestRunner.Phase.TestCrash, outcome[935]);
        Assert.Equal(TestRunner.Phase.TestSkip, outcome[936]);
        Assert.Equal(TestRunner.Phase.FixtureCrash, outcome[940]);
        Assert.False(outcome.ContainsKey(941));
        // Both failures and crashes go into the failed file. Passes and skips do not.
        Assert.Equal(new[] { 932, 933, 935 }, File.ReadAllLines(FailedFile).Select(int.Parse).OrderBy(a => a));
    }

    [Fact]
    public void ThrowingLifecycleMethodsCrashTheirFixtureOrTestAndTheRunGoesOn()
    {
        BrokenCleanUp.Disposed = false;
        Gather("Throw").RunTests();

        // When FixtureInitialize throws, the fixture crashes and its test is never announced.
        Assert.Contains((TestRunner.Phase.FixtureCrash, "Broken initialize [Throw]", 950), Told);
        Assert.DoesNotContain(Told, a => a.Id == 951);
        // A TestCleanUp that throws turns a passing test into a crash. A FixtureCleanUp that
        // throws crashes the fixture, yet Dispose still runs and the run reaches RunComplete.
        Assert.Contains((TestRunner.Phase.TestCrash, "passes until its cleanup", 956), Told);
        Assert.Contains((TestRunner.Phase.FixtureCrash, "Broken cleanup [Throw]", 955), Told);
        Assert.True(BrokenCleanUp.Disposed);
        Assert.Equal(TestRunner.Phase.RunComplete, Told[^1].Phase);
    }

    [Fact]
    public void ExpectedExceptionNotThrownFailsNamingIt()
    {
        TestRunner.OnlyThese = new[] { 932 };
        var runner = Gather("Run");
        runner.RunTests();

        // When the expected exception is never thrown, the failure message names its type.
        Assert.Equal("Expected exception System.InvalidOperationException not thrown", runner.LastException.Message);
    }

    [Fact]
    public void SkipFileSkipsTheIdsItLists()
    {
        TestRunner.SkipFilePath = Path.GetTempFileName();
        // Each line begins with the id to skip, and any text may follow. A line without a leading
        // number does not stop the run.
        File.WriteAllLines(TestRunner.SkipFilePath, new[] { "931 flaky", "not a number" });
        Gather("Run").RunTests();
        File.Delete(TestRunner.SkipFilePath);

        Assert.Contains((TestRunner.Phase.TestSkip, "expected thrown", 931), Told);
    }

    [Fact]
    public void StopOnFailureEndsTheRunAtTheFirstFailureOfAnyKind()
    {
        TestRunner.StopOnFailure = true;
        Gather("Run").RunTests();

        // 931 passes and 932 is the first failure, so RunComplete follows immediately and no later
        // test runs.
        Assert.Equal((TestRunner.Phase.TestFailed, "expected not thrown", 932), Told[^2]);
        Assert.Equal(TestRunner.Phase.RunComplete, Told[^1].Phase);
    }

    [Fact]
    public void MonitorAnsweringFalseStopsTheRunAndLeavesTheFailedFileAlone()
    {
        File.WriteAllLines(FailedFile, new[] { "1" });
        // The monitor returns false at the first TestFailed. The run ends there, with no
        // RunComplete and no rewrite of the failed file.
        Answer = phase => phase != TestRunner.Phase.TestFailed;
        Gather("Run").RunTests();

        Assert.Equal(TestRunner.Phase.TestFailed, Told[^1].Phase);
        Assert.Equal(new[] { "1" }, File.ReadAllLines(FailedFile));
    }

    /// <summary>
    /// Records every callback as a line of text, so the test can compare the whole sequence.
    /// </summary>
    private class Callback : ITestCallback
    {
        public readonly List<string> Calls = new();
        public void OnRunningTest(Test test) => Calls.Add($"running {test.Id}");
        public void OnFixtureError(Fixture fixture, string text, Exception e) => Calls.Add($"{text} {fixture.Id}");
        public void OnTestError(Test test, string text, Exception e) => Calls.Add($"{text} {test.Id}");
        public void OnTestFinished(Test test, bool iPassed) => Calls.Add($"finished {test.Id} {iPassed}");
    }

    [Fact]
    public void GivenTestsRunWithACallback()
    {
        var runner = Gather("Run");
        // The selection includes 941, which belongs to fixture 940, whose constructor throws.
        var tests = runner.Fixtures.SelectMany(a => a.Tests).Where(a => a.Id is 931 or 932 or 933 or 941).OrderBy(a => a.Id);
        var callback = new Callback();
        runner.RunTests(tests, callback);

        // 932 is reported as "Unexpected" because its expected exception did not occur. On this
        // path, a fixture that fails to construct is reported, and its test is still started and
        // then crashes.
        Assert.Equal(new[]
        {
            "running 931", "finished 931 True",
            "running 932", "Unexpected 932",
            "running 933", "Test crashed 933",
            "Error constructing test-fixture 940", "running 941", "Test crashed 941",
        }, callback.Calls);
    }

    [Fact]
    public void ShowFixturesAndShowSkippedTestsTellTheMonitor()
    {
        var runner = Gather("Run");
        runner.ShowFixtures();
        // Only the fixtures of module Run are listed, each reported as a FixturePrefix.
        Assert.Equal(new[] { 930, 940 }, Told.Select(a => a.Id).OrderBy(a => a));
        Assert.All(Told, a => Assert.Equal(TestRunner.Phase.FixturePrefix, a.Phase));

        Told.Clear();
        runner.ShowSkippedTests();
        // Here the fixture is named without its module in brackets, and the closing TestSkip
        // carries id 0 instead of the test's id.
        Assert.Equal(new[]
        {
            (TestRunner.Phase.FixturePrefix, "Expectations", 930),
            (TestRunner.Phase.TestExecute, "skipped", 936),
            (TestRunner.Phase.TestSkip, "skipped", 0),
        }, Told.ToArray());
    }
}
