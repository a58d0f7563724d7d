/*
 * Holds the interaction state of one pie menu: a computed PieLayout, a title, and two callbacks
 * that report whether a button is enabled and which bitmaps to draw for it, all fixed at
 * construction. It also keeps four mutable values: the hovered cell, the hovered slice, the
 * selected cell and a nullable last angle. The class only stores and returns these through plain
 * getters and setters, and enforces nothing between them, so keeping them consistent is up to the
 * code that calls the setters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PieMenu.Model;

namespace App.Core
{
    internal sealed class PieInteraction
    {
        private readonly PieLayout layout;
        private readonly string title;
        private readonly Func<PieButton, bool> isEnabled;
        private readonly Func<PieButton, IList<Bitmap>> iconProvider;
        private PieLayout.PieCell hoveredCell;
        /// <summary>
        /// Null until a caller records an angle; passing null to SetLastAngle returns it to that
        /// state.
        /// </summary>
        private double? lastAngle;
        private PieLayout.PieSlice hoveredSlice;
        private PieLayout.PieCell selectedCell;

        public PieInteraction(PieLayout layout, string title, Func<PieButton, bool> isEnabled, Func<PieButton, IList<Bitmap>> iconProvider)
        {
            this.layout = layout;
            this.title = title;
            this.isEnabled = isEnabled;
            this.iconProvider = iconProvider;
        }

        public PieLayout Layout()
        {
            return this.layout;
        }

        public string Title()
        {
            return this.title;
        }

        public Func<PieButton, bool> IsEnabled()
        {
            return this.isEnabled;
        }

        public Func<PieButton, IList<Bitmap>> IconProvider()
        {
            return this.iconProvider;
        }

        public PieLayout.PieCell HoveredCell()
        {
            return this.hoveredCell;
        }

        public void SetHoveredCell(PieLayout.PieCell value)
        {
            this.hoveredCell = value;
        }

        public double? LastAngle()
        {
            return this.lastAngle;
        }

        public void SetLastAngle(double? value)
        {
            this.lastAngle = value;
        }

        public PieLayout.PieSlice HoveredSlice()
        {
            return this.hoveredSlice;
        }

        public void SetHoveredSlice(PieLayout.PieSlice value)
        {
            this.hoveredSlice = value;
        }

        public PieLayout.PieCell SelectedCell()
        {
            return this.selectedCell;
        }

        public void SetSelectedCell(PieLayout.PieCell value)
        {
            this.selectedCell = value;
        }
    }
}
