using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>
/// The popup behind a composer control: a list of rows supplied by the host.
/// </summary>
public sealed partial class ComposerMenu(string kind) : ObservableObject
{
    public string Kind { get; } = kind;

    [ObservableProperty] private string icon = kind;
    [ObservableProperty] private string title = "";
    [ObservableProperty] private string help = "";
    [ObservableProperty] private string accessible = "";
    [ObservableProperty] private bool isVisible;
    [ObservableProperty] private bool isEnabled = true;
    [ObservableProperty] private bool active;
    [ObservableProperty] private IReadOnlyList<MenuRow> rows = Array.Empty<MenuRow>();

    /// <summary>Invoked by <see cref="OpenedAsync"/> when the menu is opened.</summary>
    internal Func<Task>? Opened { init; get; }

    /// <summary>
    /// Without a hook, callers still get a completed task to await.
    /// </summary>
    public Task OpenedAsync() => Opened?.Invoke() ?? Task.CompletedTask;

    internal void Show(IReadOnlyList<MenuRow> rows)
    {
        // Rows are compared element by element using MenuRow's default equality. An equal list
        // leaves Rows untouched, so no change notification fires. A null list throws.
        if (!rows.SequenceEqual(Rows))
            Rows = rows;
    }
}
