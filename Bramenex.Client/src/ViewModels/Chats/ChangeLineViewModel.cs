using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;

namespace Bramenex.Client.ViewModels.Chats;

// What a meeting changed, as the agent said it, beside the meeting's
// header — so the person who runs one by text can see what landed.
// Lines that failed read dimmed.
public sealed class ChangeLineViewModel
{
    private readonly MeetingChange change;
    private readonly Action<string>? select;

    public ChangeLineViewModel(MeetingChange change, Action<string>? select)
    {
        this.change = change;
        this.select = select;
        // The command is never disabled. Running it on a line without a target or callback does
        // nothing.
        SelectCommand = new RelayCommand(() =>
        {
            if (this.change.Target is { } target) this.select?.Invoke(target);
        });
    }

    public string Text => change.Text;
    public bool Failed => change.Failed;

    // Only a line that names the field it changed may move the page to it.
    public bool CanSelect => change.Target is not null && select is not null;
    /// <summary>
    /// Plain is always the inverse of CanSelect.
    /// </summary>
    public bool Plain => !CanSelect;

    /// <summary>
    /// Only the "summary" target gets its own help. Every other target, null included, gets the
    /// field text.
    /// </summary>
    public string Help => change.Target == "summary"
        ? ChatTexts.MeetingChange_ShowSummary
        : ChatTexts.MeetingChange_ShowField;

    public ICommand SelectCommand { get; }
}
