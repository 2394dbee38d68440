/*
 * Holds one lazily built ClrPropertyInfo for each view-model property that Avalonia bindings reach
 * by name. Each descriptor pairs a property name with a getter delegate, an optional setter
 * delegate and the declared property type. Each public method checks its own static field, builds
 * the descriptor on the first call, stores it, and returns the stored instance on every later call
 * once the field is set. The getters and setters cast the untyped target to a concrete type, such
 * as ReviewItemViewModel, SpeechSetupViewModel or TemplatePicker, and then use the property
 * directly. Descriptors built with a null setter can only read; the rest can also write a value
 * back.
 */
#pragma warning disable 219, 414, 649, 1573, 1591, 8073, 0169, CS1701, CS1702, CS1710, CS1711
namespace CompiledAvaloniaXaml {
using System;
using Avalonia;
using Avalonia.Data;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.ViewModels.Meetings;
using Avalonia.Styling;
using Avalonia.Data.Core;
using System.Collections.Generic;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
internal partial class XamlIlHelpers
{
        /// <summary>
        /// Each field caches the descriptor built by the method with the matching name and stays
        /// null until that method first runs. Choices is read-only here, while ControlTheme.BasedOn
        /// and the three FieldChoice descriptors (Label, Command, Current) all have setters.
        /// </summary>
        private static IPropertyInfo? choicesPropertyInfo;
        private static IPropertyInfo? controlThemeBasedOnPropertyInfo;
        private static IPropertyInfo? fieldChoiceLabelPropertyInfo;
        private static IPropertyInfo? fieldChoiceCommandPropertyInfo;
        private static IPropertyInfo? fieldChoiceCurrentPropertyInfo;
        /// <summary>
        /// Among the ReviewItemViewModel descriptors, only Editing and Draft have setters; every
        /// other one in this group passes null for the setter.
        /// </summary>
        private static IPropertyInfo? reviewItemShownPropertyInfo;
        private static IPropertyInfo? reviewItemEditingPropertyInfo;
        private static IPropertyInfo? reviewItemDraftPropertyInfo;
        private static IPropertyInfo? reviewItemMultilinePropertyInfo;
        private static IPropertyInfo? reviewItemCommitCommandPropertyInfo;
        private static IPropertyInfo? reviewItemCancelCommandPropertyInfo;
        private static IPropertyInfo? reviewItemConflictPropertyInfo;
        private static IPropertyInfo? reviewItemConflictTextPropertyInfo;
        private static IPropertyInfo? reviewItemTakeChangeTextPropertyInfo;
        private static IPropertyInfo? reviewItemTakeChangeCommandPropertyInfo;
        private static IPropertyInfo? reviewNothingFilledTextPropertyInfo;
        private static IPropertyInfo? reviewNothingFilledPropertyInfo;
        private static IPropertyInfo? reviewFieldsPropertyInfo;
        private static IPropertyInfo? reviewItemIsSelectedPropertyInfo;
        private static IPropertyInfo? fieldItemFilledPropertyInfo;
        private static IPropertyInfo? reviewItemSelectCommandPropertyInfo;
        private static IPropertyInfo? fieldItemTitlePropertyInfo;
        private static IPropertyInfo? reviewSummaryPropertyInfo;
        private static IPropertyInfo? summaryItemInDocumentPropertyInfo;
        private static IPropertyInfo? summaryItemTitlePropertyInfo;
        private static IPropertyInfo? reviewTranscriptFollowsTextPropertyInfo;
        private static IPropertyInfo? reviewExportHintPropertyInfo;
        /// <summary>
        /// Of the settings descriptors, only Selected, the pane Title, the pane Intro and the
        /// attention Shown flag have setters; the other seven are read-only.
        /// </summary>
        private static IPropertyInfo? settingsPageTitlePropertyInfo;
        private static IPropertyInfo? settingsPagePanesPropertyInfo;
        private static IPropertyInfo? settingsPageSelectedPropertyInfo;
        private static IPropertyInfo? settingsPaneAttentionPropertyInfo;
        private static IPropertyInfo? paneAttentionNamePropertyInfo;
        private static IPropertyInfo? settingsPaneTitlePropertyInfo;
        private static IPropertyInfo? paneAttentionShownPropertyInfo;
        private static IPropertyInfo? paneAttentionTextPropertyInfo;
        private static IPropertyInfo? settingsPaneIntroPropertyInfo;
        private static IPropertyInfo? settingsPageContentPropertyInfo;
        private static IPropertyInfo? settingsPagePlaceholderTextPropertyInfo;
        /// <summary>
        /// All 23 SpeechSetupViewModel descriptors, from IsMissing through ActionError, are built
        /// with a null setter, so none of them can write back to the view model.
        /// </summary>
        private static IPropertyInfo? speechSetupIsMissingPropertyInfo;
        private static IPropertyInfo? speechSetupIntroTextPropertyInfo;
        private static IPropertyInfo? speechSetupShowIntroTextPropertyInfo;
        private static IPropertyInfo? speechSetupSetUpTextPropertyInfo;
        private static IPropertyInfo? speechSetupSetUpCommandPropertyInfo;
        private static IPropertyInfo? speechSetupIsDownloadingPropertyInfo;
        private static IPropertyInfo? speechSetupDownloadingTextPropertyInfo;
        private static IPropertyInfo? speechSetupProgressPropertyInfo;
        private static IPropertyInfo? speechSetupProgressTextPropertyInfo;
        private static IPropertyInfo? speechSetupCancelTextPropertyInfo;
        private static IPropertyInfo? speechSetupCancelCommandPropertyInfo;
        private static IPropertyInfo? speechSetupIsReadyPropertyInfo;
        private static IPropertyInfo? speechSetupReadyTextPropertyInfo;
        private static IPropertyInfo? speechSetupRemoveTextPropertyInfo;
        private static IPropertyInfo? speechSetupRemoveCommandPropertyInfo;
        private static IPropertyInfo? speechSetupIsFailedPropertyInfo;
        private static IPropertyInfo? speechSetupErrorTextPropertyInfo;
        private static IPropertyInfo? speechSetupRetryTextPropertyInfo;
        private static IPropertyInfo? speechSetupIsUnavailablePropertyInfo;
        private static IPropertyInfo? speechSetupUnavailableTextPropertyInfo;
        private static IPropertyInfo? speechSetupUnknownTextPropertyInfo;
        private static IPropertyInfo? speechSetupIsUnknownPropertyInfo;
        private static IPropertyInfo? speechSetupActionErrorPropertyInfo;
        /// <summary>
        /// Of the three TemplatePicker descriptors, only Template is writable; Label and Templates
        /// are read-only.
        /// </summary>
        private static IPropertyInfo? templatePickerLabelPropertyInfo;
        private static IPropertyInfo? templatePickerTemplatesPropertyInfo;
        private static IPropertyInfo? templatePickerTemplatePropertyInfo;

