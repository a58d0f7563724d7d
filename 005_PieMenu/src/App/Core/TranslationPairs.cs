/*
 * Holds a fixed, ordered table of 23 string key/value pairs exposed through LabelPairs. Pair only
 * shortens the construction of each entry.
 */
using System.Collections.Generic;

namespace App.Core
{
  internal static class TranslationPairs
  {
    private static KeyValuePair<string, string> Pair(string key, string value) =>
      new KeyValuePair<string, string>(key, value);

    /// <summary>
    /// Built once at type initialization; exposed as IReadOnlyList, so callers can index and
    /// enumerate the pairs but have no add or set through this type. Entry 16 maps to "Use".
    /// </summary>
    public static readonly IReadOnlyList<KeyValuePair<string, string>> LabelPairs = new[]
    {
      Pair("Key 1", "Value 1"),
      Pair("Key 2", "Value 2"),
      Pair("Key 3", "Value 3"),
      Pair("Key 4", "Value 4"),
      Pair("Key 5", "Value 5"),
      Pair("Key 6", "Value 6"),
      Pair("Key 7", "Value 7"),
      Pair("Key 8", "Value 8"),
      Pair("Key 9", "Value 9"),
      Pair("Key 10", "Value 10"),
      Pair("Key 11", "Value 11"),
      Pair("Key 12", "Value 12"),
      Pair("Key 13", "Value 13"),
      Pair("Key 14", "Value 14"),
      Pair("Key 15", "Value 15"),
      Pair("Key 16", "Use"),
      Pair("Key 17", "Value 17"),
      Pair("Key 18", "Value 18"),
      Pair("Key 19", "Value 19"),
      Pair("Key 20", "Value 20"),
      Pair("Key 21", "Value 21"),
      Pair("Key 22", "Value 22"),
      Pair("Key 23", "Value 23")
    };
  }
}
