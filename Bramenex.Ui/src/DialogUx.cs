using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace Bramenex.Ui;

/// <summary>
/// Marks a view as a dialog: Escape inside it runs its CancelCommand, and the window's shortcuts
/// leave keys inside it alone.
/// </summary>
public static class DialogUx
{
    public static readonly AttachedProperty<ICommand?> CancelCommandProperty =
        AvaloniaProperty.RegisterAttached<Control, ICommand?>("CancelCommand", typeof(DialogUx));

    static DialogUx()
    {
        CancelCommandProperty.Changed.AddClassHandler<Control>((control, _) =>
        {
            // Removed first, so setting the command again never stacks handlers.
            control.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
            if (GetCancelCommand(control) != null) control.AddHandler(InputElement.KeyDownEvent, OnKeyDown);
        });
    }

    public static ICommand? GetCancelCommand(Control control) => control.GetValue(CancelCommandProperty);
    public static void SetCancelCommand(Control control, ICommand? value) => control.SetValue(CancelCommandProperty, value);

    /// <summary>True when the visual sits in a view marked as a dialog.</summary>
    public static bool IsInDialog(Visual? source) =>
        source?.GetSelfAndVisualAncestors().Any(v => v is Control c && GetCancelCommand(c) != null) == true;

    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Handled || e.Key != Key.Escape || sender is not Control control) return;
        if (GetCancelCommand(control) is not { } command || !command.CanExecute(null)) return;
        e.Handled = true;
        command.Execute(null);
    }
}
