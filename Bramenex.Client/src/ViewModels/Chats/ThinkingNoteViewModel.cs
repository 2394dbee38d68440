/*
 * Holds one thought for a steps row and decides whether it shows folded. Whether it is unfolded is
 * kept in the set shared with the row, under a prefixed message id, so it outlasts rebuilds. A
 * live thought is always full and never offers a toggle.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;

namespace Bramenex.Client.ViewModels.Chats;

// A thought within a run of steps, folded to a few lines when long.
public sealed partial class ThinkingNoteViewModel : ObservableObject
{
    private readonly HashSet<string> open;
    private readonly string key;

    public ThinkingNoteViewModel(MessageItem item, bool live, HashSet<string> open)
    {
        this.open = open;
        MessageId = item.Id;
        // The prefix keeps this key apart from the row ids held in the same set.
        key = "k:" + item.Id;
        Live = live;
        Text = item.Thinking.Trim();
    }

    public string MessageId { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Long))]
    [NotifyPropertyChangedFor(nameof(ShowToggle))]
    public partial string Text { get; private set; }

    public bool Live { get; }

    /// <summary>
    /// Long means over 240 characters or three or more line breaks, so four short lines count as
    /// long, while exactly 240 characters on one line does not.
    /// </summary>
    public bool Long => !Live && (Text.Length > 240 || Text.Count(c => c == '\n') >= 3);

    public void Update(string thinking) => Text = thinking.Trim();

    // State lives outside the row so a live block's measured height survives
    // replaced rows.
    public bool Full => Live || open.Contains(key);

    /// <summary>
    /// 0 when full and 3 when folded.
    /// </summary>
    public int MaxLines => Full ? 0 : 3;

    public bool ShowToggle => !Live && Long;

    public string ToggleText =>
        open.Contains(key) ? ChatTexts.Thinking_Less : ChatTexts.Thinking_More;

    [RelayCommand]
    private void Toggle()
    {
        if (!open.Remove(key)) open.Add(key);
        // Raised by hand because Full, MaxLines and ToggleText read the set rather than an
        // observable property.
        OnPropertyChanged(nameof(Full));
        OnPropertyChanged(nameof(MaxLines));
        OnPropertyChanged(nameof(ToggleText));
    }
}
