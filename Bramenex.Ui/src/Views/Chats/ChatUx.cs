/*
 * Attached properties that give a chat TextBox Enter and Ctrl+. shortcuts and make a transcript
 * ScrollViewer follow new content. Setting either command property hooks a tunnelling key handler
 * that runs the bound command if it can execute. Setting FollowsEnd to true subscribes to
 * ScrollChanged, which tracks whether the view is near the bottom and, when content height changes
 * without a scroll, posts a scroll back to the end. The private AtEnd flag carries that state
 * between events; it starts true, so a fresh view follows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.Windows.Input;

namespace Bramenex.Ui.Views.Chats;

/// <summary>Chat keyboard + scroll polish, kept off the code-behind:
/// Enter sends / Shift+Enter newlines / Ctrl+. stops on the message box,
/// and the transcript sticks to the bottom as new rows stream in (stops
/// following when you scroll up, resumes at the end).</summary>
public static class ChatUx
{
    public static readonly AttachedProperty<ICommand?> SendCommandProperty =
        AvaloniaProperty.RegisterAttached<TextBox, ICommand?>("SendCommand", typeof(ChatUx));

    public static readonly AttachedProperty<ICommand?> StopCommandProperty =
        AvaloniaProperty.RegisterAttached<TextBox, ICommand?>("StopCommand", typeof(ChatUx));

    public static readonly AttachedProperty<bool> FollowsEndProperty =
        AvaloniaProperty.RegisterAttached<ScrollViewer, bool>("FollowsEnd", typeof(ChatUx), false);

    private static readonly AttachedProperty<bool> AtEndProperty =
        AvaloniaProperty.RegisterAttached<ScrollViewer, bool>("AtEnd", typeof(ChatUx), defaultValue: true);

    public static ICommand? GetSendCommand(TextBox box) => box.GetValue(SendCommandProperty);
    public static void SetSendCommand(TextBox box, ICommand? value) => box.SetValue(SendCommandProperty, value);

    public static ICommand? GetStopCommand(TextBox box) => box.GetValue(StopCommandProperty);
    public static void SetStopCommand(TextBox box, ICommand? value) => box.SetValue(StopCommandProperty, value);

    public static bool GetFollowsEnd(ScrollViewer v) => v.GetValue(FollowsEndProperty);
    public static void SetFollowsEnd(ScrollViewer v, bool value) => v.SetValue(FollowsEndProperty, value);

    static ChatUx()
    {
        // Setting both commands calls Hook twice, but Hook removes before adding, so each box
        // keeps one handler.
        SendCommandProperty.Changed.AddClassHandler<TextBox>((box, _) => Hook(box));
        StopCommandProperty.Changed.AddClassHandler<TextBox>((box, _) => Hook(box));

        FollowsEndProperty.Changed.AddClassHandler<ScrollViewer>(static (v, e) =>
        {
            // Unsubscribing first stops repeated true values from stacking handlers; false leaves
            // none.
            v.ScrollChanged -= OnScrollChanged;
            if (e.NewValue is true) v.ScrollChanged += OnScrollChanged;
        });
    }

    private static void Hook(TextBox box)
    {
        // Tunnel so a multiline box doesn't swallow plain Enter first.
        box.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox box) return;

        // Only bare Enter sends; Shift+Enter carries a modifier and reaches the box as a newline.
        // Handled is set even when the command can't execute, so plain Enter never inserts a
        // newline.
        if (e.Key == Key.Enter && e.KeyModifiers == KeyModifiers.None)
        {
            e.Handled = true;
            var send = GetSendCommand(box);
            if (send?.CanExecute(null) == true) send.Execute(null);
        }
        else if (e.Key == Key.OemPeriod && e.KeyModifiers == KeyModifiers.Control)
        {
            e.Handled = true;
            var stop = GetStopCommand(box);
            if (stop?.CanExecute(null) == true) stop.Execute(null);
        }
    }

    private static void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        if (sender is not ScrollViewer v) return;

        // Clamped at zero so content shorter than the viewport counts as at the end.
        double maxOffset = Math.Max(0, v.Extent.Height - v.Viewport.Height);

        // Content grew/shrank without us scrolling: restick if at the end.
        if (e.ExtentDelta.Y != 0 && e.OffsetDelta.Y == 0)
        {
            if (v.GetValue(AtEndProperty))
                Dispatcher.UIThread.Post(v.ScrollToEnd, DispatcherPriority.Background);
            return;
        }

        // A real scroll updates the flag with 24 pixels of slack: extent 1000 and viewport 400
        // give maxOffset 600, so offsets from 576 up count as at the end.
        v.SetValue(AtEndProperty, v.Offset.Y >= maxOffset - 24);
    }
}
