/*
 * Declares public pie layout choices; Auto is zero, so it is the default value.
 */
namespace PieMenu.Model;

public enum PieArrangement { Auto, Columns, Circle }
