/*
 * Builds the connectors settings screen entirely in code, and holds no state of its own: every
 * text, visibility, enabled flag and command comes from a binding by property name against the
 * DataContext. BuildLayout sets up a name scope, a style and a shared item template. It then
 * builds a vertical column: team note, the linked-connectors card, an error bar, suggestions and
 * the add panel. The add panel switches between the catalogue picker, the custom-service fields
 * and the mail fields through the ShowList, ShowOther and ShowMail bindings. The static helpers below
 * stamp out fields, error bars, bordered groups and service rows, so each piece repeats the same
 * binding pattern.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class ConnectorsSettingsView : UserControl
{
    /// <summary>
    /// Each call adds another style to Styles and adds the Service key to Resources again, so it is
    /// meant to build the view once per instance.
    /// </summary>
    public ConnectorsSettingsView() => BuildLayout();

    private void BuildLayout()
    {
        // A fresh scope attached to this control; every named control below is registered into it
        // explicitly so it can be looked up by name, and Complete at the end closes it.
        var nameScope = new NameScope();
        NameScope.SetNameScope(this, nameScope);

        // Any ServiceLogo in this view carrying the mail class gets the mail symbol as its
        // fallback, without each instance setting it.
        var mailLogoStyle = new Style(x => x.OfType<ServiceLogo>().Class("mail"));
        mailLogoStyle.Setters.Add(new Setter(ServiceLogo.FallbackProperty, FASymbol.Mail));
        Styles.Add(mailLogoStyle);

        // Built once and stored under the Service key; the same template instance is reused for
        // the Found search results further down.
        IDataTemplate serviceTemplate = BuildServiceTemplate();
        Resources.Add("Service", serviceTemplate);

        // Text and visibility come from separate properties, so the note is hidden whenever
        // HasPolicy is false, whatever TeamNoteText holds.
        var teamNote = new TextBlock
        {
            Name = "TeamNote",
            Classes = { "explaining" },
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("TeamNoteText"),
            [!Visual.IsVisibleProperty] = new Binding("HasPolicy"),
        };
        nameScope.Register("TeamNote", teamNote);

        // Linked connectors use their own template, not the shared Service template used for
        // search results.
        var connectors = new ItemsControl
        {
            Name = "Connectors",
            ItemTemplate = BuildConnectorTemplate(),
            [!ItemsControl.ItemsSourceProperty] = new Binding("Rows"),
        };
        nameScope.Register("Connectors", connectors);

        var addConnector = new Button
        {
            Name = "AddConnector",
            [!ContentControl.ContentProperty] = new Binding("AddConnectorText"),
            [!Button.CommandProperty] = new Binding("StartAddingCommand"),
        };
        // Column 1 is the Auto column of the "*,Auto" grid below, so the hint text takes the spare
        // width and the button sits at the right.
        Grid.SetColumn(addConnector, 1);
        nameScope.Register("AddConnector", addConnector);

        // Zero padding lets each row inside set its own margins (16,14 for the empty text, 16,12
        // for the hint row) while the connector list runs edge to edge.
        var card = new Border
        {
            Classes = { "card" },
            Padding = new Thickness(0),
            Child = new StackPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        // The empty message shows only while IsEmpty is true.
                        Classes = { "explaining" },
                        Margin = new Thickness(16, 14),
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = new Binding("EmptyText"),
                        [!Visual.IsVisibleProperty] = new Binding("IsEmpty"),
                    },
                    connectors,
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        ColumnSpacing = 12,
                        Margin = new Thickness(16, 12),
                        [!Visual.IsVisibleProperty] = new Binding("!IsAdding"),
                        Children =
                        {
                            new TextBlock
                            {
                                // The hint row's grid binds to "!IsAdding", the negation, while
                                // the add panel binds to IsAdding, so the Add button and the add
                                // panel are never visible together.
                                Classes = { "explaining" },
                                VerticalAlignment = VerticalAlignment.Center,
                                TextWrapping = TextWrapping.Wrap,
                                [!TextBlock.TextProperty] = new Binding("FooterText"),
                            },
                            addConnector,
                        },
                    },
                },
            },
        };

        // The whole section, including its SuggestionError bar, is hidden when HasSuggestions is
        // false, so a suggestion error cannot show without suggestions.
        var suggestions = new StackPanel
        {
            Name = "Suggestions",
            Spacing = 8,
            Margin = new Thickness(0, 8, 0, 0),
            [!Visual.IsVisibleProperty] = new Binding("HasSuggestions"),
            Children =
            {
                new TextBlock
                {
                    // Heading text is bound, not fixed, so the view model supplies the wording.
                    Classes = { "heading" },
                    [!TextBlock.TextProperty] = new Binding("SuggestedText"),
                },
                new ItemsControl
                {
                    ItemsPanel = BuildSuggestionsPanel(),
                    ItemTemplate = BuildSuggestionTemplate(),
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Suggestions"),
                },
                CreateErrorBar("SuggestionError"),
            },
        };
        nameScope.Register("Suggestions", suggestions);

        // The mail row sets the Mail fallback directly on its logo and is shown only while
        // MailAllowed is true.
        var mailService = CreateServiceButton("MailService", new ServiceLogo { Fallback = FASymbol.Mail }, "MailText", "ChooseMailCommand");
        mailService[!Visual.IsVisibleProperty] = new Binding("MailAllowed");
        nameScope.Register("MailService", mailService);

        // The other-service row uses a ServiceLogo with no fallback set and is always visible
        // inside the picker.
        var otherService = CreateServiceButton("OtherService", new ServiceLogo(), "OtherText", "ChooseOtherCommand");
        nameScope.Register("OtherService", otherService);

        // CreateField returns an unnamed box, so the name is assigned here before registering; the
        // search box is disabled whenever CanLeave is false.
        var search = CreateField("Query", "SearchPlaceholder");
        search.Name = "Search";
        search[!InputElement.IsEnabledProperty] = new Binding("CanLeave");
        nameScope.Register("Search", search);

        // Search results reuse the shared Service template stored in Resources.
        var found = new ItemsControl
        {
            Name = "Found",
            ItemTemplate = serviceTemplate,
            [!ItemsControl.ItemsSourceProperty] = new Binding("Found"),
        };
        nameScope.Register("Found", found);

        // The scroll viewer caps the results at 200 high so long result lists scroll inside the
        // panel instead of stretching it; the bordered block hides when HasFound is false.
        var results = CreateHairlineBorder(new ScrollViewer
        {
            MaxHeight = 200,
            Content = found,
        });
        results[!Visual.IsVisibleProperty] = new Binding("HasFound");

        // Picker content, top to bottom: the mail and other rows, search box, spinner while
        // Searching, status text, no-results text, results and a closing note.
        var picker = new StackPanel
        {
            Spacing = 8,
            [!Visual.IsVisibleProperty] = new Binding("ShowList"),
            Children =
            {
                CreateHairlineBorder(new StackPanel { Children = { mailService, otherService } }),
                search,
                new FAProgressRing
                {
                    IsIndeterminate = true,
                    Width = 16,
                    Height = 16,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!Visual.IsVisibleProperty] = new Binding("Searching"),
                },
                new TextBlock
                {
                    Classes = { "explaining" },
                    [!TextBlock.TextProperty] = new Binding("SearchDownText"),
                    [!Visual.IsVisibleProperty] = new Binding("SearchDown"),
                },
                new TextBlock
                {
                    Classes = { "explaining" },
                    [!TextBlock.TextProperty] = new Binding("NothingFoundText"),
                    [!Visual.IsVisibleProperty] = new Binding("NothingFound"),
                },
                results,
                new TextBlock
                {
                    Classes = { "explaining" },
                    [!TextBlock.TextProperty] = new Binding("ListFooter"),
                },
            },
        };

        // Masks typed characters with the dot; the Text binding to NewKey still carries the plain
        // text to the view model.
        var newKey = CreateField("NewKey", "KeyPlaceholder");
        newKey.Name = "NewKey";
        newKey.PasswordChar = '●';
        nameScope.Register("NewKey", newKey);

        // Disabling the panel through CanLeave disables every field inside it, so the custom form
        // is locked as a group while busy.
        var otherFields = new StackPanel
        {
            Name = "OtherFields",
            Spacing = 8,
            [!Visual.IsVisibleProperty] = new Binding("ShowOther"),
            [!InputElement.IsEnabledProperty] = new Binding("CanLeave"),
            Children =
            {
                CreateField("NewName", "NamePlaceholder"),
                CreateField("NewAddress", "AddressPlaceholder"),
                newKey,
                new TextBlock
                {
                    Classes = { "explaining" },
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding("KeyHint"),
                },
            },
        };
        nameScope.Register("OtherFields", otherFields);

        // Masked the same way as the custom key field, with the hint also used as its accessible
        // name.
        var mailPassword = CreateField("MailPassword", "MailPasswordPlaceholder");
        mailPassword.Name = "MailPassword";
        mailPassword.PasswordChar = '●';
        nameScope.Register("MailPassword", mailPassword);

        var mailStatus = new TextBlock
        {
            Classes = { "explaining" },
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("MailHint"),
        };
        // Polite live setting makes screen readers announce MailHint changes after current
        // speech, without interrupting.
        AutomationProperties.SetLiveSetting(mailStatus, AutomationLiveSetting.Polite);

        // Expansion is bound to ShowServers; transparent background and zero border make the
        // optional IMAP and SMTP fields blend into the mail form.
        var mailServers = new Expander
        {
            Name = "MailServers",
            Padding = new Thickness(8, 4),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            [!Expander.IsExpandedProperty] = new Binding("ShowServers"),
            Header = new TextBlock
            {
                Classes = { "explaining" },
                [!TextBlock.TextProperty] = new Binding("MailServersText"),
            },
            Content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    CreateField("MailImap", "MailImapPlaceholder"),
                    CreateField("MailSmtp", "MailSmtpPlaceholder"),
                },
            },
        };
        nameScope.Register("MailServers", mailServers);

        // Visible only while ShowMail is true and, like the custom fields, locked as a group while
        // busy.
        var mailFields = new StackPanel
        {
            Name = "MailFields",
            Spacing = 8,
            [!Visual.IsVisibleProperty] = new Binding("ShowMail"),
            [!InputElement.IsEnabledProperty] = new Binding("CanLeave"),
            Children =
            {
                CreateField("MailAddress", "MailAddressPlaceholder"),
                mailPassword,
                mailStatus,
                mailServers,
            },
        };
        nameScope.Register("MailFields", mailFields);

        // Shares AddText with the custom Save button but runs AddMailCommand, shows only for
        // mail and is disabled whenever CanAddMail is false.
        var addMailButton = new Button
        {
            Name = "AddMailButton",
            Classes = { "accent" },
            [!ContentControl.ContentProperty] = new Binding("AddText"),
            [!Button.CommandProperty] = new Binding("AddMailCommand"),
            [!Visual.IsVisibleProperty] = new Binding("ShowMail"),
            [!InputElement.IsEnabledProperty] = new Binding("CanAddMail"),
        };
        nameScope.Register("AddMailButton", addMailButton);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new Button
                {
                    // Cancel stays visible in every add state but is disabled while busy.
                    [!ContentControl.ContentProperty] = new Binding("CancelText"),
                    [!Button.CommandProperty] = new Binding("CancelAddingCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("CanLeave"),
                },
                new Button
                {
                    Classes = { "accent" },
                    [!ContentControl.ContentProperty] = new Binding("AddText"),
                    [!Button.CommandProperty] = new Binding("AddOtherCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("ShowOther"),
                    [!InputElement.IsEnabledProperty] = new Binding("CanAddOther"),
                },
                addMailButton,
            },
        };
        // Column 2 of the "Auto,*,Auto" grid below: Back sits left, the star column is empty
        // space, and these actions sit right.
        Grid.SetColumn(actions, 2);

        // Shown only while IsAdding is true, the inverse of the hint row in the card above.
        var addPanel = new Border
        {
            Name = "AddPanel",
            Classes = { "card" },
            Margin = new Thickness(0, 8, 0, 0),
            [!Visual.IsVisibleProperty] = new Binding("IsAdding"),
            Child = new StackPanel
            {
                Spacing = 14,
                Children =
                {
                    new StackPanel
                    {
                        // Tight 4-unit spacing keeps the heading and pick hint together as one
                        // block; the hint shows only while picking.
                        Spacing = 4,
                        Children =
                        {
                            new TextBlock
                            {
                                // The add heading shows in every add state.
                                Classes = { "heading" },
                                [!TextBlock.TextProperty] = new Binding("AddTitle"),
                            },
                            new TextBlock
                            {
                                Classes = { "explaining" },
                                [!TextBlock.TextProperty] = new Binding("WhichText"),
                                [!Visual.IsVisibleProperty] = new Binding("ShowList"),
                            },
                        },
                    },
                    picker,
                    otherFields,
                    mailFields,
                    CreateErrorBar("AddError"),
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        Children =
                        {
                            new Button
                            {
                                // Back is hidden while picking, so it appears only on the custom
                                // and mail forms, and is disabled while busy.
                                [!ContentControl.ContentProperty] = new Binding("BackText"),
                                [!Button.CommandProperty] = new Binding("BackToListCommand"),
                                [!Visual.IsVisibleProperty] = new Binding("!ShowList"),
                                [!InputElement.IsEnabledProperty] = new Binding("CanLeave"),
                            },
                            actions,
                        },
                    },
                },
            },
        };
        // Registered last among the named controls, just before the tree is assigned to Content.
        nameScope.Register("AddPanel", addPanel);

        // Order here is the on-screen order: team note, linked card, general error bar,
        // suggestions, then the add panel.
        Content = new FullWidth
        {
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    teamNote,
                    card,
                    CreateErrorBar("Error"),
                    suggestions,
                    addPanel,
                },
            },
        };

        // Closes the scope once every name is registered; further Register calls must come before
        // this line.
        nameScope.Complete();
    }

    /// <summary>
    /// The hint path feeds both the watermark and the accessible name, so a screen reader gets a
    /// label although no visible label is drawn; callers that need a name set it afterwards.
    /// </summary>
    private static TextBox CreateField(string textPath, string hintPath) => new TextBox
    {
        [!TextBox.TextProperty] = new Binding(textPath),
        [!TextBox.WatermarkProperty] = new Binding(hintPath),
        [!AutomationProperties.NameProperty] = new Binding(hintPath),
    };

    /// <summary>
    /// Open and visible both follow whether the bound value is non-null, so a null message hides
    /// the bar fully; with IsClosable false the user cannot dismiss it, and it goes away only when
    /// the value returns to null.
    /// </summary>
    private static FAInfoBar CreateErrorBar(string path) => new FAInfoBar
    {
        Severity = FAInfoBarSeverity.Error,
        IsClosable = false,
        [!FAInfoBar.IsOpenProperty] = new Binding(path) { Converter = ObjectConverters.IsNotNull },
        [!Visual.IsVisibleProperty] = new Binding(path) { Converter = ObjectConverters.IsNotNull },
        [!FAInfoBar.MessageProperty] = new Binding(path),
    };

    /// <summary>
    /// The brush is a dynamic resource so the hairline follows theme changes without rebuilding the
    /// view.
    /// </summary>
    private static Border CreateHairlineBorder(Control child) => new Border
    {
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(6),
        Child = child,
        [!Border.BorderBrushProperty] = new DynamicResourceExtension("BramenexHairline"),
    };

    /// <summary>
    /// Builds a full-width row button of logo, label and chevron; the command and the accessible
    /// name are both taken from bindings by the given paths.
    /// </summary>
    private static Button CreateServiceButton(string name, ServiceLogo logo, string labelPath, string commandPath)
    {
        // Raw removes the logo from the accessibility tree, so assistive tools announce only the
        // button's bound name.
        AutomationProperties.SetAccessibilityView(logo, AccessibilityView.Raw);

        var label = new TextBlock
        {
            Classes = { "text" },
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding(labelPath),
        };
        // Column 1 is the star column, so the label takes the spare width between logo and
        // chevron.
        Grid.SetColumn(label, 1);

        var chevron = new FASymbolIcon
        {
            Symbol = FASymbol.ChevronRight,
            FontSize = 12,
            [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
        };
        // The chevron sits in the last Auto column at the right edge, coloured from a dynamic
        // resource.
        Grid.SetColumn(chevron, 2);

        // The accessible name binds to the same path as the visible label, so both always read the
        // same text.
        return new Button
        {
            Name = name,
            Classes = { "row" },
            [!Button.CommandProperty] = new Binding(commandPath),
            [!AutomationProperties.NameProperty] = new Binding(labelPath),
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 8,
                Children = { logo, label, chevron },
            },
        };
    }
}
