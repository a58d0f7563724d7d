/*
 * Maps zone state items to Grasshopper parameters and back, and keeps their port names and saved
 * form consistent. CreateParam and GetItemKind translate between ItemKind and parameter classes,
 * with the generic object parameter as the fallback both ways. CreateItemParam builds a parameter
 * and ConfigureParam gives it the item's name, a description and tree access. RenumberPorts and
 * UniqueName manage names, and WriteItems and ReadItems store a list under keys that share a
 * prefix, so both must use the same prefix.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;
using Loop.Zone;

namespace Licensing {
    internal static class ParamFactory {
        public const string InputPortName = "Input";
        public const string OutputPortName = "Output";

        public static List<StateItem> CreateDefaultItems() {
            return new List<StateItem> { new StateItem(InputPortName) };
        }

        public static IGH_Param CreateParam(ItemKind kind) {
            switch (kind) {
                case ItemKind.Number: return new Param_Number();
                case ItemKind.Integer: return new Param_Integer();
                case ItemKind.Boolean: return new Param_Boolean();
                case ItemKind.Text: return new Param_String();
                case ItemKind.Point: return new Param_Point();
                case ItemKind.Vector: return new Param_Vector();
                case ItemKind.Plane: return new Param_Plane();
                case ItemKind.Curve: return new Param_Curve();
                case ItemKind.Surface: return new Param_Surface();
                case ItemKind.Brep: return new Param_Brep();
                case ItemKind.Mesh: return new Param_Mesh();
                case ItemKind.Geometry: return new Param_Geometry();
                case ItemKind.Colour: return new Param_Colour();
                default: return new Param_GenericObject();
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins; any unmatched parameter is reported as
        /// Generic.
        /// </summary>
        public static ItemKind GetItemKind(IGH_Param param) {
            if (param is Param_Number) return ItemKind.Number;
            if (param is Param_Integer) return ItemKind.Integer;
            if (param is Param_Boolean) return ItemKind.Boolean;
            if (param is Param_String) return ItemKind.Text;
            if (param is Param_Point) return ItemKind.Point;
            if (param is Param_Vector) return ItemKind.Vector;
            if (param is Param_Plane) return ItemKind.Plane;
            if (param is Param_Curve) return ItemKind.Curve;
            if (param is Param_Surface) return ItemKind.Surface;
            if (param is Param_Brep) return ItemKind.Brep;
            if (param is Param_Mesh) return ItemKind.Mesh;
            if (param is Param_Geometry) return ItemKind.Geometry;
            if (param is Param_Colour) return ItemKind.Colour;
            return ItemKind.Generic;
        }

        public static IGH_Param CreateItemParam(StateItem item, bool isInput, bool reservedBoundary = false) {
            IGH_Param param = CreateParam(item.Kind);
            ConfigureParam(param, item, isInput, reservedBoundary);
            return param;
        }

        public static void ConfigureParam(IGH_Param param, StateItem item, bool isInput, bool reservedBoundary = false) {
            param.Name = item.Name;
            param.NickName = item.Name;
            // Three texts: ordinary user ports, reserved boundary inputs and reserved boundary
            // outputs.
            param.Description = !reservedBoundary
                ? "Zone " + item.Name + " のユーザー入力"
                : isInput
                    ? "Zone " + item.Name + " の最小外側 parent から流入するのみの入力端子（未接続時は null）"
                    : "Zone " + item.Name + " の Output 端子。 child Zone を連続的に包み、本 node に流入する唯一の入力端子";
            // Every port takes whole trees and may stay unconnected.
            param.Access = GH_ParamAccess.tree;
            param.Optional = true;
            param.MutableNickName = true;
        }

        /// <summary>
        /// Only names that are the base name plus optional digits are renumbered in list order;
        /// others are left as they are but do not consume an index. Example: Input, Speed, Input3,
        /// Input become Input, Speed, Input1, Input2.
        /// </summary>
        public static void RenumberPorts(IList<StateItem> items, string baseName = InputPortName) {
            Regex generated = new Regex("^" + baseName + @"\d*$");
            int index = 0;
            foreach (StateItem item in items) {
                if (!generated.IsMatch(item.Name)) continue;
                item.Name = index == 0 ? baseName : baseName + index;
                index++;
            }
        }

        /// <summary>
        /// Names compare case-insensitively and a blank preference falls back to Input. Example:
        /// with Input and input1 in use, a preference of " Input" trims to Input, which is taken,
        /// then Input1 matches input1, so Input2 is returned.
        /// </summary>
        public static string UniqueName(IEnumerable<StateItem> items, string preferred) {
            string baseName = string.IsNullOrWhiteSpace(preferred) ? InputPortName : preferred.Trim();
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (StateItem item in items) used.Add(item.Name);
            if (!used.Contains(baseName)) return baseName;

            int number = 1;
            while (true) {
                string candidate = baseName + number;
                if (!used.Contains(candidate)) return candidate;
                number++;
            }
        }

        /// <summary>
        /// The count is written first and each field is stored as an indexed entry under its own
        /// key, which ReadItems reads back in the same order.
        /// </summary>
        public static void WriteItems(GH_IWriter writer, IList<StateItem> items, string prefix = "Item") {
            writer.SetInt32(prefix + "_Count", items.Count);
            for (int i = 0; i < items.Count; i++) {
                writer.SetGuid(prefix + "_Id", i, items[i].Id);
                writer.SetString(prefix + "_Name", i, items[i].Name);
                writer.SetInt32(prefix + "_Kind", i, (int)items[i].Kind);
            }
        }

        public static List<StateItem> ReadItems(GH_IReader reader, string prefix = "Item") {
            List<StateItem> result = new List<StateItem>();
            int count = 0;
            // A missing count returns null rather than an empty list, so callers can tell an
            // absent list from one with no items.
            if (!reader.TryGetInt32(prefix + "_Count", ref count)) return null;
            for (int i = 0; i < count; i++) {
                Guid id = Guid.Empty;
                string name = InputPortName;
                int kind = 0;
                // Missing fields keep their defaults: an empty Guid makes StateItem create a fresh
                // id, and an undefined kind number becomes Generic.
                reader.TryGetGuid(prefix + "_Id", i, ref id);
                reader.TryGetString(prefix + "_Name", i, ref name);
                reader.TryGetInt32(prefix + "_Kind", i, ref kind);
                result.Add(new StateItem(name, Enum.IsDefined(typeof(ItemKind), kind) ? (ItemKind)kind : ItemKind.Generic, id));
            }
            return result;
        }
    }
}
