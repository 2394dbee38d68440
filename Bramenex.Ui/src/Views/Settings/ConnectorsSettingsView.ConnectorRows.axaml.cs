/*
 * Builds, in code rather than markup, the controls for one connector row and for each tool row
 * inside it. Every control is bound by property path to the item it is templated for.
 * BuildConnectorTemplate wraps BuildConnectorRow in a FuncDataTemplate for ConnectorRow items, and
 * each row's tool list uses BuildToolRow as the item template for its ToolRow items. Row buttons
 * take their label, accessible name and visibility from the row, but their command from the
 * enclosing UserControl's DataContext, and they pass the row itself as the parameter. Each
 * template call creates fresh controls, so no control is shared between rows.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Settings;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class ConnectorsSettingsView : UserControl
{
    /// <summary>
    ///     Ligne d'un service connectable : logo, nom, boutons d'action, état
    ///     en cours, message d'état et liste repliable des outils exposés.
    /// </summary>
    private Control BuildConnectorRow()
    {
        var row = new Border();
        row.Classes.Add("row");
        // Binding Enabled on the outer Border means a false value also disables every descendant,
        // including the action buttons and the tool pickers.
        row.Bind(InputElement.IsEnabledProperty, new Binding("Enabled"));

        var content = new StackPanel { Spacing = 4 };
        row.Child = content;

        // The logo and the action buttons size to their content. The name takes the remaining
        // width, so a long name cannot push the buttons out of view.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 12
        };
        content.Children.Add(header);

        var logo = new ServiceLogo();
        header.Children.Add(logo);
        logo.Bind(ServiceLogo.KeyProperty, new Binding("Logo"));
        logo.BindClass("mail", new Binding("IsMailbox"), null);
        // The Raw view keeps the logo out of the control and content trees that assistive tools
        // read, so the row is announced by its name text.
        AutomationProperties.SetAccessibilityView(logo, AccessibilityView.Raw);

        var name = new TextBlock();
        header.Children.Add(name);
        Grid.SetColumn(name, 1);
        name.Classes.Add("text");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.VerticalAlignment = VerticalAlignment.Center;

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        header.Children.Add(actions);
        Grid.SetColumn(actions, 2);
        // The row shows whichever of these buttons have a true visibility flag, always in this
        // fixed left-to-right order.
        actions.Children.Add(CreateRowAction("CancelText", "CancelName", "ShowCancel", "CancelSignInCommand", false));
        // Reopen and Sign in run the same SignInCommand. Only the label and the visibility
        // flag differ, and only Sign in gets the accent style.
        actions.Children.Add(CreateRowAction("ReopenText", "ReopenName", "ShowReopen", "SignInCommand", false));
        actions.Children.Add(CreateRowAction("SignInText", "SignInName", "ShowSignIn", "SignInCommand", true));
        actions.Children.Add(CreateRowAction("RetryText", "RetryName", "ShowRetry", "RetryCommand", false));
        actions.Children.Add(CreateRowAction("RemoveText", "RemoveName", "ShowRemove", "RemoveCommand", false));

        var busy = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        content.Children.Add(busy);
        busy.Bind(Visual.IsVisibleProperty, new Binding("ShowWaiting"));
        // The 32-unit left indent matches the status line below, so the waiting message and the
        // status message line up.
        busy.Margin = new Thickness(32, 0, 0, 0);
        busy.Children.Add(new FAProgressRing { IsIndeterminate = true, Width = 14, Height = 14 });
        var busyText = new TextBlock();
        busy.Children.Add(busyText);
        busyText.Classes.Add("explaining");
        busyText.Bind(TextBlock.TextProperty, new Binding("WaitingText"));

        var status = new TextBlock();
        content.Children.Add(status);
        status.Classes.Add("explaining");
        // The danger and warn classes follow IsError and IsWarning independently of each other.
        status.BindClass("danger", new Binding("IsError"), null);
        status.BindClass("warn", new Binding("IsWarning"), null);
        status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        status.Bind(Visual.IsVisibleProperty, new Binding("ShowStatus"));
        status.Margin = new Thickness(32, 0, 0, 0);
        // "+tnum" turns on tabular figures, so every digit has the same width and changing numbers
        // in the status text do not shift their neighbours.
        status.FontFeatures = new FontFeatureCollection { FontFeature.Parse("+tnum") };

        var tools = new Expander();
        content.Children.Add(tools);
        tools.Bind(Visual.IsVisibleProperty, new Binding("HasTools"));
        tools.Margin = new Thickness(24, 2, 0, 0);
        tools.Padding = new Thickness(8, 4);
        // A transparent background and zero border let the expander blend into the row instead of
        // drawing its own box.
        tools.Background = Brushes.Transparent;
        tools.BorderThickness = new Thickness(0);
        tools.HorizontalAlignment = HorizontalAlignment.Stretch;

        var toolsHeader = new TextBlock();
        tools.Header = toolsHeader;
        toolsHeader.Classes.Add("explaining");
        toolsHeader.Bind(TextBlock.TextProperty, new Binding("ToolsHeader"));

        var toolsContent = new StackPanel { Spacing = 6 };
        tools.Content = toolsContent;

        var toolsHint = new TextBlock();
        toolsContent.Children.Add(toolsHint);
        toolsHint.Classes.Add("explaining");
        toolsHint.Bind(TextBlock.TextProperty, new Binding("PermissionsText"));
        toolsHint.TextWrapping = TextWrapping.Wrap;

        var toolList = new ItemsControl();
        toolsContent.Children.Add(toolList);
        toolList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tools"));
        // The template ignores its arguments because every value reaches the tool row through
        // bindings on its DataContext, the ToolRow item.
        toolList.ItemTemplate = new FuncDataTemplate<ToolRow>((_, _) => BuildToolRow());

        return row;
    }

    /// <summary>
    ///     Bouton d'action d'une ligne : libellé, nom accessible et visibilité
    ///     viennent de la ligne, la commande de la page, avec la ligne en paramètre.
    /// </summary>
    private static Button CreateRowAction(string content, string automationName, string isVisible, string command, bool accent)
    {
        var button = new Button();
        // Only the primary action (Sign in) is styled as accent.
        if (accent)
        {
            button.Classes.Add("accent");
        }

        // These strings are property paths on the row item, not literal text. For example,
        // "SignInText" binds the label to the row's SignInText value.
        button.Bind(ContentControl.ContentProperty, new Binding(content));
        button.Bind(AutomationProperties.NameProperty, new Binding(automationName));
        button.Bind(Visual.IsVisibleProperty, new Binding(isVisible));
        // The relative source walks up to the nearest UserControl ancestor, such as this view. The
        // command is then looked up on that control's DataContext rather than on the row item.
        button.Bind(Button.CommandProperty, new Binding($"DataContext.{command}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // An empty Binding yields the button's own DataContext, which is the row item, so the page
        // command learns which connector was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }

    /// <summary>A connected service's row, for the linked-connectors list.</summary>
    private IDataTemplate BuildConnectorTemplate() =>
        new FuncDataTemplate<ConnectorRow>((_, _) => BuildConnectorRow());

    /// <summary>
    /// One tool: its name, what it does, a note when it changes things, and the permission
    /// picker. Picking writes through the row's Selected, which asks the page to save it.
    /// </summary>
    private static Control BuildToolRow()
    {
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        name.Classes.Add("text");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var changes = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        changes.Classes.Add("chip");
        changes.Bind(TextBlock.TextProperty, new Binding("ChangesText"));
        changes.Bind(ToolTip.TipProperty, new Binding("ChangesHelp"));
        // The chip appears only when Changes is true, and ChangesHelp explains it in a tooltip.
        changes.Bind(Visual.IsVisibleProperty, new Binding("Changes"));

        var description = new TextBlock { TextWrapping = TextWrapping.Wrap };
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));

        var details = new StackPanel { Spacing = 2 };
        // The name and the chip sit on one line, with the description wrapping underneath.
        details.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { name, changes } });
        details.Children.Add(description);

        var picker = new ComboBox { MinWidth = 150, VerticalAlignment = VerticalAlignment.Top };
        // The picker sits in the Auto column while the details fill the star column. A long
        // description therefore wraps instead of pushing the picker aside.
        Grid.SetColumn(picker, 1);
        picker.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
        // SelectedItem binds two-way by default, so choosing an option writes back to the tool
        // row's Selected.
        picker.Bind(Avalonia.Controls.Primitives.SelectingItemsControl.SelectedItemProperty, new Binding("Selected"));
        // This is the tool's own Enabled flag. The picker also stays disabled whenever the
        // enclosing connector row is disabled.
        picker.Bind(InputElement.IsEnabledProperty, new Binding("Enabled"));
        // Using the tool name as the picker's accessible name tells screen-reader users which
        // tool's permission they are changing.
        picker.Bind(AutomationProperties.NameProperty, new Binding("Name"));

        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Children = { details, picker },
        };
    }
}
