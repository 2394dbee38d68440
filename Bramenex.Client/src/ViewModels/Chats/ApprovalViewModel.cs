using System.IO;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>
/// One line of a confirmation box; the line's own kind decides its shade.
/// </summary>
public sealed record ApprovalLine(string Text, ApprovalLineKind Kind)
{
    public bool IsName => Kind == ApprovalLineKind.Name;
    public bool IsQuiet => Kind == ApprovalLineKind.Quiet;
    public bool IsWarn => Kind == ApprovalLineKind.Warn;
}

/// <summary>
/// The confirmation box for one guarded tool call - its title, the lines naming what it sets
/// out to do, the exact content it carries, and the choices. Allow, Deny and Always share one
/// sent flag: a decision already made is not made twice unless the answer fails.
/// </summary>
public sealed partial class ApprovalViewModel : ObservableObject
{
    private readonly ChatContext ctx;
    private readonly string chatId;

    /// <summary>
    /// Each change of Sent makes Allow, Deny and Always re-query CanAnswer.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AllowCommand), nameof(DenyCommand), nameof(AlwaysCommand))]
    public partial bool Sent { get; private set; }

    public ApprovalViewModel(ChatContext ctx, string chatId, ToolCall call)
    {
        this.ctx = ctx;
        this.chatId = chatId;
        Call = call;
        // A guarded memory call is a note the model set: the note box names the action and the
        // exact words it will keep, and its choices answer that question - not a file's.
        var memory = ChatRules.IsMemoryCall(call);
        var lines = new List<ApprovalLine>();
        if (call.IsConnector)
        {
            Title = string.Format(ChatTexts.Approval_Connector, ChatRules.ConnectorName(call.ConnectorId, ctx.State.Connectors));
            lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_Tool, call.Name), ApprovalLineKind.Name));
            lines.Add(new ApprovalLine(ChatTexts.Step_Arguments, ApprovalLineKind.Quiet));
            // For a connector call, the arguments as pretty JSON are the content under
            // confirmation.
            Code = ChatRules.PrettyJson(call.Arguments);
        }
        else if (call.Name == "delete_file")
        {
            Title = ChatTexts.Approval_DeleteTitle;
            lines.Add(new ApprovalLine(ChatRules.FileName(call.Path), ApprovalLineKind.Name));
            lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_InFolder, ChatRules.Folder(call.Path)), ApprovalLineKind.Quiet));
            lines.Add(new ApprovalLine(ChatTexts.Approval_DeleteNote, ApprovalLineKind.Quiet));
        }
        else if (call.Name == "move_file")
        {
            var folder = call.Dir;
            var rename = ChatRules.IsRename(call);
            Title = rename
                ? (folder ? ChatTexts.Approval_RenameFolder : ChatTexts.Approval_RenameFile)
                : (folder ? ChatTexts.Approval_MoveFolder : ChatTexts.Approval_MoveFile);
            lines.Add(new ApprovalLine(ChatRules.FileName(call.Path), ApprovalLineKind.Name));
            var name = string.Format(ChatTexts.Approval_NewName, ChatRules.FileName(call.To));
            if (rename)
            {
                lines.Add(new ApprovalLine(name, ApprovalLineKind.Plain));
                lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_InFolder, ChatRules.Folder(call.Path)), ApprovalLineKind.Quiet));
            }
            else
            {
                lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_From, ChatRules.Folder(call.Path)), ApprovalLineKind.Quiet));
                lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_To, ChatRules.Folder(call.To)), ApprovalLineKind.Quiet));
                // The new name rides on its own line when the leaf changes.
                if (ChatRules.FileName(call.Path) != ChatRules.FileName(call.To))
                    lines.Add(new ApprovalLine(name, ApprovalLineKind.Plain));
                if (folder)
                    lines.Add(new ApprovalLine(ChatTexts.Approval_FolderMoves, ApprovalLineKind.Warn));
            }
        }
        else if (call.Name == "web_search")
        {
            Title = ChatTexts.Approval_WebSearch;
            lines.Add(new ApprovalLine(call.Content, ApprovalLineKind.Name));
        }
        else if (call.Name == "web_fetch")
        {
            Title = ChatTexts.Approval_WebFetch;
            lines.Add(new ApprovalLine(ChatRules.WebSite(call.Content), ApprovalLineKind.Name));
            lines.Add(new ApprovalLine(call.Content, ApprovalLineKind.Quiet));
            lines.Add(new ApprovalLine(ChatTexts.Approval_WebFetchNote, ApprovalLineKind.Quiet));
        }
        else if (memory)
        {
            Title = ChatTexts.Approval_Remember;
            lines.Add(new ApprovalLine(call.Content, ApprovalLineKind.Plain));
            lines.Add(new ApprovalLine(ChatTexts.Approval_RememberNote, ApprovalLineKind.Quiet));
        }
        else
        {
            // Any other guarded call falls through to here as a file write; Exists picks overwrite
            // over create.
            Title = call.Exists ? ChatTexts.Approval_Overwrite : ChatTexts.Approval_Write;
            lines.Add(new ApprovalLine(ChatRules.FileName(call.Path), ApprovalLineKind.Name));
            lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_InFolder, ChatRules.Folder(call.Path)), ApprovalLineKind.Quiet));
            if (call.Exists)
                lines.Add(new ApprovalLine(ChatTexts.Approval_Replaces, ApprovalLineKind.Warn));
            // The Office line appears only for a new file, never for an overwrite.
            if (!call.Exists && OfficeKind(call.Path) is { } office)
                lines.Add(new ApprovalLine(string.Format(ChatTexts.Approval_Office, office), ApprovalLineKind.Quiet));
            // An empty write still carries Code, so HasCode stays true and the box shows the
            // empty-file text rather than a blank block.
            Code = call.Content.Length == 0 ? ChatTexts.Approval_EmptyFile : call.Content;
        }
        Lines = lines;
        Concern = memory ? null : StepsRowViewModel.ConcernOf(call);
        DenyText = memory ? ChatTexts.Approval_DontRemember : ChatTexts.Approval_Deny;
        // The connector branch comes first, so a connector tool named delete_file gets the
        // connector box and the plain Allow text.
        AllowText = memory
            ? ChatTexts.Approval_DoRemember
            : call.Name == "delete_file" && !call.IsConnector
                ? ChatTexts.Approval_DeleteAllow
                : ChatTexts.Approval_Allow;
    }

    /// <summary>The guarded call this box decides.</summary>
    public ToolCall Call { get; }
    public string CallId => Call.Id;
    public string Title { get; }
    public IReadOnlyList<ApprovalLine> Lines { get; }
    /// <summary>The prose the model wrote walking into the call - absent for a memory note (<see cref="StepsRowViewModel.ConcernOf"/>).</summary>
    public string? Concern { get; }
    public bool HasConcern => Concern != null;
    public bool HasCode => Code != null;
    /// <summary>The content being confirmed - the file's content for a write, the
    /// tool's arguments as JSON for a connector call, so the choice the user makes is
    /// made knowing exactly what goes out.</summary>
    public string? Code { get; }
    public string DenyText { get; }
    public string AllowText { get; }
    /// <summary>
    /// Whether the third choice shows - only for a connector call.
    /// </summary>
    public bool CanAlways => Call.IsConnector;
    public string AlwaysText => ChatTexts.Approval_Always;
    public string AlwaysHelp => ChatTexts.Approval_AlwaysHelp;
    private bool CanAnswer => !Sent;

    [RelayCommand(CanExecute = nameof(CanAnswer))]
    private Task Allow() => Answer(true);

    [RelayCommand(CanExecute = nameof(CanAnswer))]
    private Task Deny() => Answer(false);

    /// <summary>Allows and from now on trusts the tool.</summary>
    [RelayCommand(CanExecute = nameof(CanAnswer))]
    private Task Always() => Answer(true, always: true);

    private async Task Answer(bool allow, bool always = false)
    {
        // Sent is set before the await, so the three commands go disabled for the whole round trip
        // and a second click cannot send a second answer.
        Sent = true;
        // A failed answer releases the box for another try.
        if (!await ctx.Model.AnswerAsync(chatId, Call.Id, allow, always))
            Sent = false;
    }

    /// <summary>
    /// The kind of Office document being created, named in the approval - null for any other file.
    /// </summary>
    private static string? OfficeKind(string path)
    {
        // Lowercasing first lets "Report.DOCX" match the ordinal ".docx" test.
        var name = ChatRules.FileName(path).ToLowerInvariant();
        return name.EndsWith(".docx", StringComparison.Ordinal) ? "Word" : name.EndsWith(".xlsx", StringComparison.Ordinal) ? "Excel" : null;
    }
}
