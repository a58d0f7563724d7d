/*
 * Declares seven internal tones, numbered zero through six in declaration order.
 */
namespace App.Core
{
    internal enum Tone
    {
        Low,
        Mid,
        High,
        Soft,
        Loud,
        Rest,
        Peak
    }
}
