// Stand-in for the Grasshopper host: the ribbon (a tab per category, a panel per subcategory, an item per object) and its drop-down.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Ribbon
{
    public static class GH_RibbonPainter
    {
        public static GraphicsPath PanelOuterBorder(Rectangle content)
        {
            var path = new GraphicsPath();
            path.AddRectangle(content);
            return path;
        }

        public static GraphicsPath PanelBottomBar(Rectangle content)
        {
            var path = new GraphicsPath();
            path.AddRectangle(Rectangle.FromLTRB(content.Left, content.Bottom - GH_RibbonPanel.BarHeight, content.Right, content.Bottom));
            return path;
        }
    }

    /// <summary>One object in a panel: its icon, or the start of its name when it has none.</summary>
    public class GH_RibbonItem
    {
        internal const int Size = 26;

        internal GH_RibbonItem(IGH_ObjectProxy proxy) { Proxy = proxy; }

        public IGH_ObjectProxy Proxy { get; }
        public Rectangle ContentRegion { get; internal set; }
        public bool Contains(Point point) => ContentRegion.Contains(point);

        internal void Render(Graphics g, Font font)
        {
            var box = Rectangle.Inflate(ContentRegion, -1, -1);
            if (Proxy.Icon != null) g.DrawImage(Proxy.Icon, box);
            else TextRenderer.DrawText(g, string.IsNullOrEmpty(Proxy.Desc.NickName) ? Proxy.Desc.Name : Proxy.Desc.NickName, font, box, Color.Black, TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>The objects of one subcategory, in columns of three, a column group per exposure, the name on a bar below.</summary>
    public class GH_RibbonPanel
    {
        internal const int BarHeight = 14, Rows = 3;
        /// <summary>
        /// The fold-out icon stays a blank 11 by 11 bitmap, so nothing shows on the bar where
        /// Grasshopper draws its small arrow.
        /// </summary>
        private readonly Bitmap m_foldouticon = new Bitmap(11, 11);

        internal GH_RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public List<GH_RibbonItem> Items { get; } = new List<GH_RibbonItem>();
        public Rectangle ContentRegion { get; private set; }
        public Rectangle PanelBarRegion() => Rectangle.FromLTRB(ContentRegion.Left, ContentRegion.Bottom - BarHeight, ContentRegion.Right, ContentRegion.Bottom);
        public Font RibbonFont() => new Font(FontFamily.GenericSansSerif, 7f);

        /// <summary>Places the items from <paramref name="x"/>, <paramref name="y"/>; returns the panel's right edge.</summary>
        internal int Layout(int x, int y)
        {
            int column = 0, row = 0;
            GH_Exposure? group = null;
            foreach (var item in Items)
            {
                if (group != null && (item.Proxy.Exposure != group || row == Rows)) { column++; row = 0; }
                group = item.Proxy.Exposure;
                item.ContentRegion = new Rectangle(x + 3 + column * GH_RibbonItem.Size, y + 3 + row++ * GH_RibbonItem.Size, GH_RibbonItem.Size, GH_RibbonItem.Size);
            }
            int width = Math.Max((column + 1) * GH_RibbonItem.Size + 6, TextRenderer.MeasureText(Name, RibbonFont()).Width + 16);
            ContentRegion = new Rectangle(x, y, width, Rows * GH_RibbonItem.Size + 6 + BarHeight);
            return ContentRegion.Right;
        }

        /// <summary>Paints the panel's border and its bar with the name and the fold-out icon.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderPanel(Graphics g, string panelName)
        {
            using (var border = GH_RibbonPainter.PanelOuterBorder(ContentRegion))
            using (var bar = GH_RibbonPainter.PanelBottomBar(ContentRegion))
            {
                g.FillPath(SystemBrushes.ControlLight, bar);
                g.DrawPath(SystemPens.ControlDark, border);
            }
            var header = PanelBarRegion();
            g.DrawImage(m_foldouticon, header.Right - 12, header.Y + 2);
            using var font = RibbonFont();
            TextRenderer.DrawText(g, panelName, font, header, SystemColors.ControlText);
        }

        internal void Render(Graphics g) => RenderPanel(g, Name);
    }

    /// <summary>The ribbon above the canvas: click a tab to show its panels, an item to place that object with the next click on the canvas, a panel's bar to list its objects.</summary>
    public class GH_Ribbon : Control
    {
        private const int TabHeight = 20;
        private readonly List<(string Name, List<GH_RibbonPanel> Panels, Rectangle Header)> tabs = new List<(string, List<GH_RibbonPanel>, Rectangle)>();
        private readonly ToolTip tip = new ToolTip();
        private int active;
        private GH_RibbonItem m_focus_item;

        internal GH_Ribbon(GH_Canvas canvas)
        {
            Canvas = canvas;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            Dock = DockStyle.Top;
            Height = TabHeight + GH_RibbonPanel.Rows * GH_RibbonItem.Size + 6 + GH_RibbonPanel.BarHeight + 4;
        }

        internal GH_Canvas Canvas { get; }

        /// <summary>Builds a tab per category ("Params" first), a panel per subcategory and an item per object that is not hidden.</summary>
        internal void Populate(IEnumerable<IGH_ObjectProxy> proxies)
        {
            tabs.Clear();
            int x = 4;
            // Apart from Params coming first, the tabs here are sorted by name; Grasshopper puts
            // its own categories in a fixed order (Params, Maths, Sets, Vector, Curve and so on)
            // ahead of add-on tabs. Only hidden objects are left out here, whereas Grasshopper
            // also keeps obscure objects off the panels and lists them only in the drop-down.
            foreach (var category in proxies.Where(p => p.Exposure != GH_Exposure.hidden).GroupBy(p => p.Desc.Category).OrderBy(c => c.Key != "Params").ThenBy(c => c.Key))
            {
                int width = TextRenderer.MeasureText(category.Key, Font).Width + 12;
                var panels = new List<GH_RibbonPanel>();
                int left = 4;
                foreach (var subcategory in category.GroupBy(p => p.Desc.SubCategory).OrderBy(s => s.Key))
                {
                    var panel = new GH_RibbonPanel(subcategory.Key);
                    panel.Items.AddRange(subcategory.OrderBy(p => p.Exposure).ThenBy(p => p.Desc.Name).Select(p => new GH_RibbonItem(p)));
                    left = panel.Layout(left, TabHeight + 2) + 4;
                    panels.Add(panel);
                }
                tabs.Add((category.Key, panels, new Rectangle(x, 2, width, TabHeight - 2)));
                x += width + 2;
            }
            Invalidate();
        }

        private List<GH_RibbonPanel> Panels => active < tabs.Count ? tabs[active].Panels : new List<GH_RibbonPanel>();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            for (int i = 0; i < tabs.Count; i++)
            {
                if (i == active) g.FillRectangle(SystemBrushes.ControlLightLight, tabs[i].Header);
                TextRenderer.DrawText(g, tabs[i].Name, Font, tabs[i].Header, SystemColors.ControlText);
            }
            foreach (var panel in Panels) panel.Render(g);
            RenderFocusItem(g);
            foreach (var panel in Panels)
                using (var font = panel.RibbonFont())
                    foreach (var item in panel.Items) item.Render(g, font);
        }

        /// <summary>Highlights the item under the mouse.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderFocusItem(Graphics g)
        {
            if (m_focus_item == null) return;
            var box = Rectangle.Inflate(m_focus_item.ContentRegion, 2, 2);
            g.FillRectangle(SystemBrushes.ControlLightLight, box);
            g.DrawRectangle(SystemPens.Highlight, box);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var item = Panels.SelectMany(p => p.Items).FirstOrDefault(i => i.Contains(e.Location));
            if (item == m_focus_item) return;
            m_focus_item = item;
            if (item == null) tip.Hide(this);
            else tip.Show(item.Proxy.Desc.Name + "\n" + item.Proxy.Desc.Description, this, e.X + 12, e.Y + 18);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            tip.Hide(this);
            m_focus_item = null;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int tab = tabs.FindIndex(t => t.Header.Contains(e.Location));
            if (tab >= 0) { active = tab; m_focus_item = null; Invalidate(); return; }
            var item = Panels.SelectMany(p => p.Items).FirstOrDefault(i => i.Contains(e.Location));
            if (item != null) { Arm(item.Proxy); return; }
            var panel = Panels.FirstOrDefault(p => p.PanelBarRegion().Contains(e.Location));
            if (panel != null) new GH_RibbonDropdown(this, panel) { Location = PointToScreen(new Point(panel.ContentRegion.Left, panel.ContentRegion.Bottom)) }.Show(this);
        }

        /// <summary>The next left click on the canvas places an instance of the object.</summary>
        internal void Arm(IGH_ObjectProxy proxy)
        {
            Canvas.PendingPlacement = proxy;
            Canvas.Cursor = Cursors.Cross;
        }
    }

    /// <summary>Lists every object of a panel with its icon and name; click one to place it.</summary>
    public class GH_RibbonDropdown : Form
    {
        private readonly GH_Ribbon ribbon;

        internal GH_RibbonDropdown(GH_Ribbon ribbon, GH_RibbonPanel panel)
        {
            this.ribbon = ribbon;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BuildItems(panel);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildItems(GH_RibbonPanel panel)
        {
            var list = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            foreach (var item in panel.Items)
            {
                var button = new Button { Text = item.Proxy.Desc.Name, Image = item.Proxy.Icon, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, TextAlign = ContentAlignment.MiddleLeft, FlatStyle = FlatStyle.Flat, Size = new Size(180, 30) };
                button.FlatAppearance.BorderSize = 0;
                button.MouseEnter += ItemButton_MouseEnter;
                button.MouseLeave += (s, e) => button.BackColor = BackColor;
                button.Click += (s, e) => { ribbon.Arm(item.Proxy); Close(); };
                list.Controls.Add(button);
            }
            Controls.Add(list);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ItemButton_MouseEnter(object sender, EventArgs e) => ((Control)sender).BackColor = SystemColors.ControlLightLight;

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Close();
        }
    }
}
