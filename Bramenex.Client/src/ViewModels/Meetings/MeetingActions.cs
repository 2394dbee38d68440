using Bramenex.Client.Meetings;
using Bramenex.Client.Platform;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>Actions on one meeting, shared by the meetings views.</summary>
public static class MeetingActions
{
  /// <summary>Asks the user whether the meeting should be deleted.</summary>
  public static Task<bool> ConfirmDeleteMeeting(MeetingContext ctx, string title) =>
    ctx.Dialogs.ConfirmAsync(
      new Confirmation(
        MeetingTexts.Format(Texts.Meetings_DeleteTitle, title),
        Texts.Meetings_DeleteMessage,
        Texts.Common_Delete,
        true,
        true,
        null
      )
    );

  /// <summary>A file name from the title: characters a file name can not hold become dashes, and an empty
  /// result falls back to "Meeting".</summary>
  public static string SuggestedName(string title)
  {
    // The fixed list adds characters that the platform list may not hold on every system. For
    // example, "Plan: Q1?" becomes "Plan- Q1-" and "Notes..." becomes "Notes".
    string cleaned = string.Concat(
      title.Select(c => Path.GetInvalidFileNameChars().Contains(c) || "<>:\"/\\|?*".Contains(c) ? '-' : c)
    ).Trim().TrimEnd('.');
    // A title that is only dots or spaces ends up as "Meeting.docx".
    return (cleaned.Length == 0 ? "Meeting" : cleaned) + ".docx";
  }
}
