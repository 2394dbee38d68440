using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Bramenex.Client.Updates;
using Bramenex.Client.ViewModels.Settings;
using Bramenex.Ui.Views.Settings;

namespace Bramenex.Ui;

/// <summary>
/// Maps settings view models to views, building a fresh view on every call. The welcome is
/// found by <see cref="ViewLocator"/> once its view is built.
/// </summary>
public sealed class SettingsViewLocator : IDataTemplate
{
  public Control? Build(object? param)
  {
    return param switch
    {
      GeneralSettingsViewModel => new GeneralSettingsView(),
      ModelsSettingsViewModel => new ModelsSettingsView(),
      TeamSettingsViewModel => new TeamSettingsView(),
      MemorySettingsViewModel => new MemorySettingsView(),
      ConnectorsSettingsViewModel => new ConnectorsSettingsView(),
      UpdatesViewModel => new UpdatesView(),
      _ => null
    };
  }
  /// <summary>
  /// Must list the same types as Build, or a matched item gets a null control.
  /// </summary>
  public bool Match(object? data)
  {
    return data is GeneralSettingsViewModel || data is ModelsSettingsViewModel || data is TeamSettingsViewModel || data is MemorySettingsViewModel || data is ConnectorsSettingsViewModel || data is UpdatesViewModel;
  }
}
