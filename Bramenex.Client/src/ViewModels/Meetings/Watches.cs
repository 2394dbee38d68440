using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// Holds the subscriptions of one view-model and undoes them in one go: events stand on the
/// watched objects, forgetting them leaks.
/// </summary>
public sealed class Watches : IDisposable
{
  private readonly List<Action> undo = [];

  public void On(INotifyPropertyChanged source, Action<string?> changed)
  {
    // The handler is kept so the same delegate can be removed later; a new lambda would not match.
    PropertyChangedEventHandler handler = (_, e) => changed(e.PropertyName);
    source.PropertyChanged += handler;
    undo.Add(() => source.PropertyChanged -= handler);
  }

  /// <summary>Whatever else the one view-model wants undone with the rest.</summary>
  public void Add(Action dispose) => undo.Add(dispose);

  public void Dispose()
  {
    // Undone in the order added; clearing makes a second Dispose do nothing.
    foreach (var dispose in undo) dispose();
    undo.Clear();
  }
}
