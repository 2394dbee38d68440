using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>
/// The review's editors: CommitCommand runs on Enter in a one-line box and on Ctrl+Enter in a
/// box that takes returns, where a plain Enter starts a new line.
/// </summary>
public static class Ux
{
    public static readonly AttachedProperty<ICommand?> CommitCommandProperty =
        AvaloniaProperty.RegisterAttached<TextBox, ICommand?>("CommitCommand", typeof(Ux));

    static Ux()
    {
        CommitCommandProperty.Changed.AddClassHandler<TextBox>((box, _) =>
        {
            // Removed first, so a box never holds the handler twice.
            box.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
            if (GetCommitCommand(box) is not null)
                box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        });
    }

    public static ICommand? GetCommitCommand(TextBox box) => box.GetValue(CommitCommandProperty);
    public static void SetCommitCommand(TextBox box, ICommand? value) => box.SetValue(CommitCommandProperty, value);

    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox box || e.Key != Key.Enter || GetCommitCommand(box) is not { } command)
            return;
        if (box.AcceptsReturn && !e.KeyModifiers.HasFlag(KeyModifiers.Control))
            return;
        e.Handled = true;
        if (command.CanExecute(null))
            command.Execute(null);
    }
}
