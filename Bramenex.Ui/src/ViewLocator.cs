using System.Collections.Concurrent;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Bramenex.Client.ViewModels;
using Bramenex.Ui.Views;

namespace Bramenex.Ui;

/// <summary>
/// A view model's view by name: <c>XViewModel</c> is shown by the control <c>XView</c> of this
/// assembly, in whichever Views folder it lives. Found by reflection, so an area's views join as
/// soon as they are built. A page whose view is not built yet shows the placeholder page.
/// </summary>
public sealed class ViewLocator : IDataTemplate
{
    private static readonly ConcurrentDictionary<Type, Type?> Views = new();

    public Control? Build(object? param) => param switch
    {
        not null when ViewFor(param.GetType()) is { } view => (Control?)Activator.CreateInstance(view),
        PageViewModel page => new PlaceholderPageView { DataContext = new PlaceholderPageViewModel(page.Title) },
        _ => null,
    };

    public bool Match(object? data) => data is PageViewModel || data is not null && ViewFor(data.GetType()) is not null;

    private static Type? ViewFor(Type model) => Views.GetOrAdd(model, static m =>
    {
        if (!m.Name.EndsWith("ViewModel", StringComparison.Ordinal)) return null;
        var name = m.Name[..^"Model".Length];
        return typeof(ViewLocator).Assembly.GetTypes().FirstOrDefault(t =>
            t.Name == name && typeof(Control).IsAssignableFrom(t) && !t.IsAbstract
            && t.GetConstructor(Type.EmptyTypes) is not null);
    });
}
