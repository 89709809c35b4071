/*
 * Turns command-line switches into the static options of the Flit TestRunner, then gathers the
 * fixtures in this assembly and lists them, shows the skipped tests, or runs them. During a run,
 * OnPhase receives each phase through the runner's Monitor event. It prints a line for the phase
 * and updates the static passed and failed counters. It also calls AddResult, which stores case
 * results only when -run supplied a run id. After the run, Main sends those results through Utils,
 * closes Flux unless -nokill was given, and returns exit code 1 if any test failed or crashed.
 */
using System.Reflection;
using Flit;

namespace FluxTester;

internal static class Program
{
    /// <summary>
    /// Shared by OnPhase, which counts outcomes, and Main, which picks the exit code and prints the
    /// totals when RunComplete arrives.
    /// </summary>
    private static int passed = 0;
    private static int failed = 0;
    /// <summary>
    /// Filled by AddResult only while Utils.runID is set, and sent by Main once the run ends.
    /// </summary>
    private static readonly List<Utils.TestResult> results = [];

    /// <summary>
    /// Sets the runner's options from the command line, gathers this assembly's fixtures, then lists or runs them
    /// </summary>
    private static int Main(string[] args)
    {
        var ids = new List<int>();
        // Switches that take a value read it with ++i, so the loop continues after the value. If a
        // value switch is the last argument, args[++i] throws IndexOutOfRangeException.
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i].ToLowerInvariant())
            {
                case "-list": TestRunner.ListFixtures = true; break;
                case "-skipped": TestRunner.ShowSkipped = true; break;
                case "-module": TestRunner.Module = args[++i]; break;
                case "-skipmodule": TestRunner.SkipModule = args[++i]; break;
                case "-find": TestRunner.FindText = args[++i]; break;
                // The name is matched against TestType without regard to case, so "smoke" and
                // "Smoke" give the same value. An unknown name makes Enum.Parse throw.
                case "-type": TestRunner.TestType = Enum.Parse<TestType>(args[++i], true); break;
                case "-failed": TestRunner.RunOnlyFailed = true; break;
                case "-regen": TestRunner.Regenerate = true; break;
                case "-stop": TestRunner.StopOnFailure = true; break;
                case "-windiff": TestRunner.RunWindiff = true; TestRunner.WindiffPath = args[++i]; break;
                case "-skipfile": TestRunner.SkipFilePath = args[++i]; break;
                case "-nokill": TestRunner.NoKill = true; break;
                case "-run": Utils.runID = args[++i]; break;
                // Anything that is not a switch must be an id, and int.Parse throws on other text.
                // GatherTests shows that a negative id such as -925 selects all tests of fixture
                // 925.
                default: ids.Add(int.Parse(args[i])); break;
            }
        }
        TestRunner.OnlyThese = [.. ids];

        var runner = new TestRunner();
        // OnPhase always returns true. RunnerTests shows that a false answer stops the run, so a
        // run started here is never stopped by the monitor.
        runner.Monitor += OnPhase;
        runner.GatherTests(Assembly.GetExecutingAssembly());

        // -list takes priority over -skipped, and both only print. In those modes no test runs, no
        // results are sent and Flux is not closed.
        if (TestRunner.ListFixtures)
            runner.ShowFixtures();
        else if (TestRunner.ShowSkipped)
            runner.ShowSkippedTests();
        else
        {
            runner.RunTests();
            if (Utils.runID != string.Empty)
                Utils.SetResults(results);
            if (!TestRunner.NoKill)
                Utils.ForceCloseFlux();
        }

        // Crashes raise failed as well, so either kind of failure gives exit code 1. Skips leave
        // the code at 0.
        return failed > 0 ? 1 : 0;
    }

    /// <summary>
    /// Prints each phase of the run and keeps the result of each test case
    /// </summary>
    private static bool OnPhase(TestRunner runner, TestRunner.Phase phase, string name, int id)
    {
        switch (phase)
        {
            case TestRunner.Phase.FixturePrefix:
                Console.WriteLine($"{id} {name}");
                break;
            case TestRunner.Phase.TestExecute:
                Console.WriteLine($"  {id} {name}");
                break;
            case TestRunner.Phase.TestPassed:
                passed++;
                Console.WriteLine("    passed");
                AddResult(runner, id, Utils.TestStatus.Passed, "");
                break;
            case TestRunner.Phase.TestFailed:
                failed++;
                // An assertion failure prints all of its messages joined with newlines. Any other
                // exception prints its full ToString text.
                var messages = runner.LastException is AssertFailedException e ? string.Join("\n", e.Messages) : $"{runner.LastException}";
                Console.WriteLine($"    FAILED: {messages}");
                AddResult(runner, id, Utils.TestStatus.Failed, messages);
                break;
            case TestRunner.Phase.TestCrash:
                failed++;
                Console.WriteLine($"    CRASHED: {runner.LastException}");
                // The console shows the whole exception, but the stored result keeps only its
                // Message, or empty text when LastException is null.
                AddResult(runner, id, Utils.TestStatus.Crashed, $"{runner.LastException?.Message}");
                break;
            case TestRunner.Phase.TestSkip:
                Console.WriteLine("    skipped");
                AddResult(runner, id, Utils.TestStatus.Skipped, "");
                break;
            // Fixture crashes belong to no test id, so nothing is recorded for them.
            case TestRunner.Phase.FixtureCrash:
                Console.WriteLine($"  fixture {id} {name} CRASHED: {runner.LastException}");
                break;
            case TestRunner.Phase.RunComplete:
                Console.WriteLine($"{passed} passed, {failed} failed");
                break;
        }
        return true;
    }

    /// <summary>
    /// A test whose method is named Test_C{case id} gives a result for that case
    /// </summary>
    private static void AddResult(TestRunner runner, int id, Utils.TestStatus status, string message)
    {
        if (Utils.runID == string.Empty)
            return;
        // Searches every gathered fixture and takes the first test with this id. GatherTests shows
        // that ids can repeat.
        var test = runner.Fixtures.SelectMany(a => a.Tests).FirstOrDefault(a => a.Id == id);
        // For a method named Test_C123, Name[6..] is "123" and the case id is 123. A name such as
        // Test_Cx fails TryParse and adds no result.
        if (test != null && test.Method.Name.StartsWith("Test_C") && int.TryParse(test.Method.Name[6..], out var caseId))
            results.Add(new Utils.TestResult(caseId, status, message));
    }
}
