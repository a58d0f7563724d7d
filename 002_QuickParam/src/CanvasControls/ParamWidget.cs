/*
 * Connects one parameter to an on-canvas editor element. It reads and writes the parameter's
 * persistent value through a ParamAdapter, decides whether editing is allowed, draws the element
 * and routes mouse input to it. Edits are bracketed by BeginChange, SetValue and EndChange so one
 * gesture produces one undo record. A right-click with a template places a source component
 * through ComponentPlacer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Geometry.Params;
using App.Strings;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace CanvasControls;

internal sealed class ParamWidget : CanvasWidgetBase
{
	public readonly IGH_Param Param;

	public readonly ParamAdapter Adapter;

	public readonly bool IsScript;

	private Element element;

	private ComponentTemplate template;

	private bool undoPending;

	private Element capturedElement;

	private bool rightButtonDown;

	/// <summary>
	/// True only during Read, when Value reports the resolved default instead of the current data.
	/// </summary>
	private bool evaluatingDefault;

	public Element Element
	{
		get
		{
			return element;
		}
	}

	public void SetElement(Element value)
	{
		element = value;
	}

	public ComponentTemplate Template
	{
		get
		{
			return template;
		}
	}

	public void SetTemplate(ComponentTemplate value)
	{
		template = value;
	}

	public ParamWidget(IGH_Param param, ParamAdapter adapter, bool isScript)
	{
		Param = param;
		Adapter = adapter;
		IsScript = isScript;
	}

	public IGH_Goo Value
	{
		get
		{
			if (!evaluatingDefault)
			{
				return Adapter.FirstItem;
			}
			return DefaultValueResolver.ResolveDefault(Param, out var _);
		}
	}

	public bool IsEmpty
	{
		get
		{
			return Adapter.FirstItem == null;
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return Param.Locked;
		}
	}

	/// <summary>
	/// Records the undo event only on the first SetValue after BeginChange, so repeated calls in
	/// one change share a single record; the solution expires only when the adapter accepts the
	/// value.
	/// </summary>
	public void SetValue(IGH_Goo value)
	{
		if (undoPending)
		{
			Param.RecordUndoEvent(StringTable.GetString345() + Param.NickName);
			undoPending = false;
		}
		if (Adapter.Assign(value))
		{
			Param.ExpireSolution(true);
		}
	}

	public void BeginChange()
	{
		undoPending = true;
	}

	/// <summary>
	/// Runs the getter while Value returns the parameter's default; the flag is cleared in finally
	/// even if the getter throws.
	/// </summary>
	public T Read<T>(Func<T> getter)
	{
		evaluatingDefault = true;
		try
		{
			return getter();
		}
		finally
		{
			evaluatingDefault = false;
		}
	}

	public bool ResetAt(PointF point)
	{
		if (Param.Locked || !Element.Bounds.Contains(point))
		{
			return false;
		}
		Element hit = Element.HitTest(point);
		if (hit == null)
		{
			return false;
		}
		// When the default resolves to null, resetting clears the data as one undo step, or just
		// reports success if the data is already empty; other defaults are left to the hit
		// element.
		DefaultValueResolver.ResolveDefault(Param, out var resolved);
		if (resolved && DefaultValueResolver.ResolveDefault(Param, out var _) == null)
		{
			if (IsEmpty)
			{
				return true;
			}
			BeginChange();
			SetValue(null);
			EndChange();
			return true;
		}
		return hit.ResetToDefault();
	}

	public void EndChange()
	{
		undoPending = false;
		Param.Attributes?.GetTopLevel?.ExpireLayout();
		Instances.ActiveCanvas?.Invalidate();
	}

	/// <summary>
	/// Editing needs the settings switches checked here, no wired sources, at most one persistent
	/// item, the access rule below, selection under the legacy layout, and no referenced geometry.
	/// </summary>
	public bool CanSetValue
	{
		get
		{
			if (!DataEditorSettings.ShowHints())
			{
				return false;
			}
			if (Param.Kind == GH_ParamKind.input ? !DataEditorSettings.SnapToGrid() : !DataEditorSettings.ShowLabels())
			{
				return false;
			}
			if (Param.SourceCount > 0 || Adapter.ItemCount > 1)
			{
				return false;
			}
			// Non-item access is allowed only for non-script parameters, and then only when
			// ShowUnits is off or IsIndexOrPatternInput accepts the parameter.
			if (Param.Access != GH_ParamAccess.item && (IsScript || (DataEditorSettings.ShowUnits() && !IsIndexOrPatternInput(Param))))
			{
				return false;
			}
			if (DataEditorSettings.UseLegacyLayout() && Param.Attributes?.GetTopLevel?.Selected != true)
			{
				return false;
			}
			if (Adapter.FirstItem is IGH_GeometricGoo { IsReferencedGeometry: not false })
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// True for integer inputs whose name contains either of two StringTable substrings, compared
	/// case-insensitively.
	/// </summary>
	public static bool IsIndexOrPatternInput(IGH_Param param)
	{
		if (!(param is Param_Integer) || param.Kind != GH_ParamKind.input)
		{
			return false;
		}
		if (param.Name.IndexOf(StringTable.GetString346(), StringComparison.OrdinalIgnoreCase) < 0)
		{
			return param.Name.IndexOf(StringTable.GetString347(), StringComparison.OrdinalIgnoreCase) >= 0;
		}
		return true;
	}

	public SizeF GetSize()
	{
		return Element.MeasureSize();
	}

	public void SetBounds(RectangleF bounds)
	{
		Element.Arrange(bounds);
	}

	public RectangleF Bounds
	{
		get
		{
			return Element.Bounds;
		}
	}

	public void Render(Graphics graphics, Color textColor, bool faded)
	{
		Element.Draw(new PaintArgs
		{
			Graphics = graphics,
			Alpha = CanvasStyle.ZoomFadeAlpha(faded || Param.Locked),
			IsEmpty = IsEmpty,
			IsLocked = Param.Locked,
			TextColor = textColor,
			Background = Color.FromArgb(GH_Canvas.ZoomFadeLow, textColor)
		});
	}

	/// <summary>
	/// Below half zoom the widget ignores mouse input.
	/// </summary>
	private static bool IsZoomedIn(GH_Canvas canvas)
	{
		return canvas.Viewport.Zoom >= 0.5f;
	}

	public GH_ObjectResponse OnMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
	{
		if (Param.Locked || !IsZoomedIn(canvas) || !Element.Bounds.Contains(e.CanvasLocation))
		{
			return GH_ObjectResponse.Ignore;
		}
		// A right press is captured only when a template exists and Ctrl is not held; the
		// placement happens on release inside the bounds.
		if (e.Button == MouseButtons.Right)
		{
			if (Template == null || Control.ModifierKeys.HasFlag(Keys.Control))
			{
				return GH_ObjectResponse.Ignore;
			}
			rightButtonDown = true;
			return GH_ObjectResponse.Capture;
		}
		Element hit = Element.HitTest(e.CanvasLocation);
		if (hit == null || !hit.HandleMouseDown(canvas, e))
		{
			return GH_ObjectResponse.Ignore;
		}
		capturedElement = hit;
		return GH_ObjectResponse.Capture;
	}

	public GH_ObjectResponse OnMouseMove(GH_Canvas canvas, GH_CanvasMouseEvent e)
	{
		if (rightButtonDown)
		{
			return GH_ObjectResponse.Handled;
		}
		if (capturedElement == null)
		{
			return GH_ObjectResponse.Ignore;
		}
		capturedElement.HandleMouseMove(canvas, e);
		return GH_ObjectResponse.Handled;
	}

	public GH_ObjectResponse OnMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
	{
		if (rightButtonDown)
		{
			rightButtonDown = false;
			if (Element.Bounds.Contains(e.CanvasLocation))
			{
				ComponentPlacer.PlaceComponent(this);
			}
			return GH_ObjectResponse.Release;
		}
		if (capturedElement == null)
		{
			return GH_ObjectResponse.Ignore;
		}
		// Cleared before forwarding so IsCapturing is already false while the element handles the
		// release.
		Element released = capturedElement;
		capturedElement = null;
		released.HandleMouseUp(canvas, e);
		return GH_ObjectResponse.Release;
	}

	public bool IsCapturing
	{
		get
		{
			if (capturedElement == null)
			{
				return rightButtonDown;
			}
			return true;
		}
	}
}
