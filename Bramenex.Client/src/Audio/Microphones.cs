namespace Bramenex.Client.Audio;

/// <summary>Picks the microphone: a saved device wins while it is present, otherwise the platform's default, otherwise the first input.</summary>
public static class Microphones
{
	/// <returns>
	/// The input to use and whether the saved choice had to be set aside — say so where the
	/// choice is made; silence that looks like a working microphone is the failure to prevent.
	/// </returns>
	public static (AudioInput Use, bool SavedGone) Choose(string saved, IReadOnlyList<AudioInput> inputs, string defaultId)
		=> inputs.FirstOrDefault(i => i.Id == saved) is { } chosen
		? (chosen, false)
		: ((inputs.FirstOrDefault(i => i.Id == defaultId) ?? inputs.FirstOrDefault())!, saved.Length > 0);
}
