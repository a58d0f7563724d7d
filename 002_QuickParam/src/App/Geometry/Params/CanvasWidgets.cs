using System;
using System.Drawing;

namespace App.Geometry.Params
{
    /// <summary>
    /// Ejeren af en binding: læser standardværdien og omslutter ændringer som ét fortrydelsestrin.
    /// </summary>
    internal interface CanvasWidgetBase
    {
        /// <summary>
        /// Læser værdien som den står i standardtilstanden.
        /// </summary>
        T Read<T>(Func<T> getter);

        /// <summary>
        /// Paired with EndChange, so the edits between the two calls form one undo step.
        /// </summary>
        void BeginChange();

        void EndChange();

        /// <summary>
        /// When true, the binding should not change the value.
        /// </summary>
        bool IsReadOnly { get; }
    }

    /// <summary>
    /// Attributter med redigeringsfelter, som Backspace kan nulstille.
    /// </summary>
    internal interface IQuickParamAttributes
    {
        /// <summary>
        /// Nulstiller feltet under punktet; sand hvis der var et.
        /// </summary>
        bool ResetAt(PointF point);
    }

    /// <summary>
    /// Det et element tegnes med.
    /// </summary>
    internal sealed class PaintArgs
    {
        public Graphics Graphics;
        public int Alpha;
        public Color TextColor;
        public Color Background;
        public bool IsEmpty;
        public bool IsLocked;
    }

    /// <summary>
    /// Slags redigeringsfelt, i menuens rækkefølge.
    /// </summary>
    internal enum ControlKind
    {
        /// <summary>
        /// The order here fixes the menu order.
        /// </summary>
        Boolean, Integer, Number, String, Colour, Material, Time, Domain, Point, Vector, Complex, Domain2, Line, Plane, Circle, Arc, Rectangle, Box, General, Script
    }
}
