using Bramenex.Client.Wire;
using Bramenex.Client.Settings;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>One model, in the menu and in the field.</summary>
/// <param name="Model">The model.</param>
public sealed record ModelRow(ModelInfo Model)
{
	/// <summary>The slug.</summary>
	public string Id => Model.Id;

	/// <summary>Name.</summary>
	public string Name => Model.Name;

	/// <summary>What it can do beside conversation, joined with commas.</summary>
	public string Extras => SettingsRules.Extras(Model);

	/// <summary>The suffix applies.</summary>
	public bool HasExtras => Extras.Length > 0;

	/// <summary>The cost, or empty when the server gave none.</summary>
	public string Cost => SettingsRules.CostWord(Model.Cost) ?? "";

	public string Description => Model.Description;
	public bool HasDescription => Description.Length > 0;

	/// <summary>
	/// The text form puts the extras after the name. A name "Alpha" with extras "vision" reads
	/// "Alpha, vision".
	/// </summary>
	public override string ToString() =>
		HasExtras ? $"{Name}, {Extras}" : Name;
}
