/*
 * Wraps a meeting template as a read-only display row that exposes its name, default flag, text
 * built from its fields and localized labels.
 */
using Bramenex.Client.Wire;
using Bramenex.Client.Meetings;

namespace Bramenex.Client.ViewModels.Meetings;

public sealed record TemplateRow(MeetingTemplate Template)
{
    public string Name => Template.Name;
    public string FieldsText => MeetingTexts.FieldCount(Template.Fields);
    public bool IsDefault => Template.IsDefault;
    public string DefaultText => Texts.SettingsMeetings_Default;
    /// <summary>
    /// The toggle label shows the not-default text for the current default, otherwise the
    /// make-default text.
    /// </summary>
    public string ToggleDefaultText => IsDefault
        ? Texts.SettingsMeetings_NotDefault
        : Texts.SettingsMeetings_MakeDefault;
    public string MoreText => MeetingTexts.Format(Texts.SettingsMeetings_MoreAbout, Template.Name);
}
