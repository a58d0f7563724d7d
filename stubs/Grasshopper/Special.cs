// Stand-in for the Grasshopper host: the Number Slider and the Panel, and GH_Convert.
using System;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer, Even, Odd }

    public class GH_SliderBase
    {
        private decimal value;

        public GH_SliderAccuracy Type { get; set; }
        public int DecimalPlaces { get; set; } = 3;
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = 1;

        public decimal Value
        {
            get => value;
            set { this.value = value; FixValue(); }
        }

        /// <summary>Swaps a reversed domain.</summary>
        public void FixDomain()
        {
            if (Minimum > Maximum) (Minimum, Maximum) = (Maximum, Minimum);
        }

        /// <summary>Clamps the value into the domain and rounds it to the accuracy.</summary>
        public void FixValue()
        {
            FixDomain();
            decimal v = Math.Max(Minimum, Math.Min(Maximum, value));
            switch (Type)
            {
                case GH_SliderAccuracy.Float: v = Math.Round(v, DecimalPlaces); break;
                case GH_SliderAccuracy.Integer: v = Math.Round(v); break;
                case GH_SliderAccuracy.Even: v = Math.Round(v / 2) * 2; break;
                case GH_SliderAccuracy.Odd: v = Math.Round((v - 1) / 2) * 2 + 1; break;
            }
            value = v;
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_NumberSlider : GH_Param<GH_Number>
    {
        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("57da07bd-ecab-415d-9d86-af36d7073abc");

        public GH_SliderBase Slider { get; } = new GH_SliderBase { Maximum = 1, Value = 0.25m };

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Number((double)Slider.Value));

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var slider = writer.CreateChunk("Slider");
            slider.SetString("Min", Slider.Minimum.ToString(System.Globalization.CultureInfo.InvariantCulture));
            slider.SetString("Max", Slider.Maximum.ToString(System.Globalization.CultureInfo.InvariantCulture));
            slider.SetString("Value", Slider.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            slider.SetInt32("Digits", Slider.DecimalPlaces);
            slider.SetInt32("Accuracy", (int)Slider.Type);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var slider = reader.FindChunk("Slider");
            if (slider == null) return true;
            Slider.Type = (GH_SliderAccuracy)slider.GetInt32("Accuracy");
            Slider.DecimalPlaces = slider.GetInt32("Digits");
            Slider.Minimum = decimal.Parse(slider.GetString("Min"), System.Globalization.CultureInfo.InvariantCulture);
            Slider.Maximum = decimal.Parse(slider.GetString("Max"), System.Globalization.CultureInfo.InvariantCulture);
            Slider.Value = decimal.Parse(slider.GetString("Value"), System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
    }

    public class GH_PanelProperties
    {
        /// <summary>True: the whole text is one item; false: every line is an item.</summary>
        public bool Multiline { get; set; } = true;
    }

    /// <summary>Holds text, or shows the data wired into it.</summary>
    public class GH_Panel : GH_Param<GH_String>
    {
        public GH_Panel() : base("Panel", "Panel", "A panel for custom notes and text values", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("59e0b89a-e487-49f8-bab8-b5bab16be14c");

        public string UserText { get; set; } = "";
        public GH_PanelProperties Properties { get; } = new GH_PanelProperties();

        protected override void CollectVolatileData_Custom()
        {
            var lines = Properties.Multiline ? new[] { UserText } : UserText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines) m_data.Append(new GH_String(line));
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetString("UserText", UserText);
            writer.SetBoolean("Multiline", Properties.Multiline);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("UserText")) UserText = reader.GetString("UserText");
            if (reader.ItemExists("Multiline")) Properties.Multiline = reader.GetBoolean("Multiline");
            return true;
        }
    }
}

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        /// <summary>The Rhino geometry that a value holds, or null.</summary>
        public static GeometryBase ToGeometryBase(object data) => data switch
        {
            GeometryBase geometry => geometry,
            GH_Point point => new Point(point.Value),
            _ => null,
        };
    }
}
