using System;
using System.Drawing;
using System.Reflection;
using App.Geometry.Params;
using App.Strings;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace App.Geometry.Params
{
    /// <summary>
    /// Holder styr på, hvilke komponenter der vises som enkle markeringer.
    /// </summary>
    internal static class ComponentToggle
    {
        /// <summary>
        /// Laver en stabil dokumentnøgle for en enkelt komponentinstans.
        /// </summary>
        /// <param name="component">Komponenten der skal nøgles.</param>
        /// <returns>Instansgebundet nøgle i dokumentets ValueTable.</returns>
        private static string Key(IGH_Component component) =>
            StringTable.GetString308() + component.InstanceGuid.ToString();

        /// <summary>
        /// Fortæller om dokumentets valg viser komponenten som en markering.
        /// </summary>
        /// <param name="component">Komponenten der skal undersøges.</param>
        /// <returns>True når markeringsvisning er valgt.</returns>
        public static bool IsToggled(IGH_Component component) =>
            component?.OnPingDocument() is { } document
            && document.ValueTable.GetValue(Key(component), false);

        /// <summary>
        /// Skifter visningen og får Grasshopper til at forkaste den tilhørende layoutcache.
        /// </summary>
        /// <param name="component">Komponenten hvis visning skal skiftes.</param>
        public static void Toggle(IGH_Component component)
        {
            if (component?.OnPingDocument() is not { } document)
            {
                return;
            }

            if (!IsToggled(component))
            {
                // Turning the option off deletes the key instead of storing false, so untoggled
                // components leave no entry; IsToggled reads a missing key as false.
                document.ValueTable.SetValue(Key(component), true);
            }
            else
            {
                document.ValueTable.DeleteValue(Key(component));
            }

            // Marks the document changed, since the choice lives in its ValueTable.
            document.IsModified = true;
            // Expiring the layout makes the attributes recompute their shape on the next paint.
            component.Attributes?.ExpireLayout();

            Instances.ActiveCanvas?.Refresh();
        }
    }
}

namespace QuickParam.Patches
{
    /// <summary>
    /// Tilføjer den enkle visningskontakt i komponentens højrekliksmenu.
    /// </summary>
    [HarmonyLib.HarmonyPatch]
    internal static class SimplifyMenuPatch
    {
        /// <summary>
        /// Finder den interne GH_Component-metode, der bygger komponentens menu.
        /// </summary>
        private static MethodBase TargetMethod() =>
            HarmonyLib.AccessTools.Method(
                typeof(GH_Component),
                StringTable.GetString309(),
                new Type[] { typeof(System.Windows.Forms.ToolStripDropDown) },
                null
            );

        /// <summary>
        /// Anvender kun patchen når komponenten og Grasshoppers menuobjekt findes.
        /// </summary>
        /// <param name="__instance">Objektet Grasshopper har bedt om en menu til.</param>
        /// <param name="menu">Menuen der er blevet bygget til brugeren.</param>
        private static void Postfix(
            IGH_DocumentObject __instance,
            System.Windows.Forms.ToolStripDropDown menu,
            bool __result
        )
        {
            // The menu is left untouched when ComponentLayout is off or the object is not a
            // component.
            if (
                !ComponentLayout.Enabled
                || __instance is not IGH_Component component
                || menu is null
            )
            {
                return;
            }

            try
            {
                // Indsætter valget over menuens sidste sektionsskiller.
                var item = new System.Windows.Forms.ToolStripMenuItem(
                    StringTable.GetString310(),
                    null,
                    (object _, EventArgs _) =>
                    {
                        ComponentToggle.Toggle(component);
                    }
                )
                {
                    Checked = ComponentToggle.IsToggled(component)
                };

                item.ToolTipText = StringTable.GetString311();

                // Defaults to the end when the menu has no separator.
                int insertIndex = menu.Items.Count;

                // Searching from the end places the item above the last separator, not the first.
                for (int index = menu.Items.Count - 1; index >= 0; index--)
                {
                    if (
                        menu.Items[index]
                        is System.Windows.Forms.ToolStripSeparator
                    )
                    {
                        insertIndex = index;

                        break;
                    }
                }

                menu.Items.Insert(insertIndex, item);
            }

            catch (Exception exception)
            {
                // Failures are logged so the menu still opens, only without the extra item.
                App.Dialogs.Logger.LogException(exception);
            }
        }
    }

