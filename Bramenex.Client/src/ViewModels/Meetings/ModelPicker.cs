using Bramenex.Client.Api;
using Bramenex.Client.Chats;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>The model a new meeting talks with, or that a live one is switched to.
/// The server's models are loaded once.</summary>
public sealed partial class ModelPicker : ObservableObject
{
  readonly MeetingContext ctx;
  readonly string current;
  IReadOnlyList<ModelInfo> models = [];

  /// <param name="current">What the meeting already talks with, for a model that is not offered any more;
  /// empty for a new one.</param>
  public ModelPicker(MeetingContext ctx, string current = "")
  {
    this.ctx = ctx;
    this.current = current;
    // No models are loaded yet, so this holds just the default entry and index 0 always exists.
    ModelChoices = ModelsNow();
    Model = ModelChoices[0];
    // Started last, because the load reads Model once it finishes.
    Loading = LoadModelsAsync();
  }

  public string Label => Texts.NewMeeting_Model;

  /// <summary>Completes once the server's models have been loaded, or the attempt has failed.</summary>
  public Task Loading { get; }

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(HasModels))]
  public partial IReadOnlyList<Choice> ModelChoices { get; private set; }

  [ObservableProperty]
  public partial Choice Model { get; set; }

  /// <summary>Only when there is more than the default entry to choose from.</summary>
  public bool HasModels => ModelChoices.Count > 1;

  /// <summary>What a create talks with, the empty value being the server's default model.</summary>
  public string Value =>
    HasModels ? Model.Value
    : current; // not offered: there is nothing to choose between, so a switch keeps the meeting as it was

  /// <summary>The choices as the loaded models stand: the server's default first, named when it is known, then every
  /// model, then the current one if the server no longer offers it.</summary>
  List<Choice> ModelsNow()
  {
    string standard = ctx.State.DefaultModel;
    // The default is named only when its id is among the loaded models.
    string? name = models.FirstOrDefault(m => m.Id == standard)?.Name;
    List<Choice> options =
    [
      new(
        "",
        name is { Length: > 0 }
          ? MeetingTexts.Format(Texts.NewMeeting_ModelDefaultNamed, name)
          : Texts.NewMeeting_ModelDefault
      ),
    ];
    options.AddRange(models.Select(m => new Choice(m.Id, m.Name.Length > 0 ? m.Name : m.Id)));
    // The current model is added only after models have loaded, so an empty list is not taken to
    // mean that the model is gone.
    if (models.Count > 0 && current.Length > 0 && models.All(m => m.Id != current))
      options.Add(new(current, string.Format(ChatTexts.Model_Unavailable, ChatRules.ModelName(current, models))));
    return options;
  }

  async Task LoadModelsAsync()
  {
    CoreApi? api = ctx.State.Api;
    if (api is null)
      return;
    // Only CoreException is caught; any other failure faults Loading.
    try
    {
      models = await api.ModelsAsync();
    }
    catch (CoreException)
    {
      return; // the fixed entries stand on their own
    }
    // Keeps a model picked while loading; with the default entry picked, the current model is
    // preselected instead.
    string chosen = Model.Value.Length > 0 ? Model.Value : current;
    ModelChoices = ModelsNow();
    // Falls back to the default entry when the chosen value is no longer offered.
    Model = ModelChoices.FirstOrDefault(c => c.Value == chosen) ?? ModelChoices[0];
  }
}
