using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Settings;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class ConnectorsSettingsView : Avalonia.Controls.UserControl
{
    public ConnectorsSettingsView() => InitializeComponent();

    /// <summary>
    /// The factory ignores its item; every value arrives through DataContext bindings.
    /// </summary>
    public static readonly FuncDataTemplate<ServiceRow> ServiceRowTemplate =
        new FuncDataTemplate<ServiceRow>((_, _) => BuildServiceRow());

    private static Control BuildServiceRow()
    {
        var button = new Button();
        button.Classes.Add("row");
        button.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));
        button.Bind(ToolTip.TipProperty, new Binding("Tooltip"));
        button.Bind(AutomationProperties.NameProperty, new Binding("Name"));
        // The row's DataContext is the ServiceRow, so the command is found on the nearest
        // enclosing UserControl's view model.
        button.Bind(Button.CommandProperty, new Binding("DataContext.OpenServiceCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty binding passes the ServiceRow itself, telling the command which service was
        // clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            ColumnSpacing = 8,
        };
        button.Content = grid;

        var logo = new ServiceLogo();
        logo.Bind(ServiceLogo.KeyProperty, new Binding("Key"));
        // Kept out of the accessibility tree because the button's Name already announces the
        // service.
        AutomationProperties.SetAccessibilityView(logo, AccessibilityView.Raw);
        grid.Children.Add(logo);

        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(name, 1);
        name.Classes.Add("text");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(name);

        var description = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(description, 2);
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        grid.Children.Add(description);

        // All three indicators share this cell with separate visibility flags, so any shown
        // together overlap.
        var state = new Panel();
        Grid.SetColumn(state, 3);
        grid.Children.Add(state);

        var progress = new FluentAvalonia.UI.Controls.ProgressRing
        {
            IsIndeterminate = true,
            Width = 14,
            Height = 14,
        };
        progress.Bind(Visual.IsVisibleProperty, new Binding("IsBusy"));
        state.Children.Add(progress);

        var status = new TextBlock();
        status.Classes.Add("explaining");
        status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        status.Bind(Visual.IsVisibleProperty, new Binding("HasStatus"));
        state.Children.Add(status);

        var chevron = new FluentAvalonia.UI.Controls.SymbolIcon
        {
            Symbol = FluentAvalonia.UI.Controls.Symbol.ChevronRight,
            FontSize = 12,
        };
        // A resource observable keeps the colour in step with theme changes.
        chevron.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, chevron.GetResourceObservable("BramenexText2"));
        chevron.Bind(Visual.IsVisibleProperty, new Binding("ShowChevron"));
        state.Children.Add(chevron);

        return button;
    }
}
