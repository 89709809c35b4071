/*
 * Gives each xUnit test a freshly reset TestRunner. Construction and disposal both clear its
 * static options, the failed-ID file and the private failed set. Gather then builds a runner for
 * one module, logging each monitor call into Told and answering with Answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Flit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlitTests;

/// <summary>
/// Resets TestRunner's static options around each test, and records what the monitor is told.
/// </summary>
public abstract class RunnerTest : IDisposable
{
    protected const string FailedFile = "c:\\mm\\bin\\failed.txt";
    protected readonly List<(TestRunner.Phase Phase, string Name, int Id)> Told = new();
    /// <summary>
    /// By default every phase is answered true; a test can reassign this to change what the runner
    /// receives.
    /// </summary>
    protected Func<TestRunner.Phase, bool> Answer = _ => true;

    protected RunnerTest() => Reset();

    public void Dispose() => Reset();

    private static void Reset()
    {
        TestRunner.Module = null;
        TestRunner.SkipModule = null;
        TestRunner.FindText = null;
        TestRunner.OnlyThese = null;
        TestRunner.TestType = TestType.None;
        TestRunner.RunOnlyFailed = false;
        TestRunner.Regenerate = false;
        TestRunner.StopOnFailure = false;
        TestRunner.RunWindiff = false;
        TestRunner.SkipFilePath = null;
        File.Delete(FailedFile);
        // The failed-ID set is static and private: it is emptied so each test starts from no failures.
        ((HashSet<int>)typeof(TestRunner).GetField("Failed", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
    }

    protected TestRunner Gather(string module)
    {
        TestRunner.Module = module;
        var runner = new TestRunner();
        // The handler is attached before gathering, so monitor calls made during GatherTests are
        // recorded.
        runner.Monitor += (r, phase, name, id) => { Told.Add((phase, name, id)); return Answer(phase); };
        runner.GatherTests(typeof(RunnerTest).Assembly);
        return runner;
    }

    /// <summary>
    /// Returns test IDs flattened in fixture order, then test order within each fixture.
    /// </summary>
    protected static int[] Ids(TestRunner runner) => runner.Fixtures.SelectMany(a => a.Tests).Select(a => a.Id).ToArray();

}
