/*
 * Lays out and paints a component as a header above a stack of rows, where each row can hold an
 * input parameter, an output parameter or both. Layout asks the owner, which must implement
 * IZoneParams, for its rows and link parameters. It sizes the width from the labels and the
 * nickname, assigns bounds and pivots to each parameter, and records the state-tag layouts that
 * Render draws later. Parameters get LinkedParamAttributes, which pass mouse-down to the
 * component's base handling first. Render paints the Objects channel itself and passes every other
 * channel to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using App.Resources;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Rectangle = System.Drawing.Rectangle;

namespace Licensing
{
  /// <summary>
  /// Parameter attributes parented to a LoopComponentAttributes. A mouse-down goes to the parent's
  /// component handling first, and the parameter's own handling runs only when the parent does not
  /// capture the mouse.
  /// </summary>
  internal sealed class LinkedParamAttributes : GH_LinkedParamAttributes
  {
    private readonly LoopComponentAttributes _owner;
    public LinkedParamAttributes(IGH_Param parameter, LoopComponentAttributes owner)
      : base(parameter, owner)
    {
      _owner = owner;
    }
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      GH_ObjectResponse response = _owner.HandleMouseDown(sender, e);
      return response == GH_ObjectResponse.Capture ? response : base.RespondToMouseDown(sender, e);
    }
  }

  /// <summary>
  /// Subclasses draw inline widgets by overriding RenderContent, which does nothing in this class.
  /// </summary>
  internal class LoopComponentAttributes : GH_ComponentAttributes
  {
    /// <summary>
    /// Set in Layout and read by RenderOwnerRow, which draws the icon or nickname inside it.
    /// </summary>
    protected RectangleF headerBounds;
    protected List<ParamRow> paramRows = new List<ParamRow>();
    /// <summary>
    /// Holds the state tags of each parameter that has at least one. The dictionary is rebuilt on
    /// every Layout and drawn in Render after the capsule.
    /// </summary>
    private readonly Dictionary<IGH_Param, GH_StateTagList> _tagLayouts = new Dictionary<IGH_Param, GH_StateTagList>();
    public LoopComponentAttributes(GH_Component component)
      : base(component)
    {
    }
    /// <summary>
    /// The cast throws if the owner does not implement IZoneParams, and Layout depends on it.
    /// </summary>
    private IZoneParams ZoneOwner => (IZoneParams)base.Owner;
    protected override void Layout()
    {
      // Snaps the pivot to whole coordinates, so every bounds derived from it starts on integer
      // positions.
      Pivot = GH_Convert.ToPoint(Pivot);
      paramRows = ZoneOwner.GetParamRows();
      float width = DrawingHelpers.MinimumWidth;
      foreach (var item in paramRows)
      {
        if (!string.IsNullOrEmpty(item.Label))
          width = Math.Max(width, GH_FontServer.StringWidth(item.Label, GH_FontServer.StandardAdjusted) + 56f);
      }
      width = Math.Max(width, GH_FontServer.StringWidth(Owner.NickName, GH_FontServer.StandardBold) + 40f);
      width = (float)Math.Ceiling(width);
      float left = Pivot.X;
      float top = Pivot.Y;
      headerBounds = new RectangleF(left, top, width, DrawingHelpers.HeaderHeight);
      float y = top + DrawingHelpers.HeaderHeight;
      float half = width / 2f;
      // Cleared so that tags from parameters that are no longer laid out are not drawn.
      _tagLayouts.Clear();
      foreach (var item in paramRows)
      {
        item.RowBounds = new RectangleF(left, y, width, DrawingHelpers.RowHeight);
        // In an inline-widget row the input gets only an 8-unit strip at the left edge, which
        // leaves the rest of the row to RenderContent. When a row has both sides, each side takes
        // half the width. A side that is alone spans the full width.
        if (item.InputParam != null)
          PlaceParameter(item.InputParam, new RectangleF(left, y, item.IsInlineWidget ? 8f : item.OutputParam != null ? half : width, DrawingHelpers.RowHeight), true);
        if (item.OutputParam != null)
          PlaceParameter(item.OutputParam, item.InputParam == null ? new RectangleF(left, y, width, DrawingHelpers.RowHeight) : new RectangleF(left + half, y, half, DrawingHelpers.RowHeight), false);
        y += DrawingHelpers.RowHeight;
      }
      // Link parameters become 6-unit strips on the header's left or right edge, and right-side
      // ones are placed as outputs.
      foreach (var side in ZoneOwner.GetLinkParams())
      {
        IGH_Param parameter = side.Item1;
        bool right = side.Item2;
        PlaceParameter(parameter, new RectangleF(right ? left + width - 6f : left, top, 6f, DrawingHelpers.HeaderHeight), !right);
      }
      // Leaves 3 units below the last row. For example, a header of 26 plus three rows of 20 plus
      // 3 gives a height of 89.
      RectangleF bounds = RectangleF.FromLTRB(left, top, left + width, y + 3f);
      m_innerBounds = bounds;
      Bounds = bounds;
    }
    /// <summary>
    /// Replaces a parameter's attributes only when they are not already LinkedParamAttributes
    /// parented here, so repeated layouts reuse them. Tags go into a 16-wide box, 2 units in from
    /// the top and bottom. For inputs the box starts 6 units from the left edge and tags run right.
    /// For outputs it ends 6 units from the right edge (Right - 22 + 16) and tags run left.
    /// </summary>
    private void PlaceParameter(IGH_Param parameter, RectangleF paramBounds, bool input)
    {
      var attributes = parameter.Attributes as LinkedParamAttributes;
      if (attributes == null || attributes.Parent != this)
        parameter.Attributes = new LinkedParamAttributes(parameter, this);
      parameter.Attributes.Bounds = paramBounds;
      parameter.Attributes.Pivot = new PointF(paramBounds.X + paramBounds.Width / 2f, paramBounds.Y + paramBounds.Height / 2f);
      GH_StateTagList tags = parameter.StateTags;
      if (tags != null && tags.Count > 0)
      {
        Rectangle tagBounds = input
          ? new Rectangle((int)paramBounds.X + 6, (int)paramBounds.Y + 2, 16, (int)paramBounds.Height - 4)
          : new Rectangle((int)paramBounds.Right - 22, (int)paramBounds.Y + 2, 16, (int)paramBounds.Height - 4);
        tags.Layout(tagBounds, input ? GH_StateTagLayoutDirection.Right : GH_StateTagLayoutDirection.Left);
        _tagLayouts[parameter] = tags;
      }
    }
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      if (channel != GH_CanvasChannel.Objects)
      {
        base.Render(canvas, graphics, channel);
        return;
      }
      var bounds = Bounds;
      // Culls with a 10-unit margin, so an off-screen component skips all painting on this
      // channel.
      if (!canvas.Viewport.IsVisible(ref bounds, 10f))
        return;
      GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(base.Owner);
      // A component that cannot preview and has the normal palette is drawn with the hidden
      // palette.
      if (palette == GH_Palette.Normal && !base.Owner.IsPreviewCapable)
        palette = GH_Palette.Hidden;
      GH_PaletteStyle style = GH_CapsuleRenderEngine.GetImpliedStyle(palette, base.Selected, base.Owner.Locked, base.Owner.Hidden);
      bool locked = base.Owner.Locked;
      graphics.SmoothingMode = SmoothingMode.HighQuality;
      canvas.SetSmartTextRenderingHint();
      int fade;
      using (var capsule = GH_Capsule.CreateCapsule(Bounds, palette))
      {
        // Grips are placed at the Y of each row parameter's own grip, so wires meet the rows laid
        // out above.
        foreach (var item in paramRows)
        {
          if (item.InputParam != null)
            capsule.AddInputGrip(item.InputParam.Attributes.InputGrip.Y);
          if (item.OutputParam != null)
            capsule.AddOutputGrip(item.OutputParam.Attributes.OutputGrip.Y);
        }
        if (!string.IsNullOrWhiteSpace(base.Owner.Message))
          capsule.RenderEngine.RenderMessage(graphics, base.Owner.Message, style);
        capsule.Render(graphics, style);
        // The header is drawn inside the using block, while the capsule and its render engine are
        // still alive.
        RenderOwnerRow(graphics, capsule);
      }
      fade = GH_Canvas.ZoomFadeLow;
      // Labels and inline content appear only when the zoom fade alpha is above 5. State tags and
      // the variable-parameter UI are drawn at every zoom.
      if (fade > 5)
      {
        foreach (var item in paramRows)
        {
          // Inline-widget rows go to RenderContent, which gets the locked flag instead of the fade
          // value.
          if (item.IsInlineWidget)
            RenderContent(canvas, graphics, item, style, locked);
          else
            RenderLocalLabel(graphics, item, style, fade);
        }
      }
      foreach (var layout in _tagLayouts.Values)
        layout.RenderStateTags(graphics);
      RenderVariableParameterUI(canvas, graphics);
    }
    /// <summary>
    /// The header area is inset 6 units at the sides, 4 at the top and 2 at the bottom. In icon
    /// mode the 24-pixel icon is drawn, using the locked variant when locked. Otherwise a black
    /// text capsule shows the nickname.
    /// </summary>
    private void RenderOwnerRow(Graphics graphics, GH_Capsule capsule)
    {
      RectangleF nameRect = RectangleF.FromLTRB(headerBounds.Left + 6f, headerBounds.Top + 4f, headerBounds.Right - 6f, headerBounds.Bottom - 2f);
      if (GH_Attributes<IGH_Component>.IsIconMode(base.Owner.IconDisplayMode))
      {
        var icon = base.Owner.Locked ? base.Owner.Icon_24x24_Locked : base.Owner.Icon_24x24;
        if (icon != null)
          capsule.RenderEngine.RenderIcon(graphics, icon, nameRect, 0, 0);
      }
      else
      {
        using (var tag = GH_Capsule.CreateTextCapsule(nameRect, nameRect, GH_Palette.Black, Owner.NickName, GH_FontServer.StandardBold, GH_Orientation.horizontal_center, 3, 6))
          tag.Render(graphics, base.Selected, base.Owner.Locked, false);
      }
    }
    /// <summary>
    /// Text alpha follows the zoom fade. Placeholder rows use half that alpha and one of two
    /// string-table texts, chosen by whether an accent colour is set, and then return. A labelled
    /// row with an accent gets a rounded bar 3 wide (radius 1.5), inset 6 from the row's top and
    /// bottom, and its text moves 7 units right.
    /// </summary>
    private void RenderLocalLabel(Graphics graphics, ParamRow item, GH_PaletteStyle style, int fade)
    {
      var text = Color.FromArgb(fade, style.Text);
      if (item.ShowPlaceholder)
      {
        var muted = Color.FromArgb(fade / 2, style.Text);
        string label = item.AccentColor.HasValue ? StringTable.LoadString216() : StringTable.LoadString215();
        using (var brush = new SolidBrush(muted))
          graphics.DrawString(label, GH_FontServer.StandardAdjusted, brush, RectangleF.Inflate(item.RowBounds, -9f, 0f), GH_TextRenderingConstants.NearCenter);
        return;
      }
      if (string.IsNullOrEmpty(item.Label))
        return;
      RectangleF textBounds = RectangleF.Inflate(item.RowBounds, -9f, 0f);
      if (item.AccentColor.HasValue)
      {
        using (var path = DrawingHelpers.CreateRoundedPath(new RectangleF(textBounds.X, item.RowBounds.Y + 6f, 3f, item.RowBounds.Height - 12f), 1.5f))
        using (var brush = new SolidBrush(Color.FromArgb(fade, item.AccentColor.Value)))
          graphics.FillPath(brush, path);
        textBounds = RectangleF.FromLTRB(textBounds.X + 7f, textBounds.Y, textBounds.Right, textBounds.Bottom);
      }
      using (var brush = new SolidBrush(text))
        graphics.DrawString(item.Label, GH_FontServer.StandardAdjusted, brush, textBounds, item.AlignRight ? GH_TextRenderingConstants.FarCenter : GH_TextRenderingConstants.NearCenter);
    }
    /// <summary>
    /// Lets LinkedParamAttributes run the base component mouse-down handling from a parameter's
    /// attributes.
    /// </summary>
    internal GH_ObjectResponse HandleMouseDown(GH_Canvas c, GH_CanvasMouseEvent e) => base.RespondToMouseDown(c, e);
    protected virtual void RenderContent(GH_Canvas canvas, Graphics graphics, ParamRow item, GH_PaletteStyle style, bool locked) { }
  }
}
