using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Views.Settings;

/// <summary>The skill-sync code step (turn on, new code, reset), from SkillSyncEditorView.axaml.</summary>
public sealed partial class SkillSyncEditorView : UserControl
{
    public SkillSyncEditorView()
    {
        // Loads the paired markup; skipping it leaves the view with no controls.
        AvaloniaXamlLoader.Load(this);
    }
}
