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
    /// Every binding path is a string resolved against the turn's view model, so renaming a
    /// property there breaks only at run time.
    /// </summary>
    private static Control BuildTurnActivity()
    {
        var root = new StackPanel { Spacing = 8 };

        var expand = new ExpandButton();
        expand.Classes.Add("steps");
        expand.Bind(Button.CommandProperty, new Binding("ToggleStepsCommand"));
        expand.Bind(Visual.IsVisibleProperty, new Binding("HasSteps"));
        expand.Bind(ExpandButton.IsExpandedProperty, new Binding("StepsExpanded"));
        expand.Bind(ToolTip.TipProperty, new Binding("StepsToolTip"));
        expand.Bind(AutomationProperties.NameProperty, new Binding("StepsAutomationName"));
        expand.Bind(AutomationProperties.HelpTextProperty, new Binding("StepsHelpText"));

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };

        var headerRing = new ProgressRing
        {
            IsIndeterminate = true,
            Width = 12,
            Height = 12,
        };
        headerRing.Bind(Visual.IsVisibleProperty, new Binding("IsWorking"));
        header.Children.Add(headerRing);

        var warning = new SymbolIcon
        {
            Symbol = Symbol.Important,
            FontSize = 13,
        };
        // The brush is looked up as a live resource, so the icon follows theme switches; a
        // one-time lookup would keep the old colour.
        warning.Bind(FAIconElement.ForegroundProperty, warning.GetResourceObservable("BramenexWarn"));
        warning.Bind(Visual.IsVisibleProperty, new Binding("HasWarnings"));
        header.Children.Add(warning);

        var summary = new TextBlock();
        summary.Classes.Add("explaining");
        summary.Bind(TextBlock.TextProperty, new Binding("StepsSummary"));
        summary.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(summary);

        var chevron = new SymbolIcon();
        chevron.Bind(SymbolIcon.SymbolProperty, new Binding("StepsExpanded") { Converter = ChatConverters.Chevron });
        chevron.FontSize = 11;
        chevron.Bind(FAIconElement.ForegroundProperty, chevron.GetResourceObservable("BramenexText2"));
        chevron.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(chevron);

        expand.Content = header;
        root.Children.Add(expand);

        // This ring sits outside the toggle, so it still shows while HasSteps is false and the
        // whole header, its own ring included, is hidden.
        var pendingRing = new ProgressRing
        {
            IsIndeterminate = true,
            Width = 12,
            Height = 12,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        pendingRing.Bind(Visual.IsVisibleProperty, new Binding("IsPending"));
        root.Children.Add(pendingRing);

        var stepsBorder = new Border();
        stepsBorder.Classes.Add("stepsOpen");
        // StepsExpanded drives the toggle state, this panel and the chevron together, so all three
        // stay in step.
        stepsBorder.Bind(Visual.IsVisibleProperty, new Binding("StepsExpanded"));

        var steps = new ItemsControl();
        steps.Bind(ItemsControl.ItemsSourceProperty, new Binding("StepItems"));
        steps.ItemsPanel = new FuncTemplate<Panel?>(BuildStepsItemsPanel);
        // StepItems holds mixed items, and the template is picked by item type: notes and step
        // lines render differently.
        steps.DataTemplates.Add(new FuncDataTemplate<ThinkingNoteViewModel>((_, _) => BuildThinkingNote()));
        steps.DataTemplates.Add(new FuncDataTemplate<StepLineViewModel>((_, _) => BuildStepLine()));
        stepsBorder.Child = steps;
        root.Children.Add(stepsBorder);

        var notes = new ItemsControl();
        notes.Bind(ItemsControl.ItemsSourceProperty, new Binding("Notes"));
        notes.ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildNote());
        root.Children.Add(notes);

        var memory = new ItemsControl();
        memory.Bind(ItemsControl.ItemsSourceProperty, new Binding("MemoryLines"));
        memory.ItemTemplate = new FuncDataTemplate<MemoryLineViewModel>((_, _) => BuildMemoryLine());
        root.Children.Add(memory);

        var approvalsGrid = new Grid();
        // The star column shrinks with narrow windows but stops at 620, so approval cards never
        // stretch wider than that.
        approvalsGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star),
            MaxWidth = 620,
        });

        var approvals = new ItemsControl();
        approvals.Bind(ItemsControl.ItemsSourceProperty, new Binding("Approvals"));
        approvals.ItemsPanel = new FuncTemplate<Panel?>(BuildApprovalsItemsPanel);
        approvals.ItemTemplate = new FuncDataTemplate<ApprovalViewModel>((_, _) => BuildApproval());
        approvalsGrid.Children.Add(approvals);
        root.Children.Add(approvalsGrid);

        return root;
    }
}
