/*
 * Builds, in code rather than XAML, the control tree that shows one turn's activity in a
 * conversation. At the top is a toggle whose content is a header with a busy ring, a warning mark
 * and a summary label. Below it come a collapsible list of steps and thinking notes, then
 * concerns, memory lines and approval cards. Every control binds by property name to the data
 * context it is given, so these builders hold no state; text, visibility and commands all come
 * from the view model. BuildMemoryLine supplies the per-item template for the memory list,
 * alongside the other Build helpers used here.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Bramenex.Client.ViewModels.Chats;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    /// <summary>
    /// Static and stateless: a fresh tree is built on each call, and every binding resolves against
    /// whatever data context the host later assigns.
    /// </summary>
    private static Control BuildTurnActivity()
    {
        var root = new StackPanel { Spacing = 8 };

        // The header is this button's content, so when HasSteps is false the busy ring, warning
        // and summary are hidden along with the toggle.
        var expand = new ExpandButton();
        expand.Classes.Add("steps");
        expand.Bind(Button.CommandProperty, new Binding("ToggleCommand"));
        expand.Bind(Visual.IsVisibleProperty, new Binding("HasSteps"));
        expand.Bind(ExpandButton.IsExpandedProperty, new Binding("IsOpen"));
        expand.Bind(ToolTip.TipProperty, new Binding("Help"));
        expand.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));
        expand.Bind(AutomationProperties.HelpTextProperty, new Binding("Hint"));

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };

        // This ring sits inside the header and shares its visibility, so it shows only while both
        // HasSteps and Working are true.
        var headerRing = new FAProgressRing
        {
            IsIndeterminate = true,
            Width = 12,
            Height = 12,
        };
        headerRing.Bind(Visual.IsVisibleProperty, new Binding("Working"));
        header.Children.Add(headerRing);

        var warning = new FASymbolIcon
        {
            Symbol = FASymbol.Important,
            FontSize = 13,
        };
        // A resource observable resolves the brush by key from this control's place in the tree
        // and follows later resource changes, rather than reading a fixed colour once.
        warning.Bind(FAIconElement.ForegroundProperty, warning.GetResourceObservable("BramenexWarn"));
        // Shown while a step waits for the person to allow it.
        warning.Bind(Visual.IsVisibleProperty, new Binding("Asking"));
        header.Children.Add(warning);

        var summary = new TextBlock();
        summary.Classes.Add("explaining");
        summary.Bind(TextBlock.TextProperty, new Binding("Label"));
        summary.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(summary);

        var chevron = new FASymbolIcon();
        // The converter maps the IsOpen value to the symbol shown, so the arrow flips whenever the
        // panel opens or closes.
        chevron.Bind(FASymbolIcon.SymbolProperty, new Binding("IsOpen") { Converter = ChatConverters.Chevron });
        chevron.FontSize = 11;
        chevron.Bind(FAIconElement.ForegroundProperty, chevron.GetResourceObservable("BramenexQuiet"));
        chevron.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(chevron);

        expand.Content = header;
        root.Children.Add(expand);

        // This ring is outside the toggle, so ShowWorkingMark alone decides whether it shows, even
        // while the toggle is hidden.
        var pendingRing = new FAProgressRing
        {
            IsIndeterminate = true,
            Width = 12,
            Height = 12,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        pendingRing.Bind(Visual.IsVisibleProperty, new Binding("ShowWorkingMark"));
        root.Children.Add(pendingRing);

        var stepsBorder = new Border();
        stepsBorder.Classes.Add("stepsOpen");
        // IsOpen drives the toggle state, this panel and the chevron together, so all three
        // stay in step.
        stepsBorder.Bind(Visual.IsVisibleProperty, new Binding("IsOpen"));

        var steps = new ItemsControl();
        steps.Bind(ItemsControl.ItemsSourceProperty, new Binding("Parts"));
        // The FuncTemplate calls BuildStepsItemsPanel to make the panel that lays out the step
        // items.
        steps.ItemsPanel = new FuncTemplate<Panel?>(BuildStepsItemsPanel);
        // Parts holds mixed items, and the template is picked by item type: notes and step
        // lines render differently.
        steps.DataTemplates.Add(new FuncDataTemplate<ThinkingNoteViewModel>((_, _) => BuildThinkingNote()));
        steps.DataTemplates.Add(new FuncDataTemplate<StepLineViewModel>((_, _) => BuildStepLine()));
        stepsBorder.Child = steps;
        root.Children.Add(stepsBorder);

        var notes = new ItemsControl();
        notes.Bind(ItemsControl.ItemsSourceProperty, new Binding("Concerns"));
        // Each concern is a plain string, so the data context inside the item BuildNote builds is
        // the string itself, not a view model.
        notes.ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildNote());
        root.Children.Add(notes);

        var memory = new ItemsControl();
        memory.Bind(ItemsControl.ItemsSourceProperty, new Binding("Notes"));
        memory.ItemTemplate = new FuncDataTemplate<MemoryLineViewModel>((_, _) => BuildMemoryLine());
        root.Children.Add(memory);

        var approvalsGrid = new Grid();
        // A star column with a 620 cap lets approval cards fill a narrow window but stop widening
        // once the width reaches 620.
        approvalsGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star),
            MaxWidth = 620,
        });

        var approvals = new ItemsControl();
        approvals.Bind(ItemsControl.ItemsSourceProperty, new Binding("Approvals"));
        // BuildApprovalsItemsPanel supplies the panel that lays out the approval cards, just as
        // BuildStepsItemsPanel does for the steps.
        approvals.ItemsPanel = new FuncTemplate<Panel?>(BuildApprovalsItemsPanel);
        approvals.ItemTemplate = new FuncDataTemplate<ApprovalViewModel>((_, _) => BuildApproval());
        approvalsGrid.Children.Add(approvals);
        root.Children.Add(approvalsGrid);

        return root;
    }

    /// <summary>
    /// What the agent did for memory in the run: the note (dimmed once taken back), its undo, why
    /// an undo failed, and the one-time card that says where notes live.
    /// </summary>
    private static Control BuildMemoryLine()
    {
        var root = new StackPanel { Spacing = 4 };

        var line = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var icon = new FASymbolIcon { Symbol = FASymbol.Memo, FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
        line.Children.Add(icon);
        var text = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        text.Classes.Add("explaining");
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        // Opacity is set on the whole row, so the icon, text and undo link all dim together once
        // Dimmed turns true.
        line.Bind(Visual.OpacityProperty, new Binding("Dimmed") { Converter = ChatConverters.Dim });
        line.Children.Add(text);
        var undo = new HyperlinkButton { VerticalAlignment = VerticalAlignment.Center };
        undo.Classes.Add("link");
        undo.Bind(ContentControl.ContentProperty, new Binding("UndoText"));
        undo.Bind(Button.CommandProperty, new Binding("UndoCommand"));
        // CanUndo hides the link outright instead of leaving a disabled button in the row.
        undo.Bind(Visual.IsVisibleProperty, new Binding("CanUndo"));
        undo.Bind(AutomationProperties.NameProperty, new Binding("UndoAccessibleName"));
        line.Children.Add(undo);
        root.Children.Add(line);

        // Visibility comes from HasError, not from whether Error holds text, so the view model
        // must keep the two flags in step.
        var error = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        error.Classes.Add("explaining");
        error.Classes.Add("warn");
        error.Bind(TextBlock.TextProperty, new Binding("Error"));
        error.Bind(Visual.IsVisibleProperty, new Binding("HasError"));
        root.Children.Add(error);

        // The 620 cap matches the approvals column, and left alignment stops the card stretching
        // across a wide window.
        var intro = new Border { MaxWidth = 620, HorizontalAlignment = HorizontalAlignment.Left };
        intro.Classes.Add("card");
        intro.Bind(Visual.IsVisibleProperty, new Binding("ShowIntro"));
        var introPanel = new StackPanel { Spacing = 6 };
        var title = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        title.Classes.Add("heading");
        title.Bind(TextBlock.TextProperty, new Binding("IntroTitle"));
        introPanel.Children.Add(title);
        var body = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        body.Classes.Add("explaining");
        body.Bind(TextBlock.TextProperty, new Binding("IntroText"));
        introPanel.Children.Add(body);
        // The actions sit at the right of the card, and the accent class on the second button
        // marks it as the main choice.
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        var open = new Button();
        open.Bind(ContentControl.ContentProperty, new Binding("IntroOpenText"));
        open.Bind(Button.CommandProperty, new Binding("OpenMemoryCommand"));
        buttons.Children.Add(open);
        var ok = new Button();
        ok.Classes.Add("accent");
        ok.Bind(ContentControl.ContentProperty, new Binding("IntroOkText"));
        ok.Bind(Button.CommandProperty, new Binding("UnderstoodCommand"));
        buttons.Children.Add(ok);
        introPanel.Children.Add(buttons);
        intro.Child = introPanel;
        root.Children.Add(intro);

        return root;
    }
}
