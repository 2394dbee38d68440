using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Bramenex.Client.ViewModels;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui;

public static class Shortcuts
{
  public static void Attach(Window window)
  {
    bool altGr = false;
    ShellShortcut? waiting = null;
    window.AddHandler(InputElement.KeyDownEvent, (_, e) =>
    {
      if (e.Key == Key.RightAlt) altGr = true;
    }, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
    window.AddHandler(InputElement.KeyUpEvent, (_, e) =>
    {
      if (e.Key == Key.RightAlt) altGr = false;
      if (e.Key != Key.I || waiting is not { } shortcut) return;
      waiting = null;
      if (window.DataContext is ShellViewModel shell) shell.Run(shortcut);
    }, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
    window.AddHandler(InputElement.TextInputEvent, (_, _) => waiting = null,
      Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
    window.Deactivated += (_, _) =>
    {
      altGr = false;
      waiting = null;
    };
    window.AddHandler(InputElement.KeyDownEvent, (_, e) =>
    {
      // Bubble routing with e.Handled checked means controls that consumed the key keep it.
      if (e.Handled || For(e.Key, e.KeyModifiers, altGr) is not { } shortcut) return;
      if (window.DataContext is not ShellViewModel shell) return;
      // Content dialogs and overlay popups keep their own keys.
      if (InDialog(e.Source as Visual)) return;
      if (e.KeyModifiers.HasFlag(KeyModifiers.Alt) && e.Source is TextBox)
      {
        waiting = shortcut;
        return;
      }
      // Handled mirrors Run's result, so a declined shortcut stays unhandled.
      e.Handled = shell.Run(shortcut);
    }, Avalonia.Interactivity.RoutingStrategies.Bubble);
  }
  public static ShellShortcut? For(Key key, KeyModifiers modifiers, bool altGr = false) => (key, modifiers) switch
  {
    (Key.N, KeyModifiers.Control) => ShellShortcut.NewChat,
    (Key.U, KeyModifiers.Control) => ShellShortcut.AttachFiles,
    (Key.OemPeriod, KeyModifiers.Control) => ShellShortcut.Stop,
    (Key.A, KeyModifiers.Control | KeyModifiers.Shift) => ShellShortcut.ToggleAuto,
    (Key.I, KeyModifiers.Control | KeyModifiers.Alt) when !altGr => ShellShortcut.TogglePreview,
    _ => null
  };
  private static bool InDialog(Visual? source) =>
    DialogUx.IsInDialog(source) || source?.GetSelfAndVisualAncestors()
      .Any(v => v is FAContentDialog or OverlayPopupHost) == true;
}
