/*
 * Checks the pure rules the client's jobs rest on, one family per test: which chat to reuse,
 * whether a path lies inside a folder, which meeting and speech states allow what, how a
 * connector's state is chosen, routine schedules, Markdown parsing, server-sent event framing, the
 * fake recorder's WAV output and wire JSON round trips. Each test builds its input inline and
 * calls the rule or parser directly, so the tests share no state and can run in any order. The
 * recorder test writes into a temporary folder that its finally block removes.
 */
using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using Bramenex.Client.Audio;
using Bramenex.Client.Chats;
using Bramenex.Client.Events;
using Bramenex.Client.Fakes;
using Bramenex.Client.Meetings;
using Bramenex.Client.Routines;
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Tests;

/// <summary>The rules the client's jobs rest on, one family per test.</summary>
public class ClientRulesTests
{
    [Fact]
    public void NewChatReusesOnlyAnUntouchedChatOfTheSameAgent()
    {
        // The first three chats each fall out in one way: a title, another agent, or a running
        // turn. Only "fresh" is untouched and belongs to agent a.
        Chat[] chats =
        [
            new() { Id = "titled", AgentId = "a", Title = "Rechnung" },
            new() { Id = "other", AgentId = "b" },
            new() { Id = "running", AgentId = "a", Running = true },
            new() { Id = "fresh", AgentId = "a" },
        ];
        // With all four chats, "fresh" is picked. Cutting the array to its first three leaves no
        // candidate, so the result is null and there is no fallback to a titled or running chat.
        Assert.Equal("fresh", ChatRules.UnusedChat(chats, "a")?.Id);
        Assert.Null(ChatRules.UnusedChat(chats[..3], "a"));
    }

    [Fact]
    public void FileInsideFolderNeedsAWholeSegmentAndNoDotDot()
    {
        Assert.True(FileRules.Inside("/home/u/docs/a.txt", "/home/u/docs", windows: false));
        // docs2 shares the string prefix docs but not a whole segment, so a plain prefix match
        // would accept it.
        Assert.False(FileRules.Inside("/home/u/docs2/a.txt", "/home/u/docs", windows: false));
        // The path starts with the folder but climbs out through .., which the rule refuses.
        Assert.False(FileRules.Inside("/home/u/docs/../secret.txt", "/home/u/docs", windows: false));
        // With windows: true the comparison ignores case and uses backslashes, as the lower-case
        // folder shows.
        Assert.True(FileRules.Inside(@"C:\Users\U\Docs\a.txt", @"c:\users\u\docs", windows: true));
    }

    [Fact]
    public void MeetingOffersChatAndReevaluationOnlyOnceTranscribed()
    {
        Assert.False(new Meeting { Status = MeetingStatus.Transcribing }.HasChat());
        Assert.True(new Meeting { Status = MeetingStatus.Review }.CanReevaluate());
        // A failure at extracting happens after transcription, so chat is still offered. A failure
        // at transcribing allows no re-evaluation.
        Assert.True(new Meeting { Status = MeetingStatus.Failed, FailedAt = "extracting" }.HasChat());
        Assert.False(new Meeting { Status = MeetingStatus.Failed, FailedAt = "transcribing" }.CanReevaluate());
        Assert.True(new Speech { Status = SpeechStatus.Missing }.NeedsSetup());
        Assert.False(new Speech { Status = SpeechStatus.Ready }.NeedsSetup());
    }

    [Fact]
    public void ConnectorStateFollowsItsPrecedence()
    {
        var error = new WireError { Code = "upstream" };
        // Blocked outranks a pending sign-in.
        Assert.Equal(ConnectorKind.Blocked, SettingsRules.KindOf(new Connector { Blocked = true, SignIn = "waiting" }));
        // A waiting sign-in outranks an error.
        Assert.Equal(ConnectorKind.Waiting, SettingsRules.KindOf(new Connector { SignIn = "waiting", Error = error }));
        // With sign-in needed, the error code decides: signed_out means expired, and any other
        // code means a failed sign-in.
        Assert.Equal(ConnectorKind.SignInFailed, SettingsRules.KindOf(new Connector { SignIn = "needed", Error = error }));
        Assert.Equal(ConnectorKind.Expired, SettingsRules.KindOf(new Connector { SignIn = "needed", Error = new WireError { Code = "signed_out" } }));
        // A connector with no flags set counts as connected.
        Assert.Equal(ConnectorKind.Connected, SettingsRules.KindOf(new Connector()));
    }

    [Fact]
    public void RoutineScheduleIsNormalizedAndTheSoonestActiveRunsNext()
    {
        // An hourly schedule is snapped to a five-minute step, so 08:37 becomes 08:35, and its
        // weekday is cleared to 0.
        var hourly = RoutineRules.Normalized(new Schedule { Kind = "hourly", Time = "08:37", Weekday = 3 });
        Assert.Equal(("hourly", "08:35", 0), (hourly.Kind, hourly.Time, hourly.Weekday));
        // An unknown kind falls back to daily, and the unpadded time 8:5 is still accepted.
        Assert.Equal("daily", RoutineRules.Normalized(new Schedule { Kind = "yearly", Time = "8:5" }).Kind);
        // Hour 25 is out of range and yields (8, 0) rather than wrapping.
        Assert.Equal((8, 0), RoutineRules.HourMinute("25:00"));

        // The disabled routine is the earliest (06:00Z) but is skipped. 08:00+01:00 is 07:00Z,
        // before 09:00Z, so the times must be compared as instants, not as strings.
        Routine[] routines =
        [
            new() { Id = "off", Enabled = false, NextRunAt = "2026-01-01T06:00:00Z" },
            new() { Id = "later", NextRunAt = "2026-01-01T09:00:00Z" },
            new() { Id = "soon", NextRunAt = "2026-01-01T08:00:00+01:00" },
        ];
        Assert.Equal("soon", RoutineRules.Next(routines)?.Routine.Id);
    }

