/*
 * Builds the agent editor's control tree in code and binds its controls by property name to the
 * DataContext, which supplies text, commands, visibility and enabled state. Named controls are
 * registered in a NameScope that is attached to the view once the tree is complete.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Agents;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Agents;

/// <summary>
/// New-agent form: name, description, model, effort, instructions,
/// working folder, connectors, skills and run mode, with the actions
/// bar docked at the bottom.
/// </summary>
public sealed partial class AgentEditorView : UserControl
{
    /// <summary>
    /// The `null!` initializers only silence nullable warnings; InitializeComponent assigns each of
    /// these fields.
    /// </summary>
    private Button DeleteButton = null!;
    private Button SaveButton = null!;
    private TextBox NameBox = null!;
    private ComboBox ModelBox = null!;
    private ComboBox EffortBox = null!;
    private TextBox InstructionsBox = null!;
    private TextBlock FolderText = null!;
    private ItemsControl Connectors = null!;
    private ItemsControl Skills = null!;
    private RadioButton ManualRadio = null!;
    private RadioButton AutoRadio = null!;

    public AgentEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The NameScope is attached and completed last, after every named control has been registered.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Bind(DialogUx.CancelCommandProperty, new Binding("CancelCommand"));
        Styles.Add(CreateEditorStyles());

        var root = new DockPanel { MaxHeight = 700 };
        Content = root;

        // Actions bar: Delete on the left, Cancel / Save on the right.
        var actionsBar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(24, 12, 24, 20),
        };
        DockPanel.SetDock(actionsBar, Dock.Bottom);
        root.Children.Add(actionsBar);

        DeleteButton = new Button
        {
            Name = "DeleteButton",
            [!ContentControl.ContentProperty] = new Binding("DeleteText"),
            [!Button.CommandProperty] = new Binding("DeleteCommand"),
            [!Visual.IsVisibleProperty] = new Binding("CanDelete"),
            [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("BramenexDanger"),
        };
        nameScope.Register("DeleteButton", DeleteButton);
        actionsBar.Children.Add(DeleteButton);

        var actionButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        Grid.SetColumn(actionButtons, 2);
        actionsBar.Children.Add(actionButtons);

        actionButtons.Children.Add(new Button
        {
            [!ContentControl.ContentProperty] = new Binding("CancelText"),
            [!Button.CommandProperty] = new Binding("CancelCommand"),
            IsCancel = true,
            MinWidth = 96,
        });

        SaveButton = new Button
        {
            Name = "SaveButton",
            Classes = { "accent" },
            [!ContentControl.ContentProperty] = new Binding("SaveText"),
            [!Button.CommandProperty] = new Binding("SaveCommand"),
            IsDefault = true,
            [!InputElement.IsEnabledProperty] = new Binding("CanSave"),
            MinWidth = 96,
        };
        nameScope.Register("SaveButton", SaveButton);
        actionButtons.Children.Add(SaveButton);

        // Scrolling body.
        var scroller = new ScrollViewer();
        root.Children.Add(scroller);

        var body = new StackPanel
        {
            Spacing = 14,
            Margin = new Thickness(24, 20, 24, 4),
        };
        scroller.Content = body;

        body.Children.Add(new TextBlock
        {
            Classes = { "subtitle" },
            [!TextBlock.TextProperty] = new Binding("Heading"),
            TextTrimming = TextTrimming.CharacterEllipsis,
        });

        body.Children.Add(new FAInfoBar
        {
            Severity = FAInfoBarSeverity.Informational,
            IsClosable = false,
            [!FAInfoBar.IsOpenProperty] = new Binding("Locked"),
            [!Visual.IsVisibleProperty] = new Binding("Locked"),
            [!FAInfoBar.MessageProperty] = new Binding("LockedText"),
        });

        // Tile and name.
        var nameRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 12,
        };
        body.Children.Add(nameRow);

        nameRow.Children.Add(new AgentTile
        {
            [!AgentTile.HueProperty] = new Binding("Hue"),
            [!AgentTile.LetterProperty] = new Binding("Letter"),
            [!AgentTile.IsBuiltinProperty] = new Binding("IsBuiltin"),
            Side = 44,
            VerticalAlignment = VerticalAlignment.Center,
        });

        NameBox = new TextBox
        {
            Name = "NameBox",
            [Grid.ColumnProperty] = 1,
            [!TextBox.TextProperty] = new Binding("Name"),
            [!TextBox.WatermarkProperty] = new Binding("NameLabel"),
            [!InputElement.IsEnabledProperty] = new Binding("Unlocked"),
            [!AutomationProperties.NameProperty] = new Binding("NameLabel"),
            MaxLength = 200,
            VerticalAlignment = VerticalAlignment.Center,
        };
        nameScope.Register("NameBox", NameBox);
        nameRow.Children.Add(NameBox);

        body.Children.Add(new TextBox
        {
            [!TextBox.TextProperty] = new Binding("Description"),
            [!TextBox.WatermarkProperty] = new Binding("DescriptionPrompt"),
            [!AutomationProperties.NameProperty] = new Binding("DescriptionPrompt"),
            [!InputElement.IsEnabledProperty] = new Binding("Unlocked"),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 56,
            MaxHeight = 110,
        });

        // Model.
        var modelRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            [!Visual.IsVisibleProperty] = new Binding("HasModels"),
        };
        body.Children.Add(modelRow);

        modelRow.Children.Add(new TextBlock
        {
            Classes = { "text" },
            [!TextBlock.TextProperty] = new Binding("ModelLabel"),
            VerticalAlignment = VerticalAlignment.Center,
        });

        ModelBox = new ComboBox
        {
            Name = "ModelBox",
            [Grid.ColumnProperty] = 1,
            [!ItemsControl.ItemsSourceProperty] = new Binding("ModelChoices"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("Model"),
            DisplayMemberBinding = new Binding("Label"),
            MinWidth = 260,
            MaxWidth = 320,
            [!InputElement.IsEnabledProperty] = new Binding("Unlocked"),
            [!AutomationProperties.NameProperty] = new Binding("ModelLabel"),
        };
        nameScope.Register("ModelBox", ModelBox);
        modelRow.Children.Add(ModelBox);

        // Effort.
        var effortRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            [!Visual.IsVisibleProperty] = new Binding("ShowEffort"),
        };
        body.Children.Add(effortRow);

        effortRow.Children.Add(new TextBlock
        {
            Classes = { "text" },
            [!TextBlock.TextProperty] = new Binding("EffortLabel"),
            VerticalAlignment = VerticalAlignment.Center,
        });

        EffortBox = new ComboBox
        {
            Name = "EffortBox",
            [Grid.ColumnProperty] = 1,
            [!ItemsControl.ItemsSourceProperty] = new Binding("EffortChoices"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("Effort"),
            DisplayMemberBinding = new Binding("Label"),
            MinWidth = 260,
            [!AutomationProperties.NameProperty] = new Binding("EffortLabel"),
        };
        nameScope.Register("EffortBox", EffortBox);
        effortRow.Children.Add(EffortBox);

        // Instructions.
        var instructionsSection = new StackPanel { Spacing = 6 };
        body.Children.Add(instructionsSection);

        instructionsSection.Children.Add(new TextBlock
        {
            Classes = { "section" },
            [!TextBlock.TextProperty] = new Binding("InstructionsHeader"),
        });

        InstructionsBox = new TextBox
        {
            Name = "InstructionsBox",
            [!TextBox.TextProperty] = new Binding("Instructions"),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 140,
            MaxHeight = 300,
            [!InputElement.IsEnabledProperty] = new Binding("Unlocked"),
            [!AutomationProperties.NameProperty] = new Binding("InstructionsHeader"),
        };
        nameScope.Register("InstructionsBox", InstructionsBox);
        instructionsSection.Children.Add(InstructionsBox);

        // Working folder.
        var folderSection = new StackPanel { Spacing = 6 };
        body.Children.Add(folderSection);

        var folderCard = new Border
        {
            Classes = { "card" },
            Padding = new Thickness(14, 10, 14, 10),
        };
        folderSection.Children.Add(folderCard);

        var folderRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 12,
        };
        folderCard.Child = folderRow;

        folderRow.Children.Add(new TextBlock
        {
            Classes = { "text" },
            [!TextBlock.TextProperty] = new Binding("FolderLabel"),
            VerticalAlignment = VerticalAlignment.Center,
        });

        FolderText = new TextBlock
        {
            Name = "FolderText",
            [Grid.ColumnProperty] = 1,
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding("FolderText"),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.PrefixCharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        nameScope.Register("FolderText", FolderText);
        folderRow.Children.Add(FolderText);

        var folderButtons = new StackPanel
        {
            [Grid.ColumnProperty] = 2,
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        folderRow.Children.Add(folderButtons);

        folderButtons.Children.Add(new Button
        {
            [!ContentControl.ContentProperty] = new Binding("ChooseFolderText"),
            [!Button.CommandProperty] = new Binding("ChooseFolderCommand"),
        });

        folderButtons.Children.Add(new Button
        {
            [!ContentControl.ContentProperty] = new Binding("RemoveFolderText"),
            [!Button.CommandProperty] = new Binding("RemoveFolderCommand"),
            [!Visual.IsVisibleProperty] = new Binding("HasFolder"),
        });

        folderSection.Children.Add(new TextBlock
        {
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding("FolderFooter"),
            Margin = new Thickness(2, 0, 0, 0),
        });

        // Without connectors: where to set them up, with its link.
        var sourceRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            [!Visual.IsVisibleProperty] = new Binding("NoConnectors"),
        };
        body.Children.Add(sourceRow);

        sourceRow.Children.Add(new TextBlock
        {
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding("NoConnectorsText"),
            VerticalAlignment = VerticalAlignment.Center,
        });

        sourceRow.Children.Add(new HyperlinkButton
        {
            Classes = { "link" },
            [!ContentControl.ContentProperty] = new Binding("NoConnectorsLink"),
            [!Button.CommandProperty] = new Binding("OpenConnectorsCommand"),
            FontSize = 12.5,
        });

        // Connectors.
        var connectorsSection = new StackPanel
        {
            Spacing = 6,
            [!Visual.IsVisibleProperty] = new Binding("HasConnectors"),
        };
        body.Children.Add(connectorsSection);

        connectorsSection.Children.Add(new TextBlock
        {
            Classes = { "section" },
            [!TextBlock.TextProperty] = new Binding("ConnectorsHeader"),
        });

        var connectorsCard = new Border
        {
            Classes = { "card" },
            Padding = new Thickness(14, 6, 14, 6),
        };
        connectorsSection.Children.Add(connectorsCard);

        Connectors = new ItemsControl
        {
            Name = "Connectors",
            [!ItemsControl.ItemsSourceProperty] = new Binding("Connectors"),
            ItemTemplate = new FuncDataTemplate<ToggleRow>((_, _) => BuildConnectorRow()),
        };
        nameScope.Register("Connectors", Connectors);
        connectorsCard.Child = Connectors;

        // Skills.
        var skillsSection = new StackPanel
        {
            Spacing = 6,
            [!Visual.IsVisibleProperty] = new Binding("ShowSkills"),
        };
        body.Children.Add(skillsSection);

        skillsSection.Children.Add(new TextBlock
        {
            Classes = { "section" },
            [!TextBlock.TextProperty] = new Binding("SkillsHeader"),
        });

        var skillsCard = new Border
        {
            Classes = { "card" },
            Padding = new Thickness(14, 6, 14, 6),
        };
        skillsSection.Children.Add(skillsCard);

        var skillsList = new StackPanel();
        skillsCard.Child = skillsList;

        skillsList.Children.Add(new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("MissingSkills"),
            ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildSkillNoteRow()),
        });

        Skills = new ItemsControl
        {
            Name = "Skills",
            [!ItemsControl.ItemsSourceProperty] = new Binding("Skills"),
            ItemTemplate = new FuncDataTemplate<ToggleRow>((_, _) => BuildOptionItem()),
        };
        nameScope.Register("Skills", Skills);
        skillsList.Children.Add(Skills);

        skillsSection.Children.Add(new TextBlock
        {
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding("SkillsFooter"),
            Margin = new Thickness(2, 0, 0, 0),
        });

        // Run mode.
        var modeSection = new StackPanel { Spacing = 6 };
        body.Children.Add(modeSection);

        var modeRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };
        modeSection.Children.Add(modeRow);

        modeRow.Children.Add(new TextBlock
        {
            Classes = { "text" },
            [!TextBlock.TextProperty] = new Binding("ModeLabel"),
            VerticalAlignment = VerticalAlignment.Center,
        });

        var modeChoices = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Orientation = Orientation.Horizontal,
            Spacing = 16,
        };
        modeRow.Children.Add(modeChoices);

        ManualRadio = new RadioButton
        {
            Name = "ManualRadio",
            GroupName = "AgentMode",
            [!ContentControl.ContentProperty] = new Binding("ManualText"),
            [!ToggleButton.IsCheckedProperty] = new Binding("IsManual"),
        };
        nameScope.Register("ManualRadio", ManualRadio);
        modeChoices.Children.Add(ManualRadio);

        AutoRadio = new RadioButton
        {
            Name = "AutoRadio",
            GroupName = "AgentMode",
            [!ContentControl.ContentProperty] = new Binding("AutoText"),
            [!ToggleButton.IsCheckedProperty] = new Binding("IsAuto"),
        };
        nameScope.Register("AutoRadio", AutoRadio);
        modeChoices.Children.Add(AutoRadio);

        modeSection.Children.Add(new TextBlock
        {
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding("ModeFooter"),
            Margin = new Thickness(2, 0, 0, 0),
        });

        // Error banner.
        body.Children.Add(new FAInfoBar
        {
            Severity = FAInfoBarSeverity.Error,
            IsClosable = false,
            [!FAInfoBar.IsOpenProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
            [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
            [!FAInfoBar.MessageProperty] = new Binding("Error"),
        });

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
