/*
 * Builds the meeting page's recorder panel in code: a voice meter on top, and below it two sibling
 * blocks, one for an active recording and one for the idle state. Every control takes its text,
 * visibility and commands from bindings against the DataContext the returned ScrollViewer
 * inherits. The exceptions are the live block, which rebinds to Live, the setup card, which
 * rebinds to Speech, and the microphone picker, which rebinds to Microphone. Controls that other
 * code looks up are registered by name in the scope passed in. The method keeps no state of its
 * own and attaches no event handlers; all actions go through bound commands.
 */
namespace Bramenex.Ui.Views.Meetings;

using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Bramenex.Client;
using FluentAvalonia.UI.Controls;

public sealed partial class MeetingPageView : UserControl
{
    /// <summary>
    /// Builds a new control tree on each call and registers nine names in the given scope:
    /// LiveCaption, LiveToggle, LiveWords, LiveHint, Clock, StopButton, ProcessButton, AgreedBox
    /// and StartButton. Setting Name on a control built in code does not add it to a scope, so the
    /// Register calls are what make these names resolvable. Those names must not already belong to
    /// other controls in that scope.
    /// </summary>
    internal static ScrollViewer BuildRecorderPanel(INameScope names)
    {
        // The meter sits outside both the recording and the idle block, so it shows in every
        // state. It binds against the page's DataContext, not against Live. Its fill is a dynamic
        // resource, so it follows theme changes without rebuilding. Screen readers get LevelText
        // as its name, because the Trace drawing has no text.
        var meter = new VoiceMeter
        {
            MaxWidth = 488,
            Height = 88,
            [!VoiceMeter.TraceProperty] = new Binding("Trace"),
            [!VoiceMeter.FillProperty] = new DynamicResourceExtension("BramenexAccent"),
            [!AutomationProperties.NameProperty] = new Binding("LevelText"),
        };

        // The caption and the word strip share the WordsShown flag, so they appear and disappear
        // together.
        var caption = new TextBlock
        {
            Name = "LiveCaption",
            Classes = { "explaining" },
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Caption"),
            [!Visual.IsVisibleProperty] = new Binding("WordsShown"),
            [!AutomationProperties.NameProperty] = new Binding("Caption"),
        };
        names.Register("LiveCaption", caption);

        // Content and accessible name both come from ToggleText, so the screen-reader name
        // changes whenever the label does.
        var toggle = new Button
        {
            Name = "LiveToggle",
            Classes = { "subtle" },
            FontSize = 12,
            Padding = new Thickness(8, 3),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            [!Button.CommandProperty] = new Binding("ToggleCommand"),
            [!ContentControl.ContentProperty] = new Binding("ToggleText"),
            [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("BramenexText2"),
            [!AutomationProperties.NameProperty] = new Binding("ToggleText"),
        };
        // Column 1 is the Auto column of the grid built further down. The toggle therefore takes
        // its own measured width at the right, and the caption in column 0 gets whatever width is
        // left.
        Grid.SetColumn(toggle, 1);
        names.Register("LiveToggle", toggle);

        // Height is fixed at 80, so the strip does not grow or shrink as Pieces changes. The drawn
        // Pieces carry no readable text for assistive tools, so the accessible name is bound
        // separately to the plain Words string.
        var words = new LiveText
        {
            Name = "LiveWords",
            Height = 80,
            [!LiveText.PiecesProperty] = new Binding("Pieces"),
            [!Visual.IsVisibleProperty] = new Binding("WordsShown"),
            [!AutomationProperties.NameProperty] = new Binding("Words"),
        };
        names.Register("LiveWords", words);

        // The hint sits inside a panel with a MinHeight of 20. This space stays reserved, so the
        // layout does not shift when Hint turns on or off.
        var hint = new TextBlock
        {
            Name = "LiveHint",
            Classes = { "explaining", "warn" },
            [!TextBlock.TextProperty] = new Binding("HintText"),
            [!Visual.IsVisibleProperty] = new Binding("Hint"),
        };
        // Polite means screen readers announce a change in the hint text once they finish what
        // they are saying, without cutting it off.
        AutomationProperties.SetLiveSetting(hint, AutomationLiveSetting.Polite);
        names.Register("LiveHint", hint);

        // The outer panel hides the whole live block while Live is null. The inner panel switches
        // DataContext to Live, so Caption, WordsShown, Pieces, Hint and the other bindings below
        // resolve against that object rather than the page.
        var live = new StackPanel
        {
            [!Visual.IsVisibleProperty] = new Binding("Live") { Converter = ObjectConverters.IsNotNull },
            Children =
            {
                new StackPanel
                {
                    Spacing = 6,
                    [!StyledElement.DataContextProperty] = new Binding("Live"),
                    Children =
                    {
                        new Grid
                        {
                            // With "*,Auto" the toggle is measured first and the caption fills the
                            // rest. For example, in a 440-wide panel with a 90-wide toggle, the
                            // caption gets 350. MinHeight 28 keeps the row the same height while
                            // the caption is hidden and only the toggle remains.
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            MinHeight = 28,
                            Children = { caption, toggle },
                        },
                        words,
                        new Panel { MinHeight = 20, Children = { hint } },
                    },
                },
            },
        };

        // Clock is shown exactly as the view model supplies it. No converter or format string is
        // applied here, so any time formatting must happen in the bound property.
        var clock = new TextBlock
        {
            Name = "Clock",
            Classes = { "clock" },
            [!TextBlock.TextProperty] = new Binding("Clock"),
        };
        names.Register("Clock", clock);

        var stopSquare = new Rectangle
        {
            Width = 11,
            Height = 11,
            RadiusX = 2,
            RadiusY = 2,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The square has no colour of its own. Its fill follows the inherited text foreground it
        // receives from the button, so it always matches the StopText label beside it, whatever
        // colour the accent style or the button's state gives that text. GetObservable yields the
        // current value and then every later change, so the fill keeps up with style switches.
        stopSquare.Bind(Shape.FillProperty, stopSquare.GetObservable(TextElement.ForegroundProperty));

        // The content is a panel holding a shape, not plain text, so the automation name is bound
        // to StopText on its own.
        var stop = new Button
        {
            Name = "StopButton",
            Classes = { "accent" },
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(20, 10),
            [!Button.CommandProperty] = new Binding("StopCommand"),
            [!AutomationProperties.NameProperty] = new Binding("StopText"),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    stopSquare,
                    new TextBlock { [!TextBlock.TextProperty] = new Binding("StopText") },
                },
            },
        };
        names.Register("StopButton", stop);

        // Everything the user sees while recording on this page sits in this block: the live
        // transcript, the pulsing-dot and clock row, the silence warning and the Stop button.
        // Spacing 22 matches the idle block, so switching between them keeps the same rhythm.
        var recording = new StackPanel
        {
            Spacing = 22,
            [!Visual.IsVisibleProperty] = new Binding("RecordingHere"),
            Children =
            {
                live,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new Ellipse
                        {
                            // The recording class is the hook for any styling of this dot. Its
                            // red-like fill comes from the BramenexDanger resource, not from the
                            // button or text colours.
                            Classes = { "recording" },
                            Width = 12,
                            Height = 12,
                            VerticalAlignment = VerticalAlignment.Center,
                            [!Shape.FillProperty] = new DynamicResourceExtension("BramenexDanger"),
                        },
                        clock,
                    },
                },
                new FAInfoBar
                {
                    Severity = FAInfoBarSeverity.Warning,
                    IsClosable = false,
                    [!FAInfoBar.IsOpenProperty] = new Binding("Silent"),
                    [!Visual.IsVisibleProperty] = new Binding("Silent"),
                    [!FAInfoBar.MessageProperty] = new Binding("SilentText"),
                },
                stop,
            },
        };

        // The button is visible only when CanProcess is true. It also sits inside ready, which
        // sits inside idle, so HasTake and NotRecordingHere must both be true as well. Its content
        // is plain text from ProcessText, unlike Stop and Start, which hold icon panels.
        var process = new Button
        {
            Name = "ProcessButton",
            Classes = { "accent" },
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(20, 10),
            [!ContentControl.ContentProperty] = new Binding("ProcessText"),
            [!Button.CommandProperty] = new Binding("ProcessCommand"),
            [!Visual.IsVisibleProperty] = new Binding("CanProcess"),
        };
        names.Register("ProcessButton", process);

        // This panel sits inside the idle panel, so it shows only when NotRecordingHere and HasTake are
        // both true. The Process button and its hint both follow CanProcess.
        var ready = new StackPanel
        {
            Spacing = 14,
            [!Visual.IsVisibleProperty] = new Binding("HasTake"),
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new FASymbolIcon
                        {
                            // The accept icon takes the accent colour from resources, not from
                            // text foreground, so it stays accented next to the TakeText heading.
                            Symbol = FASymbol.Accept,
                            FontSize = 16,
                            [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("BramenexAccent"),
                        },
                        new TextBlock
                        {
                            Classes = { "heading" },
                            [!TextBlock.TextProperty] = new Binding("TakeText"),
                        },
                    },
                },
                process,
                new TextBlock
                {
                    Classes = { "explaining" },
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding("ProcessHint"),
                    [!Visual.IsVisibleProperty] = new Binding("CanProcess"),
                },
                new Border
                {
                    Classes = { "card" },
                    [!Visual.IsVisibleProperty] = new Binding("ShowSetup"),
                    Child = new SpeechSetupView
                    {
                        [!StyledElement.DataContextProperty] = new Binding("Speech"),
                    },
                },
                new Separator { Margin = new Thickness(0, 10, 0, 0) },
            },
        };

        // The checkbox and the hairline below it both follow NeedsConsent. Outside the first run,
        // the card then holds only the microphone picker.
        var agreed = new CheckBox
        {
            Name = "AgreedBox",
            Margin = new Thickness(16, 8),
            [!ToggleButton.IsCheckedProperty] = new Binding("Agreed"),
            [!ContentControl.ContentProperty] = new Binding("AgreedText"),
            [!Visual.IsVisibleProperty] = new Binding("NeedsConsent"),
        };
        names.Register("AgreedBox", agreed);

        // The ring and the dot below bind their colour to the inherited text foreground, the same
        // way the stop square does. When the accent class on Start toggles with HasTake, the icon
        // recolours together with the StartText label.
        var ring = new Ellipse { StrokeThickness = 1.5 };
        ring.Bind(Shape.StrokeProperty, ring.GetObservable(TextElement.ForegroundProperty));

        // The ring has no size, so it stretches to fill the 14 by 14 panel. The dot has a fixed 6
        // by 6 size, so it sits centred inside the ring.
        var dot = new Ellipse { Width = 6, Height = 6 };
        dot.Bind(Shape.FillProperty, dot.GetObservable(TextElement.ForegroundProperty));

        // The content is an icon panel plus text, so the accessible name is given from StartText
        // directly.
        var start = new Button
        {
            Name = "StartButton",
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(20, 10),
            [!Button.CommandProperty] = new Binding("StartCommand"),
            [!AutomationProperties.NameProperty] = new Binding("StartText"),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new Panel
                    {
                        // A plain Panel stacks its children in one cell, so the ring and the dot
                        // overlap to form the record icon.
                        Width = 14,
                        Height = 14,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children = { ring, dot },
                    },
                    new TextBlock { [!TextBlock.TextProperty] = new Binding("StartText") },
                },
            },
        };
        // The accent class is on only while HasTake is false. When a recording is waiting,
        // the Process button is the accent action and Start is shown as secondary.
        start.BindClass("accent", new Binding("HasTake") { Converter = BoolConverters.Not }, null);
        names.Register("StartButton", start);

        // From top to bottom: the denied-permission bar, the ready-to-process section, the consent
        // text, the card with the consent box and microphone picker, and then Start with its
        // notes. Each note follows its own flag: ReplacesText follows HasTake, ElsewhereText
        // follows RecordingElsewhere, and NeedsNewText follows NeedsNewRecording. Nothing here
        // makes these flags exclusive, so several notes can show at once.
        var idle = new StackPanel
        {
            Spacing = 22,
            [!Visual.IsVisibleProperty] = new Binding("NotRecordingHere"),
            Children =
            {
                new FAInfoBar
                {
                    // IsOpen and IsVisible both follow Denied. The user cannot close the bar, so
                    // only the view model clearing Denied removes it. The warning bar under
                    // recording works the same way with Silent. Why the microphone failed is the
                    // page's notice; the bar holds the way to the system's settings.
                    Severity = FAInfoBarSeverity.Error,
                    IsClosable = false,
                    [!FAInfoBar.IsOpenProperty] = new Binding("Denied"),
                    [!Visual.IsVisibleProperty] = new Binding("Denied"),
                    ActionButton = new Button
                    {
                        [!ContentControl.ContentProperty] = new Binding("OpenSettingsText"),
                        [!Button.CommandProperty] = new Binding("OpenSettingsCommand"),
                    },
                },
                ready,
                new StackPanel
                {
                    Spacing = 10,
                    [!Visual.IsVisibleProperty] = new Binding("NeedsConsent"),
                    Children =
                    {
                        new TextBlock
                        {
                            // This title and the detail text under it appear only while
                            // NeedsConsent is true, the same as the agreement checkbox and
                            // hairline inside the card below.
                            Classes = { "wizard" },
                            [!TextBlock.TextProperty] = new Binding("ConsentTitle"),
                        },
                        new TextBlock
                        {
                            Classes = { "wizardDetail" },
                            [!TextBlock.TextProperty] = new Binding("ConsentText"),
                        },
                    },
                },
                new Border
                {
                    Classes = { "card" },
                    Padding = new Thickness(0),
                    Child = new StackPanel
                    {
                        Children =
                        {
                            agreed,
                            new Border
                            {
                                Height = 1,
                                [!Border.BackgroundProperty] = new DynamicResourceExtension("BramenexHairline"),
                                [!Visual.IsVisibleProperty] = new Binding("NeedsConsent"),
                            },
                            new MicrophonePickerView
                            {
                                Margin = new Thickness(16, 14),
                                [!StyledElement.DataContextProperty] = new Binding("Microphone"),
                            },
                        },
                    },
                },
                new StackPanel
                {
                    Spacing = 10,
                    Children =
                    {
                        start,
                        new TextBlock
                        {
                            Classes = { "explaining" },
                            TextAlignment = TextAlignment.Center,
                            TextWrapping = TextWrapping.Wrap,
                            [!TextBlock.TextProperty] = new Binding("ReplacesText"),
                            [!Visual.IsVisibleProperty] = new Binding("HasTake"),
                        },
                        new TextBlock
                        {
                            Classes = { "explaining" },
                            TextAlignment = TextAlignment.Center,
                            TextWrapping = TextWrapping.Wrap,
                            [!TextBlock.TextProperty] = new Binding("ElsewhereText"),
                            [!Visual.IsVisibleProperty] = new Binding("RecordingElsewhere"),
                        },
                        new TextBlock
                        {
                            Classes = { "explaining" },
                            TextAlignment = TextAlignment.Center,
                            TextWrapping = TextWrapping.Wrap,
                            [!TextBlock.TextProperty] = new Binding("NeedsNewText"),
                            [!Visual.IsVisibleProperty] = new Binding("NeedsNewRecording"),
                        },
                    },
                },
            },
        };

        // Recording and idle content are built once as siblings, and only RecordingHere and NotRecordingHere
        // decide which one shows; they are each other's opposite.
        return new ScrollViewer
        {
            Content = new StackPanel
            {
                Margin = new Thickness(28),
                Spacing = 18,
                Children =
                {
                    meter,
                    new StackPanel
                    {
                        Spacing = 22,
                        MaxWidth = 440,
                        Children = { recording, idle },
                    },
                },
            },
        };
    }
}
