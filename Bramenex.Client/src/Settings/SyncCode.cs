using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Bramenex.Client.Settings;

public static class SyncCode
{
    //32 digits and letters, minus the look-alikes: enough to paste and move
    //the encryption key between computers, and to read back.
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// Grouped by four for easier copying and reading back.
    public static string New() => Grouped(
        RandomNumberGenerator.GetString(Alphabet.AsSpan(), 24));

    /// The code as it is kept: a generated code regrouped with its look-alikes
    /// corrected, anything else trimmed as typed.
    public static string Secret(string typed)
    {
        // FormC makes composed and decomposed forms of the same typed text compare and count
        // alike.
        var trimmed = typed.Trim().Normalize(NormalizationForm.FormC);
        StringBuilder skeleton = new();
        foreach (var c in trimmed.ToUpperInvariant())
        {
            // Dashes and spaces are dropped, so a code typed with or without its grouping reads
            // the same.
            if (c == '-' || char.IsWhiteSpace(c)) continue;
            skeleton.Append(c switch { 'I' or 'L' => '1', 'O' => '0', _ => c });
        }
        var chars = skeleton.ToString();
        // Only exactly 24 alphabet symbols count as a generated code and are uppercased and
        // regrouped; anything else is kept trimmed, case and spacing as typed.
        return chars.Length == 24 && chars.All(Alphabet.Contains)
            ? Grouped(chars)
            : trimmed;
    }

    /// At least sixteen characters.
    public static bool Usable(string typed) =>
        new StringInfo(Secret(typed)).LengthInTextElements >= MinLength;

    /// <summary>
    /// Groups of four, the last shorter: 24 characters give six groups joined by five dashes, 10
    /// give groups of 4, 4 and 2.
    /// </summary>
    private static string Grouped(string chars) => string.Join('-',
        Enumerable.Range(0, (chars.Length + 3) / 4)
            .Select(i => chars.Substring(i * 4, Math.Min(4, chars.Length - i * 4))));

    /// <summary>
    /// Counted by Usable in text elements of the kept form, so a generated code counts 29 with its
    /// dashes.
    /// </summary>
    public const int MinLength = 16;
}
