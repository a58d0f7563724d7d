/*
 * Tests the pie menu from its stored JSON file to a live pie on the canvas. It covers the file
 * store and its watcher, the normaliser and its warnings, the layout editor's drop and remove
 * moves, PieLayout's geometry and hit tests, key chord parsing, and snippet copy and placement. It
 * also covers the trigger hook on the canvas and sessions opened by holding the trigger. Builders
 * (Button, Group, Pie) assemble definitions, and Shape prints a pie as a compact string for
 * comparison. The session tests swap the global LibrarySettings store for one in the test's own
 * temp folder, reach the open session and its window handle through private fields by reflection,
 * and send native mouse messages to that window. Dispose deletes the folder after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using App.Core;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Overlay;
using PieMenu.Model;
using Xunit;
using static Alravio.Tests.Gh;
using static PieMenu.Model.PieDirection;

namespace Alravio.Tests
{
    // PieMenu: the library file and its watcher, the normaliser, the moves of the layout editor, the pie's layout and hit
    // tests, key chords, snippets, the button runner, the trigger key, and the open pie driven by mouse messages sent to its
    // overlay window through the Win32 stand-in.
    public class PieMenuTests : IDisposable
    {
        /// <summary>
        /// Ids of two standard components, taken from fresh instances; they serve as button targets
        /// and as the content of snippets.
        /// </summary>
        private static readonly Guid PointId = new Component_ConstructPoint().ComponentGuid, LineId = new Component_LineSDL().ComponentGuid;
        /// <summary>
        /// A new folder name for each instance; xUnit creates one instance per test, so no two
        /// tests share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "pie-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(folder)) Directory.Delete(folder, true); }

        /// <summary>
        /// Each component reference stores the id together with the name read from the component
        /// server's proxy for that id.
        /// </summary>
        private static PieButton Button(string label, params Guid[] ids) =>
            new PieButton { Label = label, Components = ids.Select(id => new ComponentRef(id, Instances.ComponentServer.EmitObjectProxy(id).Desc.Name)).ToList() };

        private static PieGroup Group(PieDirection slot, string title, params PieButton[][] rows) =>
            new PieGroup { Slot = slot, Title = title, Rows = rows.Select(r => r.ToList()).ToList() };

        private static PieDefinition Pie(string name, string trigger, params PieGroup[] groups) =>
            new PieDefinition { Name = name, Trigger = trigger, Groups = groups.ToList() };

        // "E:d; N[Tools]:a b|c": each group by slot, its title, its rows (|) of buttons.
        private static string Shape(PieDefinition pie) => string.Join("; ", pie.Groups.OrderBy(g => g.Slot.ToString()).Select(g =>
            g.Slot + (g.Title == null ? "" : "[" + g.Title + "]") + ":" + string.Join("|", g.Rows.Select(r => string.Join(" ", r.Select(b => b.Label))))));

        /// <summary>
        /// Pumps the Windows Forms message loop every 20 ms until done holds or the time runs out.
        /// It returns one last check, so a success that lands exactly at the deadline still counts.
        /// </summary>
        private static bool Until(Func<bool> done, int milliseconds)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(20); }
            return done();
        }

        [Fact]
        public void Store_SaveThenLoadGivesTheLibraryBackUnchangedAndLeavesOnlyTheFile()
        {
            // The label holding a quote and a colon tests escaping in the JSON. The second pie has
            // no trigger and no groups.
            var library = new PieLibrary { Pies = { Pie("Tools", "Ctrl+Shift+W", Group(N, "Make", new[] { Button("x\":y", PointId) })), Pie("Other", null) } };
            // A circle layout and a disabled pie make sure values other than the defaults go
            // through the round trip.
            library.Pies[0].Layout = PieArrangement.Circle;
            library.Pies[1].Enabled = false;
            var store = new PieMenuStore(folder, null);
            store.Save(library);
            store.Save(library); // Over an existing file.
            var loaded = new PieMenuStore(folder, null).Load();
            Assert.Equal(new[] { "Tools|Ctrl+Shift+W|Circle|True", "Other||Auto|False" }, loaded.Pies.Select(p => $"{p.Name}|{p.Trigger}|{p.Layout}|{p.Enabled}"));
            Assert.Equal("x\":y", loaded.Pies[0].Groups.Single().Buttons.Single().Label);
            // Serialising both libraries and comparing the texts checks the whole library in one
            // assert.
            Assert.Equal(PieMenuStore.Serialize(library), PieMenuStore.Serialize(loaded));
            var text = File.ReadAllText(store.GetFilePath());
            Assert.Contains("\"layout\": \"circle\"", text);
            Assert.Single(Regex.Matches(text, "\"layout\"")); // Auto is left out.
            // Only the library file remains, so a save over an existing file leaves no temporary
            // or backup file beside it.
            Assert.Equal(new[] { PieMenuStore.FileName }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void Store_AMissingFileGivesAndWritesTheBuiltInPiesABrokenOneGivesThemAndIsLeftAlone()
        {
            // The folder is still empty here, so Load falls back to the built-in library and also
            // writes it to disk.
            var store = new PieMenuStore(folder, null);
            var builtIn = PieMenuStore.Serialize(PieLibraryLoader.LoadDefaultLibrary());
            Assert.NotEmpty(PieLibraryLoader.LoadDefaultLibrary().Pies);
            Assert.Equal(builtIn, PieMenuStore.Serialize(store.Load()));
            Assert.Equal(builtIn, File.ReadAllText(store.GetFilePath()));

            foreach (var broken in new[] { "{\"pies\": [ broken", "{\"version\": 1, \"enabled\": \"yes\"}" }) // Cut short; a value of the wrong type.
            {
                File.WriteAllText(store.GetFilePath(), broken);
                Assert.Equal(builtIn, PieMenuStore.Serialize(store.Load()));
                // A broken file yields the built-in pies in memory, but its text on disk is left
                // exactly as written.
                Assert.Equal(broken, File.ReadAllText(store.GetFilePath()));
            }
        }

        [Fact]
        public void Store_TheWatcherReportsAnOutsideChangeOnceAndNotItsOwnSave()
        {
            var changes = new List<PieLibrary>();
            // Writes to the list are locked because the change callback and the test's reads may
            // run on different threads.
            using (var store = new PieMenuStore(folder, library => { lock (changes) changes.Add(library); }))
            {
                // A save made before StartWatching creates the file that the watcher will follow.
                store.Save(new PieLibrary { Pies = { Pie("A", null) } });
                store.StartWatching();
                // The store's own save while watching must raise nothing for 1.5 s.
                store.Save(new PieLibrary { Pies = { Pie("B", null) } });
                Assert.False(Until(() => changes.Count > 0, 1500));
                // A write from outside the store does raise the callback, within 10 s.
                File.WriteAllText(store.GetFilePath(), PieMenuStore.Serialize(new PieLibrary { Pies = { Pie("C", "Ctrl+K") } }));
                Assert.True(Until(() => changes.Count > 0, 10000));
                // The extra second lets any duplicate event arrive, so the Single below proves
                // there was only one report.
                Thread.Sleep(1000);
                Assert.Equal("C", changes.Single().Pies.Single().Name);
            }
        }

        [Fact]
        public void Normalize_RepairsWhatWasReadAndDropsWhatCannotBeDrawn()
        {
            // The JSON is written with single quotes and turned into real JSON by the Replace at
            // the end.
            var json = (@"{'pies':[null,
                {'name':'  ','groups':[null,
                    {'slot':'XX','rows':[[{'label':'unknown slot'}]]},
                    {'rows':[[{'label':'no slot'}]]},
                    {'slot':'N','rows':[[],[null]]},
                    {'slot':'N','title':'T','rows':[[],[{'label':'first','components':[{},{'name':'Panel'},{'id':'" + PointId + @"'}]}]]},
                    {'slot':'N','rows':[[{'label':'second'}]]},
                    {'slot':'se','rows':[[{'label':'corner'}]]}]},
                {'name':' Tools ','groups':null}]}").Replace('\'', '"');
            // Normalising happens as the JSON is read. The null pie is dropped, a blank name
            // becomes "Untitled pie", " Tools " is trimmed, and its null groups become an empty
            // list.
            Assert.True(PieMenuStore.TryDeserialize(json, out var library, out _));
            Assert.Equal(new[] { "Untitled pie", "Tools" }, library.Pies.Select(p => p.Name));
            // The unknown slot XX and the missing slot drop their groups, "se" is read as SE, and
            // the later N group "second" is dropped because N is already taken.
            Assert.Equal("N[T]:first; SE:corner", Shape(library.Pies[0])); // The group of empty rows gave way to the next N group.
            // Of the three component references, the empty one is dropped; the other two keep a
            // name only and an id only.
            Assert.Equal(new[] { "Panel", PointId.ToString() }, library.Pies[0].GroupAt(N).Buttons.Single().Components.Select(c => c.Name ?? c.Id));
            Assert.Empty(library.Pies[1].Groups);
        }

        [Fact]
        public void BuildWarnings_NamesBadTriggersSharedChordsButtonsWithoutActionAndMissingComponents()
        {
            var off = Pie("Off", "Ctrl+Q");
            off.Enabled = false; // A disabled pie shares a chord freely.
            var library = new PieLibrary { Pies = {
                Pie("Bare", "Ctrl", Group(N, null, new[] { Button("fine", PointId) })), Pie("One", "Ctrl+Q"), off, Pie("Two", "ctrl+q"),
                Pie("Work", null, Group(N, null, new[] { Button("Empty"), new PieButton { Label = "Gone", Components = { new ComponentRef { Name = "No such component" } } } })) } };
            // The warnings must come in this order: an invalid trigger, a chord used twice
            // (matched regardless of case, with the disabled "Off" left out), a button with
            // nothing to do, and a component that is not installed.
            Assert.Equal(new[]
            {
                "Pie \"Bare\" has an invalid shortcut \"Ctrl\"; it is ignored.",
                "Ctrl+Q is used by both \"One\" and \"Two\"; only \"One\" opens.",
                "Button \"Empty\" in pie \"Work\" has no components and no snippet.",
                "Button \"Gone\" in pie \"Work\" uses a component that is not installed: \"No such component\".",
            }, PieLibraryNormalizer.BuildWarnings(library));
        }

        /// <summary>
        /// The sample pie for the editor tests: Tools at N with rows "a b" and "c", and plain
        /// groups "d" at E and "e f" at S.
        /// </summary>
        private static PieDefinition Sample() => Pie("Edit", null,
            Group(N, "Tools", new[] { Button("a"), Button("b") }, new[] { Button("c") }), Group(E, null, new[] { Button("d") }), Group(S, null, new[] { Button("e"), Button("f") }));

        /// <summary>
        /// Finds a button by its label across all groups, or gives null when no label is given.
        /// </summary>
        private static PieButton Find(PieDefinition pie, string label) => label == null ? null : pie.Groups.SelectMany(g => g.Buttons).Single(b => b.Label == label);

        // Drags the button (with First: its group) to the drop target, as the pie's hit test reports it; the sector it
        // ends in and the pie afterwards. The sample is "E:d; N[Tools]:a b|c; S:e f".
        private static string Placed(Marker marker, PieDirection slot, string moved, string target = null)
        {
            // With Marker.First the whole group holding the moved button is dragged and no single
            // button is passed; otherwise only the button moves, with an optional target button.
            var pie = Sample();
            var group = marker == Marker.First ? pie.Groups.Single(g => g.Buttons.Contains(Find(pie, moved))) : null;
            var result = PieLayoutEditor.PlaceButton(pie, new PieSlot(marker, slot, group, marker == Marker.First ? null : Find(pie, moved), Find(pie, target)));
            // The returned sector is where the moved item ended up; it is empty when nothing
            // moved.
            return result + " => " + Shape(pie);
        }

        [Fact]
        public void PlaceButton_EachDropKindMovesTheGroupOrButtonThereAndPrunesWhatItEmptied()
        {
            Assert.Equal("E => E[Tools]:a b|c; N:d; S:e f", Placed(Marker.First, E, "a")); // Swapped.
            Assert.Equal("W => E:d; N[Tools]:a b|c; W:e f", Placed(Marker.First, W, "e"));
            // Second drags a single button to an empty sector. Taken from the titled Tools group,
            // it lands in a new group titled "New group".
            Assert.Equal("W => E:d; N[Tools]:b|c; S:e f; W[New group]:a", Placed(Marker.Second, W, "a"));
            Assert.Equal("NW => E:d; N[Tools]:a b|c; NW:e; S:f", Placed(Marker.Second, NW, "e")); // From a plain group: plain.
            Assert.Equal("W => N[Tools]:a b|c; S:e f; W:d", Placed(Marker.Second, W, "d")); // A lone button takes its group.
            // Third to Seventh drop into a group. Third adds a row above the target's row, Fourth
            // a row below it, Fifth puts the button before the target in its row, Sixth after it,
            // and Seventh adds a last row. Here E is emptied, so its group is pruned.
            Assert.Equal("N => N[Tools]:a b|d|c; S:e f", Placed(Marker.Third, N, "d", "c"));
            Assert.Equal("N => E:d; N[Tools]:a b|e|c; S:f", Placed(Marker.Fourth, N, "e", "a"));
            Assert.Equal("N => E:d; N[Tools]:a f b|c; S:e", Placed(Marker.Fifth, N, "f", "b"));
            Assert.Equal("N => E:d; N[Tools]:a b f|c; S:e", Placed(Marker.Sixth, N, "f", "b"));
            Assert.Equal("N => E:d; N[Tools]:a b|c|e; S:f", Placed(Marker.Seventh, N, "e"));
            Assert.Equal("E => E:c d; N[Tools]:a b; S:e f", Placed(Marker.Fifth, E, "c", "d")); // Its emptied row goes.
            Assert.Equal(" => E:d; N[Tools]:a b|c; S:e f", Placed(Marker.Seventh, W, "e")); // No group there: the button stays.
            Assert.Equal(" => E:d; N[Tools]:a b|c; S:e f", Placed(Marker.Fifth, N, "a", "a")); // Beside itself: it stays.
        }

        [Fact]
        public void RemoveButton_TakesTheButtonOutAndItsGroupWhenEmptied()
        {
            // Removing d empties and prunes the E group, removing c empties and prunes its row,
            // and a button that is not in the pie gives false.
            var pie = Sample();
            Assert.True(PieLayoutEditor.RemoveButton(pie, Find(pie, "d")));
            Assert.True(PieLayoutEditor.RemoveButton(pie, Find(pie, "c")));
            Assert.False(PieLayoutEditor.RemoveButton(pie, new PieButton()));
            Assert.Equal("N[Tools]:a b; S:e f", Shape(pie));
        }

        [Fact]
        public void Layout_PlacesSlicesInACircleOrInColumnsKeepsThePieOnScreenAndFindsWhatIsUnderThePointer()
        {
            // Two plain one-button groups and one titled group at E.
            var pie = Pie("P", null, Group(N, null, new[] { Button("A") }), Group(NE, null, new[] { Button("B") }), Group(E, "Tools", new[] { Button("C") }));
            // Text measured at a fixed 7 px per character and 12 px high, so the rectangles below
            // are exact.
            SizeF Measure(string text) => new SizeF(7 * text.Length, 12);
            var screen = new RectangleF(0, 0, 1000, 800);
            // Formats a slice's rectangle with the invariant culture, rounded to one decimal
            // place.
            string At(PieLayout layout, PieDirection d) { var r = layout.SliceFor(d).Rect(); return FormattableString.Invariant($"{r.X:0.#},{r.Y:0.#},{r.Width:0.#},{r.Height:0.#}"); }

            var circle = PieLayout.Create(pie, new PointF(500, 400), screen, 1f, Measure, PieArrangement.Circle);
            // In the circle arrangement NE sits on its diagonal. In columns, NE moves to x 600 to
            // line up with E, while N and E keep their places.
            Assert.Equal(new[] { "450,274,100,26", "570.7,316.3,100,26", "600,375,150,50" }, new[] { N, NE, E }.Select(d => At(circle, d)));
            var columns = PieLayout.Create(pie, new PointF(500, 400), screen, 1f, Measure); // Automatic: a titled group asks for columns.
            Assert.Equal(new[] { "450,274,100,26", "600,335,100,26", "600,375,150,50" }, new[] { N, NE, E }.Select(d => At(columns, d)));

            // Pies centred near the top-left and bottom-right corners are moved inward until their
            // bounds sit at least about 6 px inside the screen.
            foreach (var corner in new[] { new PointF(20, 20), new PointF(990, 790) })
            {
                var fitted = PieLayout.Create(pie, corner, screen, 1f, Measure);
                Assert.NotEqual(corner, fitted.Center());
                Assert.True(RectangleF.Inflate(screen, -5.99f, -5.99f).Contains(fitted.Bounds()), fitted.Bounds().ToString());
            }

            Assert.Null(columns.DirectionAt(new PointF(515, 400))); // Inside the 22 px centre.
            Assert.Equal(N, columns.DirectionAt(new PointF(500, 370)));
            Assert.Equal(NE, columns.DirectionAt(new PointF(530, 370)));
            // CellAt finds button C inside the E slice, but gives null over the title band above
            // it.
            Assert.Equal("C", columns.CellAt(new PointF(675, 410)).Button().Label);
            Assert.Null(columns.CellAt(new PointF(675, 380))); // The title.
            // SliceAt picks by angle from the centre. The point (620, 340) lies 120 right and 60
            // up, about 26.6° above east, which is about 18.4° from NE and 26.6° from E, so NE
            // wins.
            Assert.Equal(NE, columns.SliceAt(new PointF(620, 340)).Direction());
            Assert.Equal(E, columns.SliceAt(new PointF(700, 400)).Direction());
            Assert.Null(columns.SliceAt(new PointF(500, 600))); // No slice within 67.5°.
        }

        [Fact]
        public void KeyChords_FormatAndParseEachOtherAndTellAMainKeyFromAModifier()
        {
            // Format and parse reverse each other for a chord with all three modifiers.
            const Keys chord = Keys.Control | Keys.Shift | Keys.Alt | Keys.Q;
            Assert.Equal("Ctrl+Shift+Alt+Q", KeyChords.FormatChord(chord));
            Assert.True(KeyChords.TryParseChord("Ctrl+Shift+Alt+Q", out var parsed));
            Assert.Equal(chord, parsed);
            // A chord made only of a modifier key has no main key.
            Assert.False(KeyChords.HasMainKey(Keys.ControlKey | Keys.Control));
            // MaskModifiers drops the modifier flags and keeps the main key.
            Assert.Equal(Keys.X, KeyChords.MaskModifiers(Keys.Control | Keys.X));
            foreach (var junk in new[] { "", "Q+W", "Ctrl+Banana" })
                Assert.False(KeyChords.TryParseChord(junk, out _), junk);
            // A number is no key name: "Ctrl+1" is refused or means the 1 key, never key code 1 (the left mouse button).
            Assert.True(!KeyChords.TryParseChord("Ctrl+1", out var number) || number == (Keys.Control | Keys.D1), number.ToString());
            // TriggerChord accepts spaces and lower case, and gives Keys.None for a trigger it
            // cannot parse.
            Assert.Equal(Keys.Control | Keys.Q, new PieDefinition { Trigger = " ctrl + q " }.TriggerChord);
            Assert.Equal(Keys.None, new PieDefinition { Trigger = "Ctrl+Banana" }.TriggerChord);
        }

        [Fact]
        public void Snippet_PlacesCopiesWithNewIdsCentredOnThePointKeepingTheirWiresAndDroppingOutsideOnes()
        {
            var doc = new GH_Document();
            var point = Add<IGH_Component>(doc, PointId);
            var line = Add<IGH_Component>(doc, LineId);
            point.Attributes.Pivot = new PointF(100, 100);
            line.Attributes.Pivot = new PointF(300, 100);
            Slider(doc, 3, point.Params.Input[0]); // Outside the snippet.
            line.Params.Input[0].AddSource(point.Params.Output[0]);
            // Layout is run so that each object has real bounds before it is serialised.
            foreach (var obj in doc.Objects) { obj.Attributes.ExpireLayout(); obj.Attributes.PerformLayout(); }

            // The component list must read Construct Point then Line SDL, even though the line was
            // listed first.
            var snippet = SnippetSerializer.SerializeSnippet(doc, new List<IGH_DocumentObject> { line, point }, out var components);
            Assert.Equal(new[] { "Construct Point", "Line SDL" }, components.Select(c => c.Name));
            var target = new GH_Document();
            // Places the snippet into a new document, centred on (600, 400).
            var placed = SnippetSerializer.PlaceSnippet(target, snippet, new PointF(600, 400));
            Assert.Equal(2, target.ObjectCount);
            // The placed copies carry new instance ids, none equal to the source ones.
            Assert.Empty(placed.Select(o => o.InstanceGuid).Intersect(new[] { point.InstanceGuid, line.InstanceGuid }));
            foreach (var obj in placed) obj.Attributes.PerformLayout(); // As the canvas does before it draws.
            var bounds = RectangleF.Union(placed[0].Attributes.Bounds, placed[1].Attributes.Bounds);
            Assert.Equal(600, bounds.X + bounds.Width / 2, 0);
            Assert.Equal(400, bounds.Y + bounds.Height / 2, 0);
            var (newPoint, newLine) = (placed.OfType<Component_ConstructPoint>().Single(), placed.OfType<Component_LineSDL>().Single());
            // The wire from point to line inside the snippet is kept, and the slider wire from
            // outside is not.
            Assert.Same(newPoint.Params.Output[0], newLine.Params.Input[0].Sources.Single());
            Assert.Empty(newPoint.Params.Input[0].Sources);
        }

        [Fact]
        public void Trigger_OnlyTheExactChordOfAnEnabledPieIsTakenFromTheCanvas()
        {
            Canvas.Document = new GH_Document(); // The plug-in is loaded and hooked on the canvas first.
            // The live library is kept and restored in finally, so other tests see it unchanged.
            var live = LibrarySettings.Library;
            try
            {
                LibrarySettings.Replace(new PieLibrary { Pies = { Pie("Keys", "Ctrl+Shift+F9", Group(N, null, new[] { Button("Point", PointId) })) } });
                // Ctrl+F9 without Shift is not the chord, so the canvas does not take it.
                Assert.False(Canvas.Press(Keys.Control | Keys.F9).Handled);
                Assert.True(Canvas.Press(Keys.Control | Keys.Shift | Keys.F9).Handled);
                // Escape closes the pie that the matching chord opened before the next press.
                Canvas.Press(Keys.Escape);
                // With the whole library disabled, the same chord is no longer taken.
                LibrarySettings.Library.Enabled = false;
                Assert.False(Canvas.Press(Keys.Control | Keys.Shift | Keys.F9).Handled);
            }
            finally
            {
                LibrarySettings.Replace(live);
            }
        }

        /// <summary>
        /// A SendMessage-style import from libalraviowin32.so, used to hand mouse messages straight
        /// to the pie's window.
        /// </summary>
        [DllImport("libalraviowin32.so")]
        private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The Win32 message codes WM_MOUSEMOVE, WM_LBUTTONDOWN, WM_LBUTTONUP and WM_RBUTTONDOWN.
        /// </summary>
        private const int MouseMove = 0x200, LeftDown = 0x201, LeftUp = 0x202, RightDown = 0x204;
        private const Keys Trigger = Keys.Control | Keys.Shift | Keys.F9;
        /// <summary>
        /// Binding flags for reading private instance fields by reflection.
        /// </summary>
        private const BindingFlags Inside = BindingFlags.NonPublic | BindingFlags.Instance;

        // Holds the trigger down over the canvas; the pie it opened.
        private static PieMenuSession Open()
        {
            // Holding the chord opens the pie, and the session is then read from PieMenuPriority's
            // private static field "session".
            Canvas.Hold(Trigger);
            return (PieMenuSession)typeof(PieMenuPriority).GetField("session", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // Sends a mouse message at a point of the open pie's overlay window, as the window system does.
        private static void Send(PieMenuSession session, int message, PointF at)
        {
            // The overlay window and its native handle are private fields, read here by
            // reflection.
            object window = typeof(PieMenuSession).GetField("window", Inside).GetValue(session);
            var handle = (IntPtr)window.GetType().GetField("_handle", Inside).GetValue(window);
            // lParam packs the point as Win32 does, with y in the high 16 bits and x in the low
            // 16; for example, (30, 40) gives 40 << 16 | 30 = 2621470.
            SendMessage(handle, message, IntPtr.Zero, (IntPtr)(((int)at.Y << 16) | ((int)at.X & 0xFFFF)));
        }

        private static PointF Cell(PieMenuSession session, Func<PieLayout.PieCell, bool> which)
        {
            // Centre of the first cell that matches the filter, in the coordinates AbsoluteRect
            // gives, which is where the mouse messages are sent.
            var rect = session.GetLayout().AllCells().First(which).AbsoluteRect();
            return new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        private static PointF Cell(PieMenuSession session, string label) => Cell(session, c => c.Button().Label == label);

        // The library in a store of the test's own folder while the test runs.
        private void WithLibrary(PieLibrary library, Action test)
        {
            // The current store is kept and restarted in finally. The test store reports outside
            // changes back through LibrarySettings.Replace.
            var store = LibrarySettings.Store;
            try
            {
                LibrarySettings.Start(new PieMenuStore(folder, LibrarySettings.Replace));
                LibrarySettings.Save(library);
                test();
            }
            finally
            {
                // Releasing the trigger in finally keeps a failing test from leaving it held for
                // the next one.
                Canvas.Release(Trigger);
                LibrarySettings.Start(store);
            }
        }

        [Fact]
        public void Session_HoverPicksTheCellUnderThePointerAClickOrTheReleasedTriggerPlacesItsChainAndAClickOutsideCloses()
        {
            var doc = Canvas.Document = new GH_Document();
            WithLibrary(new PieLibrary { Pies = { Pie("Keys", "Ctrl+Shift+F9", Group(N, null, new[] { Button("Point", PointId) }), Group(E, null, new[] { Button("Point and line", PointId, LineId) })) } }, () =>
            {
                var session = Open();
                // Moving over a cell makes it the hovered cell.
                Send(session, MouseMove, Cell(session, "Point"));
                Assert.Equal("Point", session.GetHoveredCell().Button().Label);
                // A left press on a cell closes the pie and places its chain, point and line wired
                // together, with the pair centred on the pie's centre.
                Send(session, LeftDown, Cell(session, "Point and line"));
                Assert.False(session.IsOpen());
                // The placement may land later, so the test pumps messages until both objects
                // exist.
                Assert.True(Until(() => doc.ObjectCount == 2, 3000));
                var (point, line) = (doc.Objects.OfType<Component_ConstructPoint>().Single(), doc.Objects.OfType<Component_LineSDL>().Single());
                Assert.Same(point.Params.Output[0], line.Params.Input[0].Sources.Single());
                var bounds = RectangleF.Union(point.Attributes.Bounds, line.Attributes.Bounds);
                Assert.Equal(session.GetCenter().X, bounds.X + bounds.Width / 2, 0);
                Canvas.Release(Trigger);

                session = Open();
                // A press at (2, 2), away from every cell, just closes the pie.
                Send(session, LeftDown, new PointF(2, 2));
                Assert.False(session.IsOpen());
                Canvas.Release(Trigger);

                session = Open();
                // Releasing the trigger while Point is hovered places Point, which brings the
                // count to 3.
                Send(session, MouseMove, Cell(session, "Point"));
                Canvas.Release(Trigger);
                Send(session, MouseMove, Cell(session, "Point"));
                Assert.True(Until(() => doc.ObjectCount == 3, 3000));
            });
        }

        [Fact]
        public void Session_ARightClickDeletesAButtonBackspaceBringsItBackACtrlDragMovesItAndTheSavedLibraryHoldsTheEdits()
        {
            Canvas.Document = new GH_Document();
            WithLibrary(new PieLibrary { Pies = { Pie("Keys", "Ctrl+Shift+F9", Group(N, null, new[] { Button("Point", PointId) }), Group(E, null, new[] { Button("Line", LineId) })) } }, () =>
            {
                var session = Open();
                // A right press deletes the Line button along with its emptied group, and
                // Backspace then brings it back.
                Send(session, RightDown, Cell(session, "Line"));
                Assert.Equal("N:Point", Shape(session.GetDefinition()));
                Canvas.Press(Keys.Back);
                Assert.Equal("E:Line; N:Point", Shape(session.GetDefinition()));
                // With Control held, pressing on Point, moving off it, then moving and releasing
                // over the W sector moves the button there.
                using (new Held(Keys.Control))
                {
                    var from = Cell(session, "Point");
                    Send(session, LeftDown, from);
                    Send(session, MouseMove, new PointF(from.X, from.Y + 20));
                    var to = Cell(session, c => c.Slice().Direction() == W);
                    Send(session, MouseMove, to);
                    Send(session, LeftUp, to);
                }
                Assert.Equal("E:Line; W:Point", Shape(session.GetDefinition()));
                Canvas.Press(Keys.Escape);
                Assert.False(session.IsOpen());
                // A new store loading from disk shows that the edit was saved, not only kept in
                // the session.
                Assert.Equal("E:Line; W:Point", Shape(new PieMenuStore(folder, changed => { }).Load().Find("Keys")));
            });
        }

        [Fact]
        public void Session_WithASelectionCtrlAndAClickOnAFreeSectorAddTheSelectionThereAsASnippetButton()
        {
            var doc = Canvas.Document = new GH_Document();
            // A selected point component on the canvas becomes the content of the new button.
            Add<IGH_Component>(doc, PointId).Attributes.Selected = true;
            WithLibrary(new PieLibrary { Pies = { Pie("Keys", "Ctrl+Shift+F9", Group(N, null, new[] { Button("Line", LineId) })) } }, () =>
            {
                var session = Open();
                using var answer = new System.Windows.Forms.Timer { Interval = 50 }; // Takes the label the prompt offers.
                // Each tick confirms any open InputPromptForm with OK, so the modal label prompt
                // cannot block the test.
                answer.Tick += (s, e) => { foreach (var prompt in Application.OpenForms.OfType<InputPromptForm>().ToList()) prompt.DialogResult = DialogResult.OK; };
                answer.Start();
                using (new Held(Keys.Control))
                {
                    // With Control held, a press on the free S sector adds the selection there.
                    var free = Cell(session, c => c.Slice().Direction() == S);
                    Send(session, MouseMove, free);
                    Send(session, LeftDown, free);
                }
                // Waits until the S group appears in the live library.
                Assert.True(Until(() => LibrarySettings.Library.Find("Keys").GroupAt(S) != null, 3000));
                // Reading the file again shows the new button stored with a snippet and with the
                // point's component name.
                var added = new PieMenuStore(folder, changed => { }).Load().Find("Keys").GroupAt(S).Buttons.Single();
                Assert.NotNull(added.Snippet);
                Assert.Equal(new[] { "Construct Point" }, added.Components.Select(c => c.Name));
            });
        }
    }
}
