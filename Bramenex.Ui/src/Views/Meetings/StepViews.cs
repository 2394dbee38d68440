using Avalonia.Controls;

namespace Bramenex.Ui.Views.Meetings;

// The steps of a meeting's page, each built in code by the page's builders and bound to its
// step's view model (the page's DataTemplates, and the ViewLocator by name, pick them).

/// <summary>Loading, or a plain message (MessageStepViewModel).</summary>
public sealed class MessageStepView : UserControl
{
    public MessageStepView() => Content = MeetingPageView.BuildLoadingPanel();
}

/// <summary>Consent, microphone, recording and the take (RecordStepViewModel).</summary>
public sealed class RecordStepView : UserControl
{
    public RecordStepView()
    {
        // The recorder panel registers its named controls in this view's own scope.
        var names = new NameScope();
        NameScope.SetNameScope(this, names);
        Content = MeetingPageView.BuildRecorderPanel(names);
    }
}

/// <summary>Transcribing or extracting, with its progress (WorkingStepViewModel).</summary>
public sealed class WorkingStepView : UserControl
{
    public WorkingStepView() => Content = MeetingPageView.BuildProgressPanel();
}

/// <summary>A transcript whose fields are still to be filled (TranscribedStepViewModel).</summary>
public sealed class TranscribedStepView : UserControl
{
    public TranscribedStepView() => Content = MeetingPageView.BuildCompletedPanel();
}

/// <summary>What went wrong, with retry or the speech setup (FailedStepViewModel).</summary>
public sealed class FailedStepView : UserControl
{
    public FailedStepView() => Content = MeetingPageView.PhaseContentBuilders.BuildSpeechSetupPanel();
}
