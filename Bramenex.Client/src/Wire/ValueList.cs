using System.Collections;
using System.Text.Json.Serialization;
using Bramenex.Client.Wire.Validation;

namespace Bramenex.Client.Wire;

/// <summary>
/// A frozen list that equals another list with the same elements in the same order, so records
/// holding lists compare by content (a state event that repeats the last one changes nothing).
/// </summary>
public sealed class ValueList<T> : IReadOnlyList<T>, IEquatable<ValueList<T>>
{
    private readonly T[] items;

    internal ValueList(T[] items) => this.items = items;

    /// <summary>The shared empty list.</summary>
    public static ValueList<T> Empty { get; } = new([]);

    public T this[int index] => items[index];
    public int Count => items.Length;
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(ValueList<T>? other) =>
        other is not null && (ReferenceEquals(this, other) || items.SequenceEqual(other.items));

    public override bool Equals(object? obj) => obj is ValueList<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in items) hash.Add(item);
        return hash.ToHashCode();
    }
}

/// <summary>Builds <see cref="ValueList{T}"/>s.</summary>
public static class ValueList
{
    /// <summary>A copy of <paramref name="items"/> as a value list; null gives the empty list.</summary>
    public static ValueList<T> Of<T>(IEnumerable<T>? items) => items switch
    {
        null => ValueList<T>.Empty,
        ValueList<T> list => list,
        _ => items.Any() ? new ValueList<T>([.. items]) : ValueList<T>.Empty,
    };
}

/// <summary>A frozen string map that equals another map with the same entries, in any order.</summary>
public sealed class ValueMap : IReadOnlyDictionary<string, string>, IEquatable<ValueMap>
{
    private readonly Dictionary<string, string> entries;

    private ValueMap(Dictionary<string, string> entries) => this.entries = entries;

    /// <summary>The shared empty map.</summary>
    public static ValueMap Empty { get; } = new([]);

    /// <summary>A copy of <paramref name="entries"/>; null gives the empty map.</summary>
    public static ValueMap Of(IEnumerable<KeyValuePair<string, string>>? entries) => entries switch
    {
        null => Empty,
        ValueMap map => map,
        _ => new ValueMap(new Dictionary<string, string>(entries)),
    };

    public string this[string key] => entries[key];
    public IEnumerable<string> Keys => entries.Keys;
    public IEnumerable<string> Values => entries.Values;
    public int Count => entries.Count;
    public bool ContainsKey(string key) => entries.ContainsKey(key);
    public bool TryGetValue(string key, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out string value) =>
        entries.TryGetValue(key, out value);
    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(ValueMap? other) =>
        other is not null && other.Count == Count
        && entries.All(e => other.entries.TryGetValue(e.Key, out var v) && v == e.Value);

    public override bool Equals(object? obj) => obj is ValueMap other && Equals(other);

    // Order-free, like the equality.
    public override int GetHashCode() => entries.Aggregate(Count, (h, e) => h ^ HashCode.Combine(e.Key, e.Value));
}

/// <summary>
/// A chat's chosen connector ids, read and written as a <see cref="ValueList{T}"/>. A null stays
/// null: in a patch it means "keep", while an empty list means "none".
/// </summary>
public sealed class ConnectorsConverter : ValueListConverter<string>
{
    public override bool HandleNull => false;
}
