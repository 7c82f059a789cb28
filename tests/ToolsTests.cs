// The static tools: time and number texts, the ObjBase helpers, Node graphs, the level texts export, XML cloning.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ToolsTests : GameTest
{
    /// <summary>
    /// 183600 s is 2 days and 3 hours, and 990000 s is 11 days and 11 hours; long labels take a key
    /// per number (2 and 3 take _long_2, 11 and 12 take _long_3), 119.5 rounds up to 02:00, and 0.2
    /// reads as 1 secs.
    /// </summary>
    [Theory]
    [InlineData(90000f, true, false, "1days 01hours_short")]
    [InlineData(183600f, true, true, "2days_long_2 03hours_long_2")]
    [InlineData(990000f, true, true, "11days_long_3 11hours_long_3")]
    [InlineData(43200.5f, true, true, "12hours_long_3 00mins_long")]
    [InlineData(5400f, true, false, "1hours_short 30mins_short")]
    [InlineData(75f, true, false, "01:15")]
    [InlineData(75f, false, false, "01 15")]
    [InlineData(119.5f, true, false, "02:00")]
    [InlineData(0.2f, true, false, "1 secs")]
    public void SecondsReadAsDaysHoursMinutesOrSeconds(float secs, bool doubleDot, bool longLabels, string text)
    {
        TouchTests.Root();   // the labels are localization strings; unknown ones read as their keys
        Assert.Equal(text, Tools.SecondsToString(secs, doubleDot, longLabels));
    }

    [Fact]
    public void NumbersSplitAndShorten()
    {
        TouchTests.Root();
        // The two-part form puts a text of a day or more wholly in the first part; 179.2 s rounds
        // to 03 and 00.
        var parts = new[] { 90000f, 5400f, 75f, 179.2f, 5f }.Select(s => { string a, b; Tools.SecondsToString(s, out a, out b); return a + "|" + b; });
        Assert.Equal(new[] { "1days 01hours_short|", "1|30", "01|15", "03|00", "00|05" }, parts);
        // Values up to 9999 stay whole, and larger ones shorten to three figures with K or M:
        // 12345 gives 12.3K.
        Assert.Equal(new[] { "9999", "12.3K", "1.23M" }, new[] { 9999, 12345, 1234567 }.Select(Tools.IntToString));
        // Thousands are grouped with spaces, and the sign stays in front.
        Assert.Equal(new[] { "123", "1 234 567", "-1 234", "-123", "-123 456" }, new[] { 123, 1234567, -1234, -123, -123456 }.Select(ObjBase.intToString));
    }

    [Fact]
    public void ObjBaseFindsDeepSetsAlphaAndFreezesChildren()
    {
        var top = new GameObject("top");
        var branch = new GameObject("branch");
        branch.transform.SetParent(top.transform);
        var deep = new GameObject("target");
        deep.transform.SetParent(branch.transform);
        deep.AddComponent<SpriteRenderer>();
        new GameObject("target").transform.SetParent(top.transform);
        // Two objects are named "target"; the search gives the nested one.
        Assert.Same(deep, ObjBase.findWithNameDeep(top, "target"));
        Assert.Equal(2, ObjBase.findWithNameDeepSet(top, "target").Length);
        // The alpha is read back from the SpriteRenderer under top.
        ObjBase.SetAlpha(top, 0.3f);
        Assert.Equal(0.3f, ObjBase.GetAlpha(top), 3);
        var meshes = new[] { "m0", "m1", "m2" }.Select(n => { var m = new GameObject(n); m.transform.SetParent(top.transform); return m.AddComponent<MeshFilter>().mesh; }).ToArray();
        ObjBase.Delete(top);
        Assert.All(meshes, m => Assert.True(m == null));   // every child's mesh is freed

        var parent = new GameObject("parent").AddComponent<ObjBase>();
        // Two movers under parent head 100 units along x; only one ignores freezing.
        ObjectMoveTo Mover(bool ignore) => TouchTests.Part<ObjectMoveTo>("m", 0, 0, parent.transform, m => { m.moveVector = new Vector3(100, 0, 0); m.startOnAwake = true; m.ignoreFreeze = ignore; });
        ObjectMoveTo held = Mover(false), free = Mover(true);
        EngineHost.Run(0.3f);
        // After freeze, the held mover stays put while the free one moves on more than 10 units;
        // after unfreeze the held one moves again.
        parent.freeze();
        float x = held.transform.localPosition.x, y = free.transform.localPosition.x;
        EngineHost.Run(0.3f);
        Assert.Equal(x, held.transform.localPosition.x);
        Assert.True(free.transform.localPosition.x > y + 10);
        parent.unfreeze();
        EngineHost.Run(0.2f);
        Assert.True(held.transform.localPosition.x > x + 10);
    }

    [Fact]
    public void NodesGiveNearestPathsLinesAndDirection()
    {
        // A square a(0,0), b(10,0), c(10,10), d(0,10), with e(20,0) off b; each link is added both
        // ways.
        var n = new[] { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 10), new Vector3(0, 10), new Vector3(20, 0) }
            .Select((p, i) => new Node(p, "abcde"[i].ToString())).ToArray();
        void Link(int i, int j) { n[i].addNode(n[j]); n[j].addNode(n[i]); }
        Link(0, 1); Link(1, 2); Link(2, 3); Link(3, 0); Link(1, 4);
        Node a = n[0];
        Assert.Same(n[1], a.GetNearestNode(new Vector3(9, 1)));
        // Of the two equal routes, abc and adc, the one through b is returned.
        Assert.Equal("abc", string.Concat(Node.GetPath(a, n[2]).Select(x => x.name)));
        Assert.Equal("abe", string.Concat(Node.GetPath(a, n[4]).Select(x => x.name)));
        Assert.Null(Node.GetPath(a, new Node(Vector3.zero, "f")));
        Assert.Equal(20, a.collectLines().Length);
        // From a, direction (1, 0.1) points to b and (-1, 0) to nothing; from b, (1, 0) leads to
        // e.
        Assert.Same(n[1], a.GetNodeTo(new Vector3(1, 0.1f), Matrix4x4.identity));
        Assert.Null(a.GetNodeTo(new Vector3(-1, 0), Matrix4x4.identity));
        Assert.Same(n[4], n[1].GetNodeTo(new Vector3(1, 0), Matrix4x4.identity));
        // Only b lies within 0.5 of (10.2, 0).
        Assert.Equal(new[] { n[1] }, a.findNodes(new Vector3(10.2f, 0), 0.5f));
        a.addNode(new Node(Vector3.zero, "x"));   // a dead end is no path
        Assert.Equal("abc", string.Concat(Node.GetPath(a, n[2]).Select(x => x.name)));
    }

    [Fact]
    public void LevelTextsAreExportedInTheChosenLanguageAndXmlClonesDeep()
    {
        TouchTests.Root();
        new GameObject("export").AddComponent<TMP_ExportLevels>().language = Language.English;
        EngineHost.Step();
        // After one frame the exporter has written text-tasks-English.txt under the XML store
        // path.
        string text = File.ReadAllText(XMLStoreClass.getPath() + "text-tasks-English.txt");
        Assert.StartsWith("Levels:\n\nid: 1\n", text);
        Assert.Contains("\nid: 2\ntitle: \nintro: Help Kit and Kate find a things they need in the box for a new adventure!\nfinish: Great job!\n", text);
        Assert.Contains("\nid: 15\n", text);

        var strings = new List<StringLocalized> { new StringLocalized { key = "k", en = "e", ru = "r" } };
        // The clone is deep: editing the copy leaves the original's strings as they were.
        var copy = XMLStoreClass.Clone(strings);
        copy[0].en = "changed";
        Assert.Equal("e", strings[0].en);
        Assert.Equal("r", copy[0].ru);
    }
}