        /// <summary>
        /// Unlike the other methods, this one passes the GetChoices method group as the getter,
        /// wrapped in a Func&lt;object, object&gt;, instead of an inline lambda. The setter is null
        /// and the recorded type is IReadOnlyList&lt;FieldChoice&gt;.
        /// </summary>
        public static IPropertyInfo ChoicesPropertyInfo()
        {
            // This null check is the whole cache. Once the field holds a descriptor, that same
            // object is returned; any call that still sees null builds a new one.
            if (choicesPropertyInfo != null)
                return choicesPropertyInfo;
            // Because the assignment expression yields the assigned value, this single statement
            // both stores the new descriptor and returns it. The constructor arguments are, in
            // order: property name, getter, setter (null means read-only), and declared type.
            return choicesPropertyInfo = new ClrPropertyInfo("Choices", new Func<object, object>(GetChoices), null, typeof(System.Collections.Generic.IReadOnlyList<Bramenex.Client.ViewModels.Meetings.FieldChoice>));
        }

        /// <summary>
        /// This is the only descriptor here whose target is a library type, Avalonia's
        /// ControlTheme, rather than a view model. Both delegates cast to ControlTheme. A null
        /// value passes the setter's reference cast, so BasedOn can be cleared through this
        /// descriptor.
        /// </summary>
        public static IPropertyInfo ControlThemeBasedOnPropertyInfo()
        {
            if (controlThemeBasedOnPropertyInfo != null)
                return controlThemeBasedOnPropertyInfo;
            return controlThemeBasedOnPropertyInfo = new ClrPropertyInfo("BasedOn", (target) => ((Avalonia.Styling.ControlTheme)target).BasedOn, (target, value) => ((Avalonia.Styling.ControlTheme)target).BasedOn = (Avalonia.Styling.ControlTheme)value, typeof(Avalonia.Styling.ControlTheme));
        }

        /// <summary>
        /// The setter casts the value to string. A null value is stored as null, while a non-string
        /// value, such as a boxed int, throws InvalidCastException before Label changes.
        /// </summary>
        public static IPropertyInfo FieldChoiceLabelPropertyInfo()
        {
            if (fieldChoiceLabelPropertyInfo != null)
                return fieldChoiceLabelPropertyInfo;
            return fieldChoiceLabelPropertyInfo = new ClrPropertyInfo("Label", (target) => ((Bramenex.Client.ViewModels.Meetings.FieldChoice)target).Label, (target, value) => ((Bramenex.Client.ViewModels.Meetings.FieldChoice)target).Label = (string)value, typeof(string));
        }

        /// <summary>
        /// Writes accept only null or an object implementing IAsyncRelayCommand. A command that
        /// implements only IRelayCommand fails the setter's cast.
        /// </summary>
        public static IPropertyInfo FieldChoiceCommandPropertyInfo()
        {
            if (fieldChoiceCommandPropertyInfo != null)
                return fieldChoiceCommandPropertyInfo;
            return fieldChoiceCommandPropertyInfo = new ClrPropertyInfo("Command", (target) => ((Bramenex.Client.ViewModels.Meetings.FieldChoice)target).Command, (target, value) => ((Bramenex.Client.ViewModels.Meetings.FieldChoice)target).Command = (IAsyncRelayCommand)value, typeof(IAsyncRelayCommand));
        }

