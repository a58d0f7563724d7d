/*
 * Describes one input or output of a noise component and turns it into a Grasshopper parameter.
 * Each factory fixes Kind for one value type and, where it takes one, a default value. ToParam
 * later switches on Kind to pick the parameter class and seeds that default only for inputs.
 * Condition is a delegate read whenever the owning component registers or syncs its parameters, so
 * a spec can appear or vanish as settings change.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

// Описание входа или выхода Grasshopper-компонента шума.
namespace App.Dialogs
{
    internal sealed class ParamSpec
    {
        /// <summary>
        /// Name is the key the owning component uses to match existing parameters to specs, and
        /// lookups take the first match, so names should not repeat within one input or output
        /// list.
        /// </summary>
        public string Name, NickName, Description;
        public Stage Kind;
        public object DefaultValue; // Тип зависит от Kind: double, int, Vector3d, Plane или Color.
        /// <summary>
        /// Of the factories, only CreatePoint sets this, so point inputs are the only ones
        /// registered as non-optional. ToParam ignores it for outputs.
        /// </summary>
        public bool IsRequired;

        public static ParamSpec CreateNumber(string name, string nickName, string description, double defaultValue) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Ready, DefaultValue = defaultValue };

        public static ParamSpec CreateInteger(string name, string nickName, string description, int defaultValue) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Loading, DefaultValue = defaultValue };

        public static ParamSpec CreatePoint(string name, string nickName, string description) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Active, IsRequired = true };

        public static ParamSpec CreateVector(string name, string nickName, string description, Vector3d defaultValue) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Pausing, DefaultValue = defaultValue };

        public static ParamSpec CreateGeometry(string name, string nickName, string description) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Resuming };

        public static ParamSpec CreatePlane(string name, string nickName, string description, Plane defaultValue) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Finishing, DefaultValue = defaultValue };

        /// <summary>
        /// Stage.Paused has no case of its own in ToParam, so colour specs reach the default branch
        /// that builds a Param_Colour. Any other Kind without a case would also become a colour
        /// parameter.
        /// </summary>
        public static ParamSpec CreateColour(string name, string nickName, string description, Color defaultValue) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = Stage.Paused, DefaultValue = defaultValue };

        /// <summary>
        /// Sets no default and leaves IsRequired false, so an input built this way starts empty and
        /// optional. This is the only factory that can produce Stage.Done, and therefore a box
        /// parameter.
        /// </summary>
        public static ParamSpec Create(Stage kind, string name, string nickName, string description) =>
            new() { Name = name, NickName = nickName, Description = description, Kind = kind };

        /// <summary>
        /// Returns the same instance so the call can chain onto a factory. The delegate replaces
        /// the always-true default.
        /// </summary>
        public ParamSpec WithCondition(Func<bool> visible) { Condition = visible; return this; }

        /// <summary>
        /// Each call builds a new parameter object, so one spec can be turned into parameters again
        /// on every sync.
        /// </summary>
        public IGH_Param ToParam(bool isInput)
        {
            IGH_Param parameter;
            switch (Kind)
            {
                case Stage.Ready:
                    var number = new Param_Number();
                    // The type pattern also covers a DefaultValue that is null or of the wrong
                    // type: the input then simply has no persistent data. Outputs never get any,
                    // since their data comes from the solve.
                    if (isInput && DefaultValue is double value)
                        number.PersistentData.Append(new GH_Number(value));
                    parameter = number;
                    break;

                case Stage.Loading:
                    var integer = new Param_Integer();
                    if (isInput && DefaultValue is int integerValue)
                        integer.PersistentData.Append(new GH_Integer(integerValue));
                    parameter = integer;
                    break;

                case Stage.Active:
                    parameter = new Param_Point();
                    break;

                case Stage.Resuming:
                    parameter = new Param_Geometry();
                    break;

                case Stage.Done:
                    parameter = new Param_Box();
                    break;

                case Stage.Finishing:
                    var plane = new Param_Plane();
                    if (isInput && DefaultValue is Plane planeValue)
                        plane.PersistentData.Append(new GH_Plane(planeValue));
                    parameter = plane;
                    break;

                case Stage.Pausing:
                    var vector = new Param_Vector();
                    if (isInput && DefaultValue is Vector3d vectorValue)
                        vector.PersistentData.Append(new GH_Vector(vectorValue));
                    parameter = vector;
                    break;

                default:
                    var color = new Param_Colour();
                    if (isInput && DefaultValue is Color colorValue)
                        color.PersistentData.Append(new GH_Colour(colorValue));
                    parameter = color;
                    break;
            }

            parameter.Name = Name;
            parameter.NickName = NickName;
            parameter.Description = Description;
            // Item access is the registered state; NoiseComponent switches every parameter to tree
            // access only for the duration of a solve.
            parameter.Access = GH_ParamAccess.item;
            // Outputs are never marked optional; inputs are optional unless IsRequired is set.
            parameter.Optional = isInput && !IsRequired;
            return parameter;
        }

        /// <summary>
        /// Defaults to visible, so specs without WithCondition always appear.
        /// </summary>
        public Func<bool> Condition = () => true;
    }
}
