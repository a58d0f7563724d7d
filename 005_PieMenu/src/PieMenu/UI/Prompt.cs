using System.Drawing;
using System.Windows.Forms;

namespace App.Core
{
  /// <summary>
  /// A focused single-line input card.
  /// </summary>
  internal sealed class InputPromptForm : Form
  {
    private readonly SearchBox field = new SearchBox(LayoutMetrics.Px(330));

    private InputPromptForm(string title, string text, string initial)
    {
      Text = title;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      AutoScaleMode = AutoScaleMode.None;
      BackColor = Palette.Surface;
      ForeColor = Palette.Text;
      Font = LayoutMetrics.Body();

      var ok = new ActionButton("OK", ActionButton.Icons.Accent) { DialogResult = DialogResult.OK };
      var cancel = new ActionButton("Cancel", ActionButton.Icons.Panel) { DialogResult = DialogResult.Cancel, Margin = new Padding(0) };
      AcceptButton = ok;
      CancelButton = cancel;

      field.Field.Text = initial;

      var card = new FlowLayoutPanel
      {
        FlowDirection = FlowDirection.TopDown,
        AutoSize = true,
        WrapContents = false,
        Padding = LayoutMetrics.Px(18, 16, 18, 12)
      };
      card.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(LayoutMetrics.Px(330), 0), ForeColor = Palette.TextSoft, Margin = LayoutMetrics.Px(0, 0, 0, 8) });
      card.Controls.Add(field);

      var buttons = new FlowLayoutPanel
      {
        FlowDirection = FlowDirection.RightToLeft,
        AutoSize = true,
        WrapContents = false,
        Width = LayoutMetrics.Px(330),
        Margin = LayoutMetrics.Px(0, 14, 0, 0)
      };
      buttons.Controls.Add(cancel);
      buttons.Controls.Add(ok);
      card.Controls.Add(buttons);

      Controls.Add(card);
      ClientSize = new Size(card.PreferredSize.Width, card.PreferredSize.Height);

      Shown += (s, e) =>
      {
        field.Field.Focus();
        field.Field.SelectAll();
      };
    }

    public static string Prompt(IWin32Window owner, string title, string text, string initial)
    {
      using (var form = new InputPromptForm(title, text, initial))
      {
        return form.ShowDialog(owner) == DialogResult.OK ? form.field.Field.Text.Trim() : null;
      }
    }
  }
}
