using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Chats;
using Avalonia.Styling;

namespace Bramenex.Ui.Views.Chats;

/// <summary>
/// One chat's conversation: the transcript's rows (the user's bubbles, answer cards, progress
/// steps, files and changes), a line that says what the assistant is doing right now, and the
/// turn's error when there is one.
/// </summary>
public sealed partial class ConversationView : UserControl
{
    /// <summary>Distance from a side edge to the reading column's content.</summary>
    public static readonly StyledProperty<Thickness> InsetProperty =
        AvaloniaProperty.Register<ConversationView, Thickness>(
            nameof(Inset), new Thickness(28, 20));

    /// <summary>Construct (from XAML).</summary>
    public ConversationView()
    {
        AvaloniaXamlLoader.Load(this);
        // The rows the markup has no template for are built in code: the person's bubble, the
        // answer, and a run of steps with its approvals and memory notes.
        DataTemplates.Add(new FuncDataTemplate<UserRowViewModel>((_, _) => BuildSentMessage()));
        DataTemplates.Add(new FuncDataTemplate<AnswerRowViewModel>((_, _) => BuildMessageRow()));
        DataTemplates.Add(new FuncDataTemplate<StepsRowViewModel>((_, _) => BuildTurnActivity()));
    }

    /// <summary>A file the chat wrote, as a card (the files row's item template).</summary>
    public static IDataTemplate FileCard { get; } =
        new FuncDataTemplate<FileCardViewModel>((_, _) => CreateFileMessageCard());

    /// <summary>Distance from a side edge to the reading column's content; the transcript column
    /// takes it as its margin.</summary>
    public Thickness Inset
    {
        // Unset, this yields the registered default, Thickness(28, 20): 28 on the left and right,
        // 20 on the top and bottom.
        get => GetValue(InsetProperty);
        // Goes through the styled property so the transcript's $parent binding on its margin sees
        // the change; a plain backing field would leave that margin at its first value.
        set => SetValue(InsetProperty, value);
    }
}
