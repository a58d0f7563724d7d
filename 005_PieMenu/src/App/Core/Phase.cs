/*
 * Declares eight internal phases, numbered zero for Start through seven for Finish.
 */
namespace App.Core
{
    internal enum Phase
    {
        Start,
        Begin,
        Middle,
        Advance,
        Hold,
        Release,
        Pause,
        Finish
    }
}
