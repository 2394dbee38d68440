namespace Bramenex.Client.Background;

/// <summary>The platform half of tray residence: whether the platform supports it.</summary>
public interface ITraySupport
{
    /// <summary>
    /// The platform decides this, so callers check it before relying on the tray.
    /// </summary>
    bool Available { get; }
}
