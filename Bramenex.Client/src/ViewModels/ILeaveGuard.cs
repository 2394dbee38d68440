namespace Bramenex.Client.ViewModels;

/// <summary>
/// Whether leaving something that is in flight is acceptable, or asked first. The
/// autonomy step is the near-term one, switching to Auto over unsaved edits would
/// either lose the edits or auto-save things the user had not finished deciding on,
/// so the UI asks before it switches.
/// </summary>
public interface ILeaveGuard
{
    /// <summary>True when there is nothing to check, or the user chose to leave anyway.</summary>
    Task<bool> MayLeaveAsync();
}
