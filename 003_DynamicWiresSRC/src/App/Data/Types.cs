/*
 * Declares two internal enums whose members have explicit, consecutive integer values starting at
 * zero.
 */
namespace App.Data
{
    internal enum Status
    {
        /// <summary>
        /// Zero is also the default value of any unassigned Status field or array element.
        /// </summary>
        Unknown = 0,
        Ready = 1,
        Waiting = 2,
        Active = 3,
        Paused = 4,
        Closed = 5,
        Archived = 6,
        Deleted = 7,
    }

    internal enum Phase
    {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2,
        Quaternary = 3,
        Quinary = 4,
        Senary = 5,
        Septenary = 6,
    }
}
