using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    public ConversationView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Timeline step: an ExpandButton header carrying the "stepLine" style class,
    /// followed by the explanation and the details shown while expanded.
    /// </summary>
    private Control BuildStepRow()
    {
        var root = new StackPanel { Spacing = 4 };

        var header = new ExpandButton();
        header.Classes.Add("stepLine");
        header[!Button.CommandProperty] = new Binding("ToggleCommand");
        // Rows without details ignore pointer input, so ToggleCommand never fires for them;
        // CanExpand uses the same flag so header and chevron stay in step.
        header[!InputElement.IsHitTestVisibleProperty] = new Binding("HasDetails");
        header[!ExpandButton.IsExpandedProperty] = new Binding("IsExpanded");
        header[!ExpandButton.CanExpandProperty] = new Binding("HasDetails");
        header[!AutomationProperties.NameProperty] = new Binding("AccessibleName");
        root.Children.Add(header);

        var headerPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        header.Content = headerPanel;

        var stateIcon = new SymbolIcon();
        stateIcon.BindClass("failed", new Binding("IsFailed"), null);
        stateIcon.BindClass("waits", new Binding("IsWaiting"), null);
        stateIcon[!SymbolIcon.SymbolProperty] = new Binding("State") { Converter = ChatConverters.StepIcon };
        stateIcon.FontSize = 13;
        stateIcon.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(stateIcon);

        var progress = new ProgressRing
        {
            IsIndeterminate = true,
            Width = 10,
            Height = 10
        };
        // Spinner appears only while IsRunning, beside the state icon.
        progress[!Visual.IsVisibleProperty] = new Binding("IsRunning");
        headerPanel.Children.Add(progress);

        var title = new TextBlock();
        title.Classes.Add("explaining");
        title.BindClass("danger", new Binding("IsFailed"), null);
        title[!TextBlock.TextProperty] = new Binding("Title");
        title.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(title);

        var summary = new TextBlock();
        summary.Classes.Add("explaining");
        // The dot separates summary from title; visibility follows HasSummary rather than Summary
        // itself.
        summary[!TextBlock.TextProperty] = new Binding("Summary") { StringFormat = "· {0}" };
        summary[!Visual.IsVisibleProperty] = new Binding("HasSummary");
        summary[!ToolTip.TipProperty] = new Binding("SummaryToolTip");
        summary.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(summary);

        var chevron = new SymbolIcon();
        chevron[!SymbolIcon.SymbolProperty] = new Binding("IsExpanded") { Converter = ChatConverters.Chevron };
        chevron.FontSize = 10;
        // Resource observable, so the chevron colour follows changes to BramenexText2, such as a
        // theme switch.
        chevron.Bind(FAIconElement.ForegroundProperty, chevron.GetResourceObservable("BramenexText2"));
        chevron[!Visual.IsVisibleProperty] = new Binding("HasDetails");
        chevron.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(chevron);

        var explanation = new TextBlock();
        explanation.Classes.Add("explaining");
        // Same 29 left indent as the details panel, so text below the header lines up.
        explanation.Margin = new Avalonia.Thickness(29, 0, 0, 0);
        explanation[!TextBlock.TextProperty] = new Binding("Explanation");
        // Shown whenever Explanation is non-null, expanded or not; an empty string still counts as
        // non-null and takes a line.
        explanation[!Visual.IsVisibleProperty] = new Binding("Explanation") { Converter = ObjectConverters.IsNotNull };
        root.Children.Add(explanation);

        var details = new StackPanel
        {
            Spacing = 6,
            Margin = new Avalonia.Thickness(29, 0, 0, 4)
        };
        // Only the outer panel tracks IsExpanded; each section inside also hides itself when its
        // data is null or empty.
        details[!Visual.IsVisibleProperty] = new Binding("IsExpanded");
        root.Children.Add(details);

        var detailLines = new ItemsControl();
        detailLines[!ItemsControl.ItemsSourceProperty] = new Binding("DetailLines");
        detailLines[!Visual.IsVisibleProperty] = new Binding("HasDetailLines");
        // The factory ignores the item; each built line gets its string through the DataContext
        // the ItemsControl assigns.
        detailLines.ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildDetailLine());
        details.Children.Add(detailLines);

        var outputPanel = new StackPanel { Spacing = 4 };
        outputPanel[!Visual.IsVisibleProperty] = new Binding("Output") { Converter = ObjectConverters.IsNotNull };
        details.Children.Add(outputPanel);

        var outputLabel = new TextBlock();
        outputLabel.Classes.Add("explaining");
        outputLabel[!TextBlock.TextProperty] = new Binding("OutputLabel");
        outputPanel.Children.Add(outputLabel);

        var outputBorder = new Border();
        outputBorder.Classes.Add("code");
        var outputText = new SelectableTextBlock();
        outputBorder.Child = outputText;
        outputText.Classes.Add("code");
        outputText[!TextBlock.TextProperty] = new Binding("Output");
        outputPanel.Children.Add(outputBorder);

        var errorPanel = new StackPanel { Spacing = 4 };
        // Hidden while Error is null, so the Error.Message and Error.Detail bindings only show
        // when an error exists.
        errorPanel[!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull };
        details.Children.Add(errorPanel);

        var errorMessage = new TextBlock();
        errorMessage.Classes.Add("explaining");
        errorMessage[!TextBlock.TextProperty] = new Binding("Error.Message");
        errorPanel.Children.Add(errorMessage);

        var errorBorder = new Border();
        errorBorder.Classes.Add("code");
        var errorText = new SelectableTextBlock();
        errorBorder.Child = errorText;
        errorText.Classes.Add("code");
        errorText[!TextBlock.TextProperty] = new Binding("Error.Detail");
        errorPanel.Children.Add(errorBorder);

        return root;
    }
}
