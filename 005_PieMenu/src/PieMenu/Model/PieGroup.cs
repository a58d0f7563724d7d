/*
 * Defines the data-contract model of a pie menu: a PieGroup has a slot direction, an optional
 * title and icon, and rows of PieButton. Each PieButton has a label, a list of ComponentRef and an
 * optional snippet. The slot is written as text through the private SlotName. The OnDeserializing
 * hooks reset collections, because data-contract deserialization skips constructors and
 * initializers; without them, absent members would leave null lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace PieMenu.Model
{
  /// <summary>
  /// Configuration for one of the eight pie slots: an ordered grid of buttons.
  /// </summary>
  [DataContract]
  public sealed class PieGroup
  {
    /// <summary>
    /// Text that PieDirections.TryParse rejects becomes default(PieDirection), which is not
    /// necessarily the N used by the initializer.
    /// </summary>
    [DataMember(Name = "slot", Order = 0)]
    private string SlotName { get => Slot.ToString(); set => Slot = PieDirections.TryParse(value, out var d) ? d : default; }

    [DataMember(Name = "title", Order = 1, EmitDefaultValue = false)]
    public string Title { get; set; }

    [DataMember(Name = "icon", Order = 2, EmitDefaultValue = false)]
    public string Icon { get; set; }

    [DataMember(Name = "rows", Order = 3)]
    public List<List<PieButton>> Rows { get; set; } = new List<List<PieButton>>();

    /// <summary>
    /// Gives Rows an empty list before members are read, so a JSON object without "rows" still
    /// yields a usable list.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context) => Rows = new List<List<PieButton>>();

    /// <summary>
    /// Not a data member itself; it is persisted only through SlotName.
    /// </summary>
    public PieDirection Slot { get; set; } = PieDirection.N;

    /// <summary>
    /// True when both the title and the icon are null, empty or whitespace.
    /// </summary>
    public bool IsPlain => string.IsNullOrWhiteSpace(Title) && string.IsNullOrWhiteSpace(Icon);

    /// <summary>
    /// All buttons in reading order (one row under another).
    /// </summary>
    public IEnumerable<PieButton> Buttons => Rows.Where(r => r != null).SelectMany(r => r).Where(b => b != null);
  }

  [DataContract]
  public sealed class PieButton
  {
    [DataMember(Name = "label", Order = 0)]
    public string Label { get; set; } = string.Empty;

    [DataMember(Name = "components", Order = 1)]
    public List<ComponentRef> Components { get; set; } = new List<ComponentRef>();

    [DataMember(Name = "snippet", Order = 2, EmitDefaultValue = false)]
    public string Snippet { get; set; }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
      // Initializers do not run during deserialization, so this supplies the same defaults for
      // JSON that omits "label" or "components".
      Label = string.Empty;
      Components = new List<ComponentRef>();
    }

    /// <summary>
    /// Whether clicking this button does anything.
    /// </summary>
    public bool HasAction => Components.Count > 0 || IsSnippet;

    /// <summary>
    /// Whether this button places a stored snippet of canvas objects instead of instantiating components.
    /// </summary>
    public bool IsSnippet => !string.IsNullOrWhiteSpace(Snippet);

    /// <summary>
    /// A label suggested from the assigned components.
    /// </summary>
    public string DefaultLabel
    {
      // Examples: no components gives "New button"; Add, Add, Add gives "3 × Add"; Add, Sub gives
      // "Add Sub"; Add, Sub, Mul gives "Add 2 more". A single component gives just its name.
      get
      {
        if (Components.Count == 0)
          return "New button";

        if (Components.Count > 1 && Components.All(c => c.Name == Components[0].Name))
          return $"{Components.Count} × {Components[0].Name}";

        if (Components.Count <= 2)
          return string.Join(" ", Components.Select(c => c.Name));

        return $"{Components[0].Name} {Components.Count - 1} more";
      }
    }
  }

  [DataContract]
  public sealed class ComponentRef
  {
    [DataMember(Name = "id", Order = 0, EmitDefaultValue = false)]
    public string Id { get; set; }

    [DataMember(Name = "name", Order = 1, EmitDefaultValue = false)]
    public string Name { get; set; }

    public ComponentRef()
    { }

    /// <summary>
    /// Stores the GUID as its standard hyphenated string, which the Guid property parses back.
    /// </summary>
    public ComponentRef(Guid id, string name)
    {
      Id = id.ToString();
      Name = name;
    }

    /// <summary>
    /// A null or malformed Id yields Guid.Empty instead of throwing.
    /// </summary>
    public Guid Guid => Guid.TryParse(Id ?? "", out var g) ? g : Guid.Empty;
  }
}
