/*
 * Uses xUnit to check Flit's assertions. AssertTests covers deep equality with nested failure
 * messages, the inclusive closeness threshold, and the message text of the simpler checks.
 * ReferenceFileTests covers comparison against reference files: a missing reference is created
 * from the output, -regen rewrites it, text may match an alternate reference, binary files can
 * skip a leading byte count, and bitmaps pass within a similarity percentage. The Messages helper
 * runs an assertion that must fail and returns the messages of the AssertFailedException it
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Flit;
using Xunit;
using Assert = Xunit.Assert;

namespace FlitTests;

public class AssertTests : RunnerTest
{
    private class Node
    {
        public int Value;
        public List<int> Items;
    }

    /// <summary>
    /// Assert.Throws fails the xUnit test unless exactly an AssertFailedException is thrown, so
    /// this also checks the exception type.
    /// </summary>
    private static List<string> Messages(Action assertion) => Assert.Throws<AssertFailedException>(assertion).Messages;

    [Fact]
    public void AreEqualComparesDeeplyWithTheInnermostMessageFirst()
    {
        Flit.Assert.AreEqual(new Node { Value = 1, Items = new() { 1, 2 } }, new Node { Value = 1, Items = new() { 1, 2 } });

        // The trailing "note {0}" and 5 are formatted into the last message, "note 5".
        var messages = Messages(() => Flit.Assert.AreEqual(new Node { Value = 1, Items = new() { 1, 2 } }, new Node { Value = 1, Items = new() { 1, 3 } }, "note {0}", 5));
        // The list holds the innermost message first: the differing element, then its index in the
        // list, then the member, then the caller's note.
        Assert.Equal(new[] { "Expected <2> Actual <3>", "Lists differ at [<1>]", "Differing Node.Items", "note 5" }, messages);
        // Values of different types fail on the type check with a single message, even though 1
        // and "1" print alike.
        Assert.Equal(new[] { "Types different: <Int32>, <String>" }, Messages(() => Flit.Assert.AreEqual(1, "1")));
        // One instance standing twice in the expected graph equals two equal instances in the actual one.
        var shared = new Node { Value = 1 };
        Flit.Assert.AreEqual(new List<Node> { shared, shared }, new List<Node> { new Node { Value = 1 }, new Node { Value = 1 } });
    }

    [Fact]
    public void AreCloseThresholdIsInclusive()
    {
        // A difference of exactly 0.5 passes against a threshold of 0.5, and 0.6 fails. NaN fails
        // even though nothing is compared within range.
        Flit.Assert.AreClose(1.0, 1.5, 0.5);
        Assert.Throws<AssertFailedException>(() => Flit.Assert.AreClose(1.0, 1.6, 0.5));
        Assert.Throws<AssertFailedException>(() => Flit.Assert.AreClose(double.NaN, 1.0, 0.5));
    }

    [Fact]
    public void SimpleAssertionsFailWithTheirMessages()
    {
        var a = new object();
        Flit.Assert.AreSame(a, a);
        Assert.Equal("Assert.AreSame failed; different <Object>", Messages(() => Flit.Assert.AreSame(a, new object()))[0]);
        Assert.Equal("no menu", Messages(() => Flit.Assert.IsNotNull(null, "no menu"))[0]);
        // The message quotes the condition as written in the source, "1 > 2", not its value.
        Assert.Equal("Assert.True(1 > 2) failed", Messages(() => Flit.Assert.True(1 > 2))[0]);
        Assert.Equal("Assert.False(2 > 1) failed", Messages(() => Flit.Assert.False(2 > 1))[0]);
        Assert.Equal("stop", Messages(() => Flit.Assert.Fail("stop"))[0]);
    }
}

public class ReferenceFileTests : RunnerTest
{
    /// <summary>
    /// xUnit builds a new instance for each Fact, so each test writes into its own temporary
    /// folder.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("flit").FullName;

    private string Write(string name, string text)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void MissingOrRegeneratedReferenceIsCopiedFromTheOutput()
    {
        var reference = Path.Combine(dir, "ref.txt");
        // The reference does not exist yet, so the assertion passes and copies the output to it.
        Flit.Assert.AreTextFilesEqual(reference, Write("out.txt", "one"));
        Assert.Equal("one", File.ReadAllText(reference));

        // With Regenerate set, an existing reference is overwritten with the new output instead of
        // being compared.
        TestRunner.Regenerate = true;
        Flit.Assert.AreTextFilesEqual(reference, Write("out.txt", "two"));
        Assert.Equal("two", File.ReadAllText(reference));
    }

    [Fact]
    public void TextReferenceMatchesAnAlternateOrFails()
    {
        var reference = Write("ref.txt", "one");
        // The file named ref.(1).txt serves as an alternate for ref.txt. Output equal to either
        // one passes.
        Write("ref.(1).txt", "two");
        Flit.Assert.AreTextFilesEqual(reference, Write("out.txt", "two"));
        Assert.Throws<AssertFailedException>(() => Flit.Assert.AreTextFilesEqual(reference, Write("out.txt", "three")));
        // AreTextEqual takes text rather than an output path and compares it with the same
        // reference and its alternate. "three" matches neither.
        Assert.Throws<AssertFailedException>(() => Flit.Assert.AreTextEqual(reference, "three"));
        File.Delete("c:\\mm\\tempfile.txt");
    }

    [Fact]
    public void BinaryReferenceSkipsThePrefix()
    {
        var reference = Write("ref.bin", "XXabc");
        // The last argument is the number of leading bytes to skip. "XX" and "YY" differ only in
        // those 2 bytes, so "abc" is all that is compared.
        Flit.Assert.AreBinaryFilesEqual(reference, Write("out.bin", "YYabc"), 2);
        // Without the skip count the first two bytes are compared and differ.
        Assert.Throws<AssertFailedException>(() => Flit.Assert.AreBinaryFilesEqual(reference, Write("out.bin", "YYabc")));
    }

    [Fact]
    public void BitmapsPassWithinTheSimilarityAndFailPastIt()
    {
        string Save(string name, Color corner, int width = 20)
        {
            // Every pixel is white except (0,0), so two saved images differ in at most that one
            // pixel.
            using var bitmap = new Bitmap(width, width);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            bitmap.SetPixel(0, 0, corner);
            var path = Path.Combine(dir, name);
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return path;
        }

        // One pixel of a 20x20 image is 3 of its 1200 bytes (rows of 60 bytes, no padding): under 1 % differs.
        var reference = Save("ref.png", Color.White);
        var output = Save("out.png", Color.Black);
        // With 3 of 1200 bytes different, the images are 99.75 % alike, which reaches 99.
        Flit.Assert.AreBitmapsEqual(reference, output, 99);
        // The same pair fails under the default similarity, which is stricter than 99.75 %.
        Assert.Throws<AssertFailedException>(() => Flit.Assert.AreBitmapsEqual(reference, output));
        // Rows of a 10x10 image are 30 pixel bytes and 2 of padding: the padding is not counted, so the same pixels pass.
        Flit.Assert.AreBitmapsEqual(Save("padded.png", Color.Red, 10), Save("padded.out.png", Color.Red, 10));
    }
}
