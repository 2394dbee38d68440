/*
 * Builds a page control by loading its XAML markup when it is constructed.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
#nullable disable
namespace Bramenex.Ui.Views.Chats;

public sealed partial class NewChatPageView : UserControl
{
    public NewChatPageView()
    {
        // Loading runs in the constructor so the markup's controls exist before anything uses the
        // view.
        AvaloniaXamlLoader.Load(this);
    }
}
