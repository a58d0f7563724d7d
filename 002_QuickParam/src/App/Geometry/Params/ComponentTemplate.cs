/*
 * Describes, for each kind of value, which component to create and how to set it up from that
 * value. Each factory pairs a component GUID with an ApplyAction that ComponentPlacer runs on the
 * freshly emitted object and the target parameter. Values are read through the supplied getters at
 * that moment, not when the template is built. Every action checks the emitted object's type first
 * and does nothing when it does not match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using App.Strings;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace App.Geometry.Params;

internal sealed class ComponentTemplate
{
    /// <summary>
    /// The component GUIDs below are parsed from StringTable text when the class is initialised.
    /// </summary>
    public static readonly Guid NumberSliderId = new(StringTable.GetString271());

    public static readonly Guid BooleanToggleId = new(StringTable.GetString272());

    public static readonly Guid PanelId = new(StringTable.GetString273());

    public static readonly Guid ValueListId = new(StringTable.GetString274());

    public static readonly Guid ColourSwatchId = new(StringTable.GetString275());

    public static readonly Guid ConstructDateId = new(StringTable.GetString276());

    public static readonly Guid ConstructDomainId = new(StringTable.GetString277());

    public static readonly Guid ConstructPointId = new(StringTable.GetString278());

    public static readonly Guid VectorXyzId = new(StringTable.GetString279());

    public static readonly Guid CreateComplexId = new(StringTable.GetString280());

    public static readonly Guid ConstructDomain2Id = new(StringTable.GetString281());

    public static readonly Guid LineSdlId = new(StringTable.GetString282());

    public static readonly Guid ConstructPlaneId = new(StringTable.GetString283());

    public static readonly Guid CircleId = new(StringTable.GetString284());

    public static readonly Guid ArcId = new(StringTable.GetString285());

    public static readonly Guid RectangleId = new(StringTable.GetString286());

    public static readonly Guid DomainBoxId = new(StringTable.GetString287());

    public Guid ComponentGuid { get; private set; }

    /// <summary>
    /// Set by every factory; receives the emitted object and the parameter it will feed.
    /// </summary>
    public Action<IGH_DocumentObject, IGH_Param> ApplyAction { get; private set; } = null!;

    /// <summary>
    /// Copies the parameter's nickname only when it is non-empty, so the new object otherwise keeps
    /// its own nickname.
    /// </summary>
    private static void CopyNickName(IGH_DocumentObject? target, IGH_Param param)
    {
        if (!string.IsNullOrEmpty(param.NickName))
        {
            target!.NickName = param.NickName;
        }
    }

    public static ComponentTemplate ForNumber(Binding<double> source, bool isInteger)
    {
        return new ComponentTemplate
        {
            ComponentGuid = NumberSliderId,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is GH_NumberSlider slider)
                {
                    // Range, precision and value all come from the bound value at placement time;
                    // integer sliders get zero decimals.
                    double value = source.Getter();
                    ComputeRange(value, isInteger, out var minimum, out var maximum);
                    int decimals = isInteger ? 0 : CountDecimals(value);
                    slider.Slider.Type = isInteger ? GH_SliderAccuracy.Integer : GH_SliderAccuracy.Float;
                    slider.Slider.DecimalPlaces = decimals;
                    slider.Slider.Minimum = (decimal)minimum;
                    slider.Slider.Maximum = (decimal)maximum;
                    // Rounded to the chosen precision so the value matches the slider's decimal
                    // places.
                    slider.Slider.Value = (decimal)Math.Round(value, decimals);
                    CopyNickName(target, param);
                }
            }
        };
    }

    /// <summary>
    /// Picks a zero-based range, or a symmetric one for negative values, whose bound is a power of
    /// ten covering the magnitude. Non-integer fractions up to 1 get 1, other values up to 10 get
    /// 10, and larger ones round up to the next power: 250 gives 1000, so -250 yields -1000..1000,
    /// while 3.7 yields 0..10.
    /// </summary>
    private static void ComputeRange(double value, bool isInteger, out double minimum, out double maximum)
    {
        double magnitude = Math.Abs(value);
        // With the 1E-09 term an exact power such as 100 gives Log10 just above 2, so the bound
        // becomes 1000 rather than 100.
        double limit = isInteger || !(magnitude <= 1.0) ? (!(magnitude <= 10.0) ? Math.Pow(10.0, Math.Ceiling(Math.Log10(magnitude + 1E-09))) : 10.0) : 1.0;
        // Raises the bound one decade if the computed power is still below the magnitude.
        if (limit < magnitude)
        {
            limit *= 10.0;
        }

        minimum = value < 0.0 ? -limit : 0.0;
        maximum = limit;
    }

    /// <summary>
    /// Returns the smallest decimal count from 2 to 5 that reproduces the value within 1E-09, else
    /// 6; it is never below 2, so 0.5 gives 2 and 1.2345 gives 4.
    /// </summary>
    private static int CountDecimals(double value)
    {
        for (int i = 2; i < 6; i++)
        {
            if (Math.Abs(Math.Round(value, i) - value) < 1E-09)
            {
                return i;
            }
        }

        return 6;
    }

    public static ComponentTemplate ForBoolean(Binding<bool> source)
    {
        return new ComponentTemplate
        {
            ComponentGuid = BooleanToggleId,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is GH_BooleanToggle toggle)
                {
                    toggle.Value = source.Getter();
                    CopyNickName(target, param);
                }
            }
        };
    }

    public static ComponentTemplate ForText(Binding<string> source)
    {
        return ForText(source.Getter);
    }

    public static ComponentTemplate ForText(Func<string> source)
    {
        return new ComponentTemplate
        {
            ComponentGuid = PanelId,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is GH_Panel panel)
                {
                    // A null result becomes an empty panel.
                    panel.UserText = source() ?? string.Empty;
                    CopyNickName(target, param);
                }
            }
        };
    }

    /// <summary>
    /// Fills a panel with one line per string and sizes it to the text: width max(60, 40 + 7 ×
    /// longest line), height 24 + 18 per line clamped to 60..160. Three lines of at most 10
    /// characters give 110 by 78; an empty list gives 60 by 60.
    /// </summary>
    public static ComponentTemplate ForLines(Func<IList<string>> source)
    {
        return new ComponentTemplate
        {
            ComponentGuid = PanelId,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is GH_Panel panel)
                {
                    IList<string> lines = source();
                    panel.UserText = string.Join(Environment.NewLine, lines);
                    panel.Properties.Multiline = false;
                    int longest = 1;
                    foreach (string line in lines)
                    {
                        longest = Math.Max(longest, line.Length);
                    }

                    panel.Attributes.Bounds = new RectangleF(0f, 0f, Math.Max(60, 40 + 7 * longest), Math.Min(160, Math.Max(60, 24 + 18 * lines.Count)));
                }
            }
        };
    }

    public static ComponentTemplate ForColour(Binding<Color> source)
    {
        return new ComponentTemplate
        {
            ComponentGuid = ColourSwatchId,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is GH_ColourSwatch swatch)
                {
                    swatch.SwatchColour = source.Getter();
                    CopyNickName(target, param);
                }
            }
        };
    }

    /// <summary>
    /// Rebuilds the list from the key-sorted items, using each key's invariant-culture text as the
    /// item expression, and selects the item whose key equals the bound value.
    /// </summary>
    public static ComponentTemplate ForValueList(Binding<int> source, SortedList<int, string> items)
    {
        return new ComponentTemplate
        {
            ComponentGuid = ValueListId,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is GH_ValueList valueList)
                {
                    valueList.ListItems.Clear();
                    int current = source.Getter();
                    int selectIndex = 0;
                    int position = 0;
                    foreach (KeyValuePair<int, string> item in items)
                    {
                        valueList.ListItems.Add(new GH_ValueListItem(item.Value, item.Key.ToString(CultureInfo.InvariantCulture)));
                        // Selection falls back to the first item when no key matches: with keys 1,
                        // 3 and 7, current 3 selects position 1 and current 5 selects position 0.
                        if (item.Key == current)
                        {
                            selectIndex = position;
                        }

                        position++;
                    }

                    // Skipped for an empty list, where there is nothing to select.
                    if (valueList.ListItems.Count > 0)
                    {
                        valueList.SelectItem(selectIndex);
                    }

                    CopyNickName(target, param);
                }
            }
        };
    }

    /// <summary>
    /// Feeds year, month, day, hour, minute and second as integers into the first six inputs of the
    /// ConstructDateId component, in that order.
    /// </summary>
    public static ComponentTemplate ForDate(Binding<DateTime> source)
    {
        return ForItems(ConstructDateId, delegate
        {
            DateTime dateTime = source.Getter();
            return new IGH_Goo[6]
            {
                new GH_Integer(dateTime.Year),
                new GH_Integer(dateTime.Month),
                new GH_Integer(dateTime.Day),
                new GH_Integer(dateTime.Hour),
                new GH_Integer(dateTime.Minute),
                new GH_Integer(dateTime.Second)
            };
        });
    }

    /// <summary>
    /// Assigns the goo values to the component's inputs by position, stopping when either values or
    /// inputs run out. Inputs that ParamAdapter cannot wrap are skipped, and each value goes
    /// through that input's own conversion.
    /// </summary>
    public static ComponentTemplate ForItems(Guid componentGuid, Func<IGH_Goo[]> items)
    {
        return new ComponentTemplate
        {
            ComponentGuid = componentGuid,
            ApplyAction = delegate (IGH_DocumentObject target, IGH_Param param)
            {
                if (target is IGH_Component component)
                {
                    IGH_Goo?[] values = items();
                    for (int i = 0; i < values.Length && i < component.Params.Input.Count; i++)
                    {
                        ParamAdapter.Wrap(component.Params.Input[i])?.Assign(values[i]);
                    }
                }
            }
        };
    }
}
