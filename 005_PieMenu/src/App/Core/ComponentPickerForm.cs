/*
 * Shows a resizable modal list of every component proxy returned by ButtonIconLoader.AllProxies,
 * filtered live as the user types, and hands back ComponentRef descriptions rather than live
 * objects. Each text change reruns FillResults, which keeps proxies matching every typed word,
 * ranks them, fills at most MaxResults rows and preselects the first. Up and Down in the search
 * box move the list selection, so focus can stay in the text box. The Use button, Enter and a
 * double-click all go through Confirm, which sets OK only when something is selected; Pick returns
 * that list, or an empty one otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using PieMenu.Model;

namespace App.Core
{
  /// <summary>
  /// Searchable Grasshopper component list. Returns references (GUID+name), not instances.
  /// Multi-select: a button places the selected components chained left to right.
  /// </summary>
  internal sealed class ComponentPickerForm : Form
  {
    /// <summary>
    /// Caps the rows built per refresh, so an empty search does not create a row and icon for every
    /// proxy.
    /// </summary>
    private const int MaxResults = 400;

    private readonly App.Dialogs.TextBoxPanel search = new App.Dialogs.TextBoxPanel(App.Dialogs.Layout.Scale(200)) { Dock = DockStyle.Top };
    private readonly ListView results = new ListView
    {
      View = View.Details,
      FullRowSelect = true,
      HideSelection = false,
      MultiSelect = true,
      Dock = DockStyle.Fill,
      HeaderStyle = ColumnHeaderStyle.Nonclickable,
      BorderStyle = BorderStyle.FixedSingle
    };
    private readonly ImageList icons = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
    /// <summary>
    /// Loaded once in the constructor; every search filters this list rather than querying again.
    /// </summary>
    private readonly List<IGH_ObjectProxy> all;
    /// <summary>
    /// Maps a component GUID to its index in icons, storing -1 when there is no usable icon.
    /// Items.Clear leaves the ImageList alone, so this cache is what stops each refresh from adding
    /// the same bitmap again.
    /// </summary>
    private readonly Dictionary<Guid, int> iconCache = new Dictionary<Guid, int>();

    /// <summary>
    /// The selected components, in the order they will be chained.
    /// </summary>
    public List<ComponentRef> SelectedComponents { get; } = new List<ComponentRef>();

    public ComponentPickerForm()
    {
      Text = "Choose Components";
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = false;
      AutoScaleMode = AutoScaleMode.None;
      BackColor = App.Dialogs.Palette.Surface;
      ForeColor = App.Dialogs.Palette.Foreground;
      Font = App.Dialogs.Layout.BodyFont();
      ClientSize = new Size(App.Dialogs.Layout.Scale(560), App.Dialogs.Layout.Scale(560));
      MinimumSize = new Size(App.Dialogs.Layout.Scale(380), App.Dialogs.Layout.Scale(320));

      all = ButtonIconLoader.AllProxies();
      icons.ImageSize = new Size(App.Dialogs.Layout.Scale(20), App.Dialogs.Layout.Scale(20));
      results.SmallImageList = icons;
      results.Columns.Add("Component", App.Dialogs.Layout.Scale(250));
      results.Columns.Add("Category", App.Dialogs.Layout.Scale(120));
      results.Columns.Add("SubCategory", App.Dialogs.Layout.Scale(140));

      search.Input.TextChanged += (s, e) => FillResults();
      search.Input.KeyDown += Search_KeyDown;
      results.DoubleClick += (s, e) => Confirm();

      // DialogResult None keeps a click from closing the form on its own; Confirm decides whether
      // to close.
      var useButton = new App.Dialogs.StyledButton("Use", App.Dialogs.StyledButton.ButtonVariant.Primary) { DialogResult = DialogResult.None };
      var cancelButton = new App.Dialogs.StyledButton("Cancel", App.Dialogs.StyledButton.ButtonVariant.Secondary) { DialogResult = DialogResult.Cancel, Margin = new Padding(0) };
      useButton.Click += (s, e) => Confirm();
      AcceptButton = useButton;
      CancelButton = cancelButton;

      var hint = new Label
      {
        Text = "Ctrl+click to add several. Buttons run them left to right, each fed by the previous one.",
        AutoSize = false,
        Dock = DockStyle.Top,
        Height = App.Dialogs.Layout.Scale(26),
        ForeColor = App.Dialogs.Palette.TextMuted,
        TextAlign = ContentAlignment.MiddleLeft
      };

      var footer = new FlowLayoutPanel
      {
        Dock = DockStyle.Bottom,
        FlowDirection = FlowDirection.RightToLeft,
        Height = App.Dialogs.Layout.Scale(48),
        Padding = App.Dialogs.Layout.MakePadding(10, 8, 12, 8),
        BackColor = App.Dialogs.Palette.Border
      };
      // With right-to-left flow, the first control added sits rightmost, so Cancel ends up at the
      // right edge with Use to its left.
      footer.Controls.Add(cancelButton);
      footer.Controls.Add(useButton);

      var body = new Panel { Dock = DockStyle.Fill, Padding = App.Dialogs.Layout.MakePadding(12, 12, 12, 8) };
      // Added in reverse of their visual order, because WinForms docks the last-added control
      // first: search takes the top edge, hint goes under it, and results fills the rest.
      body.Controls.Add(results);
      body.Controls.Add(hint);
      body.Controls.Add(search);

      // The Fill body is added before the Bottom footer, so the footer is docked first and the
      // body fills the space above it.
      Controls.Add(body);
      Controls.Add(footer);
      Shown += (s, e) => search.Input.Focus();

      // With an empty search this shows the first 400 proxies in their loaded order.
      FillResults();
    }

    /// <summary>
    /// The returned list is a property of the form and is still usable after the using block
    /// disposes the form. Cancel or close yields a new empty list, never null.
    /// </summary>
    public static List<ComponentRef> Pick(IWin32Window owner)
    {
      using (var form = new ComponentPickerForm())
      {
        return form.ShowDialog(owner) == DialogResult.OK ? form.SelectedComponents : new List<ComponentRef>();
      }
    }

    /// <summary>
    /// Moves a single selection from the search box. For example, with nothing selected, Down gives
    /// -1+1 = 0; Up at row 0 stays 0; Down on the last row stays there. Clearing first collapses
    /// any multi-selection, and Handled keeps the text box from also moving its caret.
    /// </summary>
    private void Search_KeyDown(object sender, KeyEventArgs e)
    {
      if ((e.KeyCode != Keys.Down && e.KeyCode != Keys.Up) || results.Items.Count == 0)
        return;

      var index = results.SelectedIndices.Count > 0 ? results.SelectedIndices[0] : -1;
      index = e.KeyCode == Keys.Down ? Math.Min(index + 1, results.Items.Count - 1) : Math.Max(index - 1, 0);
      results.SelectedIndices.Clear();
      results.Items[index].Selected = true;
      results.Items[index].Focused = true;
      results.EnsureVisible(index);
      e.Handled = true;
    }

    private void FillResults()
    {
      var needle = (search.Input.Text ?? "").Trim();
      // The trimmed text is kept whole as needle for ranking, while the space-separated words
      // drive the filter.
      var words = needle.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      IEnumerable<IGH_ObjectProxy> found = all;
      if (words.Length > 0)
      {
        // Every word must appear in at least one of the four fields. OrderBy is stable, so within
        // each rank the loaded order is kept. The ranks are 0 when Name starts with the whole
        // phrase, 1 when it contains it, and 2 otherwise. For "add num", both words must match
        // somewhere, but only a name containing "add num" ranks above 2.
        found = all.Where(p =>
            words.All(w => Contains(p.Desc.Name, w)
                        || Contains(p.Desc.NickName, w)
                        || Contains(p.Desc.Category, w)
                        || Contains(p.Desc.SubCategory, w)))
          .OrderBy(p => p.Desc.Name.StartsWith(needle, StringComparison.OrdinalIgnoreCase) ? 0
                      : Contains(p.Desc.Name, needle) ? 1 : 2);
      }

      results.BeginUpdate();
      results.Items.Clear();
      // Take runs after ordering, so the cap drops the lowest-ranked matches.
      foreach (var proxy in found.Take(MaxResults))
      {
        var item = new ListViewItem(new[] { proxy.Desc.Name, proxy.Desc.Category, proxy.Desc.SubCategory })
        {
          Tag = proxy,
          ImageIndex = IconIndex(proxy)
        };
        // Only the name column gets the marker; filtering and ranking ignore it.
        if (proxy.Kind == GH_ObjectType.Hidden)
          item.SubItems[0].Text += "  (hidden)";
        results.Items.Add(item);
      }

      // Preselecting the top match lets Enter take it at once, and lets the first Down press start
      // from row 0.
      if (results.Items.Count > 0)
        results.Items[0].Selected = true;
      results.EndUpdate();
    }

    /// <summary>
    /// Case-insensitive ordinal substring test; a null field never matches.
    /// </summary>
    private static bool Contains(string text, string word) =>
      text != null && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;

    private int IconIndex(IGH_ObjectProxy proxy)
    {
      if (iconCache.TryGetValue(proxy.Guid, out var existing))
        return existing;

      var index = -1;
      // Any exception while reading the icon leaves index at -1 (no image). That -1 is cached, so
      // the icon is not tried again.
      try
      {
        var bitmap = proxy.Icon;
        if (bitmap != null)
        {
          icons.Images.Add(bitmap);
          index = icons.Images.Count - 1;
        }
      }
      catch (Exception)
      { }

      iconCache[proxy.Guid] = index;
      return index;
    }

    /// <summary>
    /// SelectedItems is enumerated in list order, so the chain follows row order, not the order
    /// rows were clicked.
    /// </summary>
    private void Confirm()
    {
      SelectedComponents.Clear();
      foreach (ListViewItem item in results.SelectedItems)
      {
        if (item.Tag is IGH_ObjectProxy proxy)
          SelectedComponents.Add(ButtonIconLoader.Describe(proxy));
      }

      // With nothing selected the dialog stays open and DialogResult stays None.
      if (SelectedComponents.Count == 0)
        return;

      DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
      // The ImageList is not in Controls, so the base dispose does not release it.
      if (disposing)
        icons.Dispose();
      base.Dispose(disposing);
    }
  }
}
