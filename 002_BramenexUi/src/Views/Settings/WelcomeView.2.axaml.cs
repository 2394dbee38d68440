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
using CwOwner = Bramenex.Client.Wire.OwnerKind;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class WelcomeView : UserControl
{
    public WelcomeView() => InitializeComponent();

    /// <summary>
    /// The tree is built in code. Named controls are registered in one scope, which is attached and
    /// completed only after every control exists.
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
            [RenderOptions.BitmapInterpolationModeProperty] = BitmapInterpolationMode.HighQuality,
        });

        var question = Named("Question", new StackPanel
        {
            Spacing = 28,
            [!Visual.IsVisibleProperty] = new Binding("IsQuestionStep"),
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
                        Named("TeamChoice", ChoiceButton("ChooseTeamCommand", FA.Symbol.People, "TeamChoiceTitle", "TeamChoiceDetail")),
                        Named("OwnChoice", ChoiceButton("ChooseOwnCommand", FA.Symbol.Contact, "OwnChoiceTitle", "OwnChoiceDetail")),
                    },
                },
            },
        });

        var waitingText = Text("text", "WaitingText");
        waitingText[Grid.ColumnProperty] = 1;
        waitingText.VerticalAlignment = VerticalAlignment.Center;

        var loadingText = Text("text", "LoadingTeamsText");
        loadingText.VerticalAlignment = VerticalAlignment.Center;

        var noTeamsText = Text("text", "NoTeamsText");
        noTeamsText.TextAlignment = TextAlignment.Center;

        var pickTeamText = Text("heading", "PickTeamText");
        pickTeamText.HorizontalAlignment = HorizontalAlignment.Center;

        var signInHint = Text("text", "SignInHint");
        signInHint.TextAlignment = TextAlignment.Center;
        signInHint[!Visual.IsVisibleProperty] = new Binding("ShowSignInHint");

        var team = Named("Team", new StackPanel
        {
            Spacing = 24,
            [!Visual.IsVisibleProperty] = new Binding("IsTeamStep"),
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
                            [!Visual.IsVisibleProperty] = new Binding("IsWaitingForBrowser"),
                            Children =
                            {
                                Spinner(),
                                waitingText,
                                new Button
                                {
                                    [Grid.ColumnProperty] = 2,
                                    [!ContentControl.ContentProperty] = new Binding("CancelText"),
                                    [!Button.CommandProperty] = new Binding("CancelCommand"),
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
                            [!Visual.IsVisibleProperty] = new Binding("ShowNoTeams"),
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
                                            [!ContentControl.ContentProperty] = new Binding("SwitchAccountText"),
                                            [!Button.CommandProperty] = new Binding("SwitchAccountCommand"),
                                        },
                                        new Button
                                        {
                                            [!ContentControl.ContentProperty] = new Binding("RefreshText"),
                                            [!Button.CommandProperty] = new Binding("RefreshTeamsCommand"),
                                        },
                                        new Button
                                        {
                                            Classes = { "accent" },
                                            [!ContentControl.ContentProperty] = new Binding("TryAgainText"),
                                            [!Button.CommandProperty] = new Binding("SignInCommand"),
                                        },
                                    },
                                },
                            },
                        },
                        new StackPanel
                        {
                            Spacing = 8,
                            [!Visual.IsVisibleProperty] = new Binding("ShowTeams"),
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
                            [!Visual.IsVisibleProperty] = new Binding("IsLoadingTeams"),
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
                    [!HeaderedContentControl.HeaderProperty] = new Binding("ServerHeader"),
                    [!Visual.IsVisibleProperty] = new Binding("ShowServer"),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Content = new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("ServerUrl"),
                        [!TextBox.WatermarkProperty] = new Binding("ServerUrlHint"),
                        [!AutomationProperties.NameProperty] = new Binding("ServerUrlLabel"),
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
            [!ContentControl.ContentProperty] = new Binding("GetKeyText"),
            [!Button.CommandProperty] = new Binding("GetKeyCommand"),
            HorizontalAlignment = HorizontalAlignment.Center,
        };

        var own = Named("Own", new StackPanel
        {
            Spacing = 16,
            [!Visual.IsVisibleProperty] = new Binding("IsOwnStep"),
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
                    [!TextBox.TextProperty] = new Binding("ApiKey"),
                    PasswordChar = '●',
                    [!TextBox.WatermarkProperty] = new Binding("ApiKeyHint"),
                    [!AutomationProperties.NameProperty] = new Binding("ApiKeyHint"),
                }),
                new HyperlinkButton
                {
                    Classes = { "link" },
                    [!ContentControl.ContentProperty] = new Binding("OtherProviderText"),
                    [!Button.CommandProperty] = new Binding("OtherProviderCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("IsIdle"),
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
                            [!ContentControl.ContentProperty] = new Binding("ContinueText"),
                            [!Button.CommandProperty] = new Binding("ContinueCommand"),
                            [!InputElement.IsEnabledProperty] = new Binding("CanContinue"),
                            IsDefault = true,
                        }),
                    },
                },
            },
        });

        var other = Named("Other", new StackPanel
        {
            Spacing = 16,
            [!Visual.IsVisibleProperty] = new Binding("IsOtherStep"),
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
                            [!TextBox.TextProperty] = new Binding("BaseUrl"),
                            [!TextBox.WatermarkProperty] = new Binding("BaseUrlHint"),
                            [!AutomationProperties.NameProperty] = new Binding("BaseUrlHint"),
                        },
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("ModelId"),
                            [!TextBox.WatermarkProperty] = new Binding("ModelIdHint"),
                            [!AutomationProperties.NameProperty] = new Binding("ModelIdHint"),
                        },
                        Named("ServerKey", new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("OtherKey"),
                            PasswordChar = '●',
                            [!TextBox.WatermarkProperty] = new Binding("OtherKeyHint"),
                            [!AutomationProperties.NameProperty] = new Binding("OtherKeyHint"),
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
                            [!Button.CommandProperty] = new Binding("ContinueCommand"),
                            [!InputElement.IsEnabledProperty] = new Binding("CanContinue"),
                            IsDefault = true,
                        },
                    },
                },
            },
        });

        var model = Named("Model", new StackPanel
        {
            Spacing = 20,
            [!Visual.IsVisibleProperty] = new Binding("IsModelStep"),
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
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Models"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedModel"),
                        MaxHeight = 340,
                        Background = Brushes.Transparent,
                        [!AutomationProperties.NameProperty] = new Binding("ModelTitle"),
                        ItemTemplate = new FuncDataTemplate<ModelRow>((_, _) => BuildModelItem()),
                    }),
                },
                Text("explaining", "ModelNote"),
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
                            [!ContentControl.ContentProperty] = new Binding("FinishText"),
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

    private static TextBlock Text(string style, string path) => new TextBlock
    {
        Classes = { style },
        [!TextBlock.TextProperty] = new Binding(path),
    };

    private static FA.SymbolIcon Icon(FA.Symbol symbol, double size, string brushKey)
    {
        var icon = new FA.SymbolIcon { Symbol = symbol, FontSize = size };
        // The brush follows the resource, so the icon recolours when the theme's resource changes.
        icon.Bind(FA.FAIconElement.ForegroundProperty, icon.GetResourceObservable(brushKey));
        return icon;
    }

    private static Button ChoiceButton(string command, FA.Symbol symbol, string title, string detail)
    {
        var icon = Icon(symbol, 22, "BramenexAccent");
        // A fixed width keeps both choice titles lined up whatever the glyph's width.
        icon.Width = 32;
        var chevron = Icon(FA.Symbol.ChevronRight, 14, "BramenexText2");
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
    /// A null value at path both closes and hides the bar, so the bar appears only while that value
    /// is non-null, and the same value is shown as its message.
    /// </summary>
    private static FA.InfoBar ErrorBar(string path) => new FA.InfoBar
    {
        Severity = FA.InfoBarSeverity.Error,
        IsClosable = false,
        [!FA.InfoBar.IsOpenProperty] = new Binding(path) { Converter = ObjectConverters.IsNotNull },
        [!Visual.IsVisibleProperty] = new Binding(path) { Converter = ObjectConverters.IsNotNull },
        [!FA.InfoBar.MessageProperty] = new Binding(path),
    };

    /// <summary>
    /// Back is disabled while the view model is not idle.
    /// </summary>
    private static Button BackButton() => new Button
    {
        [!ContentControl.ContentProperty] = new Binding("BackText"),
        [!Button.CommandProperty] = new Binding("BackCommand"),
        [!InputElement.IsEnabledProperty] = new Binding("IsIdle"),
    };

    private static FA.ProgressRing Spinner() => new FA.ProgressRing
    {
        IsIndeterminate = true,
        Width = 16,
        Height = 16,
    };
}
