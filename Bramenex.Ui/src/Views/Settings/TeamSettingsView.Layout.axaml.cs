/*
 * Builds the team section of the settings dialog in code: one card whose blocks show or hide by
 * bound flags (waiting for browser sign-in, signed-out intro, signed-in account details, error
 * bars, action buttons), then a Sign In button, a skill-sync panel and a custom server field.
 * Every control is created once, and what the user sees changes only through IsVisible and IsOpen
 * bindings against the inherited DataContext. No code here reacts to state changes. Buttons
 * forward to commands on that DataContext, and several share one: SignInCommand backs three
 * buttons, and OpenTeamServerCommand, SyncCommand and TurnOnCommand back two each. Twelve controls
 * are registered by name in a NameScope, which is attached to the view and completed only after
 * the whole tree exists.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Settings;
using InfoBar = FluentAvalonia.UI.Controls.FAInfoBar;
using InfoBarSeverity = FluentAvalonia.UI.Controls.FAInfoBarSeverity;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;

namespace Bramenex.Ui.Views.Settings;

/// <summary>
/// Team section body for the settings dialog. Renders the
/// signed-in account panel + Sign Out button + team picker when
/// signed in, falls through to the Sign In CTA + community note when
/// signed out. Drives through the shared
/// <see cref="Bramenex.Client.ViewModels.Settings.TeamSettingsViewModel"/>.
/// </summary>
public sealed partial class TeamSettingsView : UserControl
{
    /// <summary>
    /// The view builds its whole control tree once, at construction, and sets no DataContext of its
    /// own. None of the bindings below sets a Source, so each resolves against the DataContext the
    /// view inherits from whatever hosts it. Until that arrives, the bindings have nothing to read.
    /// Because the tree is built in the constructor, it exists before the view is attached
    /// anywhere, and the data context can arrive or change later without anything being rebuilt.
    /// </summary>
    public TeamSettingsView() => BuildLayout();

    /// <summary>The skill-sync code step, from its markup.</summary>
    private static Control CreateSkillSyncEditor() => new SkillSyncEditorView();

    /// <summary>
    /// Builds the tree as one nested object initializer assigned to Content, registering named
    /// controls along the way, then attaches the filled scope to the view and completes it. Which
    /// part of the tree appears is decided entirely by bindings set here. All state logic therefore
    /// lives in the bound objects, and this method only fixes structure, spacing and which flag
    /// governs which control.
    /// </summary>
    private void BuildLayout()
    {
        // Collects the named controls as they are created. It is a local variable captured by
        // Register, so it fills during the initializer below and becomes reachable from outside
        // only once it is attached to the view at the end, after every Register call has run.
        var scope = new NameScope();

        // Local helper that adds an element to the scope under its Name and returns the same
        // element. This lets it wrap a constructor inline inside a Children collection or a Child
        // property, with no separate variable. The element's own object initializer, including
        // Name, finishes before Register receives it, so the name is already set at registration.
        // The generic parameter keeps the returned static type, so a wrapped Expander or ComboBox
        // still fits where that type is expected.
        T Register<T>(T element) where T : StyledElement
        {
            // The null-forgiving operator only silences the compiler; it does not supply a name.
            // Every element passed here must therefore set Name in its initializer. Each of the
            // twelve calls in this method does so, and the twelve names (Waiting, Account,
            // TeamPicker, TeamError, Sync, SignOut, SignIn, SkillSync, KeyChanged, SyncOff,
            // SyncOn, OtherServer) all differ, so each maps to one control.
            scope.Register(element.Name!, element);
            // Returning the argument unchanged means that wrapping a control in Register leaves
            // the tree exactly as it would be without it. The only effect is the entry added to
            // the scope.
            return element;
        }

        // FullWidth is the root, and its Child is a vertical StackPanel with 8 between four
        // blocks, in order: the team card, the accent Sign In button, the skill-sync panel and the
        // other-server panel. Only the card has no visibility binding. The Sign In button and the
        // other-server panel show on SignedOut, and the skill-sync panel shows on the SkillSync
        // object's Shown flag. While signed in, then, only the card and possibly the skill-sync
        // panel can appear.
        Content = new FullWidth
        {
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new Border
                    {
                        // The card itself always takes part in layout, and its six children, top
                        // to bottom, each hide on a flag: the waiting row, the SignedOut intro
                        // text, the SignedIn Account panel, the team error row, the login error
                        // bar and the SignedIn action bar. The view does not make Waiting,
                        // SignedOut and SignedIn exclusive; if more than one is true, each bound
                        // block shows. The team error InfoBar is fixed open and shows through its
                        // Grid's null check on TeamError. The login error bar binds both IsOpen
                        // and IsVisible to LoginError being non-null.
                        Classes = { "card" },
                        Child = new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                // Waiting for the browser sign-in to finish.
                                Register(new Grid
                                {
                                    Name = "Waiting",
                                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                                    ColumnSpacing = 8,
                                    [!Visual.IsVisibleProperty] = new Binding("Waiting"),
                                    Children =
                                    {
                                        new ProgressRing
                                        {
                                            // No progress value is bound, so the ring only spins
                                            // for as long as Waiting holds.
                                            IsIndeterminate = true,
                                            Width = 16,
                                            Height = 16,
                                        },
                                        new TextBlock
                                        {
                                            [Grid.ColumnProperty] = 1,
                                            Classes = { "text" },
                                            [!TextBlock.TextProperty] = new Binding("WaitingText"),
                                            VerticalAlignment = VerticalAlignment.Center,
                                        },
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
                                }),
                                new TextBlock
                                {
                                    Classes = { "text" },
                                    [!TextBlock.TextProperty] = new Binding("IntroText"),
                                    [!Visual.IsVisibleProperty] = new Binding("SignedOut"),
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                },
                                Register(new StackPanel
                                {
                                    Name = "Account",
                                    Spacing = 12,
                                    [!Visual.IsVisibleProperty] = new Binding("SignedIn"),
                                    Children =
                                    {
                                        new Grid
                                        {
                                            // Label and value rows in the Account panel use
                                            // columns *,Auto. The label in column 0 takes whatever
                                            // width is left, and the value column sizes to its
                                            // content. Each row is its own full-width Grid, so
                                            // values in the team, role and last-synced rows all
                                            // end at the same right edge. A long account name
                                            // widens the right column and leaves the label less
                                            // room, not the other way round.
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // No Grid.Column is set, so this label falls in
                                                    // column 0, the star column, by default.
                                                    // SignedInAsText is only the lead-in. The account
                                                    // name and email come from separate bindings in the
                                                    // right-hand stack.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("SignedInAsText"),
                                                },
                                                new StackPanel
                                                {
                                                    [Grid.ColumnProperty] = 1,
                                                    HorizontalAlignment = HorizontalAlignment.Right,
                                                    Children =
                                                    {
                                                        new TextBlock
                                                        {
                                                            // Name and email stack vertically in the Auto
                                                            // column, each right-aligned, so a shorter line ends
                                                            // flush with the longer one. The email line hides on
                                                            // its own ShowEmail flag. When ShowEmail is false,
                                                            // the stack holds only the name line and the row is
                                                            // one text line tall.
                                                            Classes = { "text" },
                                                            [!TextBlock.TextProperty] = new Binding("AccountName"),
                                                            HorizontalAlignment = HorizontalAlignment.Right,
                                                        },
                                                        new TextBlock
                                                        {
                                                            Classes = { "explaining" },
                                                            [!TextBlock.TextProperty] = new Binding("Email"),
                                                            [!Visual.IsVisibleProperty] = new Binding("ShowEmail"),
                                                            HorizontalAlignment = HorizontalAlignment.Right,
                                                        },
                                                    },
                                                },
                                            },
                                        },
                                        new TextBlock
                                        {
                                            Classes = { "text" },
                                            [!TextBlock.TextProperty] = new Binding("NoTeamText"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowNoTeam"),
                                        },
                                        new Grid
                                        {
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowPicker"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // This row shows only with several teams. The combo
                                                    // box takes TeamText as its accessible name,
                                                    // because the visible label beside it is a separate
                                                    // TextBlock not tied to it. SelectedItem binds
                                                    // two-way by default, so picking a team writes
                                                    // SelectedTeam back.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("TeamText"),
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                },
                                                Register(new ComboBox
                                                {
                                                    Name = "TeamPicker",
                                                    [Grid.ColumnProperty] = 1,
                                                    [!ItemsControl.ItemsSourceProperty] = new Binding("TeamOptions"),
                                                    [!ComboBox.SelectedItemProperty] = new Binding("SelectedTeam"),
                                                    MinWidth = 200,
                                                    [!AutomationProperties.NameProperty] = new Binding("TeamText"),
                                                }),
                                            },
                                        },
                                        new Grid
                                        {
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowTeamName"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // TeamText labels both this read-only row and the
                                                    // picker row above, and the two rows hide on
                                                    // separate flags, ShowPicker and ShowTeamName. The
                                                    // view does not keep them exclusive: if both were
                                                    // true, the team label would appear twice, once
                                                    // beside the combo box and once beside TeamName. The
                                                    // NoTeamText row hides on a third flag, ShowNoTeam.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("TeamText"),
                                                },
                                                new TextBlock
                                                {
                                                    [Grid.ColumnProperty] = 1,
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("TeamName"),
                                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                                },
                                            },
                                        },
                                        new Grid
                                        {
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowChosen"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // The role and last-sync rows each hide on their own
                                                    // flag, so an account without a team or sync time shows
                                                    // no empty label.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("RoleLabel"),
                                                },
                                                new TextBlock
                                                {
                                                    [Grid.ColumnProperty] = 1,
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("RoleText"),
                                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                                },
                                            },
                                        },
                                        new Grid
                                        {
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowLastSynced"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // Last-synced row of the Account panel, with
                                                    // LastSyncedLabel on the left and LastSynced dimmed
                                                    // through the BramenexText2 resource on the right,
                                                    // hidden on ShowLastSynced. The skill-sync card
                                                    // further down has rows with the same binding names.
                                                    // Those resolve against the SkillSync object because
                                                    // of the DataContext set on that panel, so the two
                                                    // pairs read different values even though the paths
                                                    // match.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("LastSyncedLabel"),
                                                },
                                                new TextBlock
                                                {
                                                    [Grid.ColumnProperty] = 1,
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("LastSynced"),
                                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                                },
                                            },
                                        },
                                    },
                                }),
                                new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                    ColumnSpacing = 12,
                                    [!Visual.IsVisibleProperty] = new Binding("TeamError") { Converter = ObjectConverters.IsNotNull },
                                    Children =
                                    {
                                        Register(new InfoBar
                                        {
                                            Name = "TeamError",
                                            Severity = InfoBarSeverity.Error,
                                            IsClosable = false,
                                            IsOpen = true,
                                            [!InfoBar.MessageProperty] = new Binding("TeamError"),
                                        }),
                                        new Button
                                        {
                                            [Grid.ColumnProperty] = 1,
                                            [!ContentControl.ContentProperty] = new Binding("SignInAgainText"),
                                            [!Button.CommandProperty] = new Binding("SignInCommand"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowSignInAgain"),
                                            VerticalAlignment = VerticalAlignment.Center,
                                        },
                                    },
                                },
                                new InfoBar
                                {
                                    Severity = InfoBarSeverity.Error,
                                    IsClosable = false,
                                    [!InfoBar.IsOpenProperty] = new Binding("LoginError") { Converter = ObjectConverters.IsNotNull },
                                    [!Visual.IsVisibleProperty] = new Binding("LoginError") { Converter = ObjectConverters.IsNotNull },
                                    [!InfoBar.MessageProperty] = new Binding("LoginError"),
                                },
                                new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                                    [!Visual.IsVisibleProperty] = new Binding("SignedIn"),
                                    Children =
                                    {
                                        new StackPanel
                                        {
                                            // The action bar's columns Auto,*,Auto put this left
                                            // group in column 0 and the right group in column 2.
                                            // The empty star column between them pushes the two
                                            // groups to opposite edges, so the right group stays
                                            // at the right whatever the left group holds. The bar
                                            // shows on SignedIn, and each button inside has its
                                            // own flag except Sign Out, which shows whenever the
                                            // bar does.
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 8,
                                            Children =
                                            {
                                                new Button
                                                {
                                                    // Manage and Create team bind to the same
                                                    // OpenTeamServerCommand without a CommandParameter, so the
                                                    // command never learns which button was pressed.
                                                    // What opens depends only on view model state.
                                                    [!ContentControl.ContentProperty] = new Binding("ManageText"),
                                                    [!Button.CommandProperty] = new Binding("OpenTeamServerCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowManage"),
                                                },
                                                new Button
                                                {
                                                    [!ContentControl.ContentProperty] = new Binding("CreateText"),
                                                    [!Button.CommandProperty] = new Binding("OpenTeamServerCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowCreate"),
                                                },
                                            },
                                        },
                                        new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 2,
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 8,
                                            Children =
                                            {
                                                new Button
                                                {
                                                    // Check again (no team yet) and Sync now both ask
                                                    // the server for the team again through
                                                    // SyncCommand; they differ only in label and in
                                                    // the flag that shows them.
                                                    [!ContentControl.ContentProperty] = new Binding("CheckAgainText"),
                                                    [!Button.CommandProperty] = new Binding("SyncCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowCheckAgain"),
                                                },
                                                Register(new Button
                                                {
                                                    Name = "Sync",
                                                    [!ContentControl.ContentProperty] = new Binding("SyncText"),
                                                    [!Button.CommandProperty] = new Binding("SyncCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowSync"),
                                                }),
                                                Register(new Button
                                                {
                                                    Name = "SignOut",
                                                    [!ContentControl.ContentProperty] = new Binding("SignOutText"),
                                                    [!Button.CommandProperty] = new Binding("SignOutCommand"),
                                                }),
                                            },
                                        },
                                    },
                                },
                            },
                        },
                    },
                    Register(new Button
                    {
                        Name = "SignIn",
                        Classes = { "accent" },
                        [!ContentControl.ContentProperty] = new Binding("SignInText"),
                        [!Button.CommandProperty] = new Binding("SignInCommand"),
                        [!Visual.IsVisibleProperty] = new Binding("SignedOut"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Thickness(0, 4, 0, 18),
                    }),
                    Register(new StackPanel
                    {
                        Name = "SkillSync",
                        Spacing = 8,
                        [!StyledElement.DataContextProperty] = new Binding("SkillSync"),
                        [!Visual.IsVisibleProperty] = new Binding("Shown"),
                        Margin = new Thickness(0, 10, 0, 0),
                        Children =
                        {
                            new TextBlock
                            {
                                // This panel's DataContext is bound to SkillSync, so every binding
                                // under it resolves against that object rather than the team view
                                // model, and that includes its own visibility
                                // binding (Shown). Moving a control into or out of this panel changes
                                // which object its binding path is looked up on.
                                Classes = { "section" },
                                [!TextBlock.TextProperty] = new Binding("Header"),
                            },
                            new Border
                            {
                                Classes = { "card" },
                                Child = new StackPanel
                                {
                                    Spacing = 12,
                                    Children =
                                    {
                                        new Grid
                                        {
                                            // Rows in this card read IsOn, ShowLastSynced,
                                            // KeyChanged, IsOff, ShowOff, SyncError, ActionError
                                            // and EditorOpen from the SkillSync object. IsOn and
                                            // IsOff drive separate controls. The On row and the
                                            // New code button follow IsOn, while the intro text
                                            // and the Turn on button follow IsOff. The view does
                                            // not derive one flag from the other, so both are
                                            // shown or both hidden if the object lets them agree.
                                            // Both error bars bind IsOpen and IsVisible to the
                                            // same null check.
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            [!Visual.IsVisibleProperty] = new Binding("IsOn"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // SyncLabel names the setting and OnText is its
                                                    // dimmed status value. The row has no Off
                                                    // counterpart. While sync is off, this row hides on
                                                    // IsOn, and the IsOff intro text lower in the card
                                                    // is what shows instead.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("SyncLabel"),
                                                },
                                                new TextBlock
                                                {
                                                    [Grid.ColumnProperty] = 1,
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("OnText"),
                                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                                },
                                            },
                                        },
                                        new Grid
                                        {
                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                            [!Visual.IsVisibleProperty] = new Binding("ShowLastSynced"),
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // ShowLastSynced already includes IsOn, so the
                                                    // row hides while sync is off.
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("LastSyncedLabel"),
                                                },
                                                new TextBlock
                                                {
                                                    [Grid.ColumnProperty] = 1,
                                                    Classes = { "text" },
                                                    [!TextBlock.TextProperty] = new Binding("LastSynced"),
                                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                                },
                                            },
                                        },
                                        Register(new InfoBar
                                        {
                                            Name = "KeyChanged",
                                            Severity = InfoBarSeverity.Warning,
                                            IsClosable = false,
                                            [!InfoBar.IsOpenProperty] = new Binding("KeyChanged"),
                                            [!Visual.IsVisibleProperty] = new Binding("KeyChanged"),
                                            [!InfoBar.MessageProperty] = new Binding("KeyChangedText"),
                                        }),
                                        new TextBlock
                                        {
                                            Classes = { "text" },
                                            [!TextBlock.TextProperty] = new Binding("IntroText"),
                                            [!Visual.IsVisibleProperty] = new Binding("IsOff"),
                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
                                            TextWrapping = TextWrapping.Wrap,
                                        },
                                        new InfoBar
                                        {
                                            Severity = InfoBarSeverity.Error,
                                            IsClosable = false,
                                            [!InfoBar.IsOpenProperty] = new Binding("SyncError") { Converter = ObjectConverters.IsNotNull },
                                            [!Visual.IsVisibleProperty] = new Binding("SyncError") { Converter = ObjectConverters.IsNotNull },
                                            [!InfoBar.MessageProperty] = new Binding("SyncError"),
                                        },
                                        new InfoBar
                                        {
                                            Severity = InfoBarSeverity.Error,
                                            IsClosable = false,
                                            [!InfoBar.IsOpenProperty] = new Binding("ActionError") { Converter = ObjectConverters.IsNotNull },
                                            [!Visual.IsVisibleProperty] = new Binding("ActionError") { Converter = ObjectConverters.IsNotNull },
                                            [!InfoBar.MessageProperty] = new Binding("ActionError"),
                                        },
                                        new StackPanel
                                        {
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 8,
                                            HorizontalAlignment = HorizontalAlignment.Right,
                                            [!Visual.IsVisibleProperty] = new Binding("!EditorOpen"),
                                            Children =
                                            {
                                                new Button
                                                {
                                                    // Entering a changed code and turning sync on both
                                                    // go through TurnOnCommand. This whole row is
                                                    // hidden while EditorOpen, and the Editor
                                                    // content below takes its place. That content's
                                                    // template builds a new editor only when Editor is a
                                                    // SkillSyncEditorViewModel, and it ignores both
                                                    // template arguments.
                                                    [!ContentControl.ContentProperty] = new Binding("NewCodeText"),
                                                    [!Button.CommandProperty] = new Binding("NewCodeCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("IsOn"),
                                                },
                                                Register(new Button
                                                {
                                                    Name = "SyncOff",
                                                    [!ContentControl.ContentProperty] = new Binding("OffText"),
                                                    [!Button.CommandProperty] = new Binding("TurnOffCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowOff"),
                                                }),
                                                new Button
                                                {
                                                    Classes = { "accent" },
                                                    [!ContentControl.ContentProperty] = new Binding("EnterNewCodeText"),
                                                    [!Button.CommandProperty] = new Binding("TurnOnCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("KeyChanged"),
                                                },
                                                Register(new Button
                                                {
                                                    Name = "SyncOn",
                                                    [!ContentControl.ContentProperty] = new Binding("TurnOnText"),
                                                    [!Button.CommandProperty] = new Binding("TurnOnCommand"),
                                                    [!Visual.IsVisibleProperty] = new Binding("IsOff"),
                                                }),
                                            },
                                        },
                                    },
                                },
                            },
                            new ContentControl
                            {
                                [!ContentControl.ContentProperty] = new Binding("Editor"),
                                [!Visual.IsVisibleProperty] = new Binding("EditorOpen"),
                                ContentTemplate = new FuncDataTemplate<SkillSyncEditorViewModel>((_, _) => CreateSkillSyncEditor()),
                            },
                        },
                    }),
                    new StackPanel
                    {
                        Spacing = 8,
                        [!Visual.IsVisibleProperty] = new Binding("SignedOut"),
                        Children =
                        {
                            new Border
                            {
                                // This section shows only when signed out. The Expander is
                                // transparent and has no border, so the card is its only frame.
                                // TextBox.Text binds two-way, so typed text reaches TeamServer as
                                // it changes.
                                Classes = { "card" },
                                Padding = new Thickness(4),
                                Child = Register(new Expander
                                {
                                    Name = "OtherServer",
                                    [!HeaderedContentControl.HeaderProperty] = new Binding("OtherServerText"),
                                    [!Expander.IsExpandedProperty] = new Binding("OtherServerOpen"),
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    Background = Brushes.Transparent,
                                    BorderThickness = new Thickness(0),
                                    Content = new TextBox
                                    {
                                        [!TextBox.TextProperty] = new Binding("TeamServer"),
                                        [!TextBox.WatermarkProperty] = new Binding("ServerPlaceholder"),
                                        [!AutomationProperties.NameProperty] = new Binding("ServerAddressText"),
                                    },
                                }),
                            },
                            new TextBlock
                            {
                                Classes = { "explaining" },
                                [!TextBlock.TextProperty] = new Binding("OtherServerFooter"),
                                Margin = new Thickness(2, 0, 0, 18),
                            },
                        },
                    },
                },
            },
        };

        // Attaching the scope makes it the name scope for lookups that start from this view or a
        // control inside it, so the twelve registered controls can be found by their Name. It is
        // attached after Content is set. Its contents do not depend on that order, since every
        // Register call already ran while the initializer built the tree.
        NameScope.SetNameScope(this, scope);
        // Complete marks the scope as finished, after which lookups waiting for a name in it can
        // resolve. It comes last, after every registration and after the scope is attached to the
        // view, so it covers the full set of twelve names.
        scope.Complete();
    }
}
