/*
 * Builds the Agents page's whole control tree in code and sets it as the view's content. The tree
 * has a header with a title and a new-agent button, a scrolling body with agent cards and a skills
 * section, two editor overlays, and a stack of message bars. Text, commands, item sources and
 * visibility come from bindings against the inherited DataContext, so the view keeps no page state
 * of its own. All layers share one root Grid cell and draw in the order they are added. Named
 * controls go into a local NameScope, which is attached to the view and completed only after every
 * registration.
 */
namespace Bramenex.Ui.Views.Agents;

using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using Bramenex.Client.ViewModels.Agents;

public sealed partial class AgentsPageView : UserControl
{
    /// <summary>
    /// Each call creates a new tree and assigns it to Content. It also adds the page styles to
    /// Styles, so the name scope and styles are set up here rather than in markup.
    /// </summary>
    private void BuildLayout()
    {
        // The scope stays local until the end of the method, so lookups by these names work only
        // once the scope is attached below.
        var nameScope = new NameScope();
        Styles.Add(CreatePageStyles());

        // The Grid has no row or column definitions, so every child fills the same cell and
        // overlaps the others. Children added later draw over earlier ones.
        var root = new Grid();
        Content = root;

        // The header is docked to the top. The scroller is added last and fills the space left
        // over, because a DockPanel fills with its last child by default.
        var page = new DockPanel();
        root.Children.Add(page);

        // The star column gives the title all spare width, which pushes the auto-sized button to
        // the right edge.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(28, 24, 28, 12)
        };
        DockPanel.SetDock(header, Dock.Top);
        page.Children.Add(header);

        var pageTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        pageTitle.Classes.Add("pageTitle");
        pageTitle.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(pageTitle);

        // Setting Name alone does not register the button when it is built in code, so it is also
        // registered in the scope explicitly.
        var newAgentButton = new Button { Name = "NewAgentButton" };
        nameScope.Register("NewAgentButton", newAgentButton);
        Grid.SetColumn(newAgentButton, 1);
        newAgentButton.Classes.Add("accent");
        newAgentButton.Bind(Button.CommandProperty, new Binding("NewAgentCommand"));
        newAgentButton.Bind(ToolTip.TipProperty, new Binding("NewAgentText"));
        // The same text feeds the tooltip and the automation name, so assistive tools get a label
        // that matches the visible caption.
        newAgentButton.Bind(AutomationProperties.NameProperty, new Binding("NewAgentText"));
        header.Children.Add(newAgentButton);

        var newAgentContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        newAgentButton.Content = newAgentContent;
        newAgentContent.Children.Add(new FASymbolIcon { Symbol = FASymbol.Add, FontSize = 16 });
        var newAgentText = new TextBlock();
        newAgentText.Bind(TextBlock.TextProperty, new Binding("NewAgentText"));
        newAgentContent.Children.Add(newAgentText);

        var scroller = new ScrollViewer();
        page.Children.Add(scroller);

        var sections = new StackPanel { Margin = new Thickness(28, 0, 28, 28), Spacing = 32 };
        scroller.Content = sections;

        var agentCards = new ItemsControl { Name = "AgentCards" };
        nameScope.Register("AgentCards", agentCards);
        agentCards.Bind(ItemsControl.ItemsSourceProperty, new Binding("Agents"));
        agentCards.ItemsPanel = AgentsItemsPanel;
        // This template matches only AgentCard items. The builder ignores both arguments, and each
        // card reads its data from the item the ItemsControl sets as its DataContext.
        agentCards.ItemTemplate = new FuncDataTemplate<AgentCard>((_, _) => BuildAgentCard());
        sections.Children.Add(agentCards);

        // The MaxWidth of 860 with left alignment stops the skills section from stretching across
        // wide windows.
        var skillsSection = new StackPanel
        {
            Spacing = 12,
            MaxWidth = 860,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        sections.Children.Add(skillsSection);

        var skillsHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        skillsSection.Children.Add(skillsHeader);

        var skillsTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        skillsTitle.Classes.Add("subtitle");
        skillsTitle.Bind(TextBlock.TextProperty, new Binding("SkillsTitle"));
        skillsHeader.Children.Add(skillsTitle);

        var skillActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        Grid.SetColumn(skillActions, 1);
        skillsHeader.Children.Add(skillActions);

        var importSkillButton = new Button { Name = "ImportSkillButton" };
        nameScope.Register("ImportSkillButton", importSkillButton);
        importSkillButton.Bind(ContentControl.ContentProperty, new Binding("ImportText"));
        importSkillButton.Bind(Button.CommandProperty, new Binding("ImportSkillCommand"));
        skillActions.Children.Add(importSkillButton);

        var newSkillButton = new Button { Name = "NewSkillButton" };
        nameScope.Register("NewSkillButton", newSkillButton);
        newSkillButton.Bind(Button.CommandProperty, new Binding("NewSkillCommand"));
        newSkillButton.Bind(AutomationProperties.NameProperty, new Binding("NewSkillText"));
        skillActions.Children.Add(newSkillButton);

        var newSkillContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        newSkillButton.Content = newSkillContent;
        newSkillContent.Children.Add(new FASymbolIcon { Symbol = FASymbol.Add, FontSize = 14 });
        var newSkillText = new TextBlock();
        newSkillText.Bind(TextBlock.TextProperty, new Binding("NewSkillText"));
        newSkillContent.Children.Add(newSkillText);

        var skillsDescription = new TextBlock();
        skillsDescription.Classes.Add("body");
        skillsDescription.Bind(TextBlock.TextProperty, new Binding("SkillsIntro"));
        skillsSection.Children.Add(skillsDescription);

        // A local Padding of 0 takes precedence over any padding the card class sets, so rows can
        // run to the card edges. When HasSkills is false, the card is hidden and only the header
        // and intro remain.
        var skillsCard = new Border { Padding = new Thickness(0) };
        skillsCard.Classes.Add("card");
        skillsCard.Bind(Visual.IsVisibleProperty, new Binding("HasSkills"));
        skillsSection.Children.Add(skillsCard);

        var skillRows = new ItemsControl { Name = "SkillRows" };
        nameScope.Register("SkillRows", skillRows);
        skillRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Skills"));
        skillRows.ItemTemplate = new FuncDataTemplate<SkillRow>((_, _) => CreateSkillRowView());
        skillsCard.Child = skillRows;

        // IsNotNull makes the whole overlay visible only while AgentEditor holds a value. The
        // scrim and the card inside it are then shown or hidden together.
        var agentEditorOverlay = new Panel();
        agentEditorOverlay.Bind(Visual.IsVisibleProperty, new Binding("AgentEditor") { Converter = ObjectConverters.IsNotNull });
        root.Children.Add(agentEditorOverlay);

        var agentEditorScrim = new Border();
        // The scrim's background comes from the BramenexScrim resource through an observable, so it
        // follows changes to that resource. Because it has a background, it takes pointer input
        // meant for the page beneath.
        agentEditorScrim.Bind(Border.BackgroundProperty, agentEditorScrim.GetResourceObservable("BramenexScrim"));
        agentEditorOverlay.Children.Add(agentEditorScrim);

        // The card is centred at a fixed width of 580. Its 24-unit top and bottom margins keep it
        // clear of the window edges when the window is short.
        var agentEditorCard = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 580,
            Margin = new Thickness(0, 24, 0, 24),
            Padding = new Thickness(0),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            CornerRadius = new CornerRadius(10)
        };
        agentEditorCard.Classes.Add("card");
        agentEditorOverlay.Children.Add(agentEditorCard);

