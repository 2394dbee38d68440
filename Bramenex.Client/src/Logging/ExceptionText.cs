namespace Bramenex.Client.Logging;

// How exceptions are WRITTEN, in one voice for every log: the whole chain, each link's
// FULL type name, its HResult in hex, and its stack trace. Shared, because the logs
// feed one bug report and must read the same way.
public static class ExceptionText
{
    public static string ForLog(Exception error)
    {
        var sb = new System.Text.StringBuilder();
        // The outermost exception comes first, then each inner one after " ---> ".
        for (var e = error; e != null; e = e.InnerException)
        {
            if (sb.Length > 0) sb.Append(" ---> ");
            // Eight hex digits, so a negative HResult shows its 32-bit form: -1 prints as
            // FFFFFFFF.
            sb.Append(e.GetType().FullName).Append(" (0x").Append(e.HResult.ToString("X8")).Append(')');
            // An exception that was never thrown has no stack trace and writes only its type line.
            if (e.StackTrace is { } trace) sb.Append('\n').Append(trace);
        }
        return sb.ToString();
    }
}
