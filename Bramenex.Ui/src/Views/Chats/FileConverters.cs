using Avalonia.Data.Converters;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

/// <summary>Converters for files as the chat shows them.</summary>
public static class FileConverters
{
    /// <summary>A file's symbol key (<c>FileRules.Symbol</c>: image, word, excel, powerpoint, pdf, page, text) as its icon.</summary>
    public static readonly IValueConverter Symbol = new FuncValueConverter<string?, FASymbol>(kind => kind switch
    {
        "image" => FASymbol.Image,
        "word" or "powerpoint" => FASymbol.Page,
        "excel" => FASymbol.ViewAll,
        "pdf" => FASymbol.Document,
        "page" => FASymbol.Globe,
        _ => FASymbol.Document
    });
}
