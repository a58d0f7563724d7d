/*
 * Draws and edits a whole-number iteration count on the loop input component's inline row, and
 * shows only a label while the first input is wired. Pressing on the field captures the mouse.
 * Moving the pointer more than 3 pixels turns the press into a drag that changes the value by one
 * for every 6 pixels. Releasing without a drag steps the value down or up on the end zones, or
 * opens a text box in the middle. The drag fields are set on press, read by the move, release and
 * render steps, and reset on release.
 */
using System;
using System.Drawing;
using System.Globalization;
using App.Dialogs;
using App.Resources;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Loop.Components;
using Rectangle = System.Drawing.Rectangle;

namespace Licensing
{
  internal sealed class LoopSliderAttributes : LoopComponentAttributes
  {
    /// <summary>
    /// Width of the step zone at each end of the field; the label and value text are also inset by
    /// this much.
    /// </summary>
    private const float ArrowWidth = 16f;
    private const float ArrowPadding = 6f;
    private readonly LoopInputComponent _input;
    /// <summary>
    /// Canvas-space bounds of the field, set by Layout; when it is empty, Contains is false and the
    /// field never captures the mouse.
    /// </summary>
    private RectangleF _valueRect;
    private bool _dragging;
    private bool _dragMoved;
    private bool _valueSent;
    /// <summary>
    /// Control (screen) coordinates, so drag speed in pixels does not change with canvas zoom.
    /// </summary>
    private System.Drawing.Point _dragStart;
    private int _dragBaseValue;
    private int _dragValue;

    public LoopSliderAttributes(LoopInputComponent component)
      : base(component)
    {
      _input = component;
    }

    /// <summary>
    /// The field is live only while input 0 has no sources; when it is wired, the value comes from
    /// the wire instead.
    /// </summary>
    private bool InputEmpty => _input.Params.Input[0].SourceCount == 0;

    protected override void Layout()
    {
      base.Layout();
      // Insets the row 9 on each side and 1.5 top and bottom, so a row 100 wide and 20 tall gives
      // a field 82 by 17.
      ParamRow input = paramRows.Find(item => item.IsInlineWidget);
      _valueRect = input == null ? RectangleF.Empty : RectangleF.Inflate(input.RowBounds, -9f, -1.5f);
    }

    protected override void RenderContent(
      GH_Canvas canvas,
      System.Drawing.Graphics graphics,
      ParamRow item,
      GH_PaletteStyle style,
      bool locked)
    {
      int fade = GH_Canvas.ZoomFadeLow;
      if (!InputEmpty)
      {
        using var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(fade, style.Text));
        graphics.DrawString(
          StringTable.LoadString240(),
          GH_FontServer.StandardAdjusted,
          textBrush,
          RectangleF.Inflate(item.RowBounds, -9f, 0f),
          GH_TextRenderingConstants.NearCenter);
        return;
      }

      // While a drag is moving, the pending drag value is shown rather than the value read back
      // from the component.
      int value = _dragging && _dragMoved ? _dragValue : _input.ReadIterationInput();
      System.Drawing.Color accent = DrawingHelpers.FadeColor(Palette.Primary, locked);
      using (var track = DrawingHelpers.CreateRoundedPath(_valueRect, 3f))
      {
        using (var fill = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(fade, DrawingHelpers.FadeColor(_dragging ? DrawingHelpers.ActiveFillColor : DrawingHelpers.IdleFillColor, locked))))
          graphics.FillPath(fill, track);
        using (var border = new System.Drawing.Pen(System.Drawing.Color.FromArgb(fade, style.Edge), 1f))
          graphics.DrawPath(border, track);
      }

