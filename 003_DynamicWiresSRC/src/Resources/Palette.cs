/*
 * Shares the suite's colours and caches rendered wordmark bitmaps by status and size, under a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Data;

namespace Resources
{
    // The suite's accent, ink and paper colours, and the cached wordmark bitmaps.
    internal static class Palette
    {
        public static readonly Color Accent = ComponentIcons.AccentColor;
        public static readonly Color Ink = ComponentIcons.InkColor;
        public static readonly Color Paper = ComponentIcons.PaperColor;

        private static readonly Dictionary<long, Bitmap> BitmapCache = new Dictionary<long, Bitmap>();

        // Rendered bitmap, cached per (status, size); an empty bitmap if rendering throws.
        public static Bitmap WordmarkImage(Status status, int size)
        {
            // Status goes in the upper bits and size in the low bits: status 2 at size 16 gives (2
            // << 16) | 16 = 131088.
            long key = ((long)(int)status << 16) | (uint)size;
            // The lock makes the lookup, the render and the insert one step, so two threads never
            // render the same key at once.
            lock (BitmapCache)
            {
                Bitmap hit;
                if (BitmapCache.TryGetValue(key, out hit))
                {
                    return hit;
                }
                try
                {
                    hit = ComponentIcons.RenderBitmap(status, size);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                    // The blank fallback is cached too, so a failing render is not tried again for
                    // that key.
                    hit = new Bitmap(size, size);
                }
                // Cached bitmaps are handed to every caller as the same object.
                BitmapCache[key] = hit;
                return hit;
            }
        }
    }
}
