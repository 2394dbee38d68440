/*
 * Builds the first-run welcome screen in code: a scrollable, fixed-width column with a logo and
 * five step panels (question, team, own key, other server, model). A boolean from the DataContext
 * shows or hides each panel. Every text, command and enabled state is a binding by path, so the
 * view keeps no state of its own and depends on the view model to expose those paths. Small static
 * factories build the repeated pieces: styled text, choice buttons, error bars, back buttons and
 * spinners. Controls given a name are collected in one NameScope, which is attached to the view
 * and sealed after the whole tree exists.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Bramenex.Client.ViewModels.Settings;
using FA = FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Settings;

/// <summary>
/// First-run welcome: team sign-in or an own key, then a model choice.
/// </summary>
public sealed partial class WelcomeView : UserControl
{
    /// <summary>
    /// The whole tree is built here, and its bindings resolve once a DataContext arrives.
    /// </summary>
    public WelcomeView() => InitializeComponent();

    /// <summary>
    /// The local Named helper registers controls into a scope that is sealed at the end, so every
    /// name must be registered before Complete and must be unique within the scope.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();
        T Named<T>(string name, T control) where T : Control
        {
            control.Name = name;
            scope.Register(name, control);
            return control;
        }

        this.Bind(BackgroundProperty, this.GetResourceObservable("BramenexPaper"));

        var logo = Named("Logo", new Image
        {
            Source = new Bitmap(AssetLoader.Open(new Uri("avares://Bramenex.Ui/Assets/bramenex.png"))),
            Width = 72,
            Height = 72,
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        RenderOptions.SetBitmapInterpolationMode(logo, BitmapInterpolationMode.HighQuality);

        var question = Named("Question", new StackPanel
        {
            Spacing = 28,
            [!Visual.IsVisibleProperty] = new Binding("IsQuestion"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 10,
                    Children = { Text("wizard", "QuestionTitle"), Text("wizardDetail", "QuestionDetail") },
                },
                new StackPanel
                {
                    Spacing = 12,
                    Children =
                    {
                        Named("TeamChoice", ChoiceButton("ChooseTeamCommand", FA.FASymbol.People, "TeamChoice", "TeamChoiceDetail")),
                        Named("OwnChoice", ChoiceButton("ChooseOwnCommand", FA.FASymbol.Contact, "OwnChoice", "OwnChoiceDetail")),
                    },
                },
            },
        });

        var waitingText = Text("text", "WaitingText");
        waitingText[Grid.ColumnProperty] = 1;
        waitingText.VerticalAlignment = VerticalAlignment.Center;

        var loadingText = Text("text", "SettingUpText");
        loadingText.VerticalAlignment = VerticalAlignment.Center;

        var noTeamsText = Text("text", "NoTeamText");
        noTeamsText.TextAlignment = TextAlignment.Center;

        var pickTeamText = Text("heading", "WhichTeamText");
        pickTeamText.HorizontalAlignment = HorizontalAlignment.Center;

        var signInHint = new StackPanel
        {
            Spacing = 8,
            [!Visual.IsVisibleProperty] = new Binding("ShowNoConnection"),
            Children =
            {
                new TextBlock { Classes = { "text" }, TextAlignment = TextAlignment.Center, [!TextBlock.TextProperty] = new Binding("NoConnectionText") },
                new Button
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!ContentControl.ContentProperty] = new Binding("SignOutText"),
                    [!Button.CommandProperty] = new Binding("SignOutCommand"),
                },
            },
        };

        var team = Named("Team", new StackPanel
        {
            Spacing = 24,
            [!Visual.IsVisibleProperty] = new Binding("IsTeam"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 10,
                    Children = { Text("wizard", "TeamTitle"), Text("wizardDetail", "TeamDetail") },
                },
                new StackPanel
                {
                    Spacing = 12,
                    Children =
                    {
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                            ColumnSpacing = 8,
                            [!Visual.IsVisibleProperty] = new Binding("Waiting"),
                            Children =
                            {
                                Spinner(),
                                waitingText,
                                new Button
                                {
                                    [Grid.ColumnProperty] = 2,
                                    [!ContentControl.ContentProperty] = new Binding("CancelText"),
                                    [!Button.CommandProperty] = new Binding("CancelSignInCommand"),
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 3,
                                    [!ContentControl.ContentProperty] = new Binding("ReopenText"),
                                    [!Button.CommandProperty] = new Binding("SignInCommand"),
                                },
                            },
                        },
                        ErrorBar("TeamError"),
                        new StackPanel
                        {
                            Spacing = 12,
                            [!Visual.IsVisibleProperty] = new Binding("ShowNoTeam"),
                            Children =
                            {
                                noTeamsText,
                                new StackPanel
                                {
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 8,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    Children =
                                    {
                                        new Button
                                        {
                                            [!ContentControl.ContentProperty] = new Binding("SignOutText"),
                                            [!Button.CommandProperty] = new Binding("SignOutCommand"),
                                        },
                                        new Button
                                        {
                                            [!ContentControl.ContentProperty] = new Binding("CheckAgainText"),
                                            [!Button.CommandProperty] = new Binding("SyncCommand"),
                                        },
                                        new Button
                                        {
                                            Classes = { "accent" },
                                            [!ContentControl.ContentProperty] = new Binding("CreateTeamText"),
                                            [!Button.CommandProperty] = new Binding("OpenTeamServerCommand"),
                                        },
                                    },
                                },
                            },
                        },
                        new StackPanel
                        {
                            Spacing = 8,
                            [!Visual.IsVisibleProperty] = new Binding("ShowChoice"),
                            Children =
                            {
                                pickTeamText,
                                Named("Teams", new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("Teams"),
                                    ItemTemplate = new FuncDataTemplate<Bramenex.Client.Wire.TeamMembership>((_, _) => BuildTeamItem()),
                                }),
                            },
                        },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            [!Visual.IsVisibleProperty] = new Binding("ShowSettingUp"),
                            Children = { Spinner(), loadingText },
                        },
                        signInHint,
                        Named("SignIn", new Button
                        {
                            Classes = { "accent", "big" },
                            [!ContentControl.ContentProperty] = new Binding("SignInText"),
                            [!Button.CommandProperty] = new Binding("SignInCommand"),
                            [!Visual.IsVisibleProperty] = new Binding("ShowSignIn"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                        }),
                        ErrorBar("SignInError"),
                    },
                },
                new Expander
                {
                    [!HeaderedContentControl.HeaderProperty] = new Binding("OtherServerText"),
                    [!Visual.IsVisibleProperty] = new Binding("ShowOtherServer"),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Content = new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("TeamServer"),
                        [!TextBox.WatermarkProperty] = new Binding("ServerPlaceholder"),
                        [!AutomationProperties.NameProperty] = new Binding("ServerAddressText"),
                    },
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    Children = { BackButton() },
                },
            },
        });

        var getKey = new HyperlinkButton
        {
            Classes = { "link" },
            [!ContentControl.ContentProperty] = new Binding("ConsoleText"),
            [!Button.CommandProperty] = new Binding("OpenConsoleCommand"),
            HorizontalAlignment = HorizontalAlignment.Center,
        };

        var own = Named("Own", new StackPanel
        {
            Spacing = 16,
            [!Visual.IsVisibleProperty] = new Binding("IsOwn"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 0, 0, 12),
                    Children = { Text("wizard", "OwnTitle"), Text("wizardDetail", "OwnDetail"), getKey },
                },
                Named("Key", new TextBox
                {
                    Classes = { "big" },
                    [!TextBox.TextProperty] = new Binding("Key"),
                    PasswordChar = '●',
                    [!TextBox.WatermarkProperty] = new Binding("KeyPlaceholder"),
                    [!AutomationProperties.NameProperty] = new Binding("KeyPlaceholder"),
                }),
                new HyperlinkButton
                {
                    Classes = { "link" },
                    [!ContentControl.ContentProperty] = new Binding("OtherProviderText"),
                    [!Button.CommandProperty] = new Binding("ChooseOtherCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("CanGoBack"),
                },
                ErrorBar("Error"),
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        BackButton(),
                        Named("Go", new Button
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "accent" },
                            [!ContentControl.ContentProperty] = new Binding("GoText"),
                            [!Button.CommandProperty] = new Binding("ConnectCommand"),
                            [!InputElement.IsEnabledProperty] = new Binding("CanConnect"),
                            IsDefault = true,
                        }),
                    },
                },
            },
        });

        var other = Named("Other", new StackPanel
        {
            Spacing = 16,
            [!Visual.IsVisibleProperty] = new Binding("IsOther"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 0, 0, 12),
                    Children = { Text("wizard", "OtherTitle"), Text("wizardDetail", "OtherDetail") },
                },
                new StackPanel
                {
                    Spacing = 8,
                    Children =
                    {
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("ServerName"),
                            [!TextBox.WatermarkProperty] = new Binding("NamePlaceholder"),
                            [!AutomationProperties.NameProperty] = new Binding("NamePlaceholder"),
                        },
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("ServerAddress"),
                            [!TextBox.WatermarkProperty] = new Binding("AddressPlaceholder"),
                            [!AutomationProperties.NameProperty] = new Binding("AddressPlaceholder"),
                        },
                        Named("ServerKey", new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("ServerKey"),
                            PasswordChar = '●',
                            [!TextBox.WatermarkProperty] = new Binding("ServerKeyPlaceholder"),
                            [!AutomationProperties.NameProperty] = new Binding("ServerKeyPlaceholder"),
                        }),
                    },
                },
                ErrorBar("Error"),
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        BackButton(),
                        new Button
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "accent" },
                            [!ContentControl.ContentProperty] = new Binding("ConnectText"),
                            [!Button.CommandProperty] = new Binding("ConnectCommand"),
                            [!InputElement.IsEnabledProperty] = new Binding("CanConnect"),
                            IsDefault = true,
                        },
                    },
                },
            },
        });

        var model = Named("Model", new StackPanel
        {
            Spacing = 20,
            [!Visual.IsVisibleProperty] = new Binding("IsModel"),
            Children =
            {
                Text("wizard", "ModelTitle"),
                new Border
                {
                    Classes = { "card" },
                    Padding = new Thickness(0),
                    ClipToBounds = true,
                    Child = Named("Models", new ListBox
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Offered"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("Chosen"),
                        MaxHeight = 340,
                        Background = Brushes.Transparent,
                        [!AutomationProperties.NameProperty] = new Binding("ModelTitle"),
                        ItemTemplate = new FuncDataTemplate<ModelRow>((_, _) => BuildModelItem()),
                    }),
                },
                Text("explaining", "ModelLater"),
                ErrorBar("Error"),
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        Named("Next", new Button
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "accent" },
                            [!ContentControl.ContentProperty] = new Binding("NextText"),
                            [!Button.CommandProperty] = new Binding("FinishCommand"),
                            [!InputElement.IsEnabledProperty] = new Binding("CanFinish"),
                            IsDefault = true,
                        }),
                    },
                },
            },
        });

        Content = new ScrollViewer
        {
            Content = new StackPanel
            {
                Width = 440,
                Margin = new Thickness(48),
                Spacing = 28,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { logo, question, team, own, other, model },
            },
        };

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    /// <summary>
    /// Every caller passes a view-model path, so the text follows the view model and wraps within
    /// the 440-wide column.
    /// </summary>
    private static TextBlock Text(string style, string path) => new TextBlock
    {
        Classes = { style },
        TextWrapping = TextWrapping.Wrap,
        [!TextBlock.TextProperty] = new Binding(path),
    };

    private static FA.FASymbolIcon Icon(FA.FASymbol symbol, double size, string brushKey)
    {
        var icon = new FA.FASymbolIcon { Symbol = symbol, FontSize = size };
        // A resource observable rather than a one-time lookup lets the brush resolve after the
        // icon joins the tree and follow later resource changes.
        icon.Bind(FA.FAIconElement.ForegroundProperty, icon.GetResourceObservable(brushKey));
        return icon;
    }

    private static Button ChoiceButton(string command, FA.FASymbol symbol, string title, string detail)
    {
        var icon = Icon(symbol, 22, "BramenexAccent");
        // A fixed 32 width gives both choice buttons the same Auto icon column, so their titles
        // line up.
        icon.Width = 32;
        var chevron = Icon(FA.FASymbol.ChevronRight, 14, "BramenexText2");
        // Column 2 is the trailing Auto column, which keeps the chevron at the right edge.
        chevron[Grid.ColumnProperty] = 2;

        return new Button
        {
            Classes = { "choice" },
            [!Button.CommandProperty] = new Binding(command),
            [!AutomationProperties.NameProperty] = new Binding(title),
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 14,
                Children =
                {
                    icon,
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Spacing = 3,
                        Children = { Text("heading", title), Text("explaining", detail) },
                    },
                    chevron,
                },
            },
        };
    }

    /// <summary>
    /// The bar opens and shows only while the bound path is non-null. For example, null keeps it
    /// hidden, and a message string opens it with that text. It is not closable because the view
    /// model clears the value.
    /// </summary>
    private static FA.FAInfoBar ErrorBar(string path) => new FA.FAInfoBar
    {
        Severity = FA.FAInfoBarSeverity.Error,
        IsClosable = false,
        [!FA.FAInfoBar.IsOpenProperty] = new Binding(path) { Converter = ObjectConverters.IsNotNull },
        [!Visual.IsVisibleProperty] = new Binding(path) { Converter = ObjectConverters.IsNotNull },
        [!FA.FAInfoBar.MessageProperty] = new Binding(path),
    };

    /// <summary>
    /// Every panel's back button is disabled while CanGoBack is false.
    /// </summary>
    private static Button BackButton() => new Button
    {
        [!ContentControl.ContentProperty] = new Binding("BackText"),
        [!Button.CommandProperty] = new Binding("BackCommand"),
        [!InputElement.IsEnabledProperty] = new Binding("CanGoBack"),
    };

    /// <summary>
    /// Indeterminate, because sign-in and setup report no progress amount.
    /// </summary>
    private static FA.FAProgressRing Spinner() => new FA.FAProgressRing
    {
        IsIndeterminate = true,
        Width = 16,
        Height = 16,
    };

    /// <summary>
    /// Template items get the item as DataContext, so this climbs to the view to reach its view model.
    /// </summary>
    private static Binding ViewModelBinding(string path) => new Binding("DataContext." + path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(WelcomeView) },
    };

    /// <summary>One membership to work in; the press hands the item to ChooseMembership.</summary>
    private static Control BuildTeamItem() => new Button
    {
        Classes = { "choice" },
        Margin = new Thickness(0, 0, 0, 8),
        HorizontalAlignment = HorizontalAlignment.Stretch,
        [!Button.CommandProperty] = ViewModelBinding("ChooseMembershipCommand"),
        [!Button.CommandParameterProperty] = new Binding(),
        [!AutomationProperties.NameProperty] = new Binding("Name"),
        Content = new StackPanel
        {
            Spacing = 3,
            Children = { Text("heading", "Name"), Text("explaining", "Role") },
        },
    };

    /// <summary>One offered model: its name and extras, and the description below when there is one.</summary>
    private static Control BuildModelItem()
    {
        var extras = Text("explaining", "Extras");
        extras[Grid.ColumnProperty] = 1;
        extras.VerticalAlignment = VerticalAlignment.Center;
        // Hidden when HasExtras is false, so only the name remains in the row.
        extras[!Visual.IsVisibleProperty] = new Binding("HasExtras");

        var description = Text("explaining", "Description");
        description[!Visual.IsVisibleProperty] = new Binding("HasDescription");

        return new StackPanel
        {
            Spacing = 3,
            Margin = new Thickness(4, 6, 4, 6),
            Children =
            {
                new Grid
                {
                    // The name takes the remaining width, and the extras keep only the width their
                    // content needs.
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    ColumnSpacing = 8,
                    Children = { Text("heading", "Name"), extras },
                },
                description,
            },
        };
    }
}
