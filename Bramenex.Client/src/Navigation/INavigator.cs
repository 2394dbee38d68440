using System.ComponentModel;

namespace Bramenex.Client.Navigation;

/// <summary>The locations the chrome can show. Chrome talks to this and to nothing else.</summary>
public interface INavigator : INotifyPropertyChanged
{
    Route Current { get; }
    /// <summary>
    /// Navigate changes Current, and watchers learn of it through PropertyChanged.
    /// </summary>
    void Navigate(Route route);
}
