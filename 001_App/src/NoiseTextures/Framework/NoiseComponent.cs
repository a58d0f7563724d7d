/*
 * Base for noise texture components. It turns subclass-supplied lists of settings and input and
 * output specs into a Grasshopper parameter layout that changes with menu choices. The three lists
 * are built once and cached; registration, RefreshParams and ResolveType all read them, filtering
 * specs by their Condition. Picking a menu option records undo, selects the value, reshapes the
 * parameters by name and re-solves, while Read restores selections and reshapes before base.Read.
 * Solving switches every parameter to tree access, passes typed input and output lists to
 * ComponentDriver.Solve together with ApplyValues, then restores item access.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using NoiseTextures.Core;
using App.Dialogs;
using App.Localization;

namespace NoiseTextures.Framework
{
    /// <summary>
    /// Базовый класс для всех компонентов с общим интерфейсом и логикой
    /// переменных параметров, модели выхода и UX.
    /// </summary>
    public abstract class NoiseComponent : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Stored in every saved file alongside the option selections.
        /// </summary>
        private const int OutputPatternVersion = 1;

        /// <summary>
        /// Filled lazily by the properties below and never reset, so each Enumerate method runs at
        /// most once per instance. Later layout changes come only from Condition delegates and
        /// option selections on these cached objects.
        /// </summary>
        private List<ParamDescriptor> cachedSettings;
        private List<ParamSpec> cachedInputParameters;
        private List<ParamSpec> cachedOutputParameters;

        protected NoiseComponent(string name, string nickname, string description)
            : base(name, nickname, description, StringTable.GetString128(), StringTable.GetString13())
        {
            // UpdateMessage sets Message to null, so the component shows no message line.
            UpdateMessage();
        }

        public override void CreateAttributes() => m_attributes = new NoiseComponentAttributes(this);

        // О компоненте.
        protected virtual bool UsesTextureSpace => true;
        /// <summary>
        /// Per-instance switch for the coordinate-range remark, toggled from the menu and saved
        /// with the file. It has effect only when UsesTextureSpace is true.
        /// </summary>
        private bool useTextureSpace = true;

        internal abstract IEnumerable<ParamDescriptor> EnumerateSettings();
        internal abstract IEnumerable<ParamSpec> EnumerateInputSpecs();
        internal abstract IEnumerable<ParamSpec> EnumerateOutputSpecs();
        /// <summary>
        /// Passed as a callback to ComponentDriver.Solve in SolveInstance.
        /// </summary>
        internal abstract void ApplyValues(ComponentData data);

        internal IReadOnlyList<ParamDescriptor> Settings =>
            cachedSettings ??= EnumerateSettings().ToList();

        internal IReadOnlyList<ParamSpec> InputSpecs =>
            cachedInputParameters ??= EnumerateInputSpecs().ToList();

        internal IReadOnlyList<ParamSpec> OutputSpecs =>
            cachedOutputParameters ??= EnumerateOutputSpecs().ToList();

        // Переменные параметры.
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Hidden specs are skipped here; RefreshParams adds them at their ordered position
            // once their Condition turns true.
            foreach (var parameter in InputSpecs)
            {
                if (parameter.Condition())
                    pManager.AddParameter(parameter.ToParam(true));
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            foreach (var parameter in OutputSpecs)
            {
                if (parameter.Condition())
                    pManager.AddParameter(parameter.ToParam(false));
            }
        }

        // Согласует переменные параметры с текущей моделью выхода
        // по именам: уже зарегистрированные параметры остаются на месте,
        // удалённые удаляются, недостающие добавляются в нужную позицию.
        internal int FindInputIndex(string name) =>
            Params.Input.FindIndex(param => param.Name == name);

        internal int FindOutputIndex(string name) =>
            Params.Output.FindIndex(param => param.Name == name);

        /// <summary>
        /// Both sides are synced before a single OnParametersChanged, so listeners are notified
        /// once even when both changed, and not at all when nothing did.
        /// </summary>
        internal void RefreshParams()
        {
            var changedInputs = SyncVariableParameters(Params.Input, InputSpecs, true);
            var changedOutputs = SyncVariableParameters(Params.Output, OutputSpecs, false);
            if (changedInputs || changedOutputs)
                Params.OnParametersChanged();
        }

        private bool SyncVariableParameters(
            List<IGH_Param> parameters,
            IReadOnlyList<ParamSpec> expected,
            bool isInput)
        {
            // Conditions are evaluated once per sync, so the removal and placement passes see the
            // same visible set.
            var visibleExpected = expected.Where(p => p.Condition()).ToList();
            bool changed = false;

            // Удаляются параметры, не входящие в текущую модель выхода.
            foreach (var parameter in parameters.ToList())
            {
                if (visibleExpected.Any(p => p.Name == parameter.Name))
                    continue;

                if (isInput)
                    Params.UnregisterInputParameter(parameter, true);
                else
                    Params.UnregisterOutputParameter(parameter, true);
                changed = true;
            }

            // Параметры расставляются по порядку, существующие перемещаются,
            // а недостающие создаются.
            for (int index = 0; index < visibleExpected.Count; index++)
            {
                string expectedName = visibleExpected[index].Name;
                // Looked up afresh on each pass, since earlier moves and insertions shift
                // positions. Example: with current [A, C] and visible [A, B, C], A is already at
                // 0, B is missing and is created at 1, which gives [A, B, C], and C is then found
                // at 2.
                int existingIndex = parameters.FindIndex(param => param.Name == expectedName);
                if (existingIndex != index)
                {
                    if (existingIndex >= 0)
                    {
                        // Unregistering without isolation and re-registering at index moves the
                        // parameter while keeping its wires.
                        var existing = parameters[existingIndex];
                        if (isInput)
                            Params.UnregisterInputParameter(existing, false);
                        else
                            Params.UnregisterOutputParameter(existing, false);
                        if (isInput)
                            Params.RegisterInputParam(existing, index);
                        else
                            Params.RegisterOutputParam(existing, index);
                    }
                    else if (isInput)
                    {
                        Params.RegisterInputParam(visibleExpected[index].ToParam(true), index);
                    }
                    else
                    {
                        Params.RegisterOutputParam(visibleExpected[index].ToParam(false), index);
                    }
                    changed = true;
                }
            }

            return changed;
        }

        // Выбор модели выхода пользователем.
        internal void ChangeSetting(ParamDescriptor option, int tag)
        {
            // Reselecting the current value exits before anything is recorded for undo or expired.
            if (option.Selected == tag)
                return;
            // Recorded before Select so the undo action captures the component while it still
            // holds the old selection.
            RecordUndoEvent(option.Description, new GH_GenericObjectAction(this));
            option.Select(tag);
            RefreshParams();
            UpdateMessage();
            // The layout is expired because the parameter count may have changed, and with it the
            // component's drawn size.
            Attributes?.ExpireLayout();
            ExpireSolution(true);
        }

        protected void UpdateMessage() => Message = null;

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Переключатели моделей выхода.
            foreach (var option in Settings)
            {
                if (option.EnabledCheck())
                {
                    if (option.IsToggle)
                    {
                        // A click sends 1 when the toggle is off and 0 when it is on, so
                        // ChangeSetting always receives a different tag. The tooltip uses Hints[0]
                        // only when Hints is not null.
                        var item = Menu_AppendItem(menu, option.Description, (s, e) => ChangeSetting(option, !option.IsOn ? 1 : 0), true, option.IsOn);
                        item.ToolTipText = option.Hints?[0];
                    }
                    else
                    {
                        var menuItem = Menu_AppendItem(menu, option.Description + StringTable.GetString18() + option.SelectedName);
                        for (int i = 0; i < option.Values.Length; i++)
                        {
                            // Copied into a loop-local variable so each item's handler captures
                            // its own tag rather than the shared loop variable. Values and Choices
                            // are parallel arrays, so Choices, and Hints when it is not null, need
                            // at least Values.Length entries.
                            int tag = option.Values[i];
                            var item = new ToolStripMenuItem(option.Choices[i], null, (s, e) => ChangeSetting(option, tag))
                            {
                                Checked = option.Selected == tag,
                                ToolTipText = option.Hints?[i],
                            };
                            menuItem.DropDownItems.Add(item);
                        }
                    }
                }
            }

            // The texture-space item, preceded by a separator, appears only for components that
            // use texture space.
            if (UsesTextureSpace)
            {
                Menu_AppendSeparator(menu);
                var item = Menu_AppendItem(menu, StringTable.GetString136(), MenuTextureSpace, true, useTextureSpace);
                item.ToolTipText = StringTable.GetString137();
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            // Each selection is saved as an integer under a prefix joined with the option's Name,
            // so option names must stay stable for saved selections to load back.
            writer.SetInt32(StringTable.GetString138(), OutputPatternVersion);
            foreach (var option in Settings)
                writer.SetInt32(StringTable.GetString139() + option.Name, option.Selected);
            writer.SetBoolean(StringTable.GetString140(), useTextureSpace);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            foreach (var option in Settings)
            {
                // A missing key leaves the option's current selection in place, and the same holds
                // for the texture-space flag below.
                if (reader.ItemExists(StringTable.GetString139() + option.Name))
                    option.Select(reader.GetInt32(StringTable.GetString139() + option.Name));
            }
            if (reader.ItemExists(StringTable.GetString140()))
                useTextureSpace = reader.GetBoolean(StringTable.GetString140());

            // Parameters are reshaped before base.Read so the parameter lists already match the
            // restored selections when the base reads the saved parameter data.
            RefreshParams();
            bool result = base.Read(reader);
            UpdateMessage();
            return result;
        }

        // === IGH_VariableParameterComponent ===

        bool IGH_VariableParameterComponent.CanInsertParameter(GH_ParameterSide side, int index) => false;

        /// <summary>
        /// Together with CanInsertParameter returning false, this stops the user from adding or
        /// deleting parameters on the canvas. The parameter set changes only through RefreshParams.
        /// </summary>
        bool IGH_VariableParameterComponent.CanRemoveParameter(GH_ParameterSide side, int index) => false;

        IGH_Param IGH_VariableParameterComponent.CreateParameter(GH_ParameterSide side, int index) => null;

        bool IGH_VariableParameterComponent.DestroyParameter(GH_ParameterSide side, int index) => false;

        /// <summary>
        /// Does nothing; parameter names and settings are set by ParamSpec.ToParam when each
        /// parameter is created.
        /// </summary>
        void IGH_VariableParameterComponent.VariableParameterMaintenance() { }

        // === Вычисления ===

        protected override void BeforeSolveInstance()
        {
            // With tree access on every parameter, Grasshopper calls SolveInstance once per
            // solution with whole data trees instead of once per item.
            foreach (var param in Params.Input)
                param.Access = GH_ParamAccess.tree;
            foreach (var param in Params.Output)
                param.Access = GH_ParamAccess.tree;
            base.BeforeSolveInstance();
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            // Сбрасываем доступ, чтобы не влиять на логику Grasshopper.
            foreach (var param in Params.Input)
                param.Access = GH_ParamAccess.item;
            foreach (var param in Params.Output)
                param.Access = GH_ParamAccess.item;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each parameter is paired, by name, with the Kind of its spec.
            var inputs = new List<(IGH_Param Param, Stage Type)>();
            foreach (var param in Params.Input)
                inputs.Add((param, ResolveType(param, true)));

            var outputs = new List<(IGH_Param Param, Stage Type, bool Compute)>();
            for (int i = 0; i < Params.Output.Count; i++)
            {
                var param = Params.Output[i];

                // Вычисляются первый выход, всегда вычисляемые выходы
                // и выходы с потребителями.
                outputs.Add((param, ResolveType(param, false), i == 0 || AlwaysComputed(param.Name) || param.Recipients.Count > 0));
            }

            // Found by name, so it is found wherever syncing has placed it. A component without
            // this input skips both the empty check and the coordinate remark.
            int pointIndex = FindInputIndex(StringTable.GetString128());
            // An empty point input ends the solve with a warning before the driver runs.
            if (pointIndex >= 0 && Params.Input[pointIndex].VolatileData.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetString141());
                return;
            }

            try
            {
                ComponentDriver.Solve(inputs, outputs, ApplyValues, DA);
            }
            catch (AggregateException exception)
            {
                // Only AggregateException is caught here. It shows the first inner exception's
                // message, or the exception's own message when there is no inner one.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, exception.InnerException?.Message ?? exception.Message);
                return;
            }

            // The remark needs the point input, the user's switch and the component's support all
            // to be present. It is checked only after a solve that threw no AggregateException.
            if (pointIndex >= 0 && useTextureSpace && UsesTextureSpace)
                WarnIfCoordinatesOutsideCube(Params.Input[pointIndex]);
        }

        /// <summary>
        /// Subclasses return true for outputs that must be filled even when nothing is connected
        /// and they are not the first output.
        /// </summary>
        protected virtual bool AlwaysComputed(string outputName) => false;

        private Stage ResolveType(IGH_Param param, bool isInput)
        {
            var list = isInput ? InputSpecs : OutputSpecs;
            // A parameter name with no matching spec falls back to Stage.Ready, which ToParam
            // treats as a number.
            return list.FirstOrDefault(p => p.Name == param.Name)?.Kind ?? Stage.Ready;
        }

        // Предупреждает, если в первых 4096 точках больше половины
        // текстурных координат лежит вне куба [-1..2].
        private void WarnIfCoordinatesOutsideCube(IGH_Param param)
        {
            int sampled = 0, outside = 0;
            // AllData(true) skips null entries, and non-point items are passed over without
            // counting toward the sample.
            foreach (var goo in param.VolatileData.AllData(true))
            {
                if (goo is not GH_Point point)
                    continue;
                var v = point.Value;
                sampled++;
                if (v.X < -1 || v.X > 2 || v.Y < -1 || v.Y > 2 || v.Z < -1 || v.Z > 2)
                    outside++;
                if (sampled >= 4096)
                    break;
            }
            // Strict majority rule: with 4096 sampled and 2049 outside, 4098 > 4096 gives the
            // remark; with exactly 2048 outside, 4096 is not greater and no remark appears.
            if (sampled > 0 && outside * 2 > sampled)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, StringTable.GetString142());
            }
        }

        // === Преобразования геометрии для компонентов ===

        internal static Core.Vec4 ToVec4(Point3d p) => new(p.X, p.Y, p.Z, 0);

        /// <summary>
        /// Численный градиент скалярной функции одной, двух или трёх переменных.
        /// </summary>
        internal static Vector3d ComputeGradient(Func<Core.Vec4, double, double> f, Core.Dimensions dimensions, Core.Vec4 p, double q, double step)
        {
            // Central differences whose offset h is inversely proportional to step; the 1e-12
            // floor keeps a zero step from dividing by zero. Example: step 0.01 gives h = 0.01 and
            // inv = 50, so each component is (f(x + 0.01) - f(x - 0.01)) * 50.
            double h = 1e-4 / Math.Max(Math.Abs(step), 1e-12);
            double inv = 1.0 / (2 * h);
            switch (dimensions)
            {
                // D1 varies q rather than the point and places the result in X.
                case Core.Dimensions.D1:
                    return new Vector3d((f(p, q + h) - f(p, q - h)) * inv, 0, 0);
                case Core.Dimensions.D2:
                    return new Vector3d(
                        (f(new Core.Vec4(p.X + h, p.Y, p.Z, 0), q) - f(new Core.Vec4(p.X - h, p.Y, p.Z, 0), q)) * inv,
                        (f(new Core.Vec4(p.X, p.Y + h, p.Z, 0), q) - f(new Core.Vec4(p.X, p.Y - h, p.Z, 0), q)) * inv, 0);
                // Every Dimensions value other than D1 and D2 takes the three-axis branch, which
                // costs six evaluations of f; W is always 0.
                default:
                    return new Vector3d(
                        (f(new Core.Vec4(p.X + h, p.Y, p.Z, 0), q) - f(new Core.Vec4(p.X - h, p.Y, p.Z, 0), q)) * inv,
                        (f(new Core.Vec4(p.X, p.Y + h, p.Z, 0), q) - f(new Core.Vec4(p.X, p.Y - h, p.Z, 0), q)) * inv,
                        (f(new Core.Vec4(p.X, p.Y, p.Z + h, 0), q) - f(new Core.Vec4(p.X, p.Y, p.Z - h, 0), q)) * inv);
            }
        }

        // === UX ===

        private void MenuTextureSpace(object s, EventArgs e)
        {
            // Undo is recorded before the flip so that undo restores the previous value. No
            // RefreshParams is needed because this switch changes no parameters, only whether the
            // remark is checked.
            RecordUndoEvent(StringTable.GetString143());
            useTextureSpace = !useTextureSpace;
            ExpireSolution(true);
        }
    }
}