        var agentEditor = new AgentEditorView();
        // The editor view takes the AgentEditor object as its DataContext, so its own bindings
        // resolve against that object and not against the page.
        agentEditor.Bind(StyledElement.DataContextProperty, new Binding("AgentEditor"));
        agentEditorCard.Child = agentEditor;

        // This overlay is added after the agent editor overlay. If both editors are non-null at
        // once, the skill editor draws on top.
        var skillEditorOverlay = new Panel();
        skillEditorOverlay.Bind(Visual.IsVisibleProperty, new Binding("SkillEditor") { Converter = ObjectConverters.IsNotNull });
        root.Children.Add(skillEditorOverlay);

        var skillEditorScrim = new Border();
        // The scrim works like the agent editor's and follows the same BramenexScrim resource.
        skillEditorScrim.Bind(Border.BackgroundProperty, skillEditorScrim.GetResourceObservable("BramenexScrim"));
        skillEditorOverlay.Children.Add(skillEditorScrim);

        // This card matches the agent editor card except that it is 620 wide.
        var skillEditorCard = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 620,
            Margin = new Thickness(0, 24, 0, 24),
            Padding = new Thickness(0),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            CornerRadius = new CornerRadius(10)
        };
        skillEditorCard.Classes.Add("card");
        skillEditorOverlay.Children.Add(skillEditorCard);

        var skillEditor = new SkillEditorView();
        skillEditor.Bind(StyledElement.DataContextProperty, new Binding("SkillEditor"));
        skillEditorCard.Child = skillEditor;

        // The bars are added to the root last, so they draw above the page and both editor
        // overlays. The top margin of 72 and MaxWidth of 720 keep them in a narrow band near the
        // top.
        var bars = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(28, 72, 28, 0),
            Spacing = 8,
            MaxWidth = 720
        };
        root.Children.Add(bars);

        var alertBar = new FAInfoBar { Name = "AlertBar", Severity = FAInfoBarSeverity.Error };
        nameScope.Register("AlertBar", alertBar);
        // IsOpen and IsVisible share the same null test, so a null Alert both closes and
        // hides the bar. A non-null message opens it.
        alertBar.Bind(FAInfoBar.IsOpenProperty, new Binding("Alert") { Converter = ObjectConverters.IsNotNull });
        alertBar.Bind(Visual.IsVisibleProperty, new Binding("Alert") { Converter = ObjectConverters.IsNotNull });
        alertBar.Bind(FAInfoBar.MessageProperty, new Binding("Alert"));
        // The close button runs DismissAlertCommand. The bar's open and visible state still follow
        // the Alert value through the bindings above.
        alertBar.IsClosable = true;
        alertBar.Bind(FAInfoBar.CloseButtonCommandProperty, new Binding("DismissAlertCommand"));
        bars.Children.Add(alertBar);

        // This bar follows the alert bar pattern with Success severity, and is driven by Notice
        // and DismissNoticeCommand.
        var noticeBar = new FAInfoBar { Name = "NoticeBar", Severity = FAInfoBarSeverity.Success };
        nameScope.Register("NoticeBar", noticeBar);
        noticeBar.Bind(FAInfoBar.IsOpenProperty, new Binding("Notice") { Converter = ObjectConverters.IsNotNull });
        noticeBar.Bind(Visual.IsVisibleProperty, new Binding("Notice") { Converter = ObjectConverters.IsNotNull });
        noticeBar.Bind(FAInfoBar.MessageProperty, new Binding("Notice"));
        noticeBar.IsClosable = true;
        noticeBar.Bind(FAInfoBar.CloseButtonCommandProperty, new Binding("DismissNoticeCommand"));
        bars.Children.Add(noticeBar);

        // The scope is attached only after all registrations. Complete then marks it finished, so
        // names must be registered before this point.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
