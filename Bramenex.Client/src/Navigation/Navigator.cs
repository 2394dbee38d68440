/*
 * Holds the current route, starting at Home, and exposes it as an observable property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.Navigation;

public sealed partial class Navigator : ObservableObject, INavigator
{
    public void Navigate(Route route)
    {
        // Records compare by value, so navigating to an equal route, such as the same Chat id,
        // raises no change notification.
        Current = route;
    }

    [ObservableProperty] public partial Route Current { get; private set; } = new Route.Home();
}
