using Bramenex.Client.Platform;

namespace Bramenex.Platform.Windows;

/// <summary>SetThreadExecutionState(ES_CONTINUOUS|ES_SYSTEM_REQUIRED) while awake is wanted;
/// drops back to Windows' own idle rule (ES_CONTINUOUS alone) when released.</summary>
public sealed class WindowsSleepGuard : ISleepGuard
{
    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;

    public void KeepAwake(bool awake) =>
        Native.SetThreadExecutionState(awake ? EsContinuous | EsSystemRequired : EsContinuous);
}
