/*
 * Lists what a preview can hold: empty, gone, loading or none, or text, image, PDF or page
 * content.
 */
namespace Bramenex.Client.ViewModels.Chats;

public enum PreviewContent
{
    Empty,
    Gone,
    Loading,
    Text,
    Image,
    Pdf,
    Page,
    None,
}
