using Microsoft.Extensions.Logging;

namespace Bramenex.Client.Logging;

// Microsoft's own logging abstraction with one of our line shapes and one of our
// destinations underneath: a size-limited file a person can send, with one previous
// generation kept beside it.
public sealed class FileLoggerProvider : ILoggerProvider
{
    readonly object sync = new();
    readonly string path, previous;
    readonly long maxBytes;
    StreamWriter writer;
    bool disposed;

    /// <summary>
    /// The default cap is 1 MiB per file, so with the previous generation about 2 MiB in all.
    /// </summary>
    public FileLoggerProvider(string dir, long maxBytes = 1024 * 1024)
    {
        Directory.CreateDirectory(dir);
        path = Path.Combine(dir, "bramenex.log");
        previous = Path.Combine(dir, "bramenex.1.log");
        this.maxBytes = maxBytes;
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
        lock (sync)
        {
            disposed = true; // a Log racing the Dispose must never reopen the file
            writer?.Dispose();
            writer = null;
        }
    }

    void Write(string line)
    {
        lock (sync)
        {
            if (disposed) return; // after Dispose nothing is written any more
            try
            {
                // The file is opened lazily on the first line, and again after a failed rotation
                // left no writer.
                writer ??= Open();
                // Rotates when this line and its line end would pass the cap. The length check
                // keeps a single line longer than the cap from rotating an empty file over and
                // over; such a line is written anyway.
                if (writer.BaseStream.Length + System.Text.Encoding.UTF8.GetByteCount(line) + 1 > maxBytes
                    && writer.BaseStream.Length > 0)
                {
                    // Another instance may hold the previous generation open at this
                    // exact moment — best effort, then truncate in place.
                    writer.Dispose();
                    writer = null; // a failed move must not leave a disposed writer behind
                    try
                    {
                        // The overwrite replaces the older previous generation, so there are never
                        // more than two files.
                        File.Move(path, previous, overwrite: true);
                        writer = Open();
                    }
                    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                    {
                        // Create truncates the current file: its lines are lost, but the cap still
                        // holds.
                        writer = Open(FileMode.Create);
                    }
                }
                writer.WriteLine(line);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { } // full disk: drop the line, keep the app
        }
    }

    /// <summary>
    /// FileShare.Read lets a viewer open the log while it is written. With AutoFlush every line is
    /// on disk before Write returns. The encoding writes no byte-order mark.
    /// </summary>
    StreamWriter Open(FileMode mode = FileMode.Append)
        => new(new FileStream(path, mode, FileAccess.Write, FileShare.Read), new System.Text.UTF8Encoding(false)) { AutoFlush = true };

    sealed class FileLogger(FileLoggerProvider owner, string category) : ILogger
    {
        /// <summary>
        /// Scopes are ignored; nothing of them reaches the line.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
        // Information up: no debug volume in the user's own log.
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;
            // The timestamp is UTC. The level is padded to 11, the length of "Information", so
            // categories line up. The exception is left out of the formatter because it is
            // appended in full below.
            var line = $"{DateTimeOffset.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {logLevel,-11} {category}: {formatter(state, null)}";
            if (exception != null) line += '\n' + ExceptionText.ForLog(exception);
            owner.Write(line);
        }
    }
}
