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

	public readonly bool SkipInputCheck;

	private Element element;

	private ComponentTemplate binding;

	private bool undoPending;

	private Element capturedElement;

	private bool rightButtonDown;

	private bool evaluatingDefault;

	public Element Element
	{
		get
		{
			return element;
		}
	}

	public void SetElement(Element f)
	{
		element = f;
	}

	public ComponentTemplate Binding
	{
		get
		{
			return binding;
		}
	}

	public void SetBinding(ComponentTemplate f)
	{
		binding = f;
	}

	public ParamWidget(IGH_Param f, ParamAdapter g, bool h)
	{
		Param = f;
		Adapter = g;
		SkipInputCheck = h;
	}

	public IGH_Goo Value
	{
		get
		{
			if (!evaluatingDefault)
			{
				return Adapter.FirstItem;
			}
			return UpstreamResolver.ResolveSource(Param, out var _);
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

	public void SetValue(IGH_Goo f)
	{
		if (undoPending)
		{
			Param.RecordUndoEvent(StringTable.GetString345() + Param.NickName);
			undoPending = false;
		}
		if (Adapter.Assign(f))
		{
			Param.ExpireSolution(true);
		}
	}

	public void BeginChange()
	{
		undoPending = true;
	}

	public T Read<T>(Func<T> f)
	{
		evaluatingDefault = true;
		try
		{
			return f();
		}
		finally
		{
			evaluatingDefault = false;
		}
	}

	public bool TryPress(PointF f)
	{
		if (Param.Locked || !Element.Bounds.Contains(f))
		{
			return false;
		}
		Element hit = Element.HitTest(f);
		if (hit == null)
		{
			return false;
		}
		UpstreamResolver.ResolveSource(Param, out var resolved);
		if (resolved && UpstreamResolver.ResolveSource(Param, out var _) == null)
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
		return hit.CanInteract();
	}

	public void EndChange()
	{
		undoPending = false;
		Param.Attributes?.GetTopLevel?.ExpireLayout();
		Instances.ActiveCanvas?.Invalidate();
	}

	public bool CanSetValue
	{
		get
		{
			if (!DataEditorSettings.ShowHints())
			{
				return false;
			}
			if ((Param.Kind == GH_ParamKind.input) ? (!DataEditorSettings.SnapToGrid()) : (!DataEditorSettings.ShowLabels()))
			{
				return false;
			}
			if (Param.SourceCount > 0 || Adapter.ItemCount > 1)
			{
				return false;
			}
			if (Param.Access != GH_ParamAccess.item && (SkipInputCheck || (DataEditorSettings.ShowUnits() && !IsIntegerInput(Param))))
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

	public static bool IsIntegerInput(IGH_Param param)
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

	public void SetBounds(RectangleF f)
	{
		Element.Arrange(f);
	}

	public RectangleF Bounds
	{
		get
		{
			return Element.Bounds;
		}
	}

	public void Render(Graphics f, Color g, bool h)
	{
		Element.Draw(new PaintArgs
		{
			Graphics = f,
			Alpha = CanvasStyle.FadedZoomLevel(h || Param.Locked),
			IsEmpty = IsEmpty,
			IsLocked = Param.Locked,
			TextColor = g,
			Background = Color.FromArgb(GH_Canvas.ZoomFadeLow, g)
		});
	}

	private static bool IsZoomedIn(GH_Canvas f)
	{
		return f.Viewport.Zoom >= 0.5f;
	}

	public GH_ObjectResponse OnMouseDown(GH_Canvas f, GH_CanvasMouseEvent g)
	{
		if (Param.Locked || !IsZoomedIn(f) || !Element.Bounds.Contains(g.CanvasLocation))
		{
			return GH_ObjectResponse.Ignore;
		}
		if (g.Button == MouseButtons.Right)
		{
			if (Binding == null || Control.ModifierKeys.HasFlag(Keys.Control))
			{
				return GH_ObjectResponse.Ignore;
			}
			rightButtonDown = true;
			return GH_ObjectResponse.Capture;
		}
		Element hit = Element.HitTest(g.CanvasLocation);
		if (hit == null || !hit.HandleMouseDown(f, g))
		{
			return GH_ObjectResponse.Ignore;
		}
		capturedElement = hit;
		return GH_ObjectResponse.Capture;
	}

	public GH_ObjectResponse OnMouseMove(GH_Canvas f, GH_CanvasMouseEvent g)
	{
		if (rightButtonDown)
		{
			return GH_ObjectResponse.Handled;
		}
		if (capturedElement == null)
		{
			return GH_ObjectResponse.Ignore;
		}
		capturedElement.HandleMouseMove(f, g);
		return GH_ObjectResponse.Handled;
	}

	public GH_ObjectResponse OnMouseUp(GH_Canvas f, GH_CanvasMouseEvent g)
	{
		if (rightButtonDown)
		{
			rightButtonDown = false;
			if (Element.Bounds.Contains(g.CanvasLocation))
			{
				ComponentPlacer.PlaceComponent(this);
			}
			return GH_ObjectResponse.Release;
		}
		if (capturedElement == null)
		{
			return GH_ObjectResponse.Ignore;
		}
		Element released = capturedElement;
		capturedElement = null;
		released.HandleMouseUp(f, g);
		return GH_ObjectResponse.Release;
	}

	public bool ErrorReporter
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
