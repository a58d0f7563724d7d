/*
 * One row of the component layout: its parameters, label and style flags, plus bounds that Layout
 * fills in.
 */
using System.Drawing;
using Grasshopper.Kernel;

namespace Licensing
{
  internal sealed class ParamRow
  {
    public IGH_Param InputParam;
    public IGH_Param OutputParam;
    public string Label;
    public bool AlignRight;
    public bool ShowPlaceholder;
    public Color? AccentColor;
    public bool IsInlineWidget;
    public RectangleF RowBounds;
  }
}
