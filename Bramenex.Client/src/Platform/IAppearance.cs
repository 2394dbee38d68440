namespace Bramenex.Client.Platform;

/// <summary>The colour scheme, applied through the platform.</summary>
public interface IAppearance
{
    /// <summary>"dark" or "light".</summary>
    void Apply(string value);
}
