using System;

namespace App.Geometry.Params
{
    /// <summary>
    /// Læser og skriver en værdi på vegne af et canvaselement.
    /// </summary>
    internal sealed class Binding<T>
    {
        /// <summary>
        /// Læser den aktuelle værdi.
        /// </summary>
        public readonly Func<T> Getter;

        /// <summary>
        /// Skriver en ny værdi.
        /// </summary>
        public readonly Action<T> Setter;

        /// <summary>
        /// Ejeren der omslutter ændringer af værdien.
        /// </summary>
        public readonly CanvasWidgetBase Owner;

        /// <summary>
        /// Map passes Owner on unchanged, so every part binding reports changes through the same
        /// owner. A part's setter reads the whole value again at write time and merges into it, so
        /// each write is a read-modify-write on the parent value.
        /// </summary>
        public Binding(Func<T> getter, Action<T> setter, CanvasWidgetBase owner)
        {
            Getter = getter;
            Setter = setter;
            Owner = owner;
        }

        /// <summary>
        /// Laver en binding til en del af værdien med samme ejer.
        /// </summary>
        public Binding<TPart> Map<TPart>(Func<T, TPart> project, Func<T, TPart, T> merge) =>
            new Binding<TPart>(
                () => project(Getter()),
                value => Setter(merge(Getter(), value)),
                Owner
            );
    }
}
