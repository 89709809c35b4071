/*
 * Finds test fixtures and tests in an assembly by reflection and runs them. Each step is reported
 * either through the Monitor event or through an ITestCallback object. GatherTests fills the
 * fixture list, filtering by module, skip marks, text, IDs and test type taken from static
 * settings, and it loads the IDs of earlier failures from a fixed file. The parameterless RunTests
 * builds each fixture, runs its initialize, test, teardown and cleanup methods, and sorts every
 * outcome into pass, assertion failure, expected exception or crash. Failed IDs are kept in a
 * static set and written back to that file when the fixture loop ends without an early return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Flit
{
	/// <summary>
	/// Used by the callback-driven RunTests. Each test gets one OnRunningTest and then exactly one
	/// of OnTestFinished or OnTestError. OnFixtureError is raised when building or disposing a
	/// fixture throws.
	/// </summary>
	public interface ITestCallback
	{
		void						OnRunningTest(Test test);
		void						OnFixtureError(Fixture fixture, string text, Exception e);
		void						OnTestError(Test test, string text, Exception e);
		/// <summary>
		/// iPassed is false for an assertion failure, and true for normal completion or for a
		/// matching expected exception.
		/// </summary>
		void						OnTestFinished(Test test, bool iPassed);
	}

	/// <summary>
	/// If this returns false, the parameterless RunTests returns at once, so the failed-ID file is
	/// not written and RunComplete is not sent. The id is a fixture or test ID, or 0.
	/// </summary>
	public delegate bool TestRunMonitor(TestRunner runner, TestRunner.Phase phase, string name, int id);

	/// <summary>
	/// GatherTests keeps a test when its Type shares at least one bit with the TestRunner.TestType
	/// filter. For example, a filter of Regression | Smoke (1 | 8 = 9) keeps a test marked only
	/// Smoke.
	/// </summary>
	[Flags]
	public enum TestType : long
	{
		None				= 0,
		Regression			= 1,
		Functional			= 4,
		Smoke				= 8,
		Sanity				= 16,
		Other				= 32,
		Acceptance			= 64,
		Accessibility		= 128,
		Compatibility		= 256,
		Destructive			= 512,
		Performance			= 1024,
		Usability			= 2048,
		// Names the fixtures use. Each has a bit of its own, but a name that is another case or form
		// of a word already listed takes that one's value: the 64 bits of long hold no more.
		Manual				= 2,
		DevOnly				= 1L << 12,
		UITest				= 1L << 13,
		Automated			= 1L << 14,
		Static				= 1L << 15,
		NewTest				= 1L << 16,
		Verification		= 1L << 17,
		JSON				= 1L << 18,
		Integration			= 1L << 19,
		FoldTech			= 1L << 20,
		SemiAutomated		= 1L << 21,
		Normal				= 1L << 22,
		Full				= 1L << 23,
		Interactive			= 1L << 24,
		Gulp				= 1L << 25,
		Remote				= 1L << 26,
		Unit				= 1L << 27,
		Extended			= 1L << 28,
		Crash				= 1L << 29,
		FluxDLL				= 1L << 30,
		FixedManual			= 1L << 31,
		Approved			= 1L << 32,
		Simple				= 1L << 33,
		RegressionNightly	= 1L << 34,
		HalfGulp			= 1L << 35,
		Slow				= 1L << 36,
		BeakOnly			= 1L << 37,
		Widget				= 1L << 38,
		Unstable			= 1L << 39,
		KnownFailure		= 1L << 40,
		Feature				= 1L << 41,
		ControlledTest		= 1L << 42,
		Closecase			= 1L << 43,
		PGOnly				= 1L << 44,
		EndToEnd			= 1L << 45,
		Draft				= 1L << 46,
		Catalog				= 1L << 47,
		Bug					= 1L << 48,
		AutoManual			= 1L << 49,
		Sip					= 1L << 50,
		SelectionTest		= 1L << 51,
		Reverse				= 1L << 52,
		Regularity			= 1L << 53,
		Quick				= 1L << 54,
		MathGeometryLogic	= 1L << 55,
		Long				= 1L << 56,
		Learning			= 1L << 57,
		Ignore				= 1L << 58,
		Flux				= 1L << 59,
		Fast				= 1L << 60,
		FailsInAire			= 1L << 61,
		Broken				= 1L << 62,
		/// <summary>
		/// Bit 63 is the sign bit of long, so BVT is negative when read as a number.
		/// </summary>
		BVT					= 1L << 63,
		/// <summary>
		/// The aliases below have no bit of their own. Automatic, AUTOMATIC, AutomatedTest and
		/// AutoMation all equal Automated, so filtering by any of them matches the same tests.
		/// </summary>
		Automatic			= Automated,
		AUTOMATIC			= Automatic,
		AutomatedTest		= Automated,
		UI					= UITest,
		Crasher				= Crash,
		RegressionSuite		= Regression,
		FullGulp			= Gulp,
		Development			= DevOnly,
		Destructible		= Destructive,
		AutoMation			= Automated,
		/// <summary>
		/// -1 sets all 64 bits, so as a filter it matches any test whose Type is nonzero.
		/// </summary>
		Any					= -1
	}

	public class TestRunner
	{
		/// <summary>
		/// For a test the order is TestExecute, then one of TestSkip, TestPassed, TestFailed or
		/// TestCrash. A fixture gets FixturePrefix before its tests, and may get FixtureCrash or
		/// FixtureSuffix.
		/// </summary>
		public enum Phase
		{
			GatherFixture,
			FixturePrefix,
			TestExecute,
			FixtureSuffix,
			FixtureCrash,
			TestCrash,
			TestFailed,
			TestPassed,
			TestSkip,
			RunComplete,
		}

		public static void			AddRange<T>(HashSet<T> hashset, IEnumerable<T> list)
		{
			foreach (var i in list)
				hashset.Add(i);
		}

		/// <summary>
		/// Any text that is not a whole int, blank lines included, gives 0, so a blank line in the
		/// failed file puts ID 0 into the set.
		/// </summary>
		public static int				ToInt(string s)
		{
			return int.TryParse(s, out int result) ? result : 0;
		}

		public static bool				EqualsIC(string s, string other)
		{
			// Returns false whenever s is null, even if other is null too. Otherwise the compare
			// is ordinal and ignores case, so "core" matches "CORE".
			return s != null && s.Equals(other, StringComparison.OrdinalIgnoreCase);
		}

		public static bool				IsBlank(string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}

		/// <summary>
		/// Only test methods pass through this check. It compares full type names, so a method
		/// returning Task&lt;int&gt; is rejected. RunMethod discards the value returned, so a Task
		/// is not awaited.
		/// </summary>
		private void				CheckMethodSignature(MethodInfo method)
		{
			if ((method.GetParameters().Length != 0))
				throw new TestRunException(null, "Method {0}.{1} cannot take any parameters", method.DeclaringType.FullName, method.Name);

			if ((method.ReturnType.FullName != "System.Void") && (method.ReturnType.FullName != "System.Threading.Tasks.Task"))
				throw new TestRunException(null, "Method {0}.{1} should return void or Task", method.DeclaringType.FullName, method.Name);
		}

		private bool				DoMonitor(Phase phase, string desc, int id)
		{
			// With no handler attached, every phase counts as a go-ahead.
			bool go = (this.Monitor == null) || this.Monitor(this, phase, desc, id);
			return go;
		}

		/// <summary>
		/// Highest test ID seen by GatherTests. It starts at 0, so NextID is 1 when no gathered
		/// test has a positive ID.
		/// </summary>
		private	int				LastID						= 0;

		public IList<Fixture>		Fixtures
		{
			get
			{
				return mFixtures;
			}
		}
		public int					NextID
		{
			get
			{
				return LastID + 1;
			}
		}

		private List<Fixture>					mFixtures		= new List<Fixture>();
		/// <summary>
		/// Static, so the type filter is shared by every TestRunner instance.
		/// </summary>
		private static TestType					mTestType		= TestType.None;

		/// <summary>
		/// Fixtures found here are appended to mFixtures, which this method does not clear.
		/// </summary>
		public void				GatherTests(Assembly assy)
		{
			// Each line of this file is read through ToInt into the static Failed set.
			string filename = "c:\\mm\\bin\\failed.txt";
			if (File.Exists(filename))
			{
				AddRange(Failed, File.ReadAllLines(filename).Select(a=>ToInt(a)));
			}
            // RunOnlyFailed must be set before this call. An empty failed set gives an empty
            // OnlyThese, and an empty OnlyThese applies no ID filter, so every test is then
            // gathered.
            if (mRunOnlyFailed)
                OnlyThese = Failed.ToArray();

			HashSet<int>					testIDs = new HashSet<int>();
			foreach (Type type in assy.GetTypes())
			{
				// true also finds the attribute when it is declared on a base class of the
				// fixture.
				TestFixtureAttribute fixtureAttrib = type.GetCustomAttribute<TestFixtureAttribute>(true);
				if (fixtureAttrib == null)
					continue;

				// Only a public instance constructor without parameters is found. A fixture
				// lacking one throws, which ends gathering for every later type.
				ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
				if (ctor == null)
					throw new TestRunException(null, "Fixture {0} has no public, default constructor", type.FullName);

				// Module is either "Module" or "Module.Subsystem", compared without case.
				// "Core.Io" keeps only fixtures with Module Core and Subsystem Io, while "Core"
				// keeps every Core fixture. Text after a second dot is ignored, and fixtures with
				// no Module are dropped whenever a filter is set.
				if (!string.IsNullOrEmpty(Module))
				{
                    string[] tt = Module.Split('.');
                    if (fixtureAttrib.Module == null)
						continue;
					if (!EqualsIC(fixtureAttrib.Module, tt[0]))
						continue;

                    if (tt.Length > 1)
                    {
                        if (fixtureAttrib.Subsystem == null)
                            continue;

                        if (!EqualsIC(fixtureAttrib.Subsystem, tt[1]))
                            continue;
                    }
				}
                // A fixture whose attribute is marked Skip is never added, so ShowSkippedTests
                // does not list it either.
                if (fixtureAttrib.Skip) continue;
                // SkipModule is matched against the module only, never against the subsystem.
                if (IsBlank(SkipModule) == false)
                    if (EqualsIC(SkipModule, fixtureAttrib.Module))
                        continue;

                Fixture					fixture = new Fixture(type);
				fixture.Constructor				= ctor;

				// Scan for any methods
				foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
				{
					TestInitializeAttribute				testInitialize = method.GetCustomAttribute<TestInitializeAttribute>();
					TestCleanUpAttribute				testCleanup = method.GetCustomAttribute<TestCleanUpAttribute>();
					TestAttribute						testAttribute = method.GetCustomAttribute<TestAttribute>();
					FixtureInitializeAttribute			fixtureInit = method.GetCustomAttribute<FixtureInitializeAttribute>();
					FixtureCleanUpAttribute				fixtureCleanup = method.GetCustomAttribute<FixtureCleanUpAttribute>();

					if (testInitialize != null)
					{
						fixture.TestInitialize			= method;
					}
					else if (testCleanup != null)
					{
						fixture.TearDown				= method;
					}
					else if (fixtureInit != null)
					{
						fixture.FixtureInitialize		= method;
					}
					else if (fixtureCleanup != null)
					{
						fixture.FixtureCleanUp			= method;
					}
					else if (testAttribute != null)
					{
						// A bad test signature throws and stops gathering altogether, not just for
						// this fixture.
						CheckMethodSignature(method);
						Test			test = new Test(fixture, method);
						// A case-insensitive substring match on the test description.
						if (mFindText != null)
						{	if (test.Description.ToLower().Contains(mFindText.ToLower()) == false)
								continue;
						}

						// Positive entries select test IDs, and negative entries select a whole
						// fixture by its attribute Id. For example, {12, -3} keeps test 12 plus
						// every test of the fixture with Id 3.
						if (OnlyThese.Length > 0)
                        {
							if (OnlyThese.Contains(testAttribute.Id) == false)
                                if (OnlyThese.Contains(-fixtureAttrib.Id) == false)
                                    continue;
						}

						if (TestType != TestType.None)
						{
							if ((TestType & test.Type) == 0)
								continue;
						}

						fixture.Tests.Add(test);

						// Duplicates are only reported, and both tests stay gathered. Only tests
						// that passed the filters are counted.
						if (testIDs.Add(testAttribute.Id) == false)
							Console.WriteLine("Test ID {0} duplicated!", testAttribute.Id);
					}
				}

				// A fixture left with no tests after filtering is dropped.
				if (fixture.Tests.Count > 0)
					mFixtures.Add(fixture);
			}
			// OrderBy is a stable sort, so fixtures with equal Module and Subsystem keep the order
			// GetTypes returned.
			mFixtures = mFixtures.OrderBy(a => a.Module).ThenBy(a => a.Subsystem).ToList();

			foreach (Fixture fixture in mFixtures)
			{
				// Every kept fixture has at least one test, so Last() cannot fail. NextID returns
				// the largest test ID found plus one.
				Test largestID = fixture.Tests.OrderBy(a => a.Id).Last();
				if (largestID.Id > LastID)
					LastID = largestID.Id;
			}
		}



		public int				Tests
		{
			get
			{
				// Counts only the tests kept by GatherTests, across all fixtures.
				return mFixtures.Sum(fixture => fixture.Tests.Count);
			}
		}

		public static bool			ListFixtures
		{
			get; set;
		}

		public static bool			Regenerate
        { get; set; 
        }

		private static bool			mRunWindiff;
		public static bool			RunWindiff
		{
			get
			{
				return mRunWindiff;
			}
			set
			{
				mRunWindiff = value;
			}
		}
		private static bool			mStopOnFailure;
		public static bool			StopOnFailure
		{
			get
			{
				return mStopOnFailure;
			}
			set
			{
				mStopOnFailure = value;
			}
		}

		/// <summary>
		/// RunTests clears this at the start, then reads it after each test and after each fixture.
		/// </summary>
		private static bool			mStopTests;
		private static bool			StopTests
		{
			set { mStopTests = value; }
		}

		public static string		WindiffPath;
		public static string		SkipFilePath;
		public static bool			NoKill		= false;

		/// <summary>
		/// The stop flag is set before the RunWindiff check, so with StopOnFailure a diff ends the
		/// parameterless run even when no diff tool is started. When the tool is started, the call
		/// blocks until it exits.
		/// </summary>
		public static void			RunDiff(string file1, string file2)
		{
			if (mStopOnFailure)
				StopTests = true;

			if (!mRunWindiff)
				return;
			Process process = Process.Start(WindiffPath, string.Format("\"{0}\" \"{1}\"", file1, file2));
			process.WaitForExit();
		}

		public static bool			ShowSkipped
		{ set; get; }

		private static string		mFindText;

		public static string		FindText
		{
			set { mFindText = value; }
		}

		public static string		Module;

        private static bool mRunOnlyFailed;
        public static bool RunOnlyFailed
        {
            set { mRunOnlyFailed = value; }
        }



        /// <summary>
        /// Static, so failures from every runner and every run in the process share one set.
        /// </summary>
        private static readonly HashSet<int>	Failed			= new HashSet<int>();

        public static string SkipModule;

        private static int[]	mOnlyThese;
		/// <summary>
		/// The getter swaps a null for an empty array, so GatherTests can read Length without a
		/// null check.
		/// </summary>
		public static int[]	OnlyThese
		{ private get
			{
				if (mOnlyThese == null)
					mOnlyThese		= new int[0];
				return mOnlyThese;
			}

			set
			{
				mOnlyThese				= value;
			}
		}

		/// <summary>
		/// Set by the parameterless RunTests to the latest exception it handled, and readable from
		/// a Monitor handler through LastException during a failure or crash phase.
		/// </summary>
		private Exception			mLastException;

		public Exception			LastException
		{
			get
			{
				return mLastException;
			}
		}

		public static TestType		TestType
		{ get {	return mTestType; } 	set {	mTestType	= value;	} }

		/// <summary>
		/// Invoke wraps any exception from the invoked method in TargetInvocationException, so
		/// callers unwrap InnerException.
		/// </summary>
		private static void			RunMethod(object obj, MethodInfo method)
		{
			method.Invoke(obj, null);
		}

		/// <summary>
		/// A null fixtureObj is not IDisposable, so this does nothing before the first fixture is
		/// built.
		/// </summary>
		private static void			DisposeFixture(Fixture fixture, object fixtureObj, ITestCallback cb)
		{
			if (fixtureObj is IDisposable)
			{
				try
				{
					((IDisposable)fixtureObj).Dispose();
				}
				catch (Exception e)
				{
					cb.OnFixtureError(fixture, "Error disposing test-fixture", e);
				}
			}
		}


		/// <summary>
		/// A fixture is built whenever the owner changes from the previous test, so a fixture that
		/// reappears later in the sequence gets a fresh instance. No initialize, teardown or
		/// cleanup methods run here, and the skip marks, skip file, Failed set and Monitor are not
		/// used. If construction throws, each of that fixture's tests is still invoked with a null
		/// target.
		/// </summary>
		public void			RunTests(IEnumerable<Test> tests, ITestCallback cb)
		{
			Fixture				extantFixture = null;
			object				fixtureObj = null;

			foreach (Test test in tests)
			{
				if (test.Owner != extantFixture)
				{
					DisposeFixture(extantFixture, fixtureObj, cb);
					extantFixture = test.Owner;
					fixtureObj = null;

					try
					{
						fixtureObj = extantFixture.Constructor.Invoke(null);
					}
					catch (Exception e)
					{
						cb.OnFixtureError(extantFixture, "Error constructing test-fixture", e);
					}
				}

				Exception				failure = null;

				cb.OnRunningTest(test);

				// Run the test
                List<string> exception_types;
                List<string> exception_tags;
                exception_types = new List<string>();
                exception_tags = new List<string>();
                try
				{
                    exception_types.Clear();
                    exception_tags.Clear();
                    // Expected-exception attributes are read without inheritance. Collecting them
                    // inside the try means a failure to read them is reported like a test
                    // exception.
                    object[] exceptionAttribs = test.Method.GetCustomAttributes(typeof(ExpectedExceptionAttribute), false);
                    foreach(var exception_attrib in exceptionAttribs)
                    {
                        var exceptionAttrib = (ExpectedExceptionAttribute)exception_attrib;
                        exception_types.Add(exceptionAttrib.TypeName);
                        if (!string.IsNullOrEmpty(exceptionAttrib.TestTag))
                            exception_tags.Add(((ExpectedExceptionAttribute)exception_attrib).TestTag);
                    }
                    RunMethod(fixtureObj, test.Method);
				}
				catch (TargetInvocationException tie)
				{
					// Unwraps the reflection wrapper so the test's own exception is judged.
					failure = tie.InnerException;
				}
				catch (Exception e)
				{
					failure = e;
				}
				if (failure != null)
				{
					if (failure is AssertFailedException)
						cb.OnTestFinished(test, false);			// failed
					else
                    {
                        // The exact full type name must match, so a type derived from the expected
                        // one does not count. When tags are given, the exception's Data["TestTag"]
                        // must also equal one of them.
                        bool hit = exception_types.Contains(failure.GetType().FullName);
                        if (hit && exception_tags.Count > 0)
                        {
                            var owner = failure.Data["TestTag"]?.ToString();
                            hit = exception_tags.Contains(owner);
                        }
                        if (hit)
                            cb.OnTestFinished(test, true);          // Passed by hitting the exception expected
                        else
                            cb.OnTestError(test, "Test crashed", failure);
                    }
				}
				else
				{
					// The test returned normally but an exception was expected. Only the first
					// expected type is named in the message.
					if (exception_types.Count > 0)
					{
						var asserts = new List<string>() { string.Format("Expected exception {0} not thrown", exception_types[0]) };
						failure = new AssertFailedException(asserts);
						cb.OnTestError(test, "Unexpected", failure);
					}
					else cb.OnTestFinished(test, true);             // Passed
				}
			}

			DisposeFixture(extantFixture, fixtureObj, cb);
		}

		/// <summary>
		/// The Monitor's return value is ignored here, so a listing cannot be cut short.
		/// </summary>
		public void			ShowFixtures()
		{
            int i;
            for (i = 0; i < mFixtures.Count; i++)
            {
                var fixture = mFixtures[i];
                DoMonitor(Phase.FixturePrefix, fixture.Description, fixture.Id);
            }
        }

		/// <summary>
		/// A fixture header is sent once, just before its first skipped test. TestSkip is sent with
		/// id 0.
		/// </summary>
		public void			ShowSkippedTests()
		{
			Fixture fixture = null;

            int i;
            for (i = 0; i < mFixtures.Count; i++)
			{
				var fix = mFixtures[i];
				bool skipFixture = fix.Skip;

                int j;
                for (j = 0; j < fix.Tests.Count; j++)
				{
					var test = fix.Tests[j];
					if (!(test.Skip || skipFixture))
						continue;

					if (fixture != fix)
					{
						fixture = fix;
						DoMonitor(Phase.FixturePrefix, fix.Description, fix.Id);
					}

					DoMonitor(Phase.TestExecute, test.Description, test.Id);
					DoMonitor(Phase.TestSkip, test.Description, 0);
				}
			}
		}

		/// <summary>
		/// A false return from any Monitor call ends the run here. When that happens, the failed-ID
		/// file is not written and RunComplete is not sent.
		/// </summary>
		public void			RunTests()
		{
			StopTests = false;

            List<string>				globalExceptions = new List<string>();
			List<string>				globalExceptionTestTags = new List<string>();
			HashSet<int>				skip = new HashSet<int>();

			// Only the first whitespace-separated token of each line is used. A line "1234 flaky"
			// skips test 1234, and a line not starting with a number is ignored.
			if (System.IO.File.Exists(SkipFilePath))
			{
				foreach (string s in System.IO.File.ReadAllLines(SkipFilePath))
				{
					string[] ss = s.Split();
					if (ss.Length < 1)
						continue;

					if (int.TryParse(ss[0], out int skipID))
						skip.Add(skipID);
				}

			}

            int i;
            for (i = 0; i < mFixtures.Count; i++)
            {
                var fixture = mFixtures[i];
                string strFixture = fixture.Description;
				// Builds labels such as "Parser [Core.Io]". The brackets are left out when there
				// is no Module.
				if (!string.IsNullOrWhiteSpace(fixture.Module))
				{
					strFixture	+= " [" + fixture.Module;
					if (!string.IsNullOrWhiteSpace(fixture.Subsystem))
						strFixture += "." + fixture.Subsystem;
					strFixture	+= "]";
				}
                if (DoMonitor(Phase.FixturePrefix, strFixture, fixture.Id) == false)
                    return;

                object fixtureObj = null;

                // A fixture marked Skip is not constructed, and its tests are reported as skipped
                // below.
                if (fixture.Skip == false)
                {
                    try
                    {
                        fixtureObj = fixture.Constructor.Invoke(null);
                    }
                    catch (Exception e)
                    {
                        mLastException = e;
                        // A fixture whose constructor throws is reported with its Id, and then all
                        // of its tests are left out.
                        if (DoMonitor(Phase.FixtureCrash, strFixture, fixture.Id) == false)
                            return;
                        continue;
                    }
                }
                // When the fixture is marked Skip no instance is built, so FixtureInitialize gets
                // a null target here; this only works if the method is static, otherwise the
                // invoke fails and the fixture is reported as crashed.
                if (fixture.FixtureInitialize != null)
                {
                    try
                    {
                        RunMethod(fixtureObj, fixture.FixtureInitialize);
                    }
                    catch (Exception e)
                    {
                        // Unwraps the reflection wrapper. It then disposes the instance quietly,
                        // reports FixtureCrash, and moves to the next fixture, so neither its
                        // tests nor its FixtureCleanUp run.
                        mLastException = (e as TargetInvocationException)?.InnerException ?? e;
                        if (fixtureObj is IDisposable)
                        {
                            try
                            {
                                ((IDisposable)fixtureObj).Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (DoMonitor(Phase.FixtureCrash, strFixture, fixture.Id) == false)
                            return;
                        continue;
                    }
                }

                foreach (var test in fixture.Tests)
                {
                    MethodInfo method = test.Method;
                    string strTest = test.Description;
                    int testId = test.Id;
                    // A skipped ID is removed from Failed, so a later RunOnlyFailed gather no
                    // longer selects it.
                    if ((test.Skip || fixture.Skip) || skip.Contains(testId))
                    {
                        Failed.Remove(testId);

                        if (DoMonitor(Phase.TestExecute, strTest, testId) == false)
                            return;
						if (DoMonitor(Phase.TestSkip, strTest, testId) == false)
							return;
						continue;
                    }

                    if (DoMonitor(Phase.TestExecute, strTest, testId) == false)
                        return;

                    bool testFailed = false;

                    Exception testException = null;

                    try
                    {
                        // The two lists are reused for each test, so they are cleared before this
                        // test's attributes are read.
                        globalExceptions.Clear();
                        globalExceptionTestTags.Clear();
                        object[] exceptionAttribs = method.GetCustomAttributes(typeof(ExpectedExceptionAttribute), false);
                        foreach (var exceptionAttrib in exceptionAttribs)
                        {
                            var exception_attrib = (ExpectedExceptionAttribute)exceptionAttrib;
                            globalExceptions.Add(exception_attrib.TypeName);
                            if (!String.IsNullOrEmpty(exception_attrib.TestTag))
                                globalExceptionTestTags.Add(((ExpectedExceptionAttribute)exceptionAttrib).TestTag);
                        }

                        // TestInitialize runs inside the same try, so an exception it throws
                        // counts as the test's own, and the test body is not run.
                        if (fixture.TestInitialize != null)
                        {
                            RunMethod(fixtureObj, fixture.TestInitialize);
                        }
                        RunMethod(fixtureObj, method);
                    }
                    catch (TargetInvocationException tie)
                    {
                        mLastException = testException = tie.InnerException;
                    }
                    catch (Exception e)
                    {
                        mLastException = testException = e;
                    }
                    finally
                    {
                        // TearDown runs even when the test or TestInitialize threw. Its exception
                        // is recorded only when nothing failed earlier.
                        if (fixture.TearDown != null)
                        {
                            try
                            {
                                RunMethod(fixtureObj, fixture.TearDown);
                            }
                            catch (Exception e)
                            {
                                if (testException == null)
                                    mLastException = testException = (e as TargetInvocationException)?.InnerException ?? e;
                            }
                        }
                    }

                    if (testException != null)
                    {
                        testFailed = true;
                        // At this point mLastException equals testException, so the assertion
                        // check applies to the unwrapped test exception.
                        if (mLastException is AssertFailedException)
                        {
                            Failed.Add(testId);
                            if (DoMonitor(Phase.TestFailed, strTest, testId) == false)
                                return;
                            if (StopOnFailure)
                                StopTests = true;
                        }
                        else
                        {
                            // An expected exception passes the test and clears its ID from Failed.
                            // Any other exception is a crash.
                            var owner = mLastException.GetType().FullName;
                            bool hit = globalExceptions.Contains(owner);
                            if (hit && (globalExceptionTestTags.Count > 0))
                            {
                                owner = mLastException.Data["TestTag"]?.ToString();
                                hit = globalExceptionTestTags.Contains(owner);
                            }

                            if (hit)
                            {
                                Failed.Remove(testId);
                                if (DoMonitor(Phase.TestPassed, strTest, testId) == false)
                                    return;
                            }
                            else
                            {
                                Failed.Add(testId);
                                if (DoMonitor(Phase.TestCrash, strTest, testId) == false)
                                    return;
                                if (StopOnFailure)
                                    StopTests = true;
                            }
                        }
                    }

                    if (testFailed == false)
                    {
                        // No exception was thrown but one was expected. This is reported as a
                        // failure naming only the first expected type.
                        if (globalExceptions.Count > 0)
                        {
                            var asserts = new List<string>() { string.Format("Expected exception {0} not thrown", globalExceptions[0]) };
                            mLastException = new AssertFailedException(asserts);
                            Failed.Add(testId);
                            if (DoMonitor(Phase.TestFailed, strTest, testId) == false)
                                return;
                            if (StopOnFailure)
                                StopTests = true;
                        }
                        else
                        {
                            Failed.Remove(testId);
                            if (DoMonitor(Phase.TestPassed, strTest, testId) == false)
                                return;
                        }
                    }

                    // The stop takes effect after the current test. FixtureCleanUp and Dispose
                    // still run for this fixture before the outer loop breaks.
                    if (mStopTests)
                    {
                        break;
                    }
                }

                // Runs after the tests even when a stop was requested. A failure here is reported,
                // and disposal still follows.
                if (fixture.FixtureCleanUp != null)
                {
                    try
                    {
                        RunMethod(fixtureObj, fixture.FixtureCleanUp);
                    }
                    catch (Exception e)
                    {
                        mLastException = (e as TargetInvocationException)?.InnerException ?? e;
                        if (DoMonitor(Phase.FixtureCrash, strFixture, fixture.Id) == false)
                            return;
                    }
                }

                if (fixtureObj is IDisposable)
                {
                    // FixtureSuffix is sent only for fixtures that implement IDisposable.
                    if (DoMonitor(Phase.FixtureSuffix, strFixture, fixture.Id) == false)
                        return;
                    try
                    {
                        ((IDisposable)fixtureObj).Dispose();
                    }
                    catch (Exception e)
                    {
                        mLastException = e;
                        // A failure to dispose is reported as TestCrash, using the fixture's label
                        // and ID.
                        if (DoMonitor(Phase.TestCrash, strFixture, fixture.Id) == false)
                            return;
                    }
                }
                if (mStopTests)
                {
                    break;
                }
            }

            // Rewrites the failed-ID file from the whole Failed set, which still holds IDs loaded
            // at gather time for tests not run now; only a skip, a pass or an expected exception
            // removes an ID. The folder is made first, so a machine without it still gets the file
            // and the run still reaches RunComplete.
            Directory.CreateDirectory("c:\\mm\\bin");
            // Each ID is written on its own line, in the form ToInt reads back at the next gather.
            File.WriteAllLines("c:\\mm\\bin\\failed.txt", Failed.Select(a => a.ToString()).ToArray());
            DoMonitor(Phase.RunComplete, "", 0);
		}

		/// <summary>
		/// A multicast event with a return value gives back the last handler's result, so with
		/// several handlers only the last one decides whether the run continues.
		/// </summary>
		public event TestRunMonitor	Monitor;

	}

	/// <summary>
	/// The message is built with string.Format, so a brace in msg that does not match the args
	/// throws FormatException instead of creating this exception.
	/// </summary>
	public class TestRunException : Exception
	{
		public TestRunException(Exception innerExcept, string msg, params object[] args)
			: base(string.Format(msg, args), innerExcept)
		{ }

	}

}
