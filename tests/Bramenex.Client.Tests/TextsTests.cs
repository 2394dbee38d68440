/*
 * Checks the client's text classes by reflection. Every public static string property must hold a
 * non-blank value. Each text the code formats must take exactly as many arguments as its callers
 * pass. The class list and the table of formatted keys are fixed in this file, so a new text class
 * or a new formatted key must be added here before these checks cover it.
 */
using System.Globalization;
using System.Reflection;
using Bramenex.Client;

namespace Bramenex.Client.Tests;

public class TextsTests
{
    /// <summary>
    /// Only the first test scans these classes. The second test takes its classes from the rows of
    /// Formatted.
    /// </summary>
    private static readonly Type[] Classes = [typeof(Texts), typeof(ChatTexts), typeof(SettingsTexts), typeof(FileTexts)];

    /// <summary>
    /// The texts the code formats, with the number of arguments their callers pass (found by
    /// reading every string.Format / F / Format call on them).
    /// </summary>
    private static readonly (Type Class, int Args, string Keys)[] Formatted =
    [
        (typeof(Texts), 1, "Consent_Text Done_DeletedOn Meeting_TemplateLine Meetings_CheckedName "
                           + "Meetings_DeleteTitle Mic_DefaultNamed Mic_Fallback NewMeeting_DefaultTemplate "
                           + "NewMeeting_ModelDefaultNamed Record_Done Retention_Days Review_EditHint "
                           + "Review_ExportsInto Review_LeftOut SettingsMeetings_Fields "
                           + "SettingsMeetings_KeepFooterDays SettingsMeetings_MoreAbout Speech_Intro "
                           + "Usage_LineIn Usage_LineName Usage_LineOut Usage_Sum Usage_TokensIn "
                           + "Usage_TokensOut"),
        (typeof(Texts), 2, "SettingsMeetings_SpeechFooter Speech_Progress Usage_LineBoth"),
        (typeof(Texts), 4, "Usage_RowFormat"),
        (typeof(ChatTexts), 1, "Approval_Connector Approval_From Approval_InFolder Approval_NewName "
                               + "Approval_Office Approval_To Approval_Tool Check_Concern Connectors_Count "
                               + "MeetingChange_Changed MeetingChange_Emptied MeetingChange_Field "
                               + "MeetingChange_Running MeetingChange_Same Memory_Back Memory_Forgotten "
                               + "Memory_Gone Memory_Saved Model_StandardNamed Model_Unavailable Skills_Count "
                               + "Skills_Help Step_Cancelled Step_DeleteDone Step_DeleteNow Step_DeletePlain "
                               + "Step_Denied Step_Failed Step_From Step_In Step_ListDone Step_ListNow "
                               + "Step_ListPlain Step_MoveNow Step_Next Step_NotAllowed Step_NotRemembered "
                               + "Step_OverwriteDone Step_OverwriteNow Step_OverwritePlain Step_ReadDone "
                               + "Step_ReadNow Step_ReadPlain Step_RenameNow Step_SearchDone Step_SearchNow "
                               + "Step_SearchPlain Step_SkillDone Step_SkillNow Step_SkillPlain Step_To "
                               + "Step_Waiting Step_WriteDone Step_WriteNow Step_WritePlain Steps_Accessible "
                               + "Steps_BothMoved Steps_BothRenamed Steps_Deleted Steps_Denied Steps_Failed "
                               + "Steps_FilesMoved Steps_FilesRenamed Steps_Folders Steps_FoldersMoved "
                               + "Steps_FoldersRenamed Steps_NotAllowed Steps_Pages Steps_Read Steps_Searched "
                               + "Steps_Written"),
        (typeof(ChatTexts), 2, "MeetingChange_Not Step_MoveDone Step_MovePlain Step_RenameDone Step_RenamePlain "
                               + "Steps_Connector Steps_Count"),
        (typeof(ChatTexts), 3, "Step_MoveAsDone Step_MoveAsPlain"),
        (typeof(SettingsTexts), 1, "Connectors_ConnectName Connectors_NothingFound Connectors_RemoveMessage "
                                   + "Connectors_RemoveSignInMessage Connectors_Tools Memory_SavedOn "
                                   + "Models_Unavailable Team_NoTeamYet Time_Days Time_Hours Time_Minutes"),
        (typeof(SettingsTexts), 2, "Connectors_ButtonName Memory_Count Memory_Length"),
        (typeof(FileTexts), 1, "Attach_RemoveNamed Attach_ShowNamed Card_More Fassung InFolder OpenIn "
                               + "Open_Mismatch Preview_Older Preview_SaveFailed Preview_Saved Refused_Allowed Refused_CannotOpen "
                               + "Refused_NoText Refused_OfficeUnreadable Refused_OldOffice Refused_One "
                               + "Refused_PdfTooLong Refused_PdfUnreadable Refused_TooBig Refused_TooLarge "
                               + "Refused_TooMany Refused_TooSlow"),
        (typeof(FileTexts), 2, "FassungOf Preview_Pages Refused_Unsupported"),
    ];

    [Fact]
    public void EveryPropertyFindsAGermanText()
    {
        // GetValue(null) works because the properties are static. Null, empty and whitespace-only
        // values all count as missing. Every offender is collected as Class.Property, so one run
        // reports them all.
        var empty = Classes
            .SelectMany(c => c.GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrWhiteSpace((string?)p.GetValue(null)))
                .Select(p => $"{c.Name}.{p.Name}"))
            .ToList();

        Assert.Empty(empty);
    }

    [Fact]
    public void EachFormattedTextTakesItsCallersArguments()
    {
        // The culture affects only placeholders with format specifiers. The string markers passed
        // here format the same in any culture.
        var german = CultureInfo.GetCultureInfo("de-DE");
        var wrong = new List<string>();
        foreach (var (type, args, keys) in Formatted)
            foreach (var key in keys.Split(' '))
            {
                var text = (string)type.GetProperty(key, BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!;
                // Each argument is a distinct marker, <arg0>, <arg1> and so on, so a dropped
                // placeholder can be seen. For example, with 2 arguments, a text that uses only
                // {0} yields a result without <arg1>.
                var values = Enumerable.Range(0, args).Select(i => (object)$"<arg{i}>").ToArray();
                try
                {
                    // string.Format throws FormatException when the text names an index beyond the
                    // values, such as {2} with two values, or has unbalanced braces. Unused extra
                    // arguments do not throw, which is why the Contains check follows.
                    var shown = string.Format(german, text, values);
                    if (values.Any(v => !shown.Contains((string)v)))
                        wrong.Add($"{type.Name}.{key} leaves out an argument: {text}");
                }
                catch (FormatException)
                {
                    // Failures are gathered, not asserted one by one, so a single run lists every
                    // bad text.
                    wrong.Add($"{type.Name}.{key} does not take {args} arguments: {text}");
                }
            }

        Assert.Empty(wrong);
    }
}
