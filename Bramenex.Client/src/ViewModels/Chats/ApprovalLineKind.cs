using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>What <see cref="ApprovalLine"/> makes of one line.</summary>
public enum ApprovalLineKind
{
    /// <summary>A non-empty line, shown strong.</summary>
    Name,

    /// <summary>Code and command text, used as-is.</summary>
    Plain,

    /// <summary>A blank line, gone in plain language.</summary>
    Quiet,

    /// <summary>A line under "What was read:", amber (path description).</summary>
    Warn,
}