    [Fact]
    public void MarkdownSplitsHeadingsListsAndCode()
    {
        var blocks = Markdown.Blocks("# Plan\n\n- **eins**\n- zwei\n\n```\nx = 1\n```");
        var heading = Assert.IsType<MdBlock.Heading>(blocks[0]);
        Assert.Equal(1, heading.Level);
        var first = Assert.IsType<MdBlock.ListItem>(blocks[1]);
        // The bold markers are stripped, leaving a single inline run that carries the Bold style.
        Assert.Equal(new MdInline("eins", InlineStyle.Bold), Assert.Single(first.Inlines));
        Assert.IsType<MdBlock.ListItem>(blocks[2]);
        Assert.Equal("x = 1", Assert.IsType<MdBlock.Code>(blocks[3]).Text);
        // An italic run holding a bold one ends at its own star, not at the bold one's second.
        Assert.Equal([new MdInline("sehr", InlineStyle.Italic), new MdInline("wichtig", InlineStyle.Bold | InlineStyle.Italic),
            new MdInline(" heute", InlineStyle.Italic)], Markdown.Inlines("*sehr**wichtig** heute*"));
    }

    [Fact]
    public void SseParserFramesEventsAcrossChunks()
    {
        var parser = new SseParser();
        // The stream mixes a comment line (": ping"), CRLF and LF endings, a named event, and an
        // unnamed event with two data lines.
        var bytes = Encoding.UTF8.GetBytes(": ping\nevent: delta\r\ndata: {\"text\":\"Grüße\"}\r\n\ndata: a\ndata: b\n\n");
        // Cut inside the multi-byte "ü" and inside a line.
        var cut = Array.IndexOf(bytes, (byte)0xC3) + 1;
        var events = parser.Feed(bytes.AsSpan(0, cut));
        // No blank line has arrived yet, so nothing is emitted, and the partial bytes must be kept
        // for the next Feed.
        Assert.Empty(events);
        events = parser.Feed(bytes.AsSpan(cut));
        // An event without an event line is named message, and its data lines are joined with a
        // newline.
        Assert.Equal([new SseEvent("delta", "{\"text\":\"Grüße\"}"), new SseEvent("message", "a\nb")], events);
    }

    [Fact]
    public void FakeRecorderTakeIsWrittenAsSixteenKilohertzWav()
    {
        var folder = Directory.CreateTempSubdirectory("bramenex-take").FullName;
        try
        {
            var recorder = new FakeRecorder(manual: true);
            Assert.Null(recorder.StartAsync(folder, "fake").Result);
            recorder.Pump(10); // ten 100 ms packets
            var take = recorder.Stop();

            Assert.NotNull(take);
            // Ten 100 ms packets give 1.0 s, compared to two decimal places.
            Assert.Equal(1.0, take.Seconds, 2);
            var wav = File.ReadAllBytes(take.Path);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // In the 44-byte WAV header, offset 24 holds the sample rate and offset 40 the size of
            // the data chunk, which must equal everything after the header.
            Assert.Equal(Wav.SampleRate, BinaryPrimitives.ReadInt32LittleEndian(wav.AsSpan(24)));
            Assert.Equal(wav.Length - 44, BinaryPrimitives.ReadInt32LittleEndian(wav.AsSpan(40)));
            // One second of audio takes SampleRate * 2 bytes, two bytes per sample frame.
            Assert.Equal(Wav.SampleRate * 2, wav.Length - 44);
        }
        finally { Directory.Delete(folder, true); }
    }

    [Fact]
    public void StateRoundTripsThroughWireJsonAndComparesByContent()
    {
        // The input holds a null list and an unknown property. Deserializing must turn the null
        // into an empty list and skip the unknown key.
        const string json = """
            {"chats":[{"id":"c1","agentId":"a","connectors":["mail"],"skills":[]}],
             "connectors":[{"id":"mail","name":"Mail","permissions":{"send":"ask"}}],
             "meetings":null,"defaultModel":"m","unknown":1}
            """;
        var state = JsonSerializer.Deserialize(json, WireJson.Default.CoreState)!;
        Assert.Empty(state.Meetings);
        var again = JsonSerializer.Deserialize(JsonSerializer.Serialize(state, WireJson.Default.CoreState), WireJson.Default.CoreState)!;

        // The round trip yields new list objects that still compare equal by content. ValueList
        // equality is order-sensitive, as the last assertion shows.
        Assert.NotSame(state.Chats, again.Chats);
        Assert.True(state.Chats.Equals(again.Chats));
        Assert.Equal(state.Connectors[0], again.Connectors[0]);
        Assert.False(ValueList.Of(["a", "b"]).Equals(ValueList.Of(["b", "a"])));
    }
}