        /// <summary>
        /// The setter unboxes the value to bool. Writing null throws NullReferenceException, and
        /// writing a boxed int such as 1 throws InvalidCastException, because unboxing needs the
        /// exact type.
        /// </summary>
        public static IPropertyInfo FieldChoiceCurrentPropertyInfo()
        {
            if (fieldChoiceCurrentPropertyInfo != null)
                return fieldChoiceCurrentPropertyInfo;
            return fieldChoiceCurrentPropertyInfo = new ClrPropertyInfo("Current", (target) => ((Bramenex.Client.ViewModels.Meetings.FieldChoice)target).Current, (target, value) => ((Bramenex.Client.ViewModels.Meetings.FieldChoice)target).Current = (bool)value, typeof(bool));
        }

        /// <summary>
        /// The target is ReviewItemViewModel and the recorded type is string.
        /// PaneAttentionShownPropertyInfo uses the same name Shown but targets PaneAttention,
        /// records bool and is writable, so the two cannot share a descriptor.
        /// </summary>
        public static IPropertyInfo ReviewItemShownPropertyInfo()
        {
            if (reviewItemShownPropertyInfo != null)
                return reviewItemShownPropertyInfo;
            return reviewItemShownPropertyInfo = new ClrPropertyInfo("Shown", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Shown, null, typeof(string));
        }

        /// <summary>
        /// The getter boxes the bool for the object-returning delegate. The setter follows the same
        /// unboxing rule as FieldChoice.Current, so writing null here throws.
        /// </summary>
        public static IPropertyInfo ReviewItemEditingPropertyInfo()
        {
            if (reviewItemEditingPropertyInfo != null)
                return reviewItemEditingPropertyInfo;
            return reviewItemEditingPropertyInfo = new ClrPropertyInfo("Editing", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Editing, (target, value) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Editing = (bool)value, typeof(bool));
        }

        /// <summary>
        /// The setter passes the string straight to Draft. A null reference passes the cast, so
        /// Draft can be set to null through this descriptor.
        /// </summary>
        public static IPropertyInfo ReviewItemDraftPropertyInfo()
        {
            if (reviewItemDraftPropertyInfo != null)
                return reviewItemDraftPropertyInfo;
            return reviewItemDraftPropertyInfo = new ClrPropertyInfo("Draft", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Draft, (target, value) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Draft = (string)value, typeof(string));
        }

        /// <summary>
        /// This read-only bool is read through the same cast as the other ReviewItemViewModel
        /// getters. A target of another type throws InvalidCastException, and a null target throws
        /// NullReferenceException when the property is read.
        /// </summary>
        public static IPropertyInfo ReviewItemMultilinePropertyInfo()
        {
            if (reviewItemMultilinePropertyInfo != null)
                return reviewItemMultilinePropertyInfo;
            return reviewItemMultilinePropertyInfo = new ClrPropertyInfo("Multiline", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Multiline, null, typeof(bool));
        }

        /// <summary>
        /// The recorded type is IAsyncRelayCommand. CancelCommand, TakeChangeCommand and
        /// SelectCommand on the same view model are recorded as IRelayCommand instead.
        /// </summary>
        public static IPropertyInfo ReviewItemCommitCommandPropertyInfo()
        {
            if (reviewItemCommitCommandPropertyInfo != null)
                return reviewItemCommitCommandPropertyInfo;
            return reviewItemCommitCommandPropertyInfo = new ClrPropertyInfo("CommitCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).CommitCommand, null, typeof(IAsyncRelayCommand));
        }

        /// <summary>
        /// Shares its name with SpeechSetupCancelCommandPropertyInfo, but this one targets
        /// ReviewItemViewModel and records IRelayCommand, while the other records
        /// IAsyncRelayCommand.
        /// </summary>
        public static IPropertyInfo ReviewItemCancelCommandPropertyInfo()
        {
            if (reviewItemCancelCommandPropertyInfo != null)
                return reviewItemCancelCommandPropertyInfo;
            return reviewItemCancelCommandPropertyInfo = new ClrPropertyInfo("CancelCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).CancelCommand, null, typeof(IRelayCommand));
        }

        /// <summary>
        /// A read-only bool on ReviewItemViewModel that sits beside the ConflictText and TakeChange
        /// descriptors that follow.
        /// </summary>
        public static IPropertyInfo ReviewItemConflictPropertyInfo()
        {
            if (reviewItemConflictPropertyInfo != null)
                return reviewItemConflictPropertyInfo;
            return reviewItemConflictPropertyInfo = new ClrPropertyInfo("Conflict", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).Conflict, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string. The getter returns whatever ConflictText holds, null included, with no
        /// conversion.
        /// </summary>
        public static IPropertyInfo ReviewItemConflictTextPropertyInfo()
        {
            if (reviewItemConflictTextPropertyInfo != null)
                return reviewItemConflictTextPropertyInfo;
            return reviewItemConflictTextPropertyInfo = new ClrPropertyInfo("ConflictText", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).ConflictText, null, typeof(string));
        }

        /// <summary>
        /// Read-only string taken from the same ReviewItemViewModel instance as the command in the
        /// next descriptor.
        /// </summary>
        public static IPropertyInfo ReviewItemTakeChangeTextPropertyInfo()
        {
            if (reviewItemTakeChangeTextPropertyInfo != null)
                return reviewItemTakeChangeTextPropertyInfo;
            return reviewItemTakeChangeTextPropertyInfo = new ClrPropertyInfo("TakeChangeText", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).TakeChangeText, null, typeof(string));
        }

        /// <summary>
        /// Recorded as IRelayCommand. With a null setter, the command object can only be read from
        /// the view model, never replaced through this descriptor.
        /// </summary>
        public static IPropertyInfo ReviewItemTakeChangeCommandPropertyInfo()
        {
            if (reviewItemTakeChangeCommandPropertyInfo != null)
                return reviewItemTakeChangeCommandPropertyInfo;
            return reviewItemTakeChangeCommandPropertyInfo = new ClrPropertyInfo("TakeChangeCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).TakeChangeCommand, null, typeof(IRelayCommand));
        }

        /// <summary>
        /// The first of the ReviewViewModel descriptors. Its target cast is to ReviewViewModel, not
        /// ReviewItemViewModel, so handing it an item view model throws InvalidCastException.
        /// </summary>
        public static IPropertyInfo ReviewNothingFilledTextPropertyInfo()
        {
            if (reviewNothingFilledTextPropertyInfo != null)
                return reviewNothingFilledTextPropertyInfo;
            return reviewNothingFilledTextPropertyInfo = new ClrPropertyInfo("NothingFilledText", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewViewModel)target).NothingFilledText, null, typeof(string));
        }

