using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using NoiseTextures.Framework;
using Rhino.Geometry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alravio.Tests
{
    // The canvas with the mouse and the keyboard of a user, at zoom 1 without pan (canvas = control coordinates).
    internal sealed class UserCanvas : GH_Canvas
    {
        public UserCanvas(GH_Document doc) { Document = doc; }

        /// <summary>
        /// Mouse arguments take whole pixels, so coordinates are rounded, not truncated.
        /// </summary>
        private static MouseEventArgs At(PointF p, MouseButtons button = MouseButtons.Left) => new MouseEventArgs(button, 1, (int)Math.Round(p.X), (int)Math.Round(p.Y), 0);

        public void Click(PointF p) { OnMouseDown(At(p)); OnMouseUp(At(p)); }

        /// <summary>
        /// A double click arrives after a full click, as the system sends it.
        /// </summary>
        public void DoubleClick(PointF p) { Click(p); OnMouseDoubleClick(At(p)); }

        /// <summary>
        /// The midpoint gives at least one move between press and release, which a drag needs in
        /// order to register.
        /// </summary>
        public void Drag(PointF from, PointF to) => Stroke(MouseButtons.Left, from, new PointF((from.X + to.X) / 2, (from.Y + to.Y) / 2), to);

        // Press at the first point, move through the others, release at the last.
        public void Stroke(MouseButtons button, params PointF[] points)
        {
            Down(points[0], button);
            foreach (var p in points.Skip(1)) OnMouseMove(At(p, button));
            Up(points.Last(), button);
        }

        public void Down(PointF p, MouseButtons button) => OnMouseDown(At(p, button));
        public void Move(PointF p) => OnMouseMove(At(p, MouseButtons.None));
        public void Up(PointF p, MouseButtons button) => OnMouseUp(At(p, button));

        public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); OnKeyUp(new KeyEventArgs(key)); }
        /// <summary>
        /// This leaves the key down until Release is called with the same chord.
        /// </summary>
        public void Hold(Keys chord) => OnKeyDown(new KeyEventArgs(chord));
        public void Release(Keys chord) => OnKeyUp(new KeyEventArgs(chord));

        // Presses and releases a key chord; the key-down arguments tell whether a hook took the key.
        public KeyEventArgs Press(Keys chord) { var down = new KeyEventArgs(chord); OnKeyDown(down); OnKeyUp(new KeyEventArgs(chord)); return down; }
    }

    // Holds the modifier keys down, as the keyboard driver records them, until disposed.
    internal sealed class Held : IDisposable
    {
        /// <summary>
        /// This is the driver's live key-state table, shared by every instance. Writing into it
        /// changes the modifier state that every control reads, which is why tests in this assembly
        /// run one at a time.
        /// </summary>
        private static readonly byte[] States = KeyStates();
        private readonly int[] keys;

        public Held(params Keys[] held)
        {
            // Shift maps to 0x10 and Control to 0x11; every other key is taken as Alt (0x12).
            keys = held.Select(k => k == Keys.Shift ? 0x10 : k == Keys.Control ? 0x11 : 0x12).ToArray();
            // The high bit, 0x80, marks the key as down.
            foreach (int k in keys) States[k] = 0x80;
        }

        /// <summary>
        /// Keys are cleared to up, whatever state they were in before.
        /// </summary>
        public void Dispose() { foreach (int k in keys) States[k] = 0; }

        private static byte[] KeyStates()
        {
            const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            var driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", any).GetValue(null);
            var field = driver.GetType().GetField("Keyboard", any);
            // The keyboard field may be static or an instance field, depending on the driver.
            var keyboard = field.GetValue(field.IsStatic ? null : driver);
            return (byte[])keyboard.GetType().GetField("key_state_table", any).GetValue(keyboard);
        }
    }

    // Builds documents the way a user does: components emitted by the component server after the plug-in
    // is loaded like a .gha, fed from sliders and panels, solved by the document.
    internal static class Gh
    {
        static Gh()
        {
            // This loads the plug-in the way a .gha is loaded, so the component server can emit
            // its components by id. The static constructor runs only once for the whole test run.
            Instances.ComponentServer.LoadAssembly(typeof(NoiseComponent).Assembly.Location);
            Canvas = new UserCanvas(new GH_Document()) { Size = new Size(1200, 900) };
            // This raises the canvas-created event, so the plug-in's hooks attach to this canvas.
            Instances.OnCanvasCreated(Canvas);
        }

        // The editor's canvas, hooked by the plug-in's starts when it was created (WireFlow hooks the first canvas only).
        public static readonly UserCanvas Canvas;

        public static T Add<T>(GH_Document doc, Guid id) where T : IGH_DocumentObject
        {
            var obj = (T)Instances.ComponentServer.EmitObject(id);
            doc.AddObject(obj, false);
            return obj;
        }

        /// <summary>
        /// Single throws when no parameter, or more than one, has the name.
        /// </summary>
        public static IGH_Param In(IGH_Component c, string name) => c.Params.Input.Single(p => p.Name == name);
        public static IGH_Param Out(IGH_Component c, string name) => c.Params.Output.Single(p => p.Name == name);
        public static string[] Names(List<IGH_Param> ps) => ps.Select(p => p.Name).ToArray();

        public static GH_NumberSlider Slider(GH_Document doc, decimal value, IGH_Param target)
        {
            var slider = new GH_NumberSlider();
            // The range of -100 to 100 covers every value the tests set.
            slider.Slider.Minimum = -100; slider.Slider.Maximum = 100; slider.Slider.Value = value;
            doc.AddObject(slider, false);
            target?.AddSource(slider);
            return slider;
        }

        // A panel with one item per line, wired into target (when given).
        public static GH_Panel Panel(GH_Document doc, string text, IGH_Param target = null)
        {
            var panel = new GH_Panel { UserText = text };
            // With Multiline off, each line of the text becomes its own item.
            panel.Properties.Multiline = false;
            doc.AddObject(panel, false);
            target?.AddSource(panel);
            return panel;
        }

        public static string Pts(params (double X, double Y, double Z)[] ps) =>
            string.Join("\n", ps.Select(p => "{" + R(p.X) + ", " + R(p.Y) + ", " + R(p.Z) + "}"));

        /// <summary>
        /// "R" with the invariant culture gives a round-trip value with a dot separator, whatever
        /// the machine's culture.
        /// </summary>
        private static string R(double v) => v.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// AllData(false) keeps null entries, so indexes stay aligned with the inputs. Any item
        /// that is not a number also comes back as null.
        /// </summary>
        public static List<double?> Nums(IGH_Param p) => p.VolatileData.AllData(false).Select(g => g is GH_Number n ? n.Value : g is GH_Integer i ? i.Value : (double?)null).ToList();
        /// <summary>
        /// Any item that is not a point is cast as a vector; anything else throws.
        /// </summary>
        public static List<Point3d> Points(IGH_Param p) => p.VolatileData.AllData(true).Select(g => g is GH_Point pt ? pt.Value : new Point3d(((GH_Vector)g).Value)).ToList();
        public static List<int> Argb(IGH_Param p) => p.VolatileData.AllData(true).Select(g => ((GH_Colour)g).Value.ToArgb()).ToList();

        // Clicks a component's right-click menu item, or an item of its drop-down.
        public static void Click(IGH_DocumentObject obj, string item, string sub = null)
        {
            // Items are matched by the start of their text; no match, or more than one, throws.
            var top = Menu(obj).Single(i => i.Text.StartsWith(item, StringComparison.Ordinal));
            (sub == null ? top : top.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == sub)).PerformClick();
        }

        public static List<ToolStripMenuItem> Menu(IGH_DocumentObject obj)
        {
            var menu = new ToolStripDropDownMenu();
            obj.AppendMenuItems(menu);
            return menu.Items.OfType<ToolStripMenuItem>().ToList();
        }

        // Types into a menu text box and presses Enter, as a user does.
        public static void Type(ToolStripItem box, string text)
        {
            box.Text = text;
            // Enter is delivered through the non-public handler that a real key press reaches.
            typeof(ToolStripItem).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { Keys.Enter });
        }

        public static ToolStripItem NameBox(IGH_Param p)
        {
            var menu = new ToolStripDropDownMenu();
            p.AppendMenuItems(menu);
            return menu.Items.OfType<GH_MenuTextBox>().First();
        }

        // Clicks an item nested in menus, each level found by the start of its text.
        public static void Pick(IGH_DocumentObject obj, params string[] path)
        {
            IEnumerable<ToolStripMenuItem> items = Menu(obj);
            ToolStripMenuItem item = null;
            foreach (var text in path)
            {
                item = items.Single(i => i.Text.StartsWith(text, StringComparison.Ordinal));
                items = item.DropDownItems.OfType<ToolStripMenuItem>();
            }
            // The path must name at least one item, or item stays null here.
            item.PerformClick();
        }

        public static void Point(double x, double y, double z, Point3d actual, int precision = 9)
        {
            // Precision counts decimal places, not a tolerance.
            Assert.Equal(x, actual.X, precision); Assert.Equal(y, actual.Y, precision); Assert.Equal(z, actual.Z, precision);
        }
    }
}
