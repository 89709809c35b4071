/*
 * Checks how TestRunner gathers and filters fixtures from their attributes. The nested classes
 * give fixtures in two modules, Filter and Dup, with test ids, types and names chosen so that each
 * Fact can predict what Gather keeps. Each Fact sets the static options of the runner, such as
 * SkipModule, OnlyThese, TestType, FindText and RunOnlyFailed. It then gathers with a module
 * filter and compares the resulting ids.
 */
using System;
using System.IO;
using System.Linq;
using Flit;
using Xunit;
using Assert = Xunit.Assert;

namespace FlitTests;

public class GatherTests : RunnerTest
{
    [TestFixture(920, "Filter A", Module = "Filter", Subsystem = "A")]
    public class FilterA
    {
        [Test(921, "smoke one", Type = TestType.Smoke)]
        public void One() { }

        [Test(922, "find me", Type = TestType.Regression)]
        public void Two() { }
    }

    [TestFixture(925, "Filter B", Module = "Filter", Subsystem = "B")]
    public class FilterB
    {
        /// <summary>
        /// The type is a flag set, so this test has both bits. A Smoke filter keeps it, as
        /// TypeMaskKeepsTestsSharingABit shows.
        /// </summary>
        [Test(926, "smoke and regression", Type = TestType.Smoke | TestType.Regression)]
        public void Three() { }

        [Test(927, "other")]
        public void Four() { }
    }

    [TestFixture(928, "Duplicates", Module = "Dup")]
    public class Duplicates
    {
        [Test(929, "first")]
        public void First() { }

        [Test(929, "second")]
        public void Second() { }
    }

    [Fact]
    public void GatherFindsFixturesAndTestsSortedAndTheNextFreeId()
    {
        var runner = Gather(null);

        Assert.Equal(new[] { 921, 922 }, runner.Fixtures.Single(a => a.Id == 920).Tests.Select(a => a.Id).OrderBy(a => a));
        var order = runner.Fixtures.Select(a => (a.Module, a.Subsystem)).ToList();
        // The fixtures arrive sorted by module and then by subsystem.
        Assert.Equal(order.OrderBy(a => a.Module).ThenBy(a => a.Subsystem), order);
        // NextID is one past the largest test id gathered.
        Assert.Equal(Ids(runner).Max() + 1, runner.NextID);
    }

    [Fact]
    public void ModuleFilterTakesAModuleOrAModuleAndSubsystemIgnoringCase()
    {
        Assert.Equal(new[] { 921, 922, 926, 927 }, Ids(Gather("FILTER")).OrderBy(a => a));
        // "module.subsystem" narrows the filter to a single subsystem. Case is ignored in both
        // parts.
        Assert.Equal(new[] { 926, 927 }, Ids(Gather("filter.b")).OrderBy(a => a));
    }

    [Fact]
    public void SkipModuleLeavesItsFixturesOut()
    {
        TestRunner.SkipModule = "filter";
        Assert.DoesNotContain(Gather(null).Fixtures, a => a.Module == "Filter");
    }

    [Fact]
    public void OnlyTheseSelectsTestsAndNegativeIdsWholeFixturesDroppingEmptyOnes()
    {
        TestRunner.OnlyThese = new[] { 921 };
        // Fixture 925 has none of the chosen tests, so it is dropped rather than kept empty.
        Assert.Equal(new[] { 920 }, Gather("Filter").Fixtures.Select(a => a.Id));

        TestRunner.OnlyThese = new[] { 921, -925 };
        // -925 brings in every test of fixture 925 (926 and 927), along with test 921 chosen by
        // its own id.
        Assert.Equal(new[] { 921, 926, 927 }, Ids(Gather("Filter")).OrderBy(a => a));
    }

    [Fact]
    public void TypeMaskKeepsTestsSharingABit()
    {
        TestRunner.TestType = TestType.Smoke;
        Assert.Equal(new[] { 921, 926 }, Ids(Gather("Filter")).OrderBy(a => a));
    }

    [Fact]
    public void FindTextMatchesTheNameIgnoringCase()
    {
        TestRunner.FindText = "FIND";
        Assert.Equal(new[] { 922 }, Ids(Gather("Filter")));
    }

    [Fact]
    public void RunOnlyFailedTakesTheIdsOfTheFailedFile()
    {
        // The failed file lists one test id per line. Only those tests stay.
        File.WriteAllLines(FailedFile, new[] { "922", "926" });
        TestRunner.RunOnlyFailed = true;
        Assert.Equal(new[] { 922, 926 }, Ids(Gather("Filter")).OrderBy(a => a));
    }

    [Fact]
    public void DuplicatedIdIsReportedAndKept()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Gather writes the duplicate warning to the console, which is captured here. The finally
        // block restores the console so that later tests print normally.
        Console.SetOut(output);
        try
        {
            // Both tests with id 929 are kept. The duplicate is only reported, not removed.
            Assert.Equal(new[] { 929, 929 }, Ids(Gather("Dup")));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Test ID 929 duplicated!", output.ToString());
    }
}