        /// <summary>
        /// Read-only bool on ReviewViewModel, paired by name with the NothingFilledText string
        /// above.
        /// </summary>
        public static IPropertyInfo ReviewNothingFilledPropertyInfo()
        {
            if (reviewNothingFilledPropertyInfo != null)
                return reviewNothingFilledPropertyInfo;
            return reviewNothingFilledPropertyInfo = new ClrPropertyInfo("NothingFilled", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewViewModel)target).NothingFilled, null, typeof(bool));
        }

        /// <summary>
        /// The recorded type is IReadOnlyList&lt;FieldItemViewModel&gt;, the same type that
        /// FieldItemFilledPropertyInfo and FieldItemTitlePropertyInfo cast their targets to.
        /// </summary>
        public static IPropertyInfo ReviewFieldsPropertyInfo()
        {
            if (reviewFieldsPropertyInfo != null)
                return reviewFieldsPropertyInfo;
            return reviewFieldsPropertyInfo = new ClrPropertyInfo("Fields", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewViewModel)target).Fields, null, typeof(System.Collections.Generic.IReadOnlyList<Bramenex.Client.ViewModels.Meetings.FieldItemViewModel>));
        }

        /// <summary>
        /// This one targets ReviewItemViewModel even though it sits among ReviewViewModel
        /// descriptors. It is read-only, so selection cannot be written back through it.
        /// </summary>
        public static IPropertyInfo ReviewItemIsSelectedPropertyInfo()
        {
            if (reviewItemIsSelectedPropertyInfo != null)
                return reviewItemIsSelectedPropertyInfo;
            return reviewItemIsSelectedPropertyInfo = new ClrPropertyInfo("IsSelected", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).IsSelected, null, typeof(bool));
        }

        /// <summary>
        /// Read-only bool on FieldItemViewModel, whose instances come from the Fields list
        /// described above.
        /// </summary>
        public static IPropertyInfo FieldItemFilledPropertyInfo()
        {
            if (fieldItemFilledPropertyInfo != null)
                return fieldItemFilledPropertyInfo;
            return fieldItemFilledPropertyInfo = new ClrPropertyInfo("Filled", (target) => ((Bramenex.Client.ViewModels.Meetings.FieldItemViewModel)target).Filled, null, typeof(bool));
        }

        /// <summary>
        /// Also targets ReviewItemViewModel and is recorded as IRelayCommand, like CancelCommand
        /// and TakeChangeCommand.
        /// </summary>
        public static IPropertyInfo ReviewItemSelectCommandPropertyInfo()
        {
            if (reviewItemSelectCommandPropertyInfo != null)
                return reviewItemSelectCommandPropertyInfo;
            return reviewItemSelectCommandPropertyInfo = new ClrPropertyInfo("SelectCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewItemViewModel)target).SelectCommand, null, typeof(IRelayCommand));
        }

        /// <summary>
        /// Four descriptors are named Title: FieldItemViewModel here, SummaryItemViewModel,
        /// SettingsPageViewModel and SettingsPaneEntry. Only the cast target tells them apart, and
        /// only the SettingsPaneEntry one is writable.
        /// </summary>
        public static IPropertyInfo FieldItemTitlePropertyInfo()
        {
            if (fieldItemTitlePropertyInfo != null)
                return fieldItemTitlePropertyInfo;
            return fieldItemTitlePropertyInfo = new ClrPropertyInfo("Title", (target) => ((Bramenex.Client.ViewModels.Meetings.FieldItemViewModel)target).Title, null, typeof(string));
        }

        /// <summary>
        /// The recorded type is SummaryItemViewModel, the type that the next two descriptors cast
        /// their target to.
        /// </summary>
        public static IPropertyInfo ReviewSummaryPropertyInfo()
        {
            if (reviewSummaryPropertyInfo != null)
                return reviewSummaryPropertyInfo;
            return reviewSummaryPropertyInfo = new ClrPropertyInfo("Summary", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewViewModel)target).Summary, null, typeof(Bramenex.Client.ViewModels.Meetings.SummaryItemViewModel));
        }

        /// <summary>
        /// Read-only bool on SummaryItemViewModel.
        /// </summary>
        public static IPropertyInfo SummaryItemInDocumentPropertyInfo()
        {
            if (summaryItemInDocumentPropertyInfo != null)
                return summaryItemInDocumentPropertyInfo;
            return summaryItemInDocumentPropertyInfo = new ClrPropertyInfo("InDocument", (target) => ((Bramenex.Client.ViewModels.Meetings.SummaryItemViewModel)target).InDocument, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SummaryItemViewModel. Handing it a FieldItemViewModel fails the
        /// cast, even though both types have a Title.
        /// </summary>
        public static IPropertyInfo SummaryItemTitlePropertyInfo()
        {
            if (summaryItemTitlePropertyInfo != null)
                return summaryItemTitlePropertyInfo;
            return summaryItemTitlePropertyInfo = new ClrPropertyInfo("Title", (target) => ((Bramenex.Client.ViewModels.Meetings.SummaryItemViewModel)target).Title, null, typeof(string));
        }

        /// <summary>
        /// Read-only string on ReviewViewModel.
        /// </summary>
        public static IPropertyInfo ReviewTranscriptFollowsTextPropertyInfo()
        {
            if (reviewTranscriptFollowsTextPropertyInfo != null)
                return reviewTranscriptFollowsTextPropertyInfo;
            return reviewTranscriptFollowsTextPropertyInfo = new ClrPropertyInfo("TranscriptFollowsText", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewViewModel)target).TranscriptFollowsText, null, typeof(string));
        }

        /// <summary>
        /// Read-only string on ReviewViewModel, the last of the review descriptors.
        /// </summary>
        public static IPropertyInfo ReviewExportHintPropertyInfo()
        {
            if (reviewExportHintPropertyInfo != null)
                return reviewExportHintPropertyInfo;
            return reviewExportHintPropertyInfo = new ClrPropertyInfo("ExportHint", (target) => ((Bramenex.Client.ViewModels.Meetings.ReviewViewModel)target).ExportHint, null, typeof(string));
        }

        /// <summary>
        /// Read-only string on SettingsPageViewModel.
        /// </summary>
        public static IPropertyInfo SettingsPageTitlePropertyInfo()
        {
            if (settingsPageTitlePropertyInfo != null)
                return settingsPageTitlePropertyInfo;
            return settingsPageTitlePropertyInfo = new ClrPropertyInfo("Title", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPageViewModel)target).Title, null, typeof(string));
        }

        /// <summary>
        /// The recorded type is IReadOnlyList&lt;SettingsPaneEntry&gt;, the same type as the
        /// writable Selected descriptor below.
        /// </summary>
        public static IPropertyInfo SettingsPagePanesPropertyInfo()
        {
            if (settingsPagePanesPropertyInfo != null)
                return settingsPagePanesPropertyInfo;
            return settingsPagePanesPropertyInfo = new ClrPropertyInfo("Panes", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPageViewModel)target).Panes, null, typeof(System.Collections.Generic.IReadOnlyList<Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry>));
        }

        /// <summary>
        /// The setter casts the value to SettingsPaneEntry. Null passes, so the selection can be
        /// cleared, while an object of any other type throws InvalidCastException and leaves
        /// Selected unchanged.
        /// </summary>
        public static IPropertyInfo SettingsPageSelectedPropertyInfo()
        {
            if (settingsPageSelectedPropertyInfo != null)
                return settingsPageSelectedPropertyInfo;
            return settingsPageSelectedPropertyInfo = new ClrPropertyInfo("Selected", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPageViewModel)target).Selected, (target, value) => ((Bramenex.Client.ViewModels.Meetings.SettingsPageViewModel)target).Selected = (Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry)value, typeof(Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry));
        }

        /// <summary>
        /// The getter returns the PaneAttention object itself, whose Name, Shown and Text have
        /// their own descriptors. It has no setter, so the object cannot be swapped through this
        /// descriptor.
        /// </summary>
        public static IPropertyInfo SettingsPaneAttentionPropertyInfo()
        {
            if (settingsPaneAttentionPropertyInfo != null)
                return settingsPaneAttentionPropertyInfo;
            return settingsPaneAttentionPropertyInfo = new ClrPropertyInfo("Attention", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry)target).Attention, null, typeof(Bramenex.Client.ViewModels.Meetings.PaneAttention));
        }

        /// <summary>
        /// Read-only string on PaneAttention.
        /// </summary>
        public static IPropertyInfo PaneAttentionNamePropertyInfo()
        {
            if (paneAttentionNamePropertyInfo != null)
                return paneAttentionNamePropertyInfo;
            return paneAttentionNamePropertyInfo = new ClrPropertyInfo("Name", (target) => ((Bramenex.Client.ViewModels.Meetings.PaneAttention)target).Name, null, typeof(string));
        }

        /// <summary>
        /// Writable string on SettingsPaneEntry. The setter's cast accepts null and rejects
        /// non-string values with InvalidCastException.
        /// </summary>
        public static IPropertyInfo SettingsPaneTitlePropertyInfo()
        {
            if (settingsPaneTitlePropertyInfo != null)
                return settingsPaneTitlePropertyInfo;
            return settingsPaneTitlePropertyInfo = new ClrPropertyInfo("Title", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry)target).Title, (target, value) => ((Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry)target).Title = (string)value, typeof(string));
        }

        /// <summary>
        /// Writable bool on PaneAttention. Writing null fails the unboxing with
        /// NullReferenceException, as with the other bool setters here.
        /// </summary>
        public static IPropertyInfo PaneAttentionShownPropertyInfo()
        {
            if (paneAttentionShownPropertyInfo != null)
                return paneAttentionShownPropertyInfo;
            return paneAttentionShownPropertyInfo = new ClrPropertyInfo("Shown", (target) => ((Bramenex.Client.ViewModels.Meetings.PaneAttention)target).Shown, (target, value) => ((Bramenex.Client.ViewModels.Meetings.PaneAttention)target).Shown = (bool)value, typeof(bool));
        }

        /// <summary>
        /// Read-only string on PaneAttention.
        /// </summary>
        public static IPropertyInfo PaneAttentionTextPropertyInfo()
        {
            if (paneAttentionTextPropertyInfo != null)
                return paneAttentionTextPropertyInfo;
            return paneAttentionTextPropertyInfo = new ClrPropertyInfo("Text", (target) => ((Bramenex.Client.ViewModels.Meetings.PaneAttention)target).Text, null, typeof(string));
        }

        /// <summary>
        /// Writable string on SettingsPaneEntry, with the same null and cast rules as the pane
        /// Title setter.
        /// </summary>
        public static IPropertyInfo SettingsPaneIntroPropertyInfo()
        {
            if (settingsPaneIntroPropertyInfo != null)
                return settingsPaneIntroPropertyInfo;
            return settingsPaneIntroPropertyInfo = new ClrPropertyInfo("Intro", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry)target).Intro, (target, value) => ((Bramenex.Client.ViewModels.Meetings.SettingsPaneEntry)target).Intro = (string)value, typeof(string));
        }

        /// <summary>
        /// The recorded type is object, the widest possible, so this descriptor says nothing about
        /// what Content holds. The getter returns it unchanged.
        /// </summary>
        public static IPropertyInfo SettingsPageContentPropertyInfo()
        {
            if (settingsPageContentPropertyInfo != null)
                return settingsPageContentPropertyInfo;
            return settingsPageContentPropertyInfo = new ClrPropertyInfo("Content", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPageViewModel)target).Content, null, typeof(object));
        }

        /// <summary>
        /// Read-only string on SettingsPageViewModel.
        /// </summary>
        public static IPropertyInfo SettingsPagePlaceholderTextPropertyInfo()
        {
            if (settingsPagePlaceholderTextPropertyInfo != null)
                return settingsPagePlaceholderTextPropertyInfo;
            return settingsPagePlaceholderTextPropertyInfo = new ClrPropertyInfo("PlaceholderText", (target) => ((Bramenex.Client.ViewModels.Meetings.SettingsPageViewModel)target).PlaceholderText, null, typeof(string));
        }

        /// <summary>
        /// The first of the speech-setup state flags. IsMissing, IsDownloading, IsReady, IsFailed,
        /// IsUnavailable and IsUnknown each get their own read-only bool descriptor.
        /// </summary>
        public static IPropertyInfo SpeechSetupIsMissingPropertyInfo()
        {
            if (speechSetupIsMissingPropertyInfo != null)
                return speechSetupIsMissingPropertyInfo;
            return speechSetupIsMissingPropertyInfo = new ClrPropertyInfo("IsMissing", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IsMissing, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel, paired with the ShowIntroText flag that
        /// follows.
        /// </summary>
        public static IPropertyInfo SpeechSetupIntroTextPropertyInfo()
        {
            if (speechSetupIntroTextPropertyInfo != null)
                return speechSetupIntroTextPropertyInfo;
            return speechSetupIntroTextPropertyInfo = new ClrPropertyInfo("IntroText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IntroText, null, typeof(string));
        }

        /// <summary>
        /// Read-only bool. The getter boxes the value on each read.
        /// </summary>
        public static IPropertyInfo SpeechSetupShowIntroTextPropertyInfo()
        {
            if (speechSetupShowIntroTextPropertyInfo != null)
                return speechSetupShowIntroTextPropertyInfo;
            return speechSetupShowIntroTextPropertyInfo = new ClrPropertyInfo("ShowIntroText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).ShowIntroText, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupSetUpTextPropertyInfo()
        {
            if (speechSetupSetUpTextPropertyInfo != null)
                return speechSetupSetUpTextPropertyInfo;
            return speechSetupSetUpTextPropertyInfo = new ClrPropertyInfo("SetUpText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).SetUpText, null, typeof(string));
        }

        /// <summary>
        /// Recorded as IAsyncRelayCommand, as are the speech-setup CancelCommand and RemoveCommand.
        /// </summary>
        public static IPropertyInfo SpeechSetupSetUpCommandPropertyInfo()
        {
            if (speechSetupSetUpCommandPropertyInfo != null)
                return speechSetupSetUpCommandPropertyInfo;
            return speechSetupSetUpCommandPropertyInfo = new ClrPropertyInfo("SetUpCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).SetUpCommand, null, typeof(IAsyncRelayCommand));
        }

        /// <summary>
        /// Read-only bool, one of the six speech-setup state flags.
        /// </summary>
        public static IPropertyInfo SpeechSetupIsDownloadingPropertyInfo()
        {
            if (speechSetupIsDownloadingPropertyInfo != null)
                return speechSetupIsDownloadingPropertyInfo;
            return speechSetupIsDownloadingPropertyInfo = new ClrPropertyInfo("IsDownloading", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IsDownloading, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupDownloadingTextPropertyInfo()
        {
            if (speechSetupDownloadingTextPropertyInfo != null)
                return speechSetupDownloadingTextPropertyInfo;
            return speechSetupDownloadingTextPropertyInfo = new ClrPropertyInfo("DownloadingText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).DownloadingText, null, typeof(string));
        }

        /// <summary>
        /// The only descriptor here recorded as double. The getter returns the number boxed, so a
        /// value like 0.5 arrives as object and the reader must unbox it as double, not as float or
        /// int.
        /// </summary>
        public static IPropertyInfo SpeechSetupProgressPropertyInfo()
        {
            if (speechSetupProgressPropertyInfo != null)
                return speechSetupProgressPropertyInfo;
            return speechSetupProgressPropertyInfo = new ClrPropertyInfo("Progress", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).Progress, null, typeof(double));
        }

        /// <summary>
        /// Read-only string that sits next to the numeric Progress value.
        /// </summary>
        public static IPropertyInfo SpeechSetupProgressTextPropertyInfo()
        {
            if (speechSetupProgressTextPropertyInfo != null)
                return speechSetupProgressTextPropertyInfo;
            return speechSetupProgressTextPropertyInfo = new ClrPropertyInfo("ProgressText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).ProgressText, null, typeof(string));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupCancelTextPropertyInfo()
        {
            if (speechSetupCancelTextPropertyInfo != null)
                return speechSetupCancelTextPropertyInfo;
            return speechSetupCancelTextPropertyInfo = new ClrPropertyInfo("CancelText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).CancelText, null, typeof(string));
        }

        /// <summary>
        /// Targets SpeechSetupViewModel and records IAsyncRelayCommand, unlike the
        /// ReviewItemViewModel CancelCommand, which records IRelayCommand.
        /// </summary>
        public static IPropertyInfo SpeechSetupCancelCommandPropertyInfo()
        {
            if (speechSetupCancelCommandPropertyInfo != null)
                return speechSetupCancelCommandPropertyInfo;
            return speechSetupCancelCommandPropertyInfo = new ClrPropertyInfo("CancelCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).CancelCommand, null, typeof(IAsyncRelayCommand));
        }

        /// <summary>
        /// Read-only bool, one of the six speech-setup state flags.
        /// </summary>
        public static IPropertyInfo SpeechSetupIsReadyPropertyInfo()
        {
            if (speechSetupIsReadyPropertyInfo != null)
                return speechSetupIsReadyPropertyInfo;
            return speechSetupIsReadyPropertyInfo = new ClrPropertyInfo("IsReady", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IsReady, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupReadyTextPropertyInfo()
        {
            if (speechSetupReadyTextPropertyInfo != null)
                return speechSetupReadyTextPropertyInfo;
            return speechSetupReadyTextPropertyInfo = new ClrPropertyInfo("ReadyText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).ReadyText, null, typeof(string));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupRemoveTextPropertyInfo()
        {
            if (speechSetupRemoveTextPropertyInfo != null)
                return speechSetupRemoveTextPropertyInfo;
            return speechSetupRemoveTextPropertyInfo = new ClrPropertyInfo("RemoveText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).RemoveText, null, typeof(string));
        }

        /// <summary>
        /// Recorded as IAsyncRelayCommand, with no setter.
        /// </summary>
        public static IPropertyInfo SpeechSetupRemoveCommandPropertyInfo()
        {
            if (speechSetupRemoveCommandPropertyInfo != null)
                return speechSetupRemoveCommandPropertyInfo;
            return speechSetupRemoveCommandPropertyInfo = new ClrPropertyInfo("RemoveCommand", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).RemoveCommand, null, typeof(IAsyncRelayCommand));
        }

        /// <summary>
        /// Read-only bool, one of the six speech-setup state flags.
        /// </summary>
        public static IPropertyInfo SpeechSetupIsFailedPropertyInfo()
        {
            if (speechSetupIsFailedPropertyInfo != null)
                return speechSetupIsFailedPropertyInfo;
            return speechSetupIsFailedPropertyInfo = new ClrPropertyInfo("IsFailed", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IsFailed, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupErrorTextPropertyInfo()
        {
            if (speechSetupErrorTextPropertyInfo != null)
                return speechSetupErrorTextPropertyInfo;
            return speechSetupErrorTextPropertyInfo = new ClrPropertyInfo("ErrorText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).ErrorText, null, typeof(string));
        }

        /// <summary>
        /// Read-only string. No retry command descriptor appears among these methods; only this
        /// text is exposed here.
        /// </summary>
        public static IPropertyInfo SpeechSetupRetryTextPropertyInfo()
        {
            if (speechSetupRetryTextPropertyInfo != null)
                return speechSetupRetryTextPropertyInfo;
            return speechSetupRetryTextPropertyInfo = new ClrPropertyInfo("RetryText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).RetryText, null, typeof(string));
        }

        /// <summary>
        /// Read-only bool, one of the six speech-setup state flags.
        /// </summary>
        public static IPropertyInfo SpeechSetupIsUnavailablePropertyInfo()
        {
            if (speechSetupIsUnavailablePropertyInfo != null)
                return speechSetupIsUnavailablePropertyInfo;
            return speechSetupIsUnavailablePropertyInfo = new ClrPropertyInfo("IsUnavailable", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IsUnavailable, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupUnavailableTextPropertyInfo()
        {
            if (speechSetupUnavailableTextPropertyInfo != null)
                return speechSetupUnavailableTextPropertyInfo;
            return speechSetupUnavailableTextPropertyInfo = new ClrPropertyInfo("UnavailableText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).UnavailableText, null, typeof(string));
        }

        /// <summary>
        /// Read-only string on SpeechSetupViewModel.
        /// </summary>
        public static IPropertyInfo SpeechSetupUnknownTextPropertyInfo()
        {
            if (speechSetupUnknownTextPropertyInfo != null)
                return speechSetupUnknownTextPropertyInfo;
            return speechSetupUnknownTextPropertyInfo = new ClrPropertyInfo("UnknownText", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).UnknownText, null, typeof(string));
        }

        /// <summary>
        /// Read-only bool, the last of the six speech-setup state flags.
        /// </summary>
        public static IPropertyInfo SpeechSetupIsUnknownPropertyInfo()
        {
            if (speechSetupIsUnknownPropertyInfo != null)
                return speechSetupIsUnknownPropertyInfo;
            return speechSetupIsUnknownPropertyInfo = new ClrPropertyInfo("IsUnknown", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).IsUnknown, null, typeof(bool));
        }

        /// <summary>
        /// Read-only string, the last SpeechSetupViewModel descriptor.
        /// </summary>
        public static IPropertyInfo SpeechSetupActionErrorPropertyInfo()
        {
            if (speechSetupActionErrorPropertyInfo != null)
                return speechSetupActionErrorPropertyInfo;
            return speechSetupActionErrorPropertyInfo = new ClrPropertyInfo("ActionError", (target) => ((Bramenex.Client.ViewModels.Meetings.SpeechSetupViewModel)target).ActionError, null, typeof(string));
        }

        /// <summary>
        /// Shares the name Label with FieldChoiceLabelPropertyInfo, but this one targets
        /// TemplatePicker and has no setter.
        /// </summary>
        public static IPropertyInfo TemplatePickerLabelPropertyInfo()
        {
            if (templatePickerLabelPropertyInfo != null)
                return templatePickerLabelPropertyInfo;
            return templatePickerLabelPropertyInfo = new ClrPropertyInfo("Label", (target) => ((Bramenex.Client.ViewModels.Meetings.TemplatePicker)target).Label, null, typeof(string));
        }

        /// <summary>
        /// The recorded type is IReadOnlyList&lt;Choice&gt;, the same Choice type the writable
        /// Template descriptor below uses for its values.
        /// </summary>
        public static IPropertyInfo TemplatePickerTemplatesPropertyInfo()
        {
            if (templatePickerTemplatesPropertyInfo != null)
                return templatePickerTemplatesPropertyInfo;
            return templatePickerTemplatesPropertyInfo = new ClrPropertyInfo("Templates", (target) => ((Bramenex.Client.ViewModels.Meetings.TemplatePicker)target).Templates, null, typeof(System.Collections.Generic.IReadOnlyList<Bramenex.Client.ViewModels.Meetings.Choice>));
        }

        /// <summary>
        /// The setter casts the value to Choice. Null passes the cast, while an object of any other
        /// type throws InvalidCastException before Template is assigned.
        /// </summary>
        public static IPropertyInfo TemplatePickerTemplatePropertyInfo()
        {
            if (templatePickerTemplatePropertyInfo != null)
                return templatePickerTemplatePropertyInfo;
            return templatePickerTemplatePropertyInfo = new ClrPropertyInfo("Template", (target) => ((Bramenex.Client.ViewModels.Meetings.TemplatePicker)target).Template, (target, value) => ((Bramenex.Client.ViewModels.Meetings.TemplatePicker)target).Template = (Bramenex.Client.ViewModels.Meetings.Choice)value, typeof(Bramenex.Client.ViewModels.Meetings.Choice));
        }

        /// <summary>
        /// Casts the target to TemplatePicker and returns OtherFileText. Its object-in, object-out
        /// shape matches Func&lt;object, object&gt;, the getter shape that ChoicesPropertyInfo
        /// builds from GetChoices. A non-TemplatePicker target throws InvalidCastException.
        /// </summary>
        private static object GetOtherFileText(object target)
        {
            return ((Bramenex.Client.ViewModels.Meetings.TemplatePicker)target).OtherFileText;
        }
}
}
