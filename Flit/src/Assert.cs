/*
 * Supplies the assertion side of a small reflection-driven test framework, along with the records
 * that describe fixtures and tests. The marker attributes capture the source file and line where
 * they are applied. Each Assert check that fails throws AssertFailedException carrying a list of
 * messages. AreEqual walks two object graphs recursively. The file and bitmap checks compare an
 * output against a reference file and its numbered alternates, or copy the output over the
 * reference when none exists or TestRunner.Regenerate is set. Fixture and Test read their settings
 * from TestFixtureAttribute and TestAttribute on the reflected type or method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Flit
{
    /// <summary>Attribute that flags the start of initialization of a test.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TestInitializeAttribute : Attribute
    {
        /// <summary>
        /// The compiler fills both caller-info parameters at the place the attribute is applied, so
        /// FilePath and LineNumber locate the annotated method in source rather than this
        /// constructor.
        /// </summary>
        public TestInitializeAttribute([System.Runtime.CompilerServices.CallerFilePath] string filepath = "", [System.Runtime.CompilerServices.CallerLineNumber] int linenumber = 0)

        {
            mFilePath = filepath;
            mLineNumber = linenumber;
        }

        public string FilePath
        {
            get { return mFilePath; }
        }
        public int LineNumber
        {
            get { return mLineNumber; }
        }

        private string mFilePath;
        private int mLineNumber;
    }

    /// <summary>Attribute that flags the start of initialization of a fixture.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class FixtureInitializeAttribute : Attribute
    {
        /// <summary>
        /// Same caller-info capture as the other marker attributes: file and line come from where
        /// the attribute is written.
        /// </summary>
        public FixtureInitializeAttribute([System.Runtime.CompilerServices.CallerFilePath] string filepath = "", [System.Runtime.CompilerServices.CallerLineNumber] int linenumber = 0)
        {
            mFilePath = filepath;
            mLineNumber = linenumber;
        }

        public string FilePath
        {
            get { return mFilePath; }
        }
        public int LineNumber
        {
            get { return mLineNumber; }
        }

        private string mFilePath;
        private int mLineNumber;
    }

    /// <summary>Attribute that flags the start of cleanup of a test.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TestCleanUpAttribute : Attribute
    {
        /// <summary>
        /// Filled by the compiler at the attribute's usage site, like the initialize attributes.
        /// </summary>
        public TestCleanUpAttribute([System.Runtime.CompilerServices.CallerFilePath] string filepath = "", [System.Runtime.CompilerServices.CallerLineNumber] int linenumber = 0)
        {
            mFilePath = filepath;
            mLineNumber = linenumber;
        }

        public string FilePath
        {
            get { return mFilePath; }
        }
        public int LineNumber
        {
            get { return mLineNumber; }
        }

        private string mFilePath;
        private int mLineNumber;
    }

    /// <summary>Attribute that flags the start of cleanup of a fixture.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class FixtureCleanUpAttribute : Attribute
    {
        /// <summary>
        /// Caller-info values again come from the usage site, not from this constructor.
        /// </summary>
        public FixtureCleanUpAttribute([System.Runtime.CompilerServices.CallerFilePath] string filepath = "", [System.Runtime.CompilerServices.CallerLineNumber] int linenumber = 0)
        {
            mFilePath = filepath;
            mLineNumber = linenumber;
        }

        public string FilePath
        {
            get { return mFilePath; }
        }
        public int LineNumber
        {
            get { return mLineNumber; }
        }

        private string mFilePath;
        private int mLineNumber;
    }

    /// <summary>Test functions can be expected to throw an exception.
    ///    of the type TypeName</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ExpectedExceptionAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple permits several instances on one method, each naming one type as a string;
        /// TestTag has no constructor parameter and can only be set as a named argument.
        /// </summary>
        public ExpectedExceptionAttribute(string typeName)
        {
            TypeName = typeName;
        }
        public string TypeName { get; set; }
        public string TestTag { get; set; }
    }


    /// <summary>
    /// A failing check throws AssertFailedException; a passing check returns, though the file-based
    /// checks can write files on the way.
    /// </summary>
    public static class Assert
    {
        /// <summary>
        /// Forwards an empty format string, so only the comparison's own messages reach the
        /// exception.
        /// </summary>
        public static void AreEqual(object a, object b) { AreEqual(a, b, ""); }
        public static void AreEqual(object a, object b, string msg = "", params object[] args) {
            var msgs = new List<string>();
            // Both visited sets and the message list are shared by every recursive Equal call, so
            // cycles in either graph terminate.
            var aVisited = new HashSet<object>();
            var bVisited = new HashSet<object>();
            // Equal appends innermost-first: the leaf difference comes first and the enclosing
            // field or list path follows, so the exception's Message is the most specific detail.
            if (!Equal(a, b, ref msgs, ref aVisited, ref bVisited)) {
                // string.Format runs even for an empty msg, which then adds nothing; literal
                // braces in msg must be doubled or Format throws FormatException.
                if ((msg = string.Format(msg, args)).Length > 0)
                    msgs.Add(msg);
                throw new AssertFailedException(msgs);
            }
        }

        public static void AreClose(double a, double b, double fThreshold) { AreClose(a, b, fThreshold, ""); }
        private static void AreClose(double a, double b, double fThreshold, string msg, params object[] args)
        {
            // NaN is checked explicitly because any comparison with NaN is false and would slip
            // past the threshold test; e.g. 1.0 and 1.05 pass with threshold 0.1 but fail with
            // 0.01.
            if (double.IsNaN(a) || double.IsNaN(b) || Math.Abs(a - b) > fThreshold)
            {
                var msgs = new List<string> { $"Assert.AreClose failed: {a} and {b} are not within {fThreshold}" };
                if ((msg = string.Format(msg, args)).Length > 0)
                    msgs.Add(msg);
                throw new AssertFailedException(msgs);
            }
        }

        public static void AreSame(object a, object b) { AreSame(a, b, ""); }
        private static void AreSame(object a, object b, string msg, params object[] args) {
            // With object operands != compares references, so two separate boxes of equal values
            // fail here.
            if (a != b) {
                var msgs = new List<string> { string.Format("Assert.AreSame failed; different <" + a.GetType().Name + ">") };
                if ((msg = string.Format(msg, args)).Length > 0)
                    msgs.Add(msg);
                throw new AssertFailedException(msgs);
            }
        }

        public static void IsNotNull(object test, string msg = "") {
            // The thrown exception carries msg as its single message, which may be empty.
            if (test == null) throw new AssertFailedException(msg);
        }

        public static void AreTextFilesEqual(string reference, string test)
        {
            // A missing reference or the regenerate switch turns the check into a baseline update:
            // the output overwrites the reference and the assertion passes without comparing.
            if (!File.Exists(reference) || TestRunner.Regenerate)
                File.Copy(test, reference, true);
            else
            {
                // Candidates are tried as out.txt, then out.(1).txt, out.(2).txt and so on,
                // because ChangeExtension inserts a dot; the search stops at the first missing
                // number, so a gap hides later alternates.
                for (int diff = 0; ; ++diff)
                {
                    var referCandidate = diff == 0 ? reference : Path.ChangeExtension(reference, $"({diff}){Path.GetExtension(reference)}");
                    if (!File.Exists(referCandidate))
                        break;
                    var r = File.ReadAllBytes(referCandidate);
                    var t = File.ReadAllBytes(test);
                    // Exact byte equality, so differing line endings or encodings count as a
                    // mismatch.
                    if (r.SequenceEqual(t))
                        return; // a matching reference version found
                }
                // differences found
                TestRunner.RunDiff(reference, test);
                // The message names only the primary reference even when alternates were tried;
                // RunDiff gets the same pair just before.
                throw new AssertFailedException("Files different: " + reference + " and " + test);
            }
        }

        public static void AreTextEqual(string file1, string file2)
        {
            // file1 is a reference path but file2 is the text itself, written to a fixed scratch
            // path first; with no reference at file1 yet, that text becomes the new reference.
            var tf = "c:\\mm\\tempfile.txt";
            File.WriteAllText(tf, file2);
            AreTextFilesEqual(file1, tf);
        }

        public static void AreBinaryFilesEqual(string reference, string test, int prefix = 0)
        {
            if (!File.Exists(reference) || TestRunner.Regenerate)
                File.Copy(test, reference, true);
            else
            {
                for (int diff = 0; ; ++diff)
                {
                    var referCandidate = diff == 0 ? reference : Path.ChangeExtension(reference, $"({diff}){Path.GetExtension(reference)}");
                    if (!File.Exists(referCandidate))
                        break;
                    var r = File.ReadAllBytes(referCandidate);
                    var t = File.ReadAllBytes(test);
                    // prefix skips that many leading bytes of both files; e.g. prefix 4 on two
                    // 10-byte files compares bytes 4 through 9 only. Unlike the text and bitmap
                    // checks, no diff is run on failure.
                    if (r.Skip(prefix).SequenceEqual(t.Skip(prefix)))
                        return; // a matching reference version found
                }
                // differences found
                throw new AssertFailedException("Files different: " + reference + " and " + test);
            }
        }

        /// <summary>
        /// Both images are read as 24bpp RGB, so a palette or alpha format still compares channel
        /// by channel. The count covers the pixel bytes of each row, not its stride padding, and one
        /// differing pixel can add up to three bytes.
        /// </summary>
        public static bool CompareBitmaps(Bitmap refbmp, Bitmap tbmp, double similar = 100)
        {
            // Different dimensions fail whatever the similarity setting.
            if (refbmp.Size != tbmp.Size)
                return false;
            var referData = refbmp.LockBits((Rectangle.FromLTRB(0, 0, refbmp.Width, refbmp.Height)), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // The test image is locked with the reference's rectangle, which the size check has
            // already made equal.
            var testData = tbmp.LockBits((Rectangle.FromLTRB(0, 0, refbmp.Width, refbmp.Height)), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Math.Abs guards against a negative stride; the buffer spans whole rows including
            // their padding.
            var bytesCount = Math.Abs(referData.Stride) * refbmp.Height;
            var referBytes = new byte[bytesCount];
            var testBytes = new byte[bytesCount];
            int diffCount = 0;
            Marshal.Copy(referData.Scan0, referBytes, 0, referBytes.Length);
            Marshal.Copy(testData.Scan0, testBytes, 0, referBytes.Length);
            // Both locks are released right after copying, before the comparison loop.
            tbmp.UnlockBits(testData);
            refbmp.UnlockBits(referData);
            for (int i = 0; i < referBytes.Length; ++i)
                if (referBytes[i] != testBytes[i] && i % Math.Abs(referData.Stride) < refbmp.Width * 3)
                    ++diffCount;
            // The denominator includes padding bytes. Example: similar 99 allows at most 1%
            // differing bytes, so with 30,000 bytes 300 differences pass and 301 fail; similar 100
            // demands zero.
            return ((double)diffCount / (double)referBytes.Length) * 100 <= 100 - similar;
        }

        public static void AreBitmapsEqual(string reference, string test, double similar = 100)
        {
            // similar is clamped to 50..100, so a caller can never allow more than half the bytes
            // to differ.
            if (similar > 100)
                similar = 100;
            if (similar < 50)
                similar = 50;
            if (!File.Exists(reference) || TestRunner.Regenerate)
                File.Copy(test, reference, true);
            else
            {
                for (int diff = 0; ; ++diff)
                {
                    var referCandidate = diff == 0 ? reference : Path.ChangeExtension(reference, $"({diff}){Path.GetExtension(reference)}");
                    if (!File.Exists(referCandidate))
                        break;
                    // Both images are loaded per candidate and disposed in finally, so they are
                    // released even if CompareBitmaps throws.
                    var r = new Bitmap(referCandidate);
                    var t = new Bitmap(test);
                    try
                    {
                        if (CompareBitmaps(r, t, similar))
                            return; // a close-enough reference version found
                    }
                    finally
                    {
                        r.Dispose();
                        t.Dispose();
                    }
                }
                // differences found
                TestRunner.RunDiff(reference, test);
                throw new AssertFailedException("Files different: " + reference + " and " + test);
            }
        }

        /// <summary>
        /// Returns false at the first difference found, after appending a message for it; true
        /// means no difference was seen along the walk.
        /// </summary>
        static bool Equal(object a, object b, ref List<string> msgs, ref HashSet<object> aVisited, ref HashSet<object> bVisited) {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            // Same reference, including the same box, matches without inspecting contents.
            if (a == b) return true;
            // check if they've been explored yet, can't reference directly unless completely visited
            var aseen = aVisited.Contains(a);
            var bseen = bVisited.Contains(b);
            // Once both objects have been entered before, the pair counts as equal without
            // rechecking, which stops infinite recursion through cycles.
            if (aseen && bseen) return true; // both already seen; otherwise compare the contents
            var ap = a.GetType(); var bp = b.GetType();
            // Types must match exactly; a derived instance against a base instance fails.
            if (ap != bp) {
                msgs.Add($"Types different: <{ap.Name}>, <{bp.Name}>");
                return false;
            }
            // Delegate types derive directly from MulticastDelegate, so any two delegates of the
            // same type count as equal.
            if (ap.BaseType == typeof(MulticastDelegate))
                return true; // don't compare delegates
            // Only reference types are recorded as visited; value types are compared afresh each
            // time.
            if (ap.IsClass) {
                aVisited.Add(a);
                bVisited.Add(b);
            }
            // Primitives and strings end recursion with Equals; e.g. 1 against 2 adds "Expected
            // <1> Actual <2>".
            if (ap.IsPrimitive || ap == typeof(string)) {
                if (!a.Equals(b))
                {
                    msgs.Add($"Expected <{a}> Actual <{b}>");
                    return false;
                }
                return true;
            }
            // Anything implementing IList, arrays and List<T> included, is compared by count and
            // then element by element in order; other fields of such an object are not inspected.
            if (ap.GetInterface("IList") != null) {
                var al = (System.Collections.IList)a;
                var bl = (System.Collections.IList)b;
                if (al.Count != bl.Count) {
                    msgs.Add($"List elem-counts different: <{al.Count}>, <{bl.Count}>");
                    return false;
                }
                for (int i = 0; i < al.Count; ++i) {
                    if (!Equal(al[i], bl[i], ref msgs, ref aVisited, ref bVisited)) {
                        msgs.Add($"Lists differ at [<{i}>]");
                        return false;
                    }
                }
                return true;
            }
            // Other objects are compared through reflection over public and non-public instance
            // fields, so private state counts and properties are compared only through their
            // backing fields.
            if (ap.IsClass || ap.IsValueType) {
                var ai = ap.GetFields(System.Reflection.BindingFlags.NonPublic
                                   | System.Reflection.BindingFlags.Public
                                   | System.Reflection.BindingFlags.Instance);
                foreach (var f in ai) {
                    if (!Equal(f.GetValue(a), f.GetValue(b), ref msgs, ref aVisited, ref bVisited)) {
                        // Each enclosing level adds its Type.field name, building the path outward
                        // from the leaf difference.
                        msgs.Add("Differing " + ap.Name + "." + f.Name);
                        return false;
                    }
                }
            }
            // A type with no fields, such as an empty class, reaches here and is equal.
            return true;
        }

        public static void Fail(string msg) {
            throw new AssertFailedException(msg);
        }
        /// <summary>
        /// CallerArgumentExpression supplies the argument's source text, so a failure reads like
        /// "Assert.True(x &gt; 0) failed".
        /// </summary>
        public static void True(bool value, [System.Runtime.CompilerServices.CallerArgumentExpression("value")] string valueExpr = "") {
            List<string> msgs = new List<string>();
            if (!value) {
                msgs.Add($"Assert.True({valueExpr}) failed");
                throw new AssertFailedException(msgs);
            }
        }
        public static void False(bool value, [System.Runtime.CompilerServices.CallerArgumentExpression("value")] string valueExpr = "")
        {
            List<string> msgs = new List<string>();
            if (value)
            {
                msgs.Add($"Assert.False({valueExpr}) failed");
                throw new AssertFailedException(msgs);
            }
        }
    }

    public class AssertFailedException : Exception
    {
        private readonly List<string> mMsgs;

        /// <summary>
        /// Wraps a single message so Messages always has exactly one entry for this constructor.
        /// </summary>
        public AssertFailedException(string fmt) : base(fmt) {
            mMsgs = new List<string>() { fmt };
        }
        /// <summary>
        /// The list is stored as given, not copied; Message is its first entry, or empty for an
        /// empty list.
        /// </summary>
        public AssertFailedException(List<string> msgs) : base(msgs.Count > 0 ? msgs[0] : "") {
            mMsgs = msgs;
        }

        public List<string> Messages { get { return mMsgs; } }
    }

    /// <summary>
    /// Describes one fixture class; the method slots are public writable fields, while the
    /// attribute-derived settings are fixed at construction.
    /// </summary>
    public class Fixture
    {
        public System.Reflection.ConstructorInfo Constructor;
        public System.Reflection.MethodInfo TestInitialize;
        public System.Reflection.MethodInfo TearDown;
        public System.Reflection.MethodInfo FixtureInitialize;
        public System.Reflection.MethodInfo FixtureCleanUp;
        public readonly bool Skip;
        public readonly string Module;
        public readonly string Subsystem;
        public readonly string Description;
        public readonly int Id;

        public readonly List<Test> Tests = new List<Test>();

        public Fixture(Type type)
        {
            // The type must carry TestFixtureAttribute directly (inherit is false), otherwise
            // indexing [0] throws IndexOutOfRangeException.
            var attr = (TestFixtureAttribute)(type.GetCustomAttributes(typeof(TestFixtureAttribute), false)[0]);

            if (string.IsNullOrEmpty(attr.Name)) Description = type.FullName; else Description = attr.Name;
            Module = attr.Module;
            // A blank or whitespace module is grouped under the fixed name "Z:Other".
            if (string.IsNullOrWhiteSpace(Module))
                Module = "Z:Other";
            // A null subsystem becomes an empty string, so consumers need no null check.
            Subsystem = attr.Subsystem ?? "";
            Skip = attr.Skip;
            Id = attr.Id;
        }
    }

    /// <summary>
    /// Describes one test method; Skip stays writable while the other settings are readonly.
    /// </summary>
    public class Test
    {
        public readonly Fixture Owner;
        public readonly string Description;
        public bool Skip;
        public readonly System.Reflection.MethodInfo Method;
        public readonly int Id;
        public readonly TestType Type;

        public Test(Fixture owner, System.Reflection.MethodInfo method)
        {
            Owner = owner;
            Method = method;
            // Looked up with inherit true, so the attribute on a base method declaration also
            // counts; a method without one throws on [0].
            var attr = (Flit.TestAttribute)(Method.GetCustomAttributes(typeof(TestAttribute), true)[0]);
            Skip = attr.Skip;
            Description = attr.Name;
            Id = attr.Id;
            Type = attr.Type;
            // The fallback description is the declaring type's full name, a dot, and the method
            // name.
            if (string.IsNullOrWhiteSpace(Description))
                Description = string.Format("{0}.{1}", Method.DeclaringType.FullName, method.Name);
        }
    }
}
