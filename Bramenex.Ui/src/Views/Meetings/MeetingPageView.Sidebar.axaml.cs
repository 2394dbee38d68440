/*
 * Connects the meeting page's navigation pane to a PanelRoom and builds a loading placeholder.
 * Sidebar exposes the pane's open state and reports its changes; Shared attaches one Sidebar to a
 * new PanelRoom.
 */
namespace Bramenex.Ui.Views.Meetings;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Bramenex.Client.Meetings;
using FluentAvalonia.UI.Controls;

public sealed partial class MeetingPageView : UserControl
{
	// Adapts the page's navigation pane to ISidebarPane.
	private sealed class Sidebar : ISidebarPane
	{
		private readonly FANavigationView nav;

		public Sidebar(FANavigationView nav)
		{
			this.nav = nav;
			// Only changes to the pane's open state raise Changed; other property notifications
			// are ignored.
			nav.PropertyChanged += (_, e) =>
			{
				if (e.Property == FANavigationView.IsPaneOpenProperty) Changed?.Invoke();
			};
		}

		public bool IsOpen
		{
			get => nav.IsPaneOpen;
			// When the value differs, setting it raises Changed through the handler in the
			// constructor.
			set => nav.IsPaneOpen = value;
		}

		public event Action? Changed;
	}

	private sealed class Shared
	{
		public int Views;

		/// <summary>
		/// The sidebar is attached before Room is assigned, so the room is never exposed without
		/// it.
		/// </summary>
		public Shared(FANavigationView nav) => Room = Attached(new Sidebar(nav));

		public PanelRoom Room { get; }

		private static PanelRoom Attached(Sidebar sidebar)
		{
			var room = new PanelRoom();
			room.Attach(sidebar);
			return room;
		}
	}

	internal static Control BuildLoadingPanel()
	{
		var ring = new FAProgressRing
		{
			IsIndeterminate = true,
			Width = 28,
			Height = 28,
			HorizontalAlignment = HorizontalAlignment.Left,
		};
		// Both bindings read the inherited DataContext, so the ring shows only while Busy is true.
		ring.Bind(Visual.IsVisibleProperty, new Binding("Busy"));

		var text = new TextBlock();
		text.Classes.Add("body");
		text.Bind(TextBlock.TextProperty, new Binding("Text"));

		return new StackPanel
		{
			Margin = new Thickness(28, 24, 28, 24),
			Spacing = 12,
			Children = { ring, text },
		};
	}
}
