/*
 * Declares eight compass directions with explicit values; no member has the value 0 or 5, so
 * default(PieDirection) has no name.
 */
namespace PieMenu.Model;

public enum PieDirection { SW=1, S=2, SE=3, W=4, E=6, NW=7, N=8, NE=9 }
