using Bramenex.Client.Updates;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>One row in the dots menu: an action, a caption, or a divider.</summary>
public enum MenuRowKind
{
    /// <summary>A tappable action.</summary>
    Item,

    /// <summary>A plain caption row, never tappable.</summary>
    Header,

    /// <summary>A divider line.</summary>
    Separator,
}
