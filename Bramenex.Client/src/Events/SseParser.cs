using System.Runtime.InteropServices;
using System.Text;

namespace Bramenex.Client.Events;

/// <summary>One <c>text/event-stream</c> event, framed by its <c>event:</c> name and its <c>data:</c> payload.</summary>
/// <param name="Type">The event name, which defaults to <c>"message"</c> when the stream leaves it off.</param>
/// <param name="Data">The payload, with multiple <c>data:</c> lines joined by newlines.</param>
public readonly record struct SseEvent(string Type, string Data);

/// <summary>
/// Reads <c>text/event-stream</c> bytes into <see cref="SseEvent"/>s line by line rather than by chunk: the bytes carry
/// an event across however many reads the stream chooses; comments are dropped; one leading space after a colon is
/// stripped; only <c>\n</c> ends a line, and a <c>\r</c> just before it is dropped. Kept apart from the socket so its
/// framing can be tested with no network in the way.
/// </summary>
public sealed class SseParser
{
    /// <summary>
    /// Raw bytes are buffered, not chars, so a UTF-8 character split across two chunks decodes
    /// whole once its line ends.
    /// </summary>
    private readonly List<byte> line = new(capacity: 256);
    private string type = "";
    private readonly List<string> data = new();

    /// <summary>Takes the next bytes of the stream and returns whatever events they complete, in order.</summary>
    public List<SseEvent> Feed(ReadOnlySpan<byte> chunk)
    {
        var events = new List<SseEvent>();
        foreach (byte b in chunk)
        {
            // Only \n ends a line. A lone \r stays in the line's bytes.
            if (b != (byte)'\n')
            {
                line.Add(b);
                continue;
            }
            // Drops the \r of a CRLF ending, so "data: x\r\n" yields "x".
            if (line.Count > 0 && line[^1] == (byte)'\r')
            {
                line.RemoveAt(line.Count - 1);
            }
            // Bytes after the last \n stay in the buffer and finish the line on a later Feed.
            string text = Encoding.UTF8.GetString(CollectionsMarshal.AsSpan(line));
            line.Clear();
            if (Handle(text) is {} ev)
            {
                events.Add(ev);
            }
        }
        return events;
    }

    private SseEvent? Handle(string text)
    {
        // A blank line dispatches the event. With no data lines nothing fires, but an event name
        // already read is still cleared.
        if (text.Length == 0)
        {
            SseEvent? fired = data.Count == 0
                ? null
                : new SseEvent(type.Length == 0 ? "message" : type, string.Join('\n', data));
            type = "";
            data.Clear();
            return fired;
        }
        if (text[0] == ':')
        {
            return null; // a comment
        }
        int colon = text.IndexOf(':');
        string field;
        string value;
        if (colon < 0)
        {
            // A line with no colon is a whole field name with an empty value, so a bare "data"
            // adds an empty data line.
            field = text;
            value = "";
        }
        else
        {
            field = text[..colon];
            value = text[(colon + 1)..];
            // Only one space is stripped: "data:  x" gives " x".
            if (value.StartsWith(' '))
            {
                value = value[1..];
            }
        }
        switch (field)
        {
            case "event":
                type = value;
                break;
            case "data":
                data.Add(value);
                break;
            default:
                break; // id and retry carry no meaning here
        }
        return null;
    }
}