    /// <summary>
    /// Skifter den enkle visning ved dobbeltklik på komponentens indre område.
    /// </summary>
    [HarmonyLib.HarmonyPatch(
        typeof(GH_Canvas),
        "DoubleClick_InactiveObject"
    )]
    internal static class SimplifyDoubleClickPatch
    {
        /// <summary>
        /// Resolved once; when the field is not found the double-click patch does nothing.
        /// </summary>
        private static readonly FieldInfo InnerBoundsField = ReflectionHelper.FindField(
            typeof(GH_ComponentAttributes),
            StringTable.GetString312()
        );

        /// <summary>
        /// Anvender visningsomskifteren når brugeren rammer komponentens indre område.
        /// </summary>
        /// <param name="__instance">Canvasset som Grasshopper oprindeligt håndterer.</param>
        /// <param name="e">Musepositionen som dobbeltklikket blev registreret ved.</param>
        /// <param name="__result">Om dobbeltklikket allerede er blevet håndteret.</param>
        private static void Postfix(
            GH_Canvas __instance,
            GH_CanvasMouseEvent e,
            ref bool __result
        )
        {
            // A double-click Grasshopper already handled keeps its own behaviour.
            if (
                __result
                || !ComponentLayout.Enabled
                || !DataEditorSettings.ShowGrid()
                || e.Button != System.Windows.Forms.MouseButtons.Left
            )
            {
                return;
            }

            if (!__instance.IsDocument || !__instance.ModifiersEnabled)
            {
                return;
            }

            if (
                __instance.Document.FindAttribute(e.CanvasLocation, true)
                    is not GH_ComponentAttributes attributes
                || InnerBoundsField is null
            )
            {
                return;
            }

            // Only hits inside the inner bounds toggle; double-clicks elsewhere on the component
            // fall through.
            if (
                !((RectangleF)InnerBoundsField.GetValue(attributes)!)
                    .Contains(e.CanvasLocation)
            )
            {
                return;
            }

            ComponentToggle.Toggle(attributes.Owner);

            // Reporting the click as handled stops further double-click processing.
            __result = true;
        }
    }

    /// <summary>
    /// Holder skjulte detaljer ude for musens klikbare område.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(GH_Document))]
    internal static class SimplifyHitTestPatches
    {
        /// <summary>
        /// Resolved once; when the field is not found hit results are left unchanged.
        /// </summary>
        private static readonly FieldInfo ObjectTypeBackingField = ReflectionHelper.FindField(
            typeof(GH_RelevantObjectData),
            StringTable.GetString313()
        );

        /// <summary>
        /// Flytter musens klik til komponenten selv, når den vises som markering.
        /// </summary>
        /// <param name="__result">Det nærmeste relevante canvasobjekt.</param>
        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(
            "RelevantObjectAtPoint",
            new System.Type[] { typeof(PointF), typeof(GH_RelevantObjectFilter) }
        )]
        private static void RelevantObjectAtPoint(ref GH_RelevantObjectData __result)
        {
            // ObjectType is written through its backing field by reflection; with no field found
            // the result is left as is.
            if (__result?.Object is null || ObjectTypeBackingField is null)
            {
                return;
            }

            if (
                __result.Object.Attributes?.GetTopLevel?.DocObject
                    is not IGH_Component component
                || !ComponentToggle.IsToggled(component)
            )
            {
                return;
            }

            // Node, attribute and output hits on a toggled component become Label hits, so hidden
            // details do not start their own interactions.
            if (
                __result.ObjectType
                is GH_ObjectSpecies.Node
                    or GH_ObjectSpecies.Attribute
                    or GH_ObjectSpecies.Output
            )
            {
                ObjectTypeBackingField.SetValue(__result, GH_ObjectSpecies.Label);
            }
        }

        /// <summary>
        /// Ignorerer greb på komponenter, der vises som markering.
        /// </summary>
        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(
            "FindAttributeByGrip",
            new System.Type[]
            {
                typeof(PointF),
                typeof(bool),
                typeof(bool),
                typeof(bool),
                typeof(int),
            }
        )]
        private static void FindAttributeByGrip(ref IGH_Attributes __result)
        {
            if (
                __result?.GetTopLevel?.DocObject is IGH_Component component
                && ComponentToggle.IsToggled(component)
            )
            {
                // Returning null reports no grip, so wires cannot be dragged from a toggled
                // component's hidden grips.
                __result = null;
            }
        }
    }
}
