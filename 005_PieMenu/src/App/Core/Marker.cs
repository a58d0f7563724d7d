/*
 * Declares seven internal markers, numbered zero through six in declaration order.
 */
namespace App.Core
{
    internal enum Marker
    {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
        Sixth,
        Seventh
    }
}
