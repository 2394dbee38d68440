/*
 * Immutable records for the meeting list: each row builds its checkbox label from Title, picks its
 * tooltip from Checked and joins Status and When into one line, and groups pair a header with
 * their rows.
 */
using System.Collections.Generic;
using Bramenex.Client.Meetings;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>One meeting in the list.</summary>
public sealed record MeetingRow(string Id, string Title, string Status, string When,
  bool Failed, bool Working, bool Recording, bool Checked)
{
  public string CheckName => MeetingTexts.Format(Texts.Meetings_CheckedName, Title);
  public string CheckTip => Checked ? Texts.Meetings_Uncheck : Texts.Meetings_Check;
  /// <summary>
  /// An empty When leaves Status alone, so no dangling separator is shown.
  /// </summary>
  public string Line => When.Length == 0 ? Status : $"{Status} · {When}";
}

/// <summary>One group of rows under its header.</summary>
public sealed record MeetingGroup(string Header, IReadOnlyList<MeetingRow> Rows);
