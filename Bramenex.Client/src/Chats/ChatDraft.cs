using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace Bramenex.Client.Chats
{
    // One chat's composer state. Text and attachments live here rather than on the view, so a draft
    // written under one chat isn't overwritten when another chat is shown. Sending is true between
    // send and clear; Reading is this chat's own reload-in-flight flag.
    public sealed partial class ChatDraft : ObservableObject
    {
        [ObservableProperty]
        public partial string Text { get; set; } = "";

        [ObservableProperty]
        public partial IReadOnlyList<string> Attachments { get; set; } = [];

        [ObservableProperty]
        public partial bool Sending { get; set; }

        [ObservableProperty]
        public partial bool Reading { get; set; }

        // Puts the user's words back together with what is already in the box. `message` is what
        // was in the box, `files` what was attached.
        public void Restore(string message, IReadOnlyList<string>? files = null)
        {
            // Restored words go first, then whatever is in the box now. Empty parts are dropped so
            // no stray newline appears: "hi" and "there" give "hi\nthere", while "" and "there"
            // give "there".
            Text = string.Join("\n", new[] { message, Text }.Where(s => s.Length > 0));
            // A null or empty list leaves Attachments untouched.
            if (files is { Count: > 0 }) Attachments = FileRules.Add(files, Attachments);
        }
    }
}
