using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using PieMenu.Model;

namespace App.Core
{
    // Finds the host's components for the references a button holds, and their icons.
    internal static class ButtonIconLoader
    {
        private const int MaxIcons = 3;
        private const int BlankSize = 24;

        private static readonly object Sync = new object();
        private static List<IGH_ObjectProxy> proxies;
        private static int proxyCount = -1;
        private static Bitmap blankIcon;

        // Reads the component server's proxies again when plug-ins have been added since.
        public static void EnsureLoaded()
        {
            lock (Sync)
            {
                IList<IGH_ObjectProxy> all = Instances.ComponentServer.ObjectProxies;
                // The total count, hidden proxies included, is the change signal. An unchanged
                // count is taken as no new plug-ins.
                if (proxies != null && all.Count == proxyCount)
                {
                    return;
                }

                // Hidden proxies are left out of the list but are still counted.
                proxies = all.Where(proxy => proxy.Exposure != GH_Exposure.hidden).ToList();
                proxyCount = all.Count;
            }
        }

        // The components a user can choose: every proxy that is not hidden.
        public static List<IGH_ObjectProxy> AllProxies()
        {
            EnsureLoaded();
            lock (Sync)
            {
                // This returns a copy, so callers can keep or change it outside the lock.
                return new List<IGH_ObjectProxy>(proxies);
            }
        }

        // The reference a button keeps for a component.
        public static ComponentRef Describe(IGH_ObjectProxy proxy)
        {
            return new ComponentRef(proxy.Guid, proxy.Desc.Name);
        }

        // The component a reference means: by id, else (a reference without a known id) by name.
        public static IGH_ObjectProxy FindProxy(ComponentRef reference)
        {
            if (reference == null)
            {
                return null;
            }

            Guid id = reference.Guid;
            // Guid.Empty marks a reference without a known id and skips the server lookup.
            IGH_ObjectProxy found = id == Guid.Empty ? null : Instances.ComponentServer.EmitObjectProxy(id);
            if (found != null || string.IsNullOrWhiteSpace(reference.Name))
            {
                return found;
            }

            string name = reference.Name.Trim();
            List<IGH_ObjectProxy> candidates = AllProxies();
            // An exact-case match wins over a case-insensitive one. Among equal matches, the first
            // in server order is taken.
            return candidates.FirstOrDefault(proxy => string.Equals(proxy.Desc.Name, name, StringComparison.Ordinal))
                ?? candidates.FirstOrDefault(proxy => string.Equals(proxy.Desc.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // The icons of a button's first components: a blank one for a component without an
        // icon, none (null) for a component that is not installed.
        public static IList<Bitmap> LoadIcons(PieButton button)
        {
            var icons = new List<Bitmap>();
            // Only the first MaxIcons components get icons.
            foreach (ComponentRef reference in button.Components.Take(MaxIcons))
            {
                IGH_ObjectProxy proxy = FindProxy(reference);
                icons.Add(proxy == null ? null : proxy.Icon ?? BlankIcon());
            }

            return icons;
        }

        private static Bitmap BlankIcon()
        {
            lock (Sync)
            {
                // A single blank bitmap is created on first use and shared by every component
                // without an icon.
                return blankIcon ?? (blankIcon = new Bitmap(BlankSize, BlankSize));
            }
        }
    }
}
