using System.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    // Item template: a subdued, selectable line showing the item itself.
    private static Control BuildQuietLine() =>
        new SelectableTextBlock
        {
            Classes = { "quiet" },
            [!TextBlock.TextProperty] = new Binding(),
        };

    // Item template: an explanatory note showing the item itself.
    private static Control BuildExplainingLine() =>
        new TextBlock
        {
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding(),
        };

    // A routine's concern under its shut steps row.
    private static Control BuildNote() => BuildExplainingLine();

    // One place a step worked, under its opened line.
    private static Control BuildDetailLine() => BuildQuietLine();
}
