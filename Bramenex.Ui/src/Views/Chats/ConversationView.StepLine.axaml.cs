using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    /// <summary>
    /// One step of an opened run: an ExpandButton header carrying the "stepLine" style class,
    /// followed by the routine's concern and the details shown while open.
    /// </summary>
    private static Control BuildStepLine()
    {
        var root = new StackPanel { Spacing = 4 };

        var header = new ExpandButton();
        header.Classes.Add("stepLine");
        header[!Button.CommandProperty] = new Binding("ToggleCommand");
        // Rows without details ignore pointer input, so ToggleCommand never fires for them;
        // CanExpand uses the same flag so header and chevron stay in step.
        header[!InputElement.IsHitTestVisibleProperty] = new Binding("HasDetails");
        header[!ExpandButton.IsExpandedProperty] = new Binding("IsOpen");
        header[!ExpandButton.CanExpandProperty] = new Binding("HasDetails");
        header[!AutomationProperties.NameProperty] = new Binding("AccessibleName");
        root.Children.Add(header);

        var headerPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        header.Content = headerPanel;

        var stateIcon = new FASymbolIcon();
        stateIcon.BindClass("failed", new Binding("Failed"), null);
        stateIcon.BindClass("waits", new Binding("Waits"), null);
        stateIcon[!FASymbolIcon.SymbolProperty] = new Binding("Icon") { Converter = ChatConverters.StepIcon };
        stateIcon.FontSize = 13;
        stateIcon.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(stateIcon);

        var progress = new FAProgressRing
        {
            IsIndeterminate = true,
            Width = 10,
            Height = 10
        };
        // Spinner appears only while the call is at work, beside the state icon.
        progress[!Visual.IsVisibleProperty] = new Binding("AtWork");
        headerPanel.Children.Add(progress);

        var title = new TextBlock();
        title.Classes.Add("explaining");
        title.BindClass("danger", new Binding("Failed"), null);
        title[!TextBlock.TextProperty] = new Binding("Label");
        title.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(title);

        var summary = new TextBlock();
        summary.Classes.Add("explaining");
        // The dot separates the checked note from the label; it shows when a permission check
        // allowed the call, with the check's reason as its tip.
        summary[!TextBlock.TextProperty] = new Binding("CheckedText") { StringFormat = "· {0}" };
        summary[!Visual.IsVisibleProperty] = new Binding("Checked");
        summary[!ToolTip.TipProperty] = new Binding("CheckReason");
        summary.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(summary);

        var chevron = new FASymbolIcon();
        chevron[!FASymbolIcon.SymbolProperty] = new Binding("IsOpen") { Converter = ChatConverters.Chevron };
        chevron.FontSize = 10;
        // Resource observable, so the chevron colour follows changes to BramenexQuiet, such as a
        // theme switch.
        chevron.Bind(FAIconElement.ForegroundProperty, chevron.GetResourceObservable("BramenexQuiet"));
        chevron[!Visual.IsVisibleProperty] = new Binding("HasDetails");
        chevron.VerticalAlignment = VerticalAlignment.Center;
        headerPanel.Children.Add(chevron);

        var explanation = new TextBlock();
        explanation.Classes.Add("explaining");
        // Same 29 left indent as the details panel, so text below the header lines up.
        explanation.Margin = new Avalonia.Thickness(29, 0, 0, 0);
        explanation[!TextBlock.TextProperty] = new Binding("Concern");
        // Shown whenever Concern is non-null, open or not.
        explanation[!Visual.IsVisibleProperty] = new Binding("Concern") { Converter = ObjectConverters.IsNotNull };
        root.Children.Add(explanation);

        var details = new StackPanel
        {
            Spacing = 6,
            Margin = new Avalonia.Thickness(29, 0, 0, 4)
        };
        // Only the outer panel tracks IsOpen; each section inside also hides itself when its
        // data is null or empty.
        details[!Visual.IsVisibleProperty] = new Binding("IsOpen");
        root.Children.Add(details);

        var detailLines = new ItemsControl();
        detailLines[!ItemsControl.ItemsSourceProperty] = new Binding("Places");
        detailLines[!Visual.IsVisibleProperty] = new Binding("HasPlaces");
        // The factory ignores the item; each built line gets its string through the DataContext
        // the ItemsControl assigns.
        detailLines.ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildDetailLine());
        details.Children.Add(detailLines);

        var argumentsPanel = new StackPanel { Spacing = 4 };
        argumentsPanel[!Visual.IsVisibleProperty] = new Binding("Arguments") { Converter = ObjectConverters.IsNotNull };
        details.Children.Add(argumentsPanel);

        var argumentsHeading = new TextBlock();
        argumentsHeading.Classes.Add("explaining");
        argumentsHeading[!TextBlock.TextProperty] = new Binding("ArgumentsHeading");
        argumentsPanel.Children.Add(argumentsHeading);

        var argumentsBorder = new Border();
        argumentsBorder.Classes.Add("code");
        var argumentsText = new SelectableTextBlock();
        argumentsBorder.Child = argumentsText;
        argumentsText.Classes.Add("code");
        argumentsText[!TextBlock.TextProperty] = new Binding("Arguments");
        argumentsPanel.Children.Add(argumentsBorder);

        var resultPanel = new StackPanel { Spacing = 4 };
        // Hidden while Result is null, so the Result.Heading and Result.Text bindings only show
        // when the call gave a result to show.
        resultPanel[!Visual.IsVisibleProperty] = new Binding("Result") { Converter = ObjectConverters.IsNotNull };
        details.Children.Add(resultPanel);

        var resultHeading = new TextBlock();
        resultHeading.Classes.Add("explaining");
        resultHeading[!TextBlock.TextProperty] = new Binding("Result.Heading");
        resultPanel.Children.Add(resultHeading);

        var resultBorder = new Border();
        resultBorder.Classes.Add("code");
        var resultText = new SelectableTextBlock();
        resultBorder.Child = resultText;
        resultText.Classes.Add("code");
        resultText[!TextBlock.TextProperty] = new Binding("Result.Text");
        resultPanel.Children.Add(resultBorder);

        return root;
    }
}
