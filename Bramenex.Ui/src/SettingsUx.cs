/*
 * Adds three attached behaviours to TextBox. EnterCommand and EscapeCommand share one tunnelling
 * key handler, which is registered only while at least one of the two commands is set. FocusOnShow
 * watches IsVisible on the box and on every visual ancestor while the box is in the visual tree.
 * When any of those becomes visible, it queues an attempt to focus the box. The subscriptions are
 * kept in the private Watch property so that detaching, or clearing the flag, can dispose them
 * together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Bramenex.Ui;

public static class SettingsUx
{
  /// <summary>
  /// The Enter command runs only when Shift is not held, so Shift+Enter goes on to the box.
  /// </summary>
  public static readonly AttachedProperty<ICommand?> EnterCommandProperty = AvaloniaProperty.RegisterAttached<TextBox, ICommand?>("EnterCommand", typeof(SettingsUx));
  public static readonly AttachedProperty<ICommand?> EscapeCommandProperty = AvaloniaProperty.RegisterAttached<TextBox, ICommand?>("EscapeCommand", typeof(SettingsUx));
  public static readonly AttachedProperty<bool> FocusOnShowProperty = AvaloniaProperty.RegisterAttached<TextBox, bool>("FocusOnShow", typeof(SettingsUx));
  private static readonly AttachedProperty<IDisposable?> WatchProperty = AvaloniaProperty.RegisterAttached<TextBox, IDisposable?>("Watch", typeof(SettingsUx));
  static SettingsUx()
  {
    // Setting either command re-decides whether the shared key handler should be attached.
    EnterCommandProperty.Changed.AddClassHandler<TextBox>((TextBox box, AvaloniaPropertyChangedEventArgs _) => Keys(box));
    EscapeCommandProperty.Changed.AddClassHandler<TextBox>((TextBox box, AvaloniaPropertyChangedEventArgs _) => Keys(box));
    FocusOnShowProperty.Changed.AddClassHandler<TextBox>((TextBox box, AvaloniaPropertyChangedEventArgs e) =>
    {
      // Everything is unhooked first, so setting true twice never subscribes twice.
      box.AttachedToVisualTree -= OnAttached;
      box.DetachedFromVisualTree -= OnDetached;
      Unwatch(box);
      // Both false and a cleared (null) value stop here, leaving the box fully unwatched.
      if (e.NewValue is not true) return;
      box.AttachedToVisualTree += OnAttached;
      box.DetachedFromVisualTree += OnDetached;
      // AttachedToVisualTree will not fire for a box that is already in the tree, so watching
      // starts immediately in that case.
      if (box.IsAttachedToVisualTree()) Watch(box);
    });
  }
  public static ICommand? GetEnterCommand(TextBox box) => box.GetValue(EnterCommandProperty);
  public static void SetEnterCommand(TextBox box, ICommand? value) => box.SetValue(EnterCommandProperty, value);
  public static ICommand? GetEscapeCommand(TextBox box) => box.GetValue(EscapeCommandProperty);
  public static void SetEscapeCommand(TextBox box, ICommand? value) => box.SetValue(EscapeCommandProperty, value);
  public static bool GetFocusOnShow(TextBox box) => box.GetValue(FocusOnShowProperty);
  public static void SetFocusOnShow(TextBox box, bool value) => box.SetValue(FocusOnShowProperty, value);
  private static void Keys(TextBox box)
  {
    box.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
    if (GetEnterCommand(box) != null || GetEscapeCommand(box) != null)
    {
      // Tunnel routing lets this handler see the key before bubble-phase handlers on the box.
      box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: false);
    }
  }
  private static void OnKeyDown(object? sender, KeyEventArgs e)
  {
    if (sender is not TextBox box) return;
    ICommand? command = e.Key switch
    {
      Key.Enter when !e.KeyModifiers.HasFlag(KeyModifiers.Shift) => GetEnterCommand(box),
      Key.Escape => GetEscapeCommand(box),
      _ => null
    };
    if (command == null) return;
    // The key is marked handled even when CanExecute is false, so a bound key never reaches the
    // box.
    e.Handled = true;
    if (command.CanExecute(null)) command.Execute(null);
  }
  private static void OnAttached(object? sender, VisualTreeAttachmentEventArgs e)
  {
    if (sender is TextBox box) Watch(box);
  }
  private static void OnDetached(object? sender, VisualTreeAttachmentEventArgs e)
  {
    if (sender is TextBox box) Unwatch(box);
  }
  private static void Watch(TextBox box)
  {
    Unwatch(box);
    List<IDisposable> all = [];
    // A box can become shown through any ancestor, for example a hidden panel turning visible, so
    // the box and each parent get their own subscription. Only the ancestors present at this
    // moment are covered until the next attach.
    for (Visual? v = box; v != null; v = v.GetVisualParent())
    {
      all.Add(v.GetObservable(Visual.IsVisibleProperty).Subscribe(new Seen(box)));
    }
    box.SetValue(WatchProperty, new Subscriptions(all));
  }
  private static void Unwatch(TextBox box)
  {
    box.GetValue(WatchProperty)?.Dispose();
    box.ClearValue(WatchProperty);
  }
  private static void FocusIfShown(TextBox box)
  {
    // The post is queued at Loaded priority, and the check repeats effective visibility because
    // one ancestor can turn visible while another is still hidden.
    Dispatcher.UIThread.Post(() =>
    {
      if (box.IsEffectivelyVisible && box.IsEffectivelyEnabled && !box.IsFocused) box.Focus();
    }, DispatcherPriority.Loaded);
  }
  private sealed class Seen(TextBox box) : IObserver<bool>
  {
    public void OnNext(bool value)
    {
      // False values are ignored; hiding never moves focus.
      if (value) FocusIfShown(box);
    }
    public void OnCompleted() { }
    public void OnError(Exception error) { }
  }
  private sealed class Subscriptions(List<IDisposable> all) : IDisposable
  {
    /// <summary>
    /// Each subscription from one Watch call is disposed together.
    /// </summary>
    public void Dispose() => all.ForEach(s => s.Dispose());
  }
}
