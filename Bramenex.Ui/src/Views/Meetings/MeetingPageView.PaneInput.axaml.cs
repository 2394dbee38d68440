using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Bramenex.Client.ViewModels.Chats;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Ui.Services;
using Bramenex.Ui.Views.Chats;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>
/// The in-shell surface for a live meeting flow. The step
/// templates live in the XAML, keyed on each step view-model type; the code-behind
/// wires the pane's lifetime and its pointer handling.
/// </summary>
public sealed partial class MeetingPageView : UserControl
{
	public MeetingPageView()
	{
		InitializeComponent();
		// Transform hook: tears down the step's lifetime BEFORE the swap. Unhook on unload.
		DetachedFromVisualTree += OnDetached;
		// An End click that detaches this pane while a meeting is still live must cancel
		// the meeting's whole lifetime chain, not just this object's own CTS.
		DetachedFromVisualTree += (_, _) =>
		{
			if (DataContext is MeetingPageViewModel m) m.OnPaneDetached();
		};
		// Press-anywhere-outside-the-pane closes the inline chat pane.
		AttachedToVisualTree += (_, _) =>
		{
			// Tunnel, so the press is seen on its way down from the root, before the
			// control under the pointer handles it.
			RemoveHandler(PointerPressedEvent, OnPanePressedTunnel);
			AddHandler(PointerPressedEvent, OnPanePressedTunnel, Avalonia.Interactivity.RoutingStrategies.Tunnel);
			// Wheel input over the glossary overlay must not fall through to the list
			// scrolling underneath; handled here at the shell root, which is an ancestor
			// of every glossary surface.
			RemoveHandler(PointerWheelChangedEvent, OnWheelTunnel);
			AddHandler(PointerWheelChangedEvent, OnWheelTunnel, Avalonia.Interactivity.RoutingStrategies.Tunnel);
		};
	}

	private void OnWheelTunnel(object? sender, PointerWheelEventArgs e) => this.HandledPointerWheel(e);

	private void OnPanePressedTunnel(object? sender, PointerPressedEventArgs e)
	{
		// Acts only while the chat pane is open; any other DataContext or a closed pane lets the
		// press pass untouched.
		if (DataContext is not MeetingPageViewModel { IsChatPaneOpen: true } shell) return;
		// A source that is not a StyledElement skips the walk and closes the pane.
		var source = e.Source as Avalonia.StyledElement;
		// Presses on the toggle itself or inside the pane leave it open; walk the ancestry of the press source.
		for (var cur = source; cur is not null; cur = cur.Parent as Avalonia.StyledElement) if (ReferenceEquals(cur, ChatToggle) || ReferenceEquals(cur, ChatPanel)) return;
		// Posted rather than run inline, so the pane closes only after this press finishes
		// routing. The press is never marked handled, so the control under the pointer still gets
		// it.
		Avalonia.Threading.Dispatcher.UIThread.Post(() => shell.ToggleChatCommand.Execute(null));
	}
}
