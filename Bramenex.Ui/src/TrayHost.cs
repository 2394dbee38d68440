/*
 * Shows a notification-area icon whose menu commands and texts come from TrayViewModel. Opening
 * the menu refreshes the view model. Changes to NextRoutine or HasUpdates update the informational
 * next-routine item and the updates item's visibility. Show returns null and logs a warning if
 * building or installing the icon throws. Dispose unsubscribes from the view model and removes the
 * icon.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Bramenex.Client.Background;
using Bramenex.Client.Logging;
using Microsoft.Extensions.Logging;

namespace Bramenex.Ui;

public sealed class TrayHost : IDisposable
{
  private readonly TrayViewModel vm;
  private readonly TrayIcon icon;
  private readonly NativeMenuItem next;
  private readonly NativeMenuItem updates;
  private TrayHost(TrayViewModel vm)
  {
    this.vm = vm;
    // The next-routine item is disabled because it only displays text.
    next = new NativeMenuItem { IsEnabled = false };
    updates = new NativeMenuItem(vm.CheckUpdatesText) { Command = vm.CheckUpdatesCommand };
    NativeMenu menu = new()
    {
      new NativeMenuItem(vm.OpenText) { Command = vm.OpenCommand },
      next,
      updates,
      new NativeMenuItemSeparator(),
      new NativeMenuItem(vm.QuitText) { Command = vm.QuitCommand }
    };
    menu.Opening += (_, _) => vm.Refresh();
    icon = new TrayIcon { Icon = AppIcon.ForWindow(), ToolTipText = vm.ToolTip, Menu = menu, IsVisible = true };
    icon.Clicked += (_, _) => vm.OpenCommand.Execute(null);
    ShowNext();
    vm.PropertyChanged += OnChanged;
  }
  public static TrayHost? Show(Application app, TrayViewModel vm, ILogger log)
  {
    try
    {
      TrayHost host = new(vm);
      // The application's icon list is replaced with a collection holding just this icon.
      app.SetValue(TrayIcon.IconsProperty, new TrayIcons { host.icon });
      return host;
    }
    catch (Exception e)
    {
      log.LogWarning("notification-area icon unavailable: {Error}", ExceptionText.ForLog(e));
      return null;
    }
  }
  public void Dispose()
  {
    vm.PropertyChanged -= OnChanged;
    icon.Dispose();
  }
  private void OnChanged(object? sender, PropertyChangedEventArgs e)
  {
    if (e.PropertyName is nameof(TrayViewModel.NextRoutine) or nameof(TrayViewModel.HasUpdates)) ShowNext();
  }
  private void ShowNext()
  {
    // A null routine becomes an empty header; its visibility follows HasNextRoutine separately.
    next.Header = vm.NextRoutine ?? "";
    next.IsVisible = vm.HasNextRoutine;
    updates.IsVisible = vm.HasUpdates;
  }
}
