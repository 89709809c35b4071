using System;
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
        Assert.Equal("broken", runner.LastException.Message);
    }
}
