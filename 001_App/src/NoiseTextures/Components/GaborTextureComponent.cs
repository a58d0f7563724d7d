using System;
using Grasshopper.Kernel;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using App.Dialogs;
using App.Localization;

// Вычисление шума Габора
namespace NoiseTextures.Components
{
    public sealed class GaborTextureComponent : NoiseComponent
    {
        /// <summary>
        /// The values 2 and 3 are cast straight to GaborType in Is3D and ApplyValues, so they must
        /// equal the enum's values. The default of 2 is the non-3D variant.
        /// </summary>
        private readonly ParamDescriptor gaborType = new(
            StringTable.GetString171(),
            StringTable.GetString171(),
            new[] { StringTable.GetString172(), StringTable.GetString173() },
            new[] { 2, 3 },
            2,
            new[] { StringTable.GetString174(), StringTable.GetString175() },
            null);

        public GaborTextureComponent()
            : base(StringTable.GetString176(), StringTable.GetString177(), StringTable.GetString178())
        {
        }

        public override Guid ComponentGuid => ComponentIds.GaborTexture;
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => TextureBitmaps.GaborBitmap;

        /// <summary>
        /// This choice decides which input is shown. A 2D texture gets the angle number and a 3D
        /// texture gets the orientation vector, never both.
        /// </summary>
        private bool Is3D() => (GaborType)gaborType.Selected == GaborType.D3;

        internal override System.Collections.Generic.IEnumerable<ParamDescriptor> EnumerateSettings() => new ParamDescriptor[] { gaborType };

        /// <summary>
        /// The angle default 0.785… is π/4, or 45° in the XY plane. The 3D orientation default
        /// (√0.5, √0.5, 0) is the unit vector at that same angle, so both variants start out alike.
        /// </summary>
        internal override System.Collections.Generic.IEnumerable<ParamSpec> EnumerateInputSpecs() =>
            new[]
            {
                ParamSpec.CreatePoint(StringTable.GetString128(), StringTable.GetString179(), StringTable.GetString180()),
                ParamSpec.CreateNumber(StringTable.GetString181(), StringTable.GetString182(), StringTable.GetString183(), 5),
                ParamSpec.CreateNumber(StringTable.GetString184(), StringTable.GetString185(), StringTable.GetString186(), 2),
                ParamSpec.CreateNumber(StringTable.GetString187(), StringTable.GetString188(), StringTable.GetString189(), 1),
                ParamSpec.CreateNumber(StringTable.GetString190(), StringTable.GetString191(), StringTable.GetString192(), 0.7853981633974483)
                    .WithCondition(() => !Is3D()),
                ParamSpec.CreateVector(StringTable.GetString193(), StringTable.GetString194(), StringTable.GetString195(),
                        new Rhino.Geometry.Vector3d(Math.Sqrt(0.5), Math.Sqrt(0.5), 0))
                    .WithCondition(Is3D),
                ParamSpec.CreateInteger(StringTable.GetString196(), StringTable.GetString197(), StringTable.GetString198(), 0),
            };

        internal override System.Collections.Generic.IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
            new[]
            {
                ParamSpec.Create(Stage.Ready, StringTable.GetString199(), StringTable.GetString179(), StringTable.GetString200()),
                ParamSpec.Create(Stage.Ready, StringTable.GetString201(), StringTable.GetString202(), StringTable.GetString203()),
                ParamSpec.Create(Stage.Ready, StringTable.GetString204(), StringTable.GetString205(), StringTable.GetString206()),
            };

        // Все выходы вычисляются, даже без потребителей.
        protected override bool AlwaysComputed(string outputName) => true;

        /// <summary>
        /// Indices are looked up by name once, before the per-item loop. Inputs hidden by their
        /// condition are skipped through HasInput.
        /// </summary>
        internal override void ApplyValues(ComponentData data)
        {
            int positionIndex = FindInputIndex(StringTable.GetString128());
            int scaleIndex = FindInputIndex(StringTable.GetString181());
            int frequencyIndex = FindInputIndex(StringTable.GetString184());
            int anisotropyIndex = FindInputIndex(StringTable.GetString187());
            int angleIndex = FindInputIndex(StringTable.GetString190());
            int orientationIndex = FindInputIndex(StringTable.GetString193());
            int seedIndex = FindInputIndex(StringTable.GetString196());
            int valueOutput = FindOutputIndex(StringTable.GetString199());
            int phaseOutput = FindOutputIndex(StringTable.GetString201());
            int intensityOutput = FindOutputIndex(StringTable.GetString204());
            // The type is read once so every item in this solve uses the same variant.
            var type = (GaborType)gaborType.Selected;
            data.ForEachIndex(i =>
            {
                // Starting from the defaults means an unconnected input keeps its default value
                // instead of being set to zero.
                var settings = GaborSettings.Default;
                settings.Type = type;
                if (data.HasInput(scaleIndex)) settings.Scale = data.GetValue(scaleIndex, i);
                if (data.HasInput(frequencyIndex)) settings.Frequency = data.GetValue(frequencyIndex, i);
                if (data.HasInput(anisotropyIndex)) settings.Anisotropy = data.GetValue(anisotropyIndex, i);
                if (data.HasInput(angleIndex)) settings.Angle = data.GetValue(angleIndex, i);
                if (data.HasInput(orientationIndex)) settings.Orientation = NoiseComponent.ToVec4(data.GetPoint(orientationIndex, i));
                // The seed is rounded to an integer before use.
                if (data.HasInput(seedIndex)) settings.Seed = data.GetRounded(seedIndex, i);

                var result = Gabor.Evaluate(in settings, NoiseComponent.ToVec4(data.GetPoint(positionIndex, i)));
                data.SetValue(valueOutput, i, result.Value);
                data.SetValue(phaseOutput, i, result.Phase);
                data.SetValue(intensityOutput, i, result.Intensity);
            });
        }
    }
}