      RectangleF text = RectangleF.Inflate(_valueRect, -ArrowWidth, 0f);
      using (var labelBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(fade, DrawingHelpers.FadeColor(Palette.TextDark, locked))))
        graphics.DrawString(StringTable.LoadString240(), GH_FontServer.StandardAdjusted, labelBrush, text, GH_TextRenderingConstants.NearCenter);
      using (var valueBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(fade, accent)))
        graphics.DrawString(
          value.ToString(CultureInfo.InvariantCulture),
          GH_FontServer.StandardBold,
          valueBrush,
          text,
          GH_TextRenderingConstants.FarCenter);

      using (var arrowBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(fade, DrawingHelpers.FadeColor(_dragging ? Palette.Info : Palette.TextMuted, locked))))
      {
        // The arrow tips sit 7 units inside each end, and each triangle is 7 tall and 4.5 wide.
        float middle = _valueRect.Y + (_valueRect.Height / 2f);
        float left = _valueRect.X + 7f;
        float right = _valueRect.Right - 7f;
        graphics.FillPolygon(arrowBrush, new[]
        {
          new PointF(left - 2.5f, middle),
          new PointF(left + 2f, middle - 3.5f),
          new PointF(left + 2f, middle + 3.5f)
        });
        graphics.FillPolygon(arrowBrush, new[]
        {
          new PointF(right + 2.5f, middle),
          new PointF(right - 2f, middle - 3.5f),
          new PointF(right - 2f, middle + 3.5f)
        });
      }
    }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Presses are ignored below zoom 0.35, and those clicks fall through to the base handler.
      if (e.Button == System.Windows.Forms.MouseButtons.Left && InputEmpty && _valueRect.Contains(e.CanvasLocation) && sender.Viewport.Zoom > 0.35f)
      {
        _dragging = true;
        _dragMoved = false;
        _valueSent = false;
        _dragStart = e.ControlLocation;
        // Both start at the current value, so a plain click steps from it and a drag offsets from
        // it.
        _dragBaseValue = _dragValue = _input.ReadIterationInput();
        sender.Invalidate();
        // Capture routes the following move and up events here.
        return GH_ObjectResponse.Capture;
      }
      return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (!_dragging)
        return base.RespondToMouseMove(sender, e);

      int deltaX = e.ControlLocation.X - _dragStart.X;
      // Once the 3-pixel threshold is passed, the gesture stays a drag even if the pointer comes
      // back.
      if (!_dragMoved && System.Math.Abs(deltaX) > 3)
        _dragMoved = true;

      if (_dragMoved)
      {
        // For example, base 5 and deltaX 20 give 20/6=3.33, which rounds to 3, so the value is 8.
        // deltaX -40 gives -7, so -2 clamps to 0. Math.Round rounds halves to even, so deltaX 15
        // (2.5) adds 2.
        int value = System.Math.Max(0, _dragBaseValue + (int)System.Math.Round(deltaX / 6f));
        if (value != _dragValue)
        {
          _dragValue = value;
          // The flag is true only for the first change sent in a gesture and false for later ones.
          _input.SetIterationInput(value, !_valueSent);
          _valueSent = true;
          sender.Invalidate();
        }
      }
      return GH_ObjectResponse.Handled;
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (!_dragging)
        return base.RespondToMouseUp(sender, e);

      _dragging = false;
      if (_dragMoved)
      {
        _dragMoved = false;
        // Sends the last dragged value again only when the component's stored value differs from
        // it.
        if (_dragValue != _input.ReadIterationInput())
          _input.SetIterationInput(_dragValue, !_valueSent);
      }
      else if (e.CanvasLocation.X < _valueRect.X + ArrowWidth)
      {
        // A click on the left zone steps down, clamped at 0; the right zone has no upper clamp.
        _input.SetIterationInput(System.Math.Max(0, _dragBaseValue - 1), true);
      }
      else if (e.CanvasLocation.X > _valueRect.Right - ArrowWidth)
      {
        _input.SetIterationInput(_dragBaseValue + 1, true);
      }
      else
      {
        // A click in the middle opens a text editor laid over the field, pre-filled with the value
        // at press time.
        var editor = new ValueInputBox(_input)
        {
          Bounds = GH_Convert.ToRectangle(_valueRect)
        };
        // The canvas-to-control matrix places the box over the field at the current zoom.
        editor.ShowTextInputBox(
          sender,
          _dragBaseValue.ToString(CultureInfo.InvariantCulture),
          true,
          true,
          sender.Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl));
      }
      sender.Invalidate();
      return GH_ObjectResponse.Release;
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Swallows double clicks on the live field, so the base double-click action does not run
      // after the press and release already handled them.
      return InputEmpty && _valueRect.Contains(e.CanvasLocation) ? GH_ObjectResponse.Handled : base.RespondToMouseDoubleClick(sender, e);
    }

    private sealed class ValueInputBox : GH_TextBoxInputBase
    {
      private readonly LoopInputComponent _input;

      public ValueInputBox(LoopInputComponent input)
      {
        _input = input;
      }

      protected override void HandleTextInputAccepted(string text)
      {
        // Tries an integer first and clamps negatives to 0, so "-3" becomes 0.
        if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
          _input.SetIterationInput(System.Math.Max(0, value), true);
          return;
        }
        // Falls back to a decimal with invariant culture, so "3.7" becomes 4 and "1e3" becomes
        // 1000. Negative, too large or unparseable text changes nothing.
        if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && number >= 0d && number < int.MaxValue)
          _input.SetIterationInput((int)System.Math.Round(number), true);
      }
    }
  }
}
