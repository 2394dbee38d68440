/*
 * Wraps a saved memory entry with per-row display state, exposing the entry's fields and the
 * derived flags and texts a list row binds to.
 */
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>One saved memory note as the list shows it.</summary>
public sealed record NoteRow(MemoryEntry Entry, string? Day, bool Dimmed, bool CanEdit, bool Editing)
{
    public string Id => Entry.Id;
    public string Text => Entry.Text;
    public bool HasDay => Day is not null;
    /// <summary>
    /// Always the opposite of Editing, so the read view and the edit view never both show.
    /// </summary>
    public bool Showing => !Editing;
    /// <summary>
    /// Empty when there is no day, matching HasDay being false.
    /// </summary>
    public string DayText => Day is not null ? SettingsRules.Format(SettingsTexts.Memory_SavedOn, Day) : "";
    public string ChangeText => SettingsTexts.Memory_Change;
    public string DeleteText => SettingsTexts.Memory_Delete;
}
