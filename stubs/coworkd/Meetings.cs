// A stand-in for the core (coworkd): meeting work. There is no speech recognition here: the transcript is cut
// from the WAV's length (segments of a few seconds, speakers taking turns), the live preview reads the growing WAV,
// the glossary's terms are put in place of their heard forms, fields (a template .docx's paragraphs) are filled
// from the transcript, and the export is a minimal .docx.
using System.IO.Compression;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Bramenex.Client.Wire;

namespace Coworkd;

public static class MeetingWork
{
    /// <summary>The speech models' size, as the client names it for the download and on disk.</summary>
    public const long SpeechSize = 75_000_000;

    public static readonly string[] StandardFields = ["Titel", "Datum", "Teilnehmende", "Themen", "Nächste Schritte"];
    public const double SegmentSeconds = 4;

    /// <summary>Seconds of audio in a 16-bit PCM WAV, from its header and its size; one being written is read as far as it goes.</summary>
    public static (double Seconds, long DataStart, int ByteRate) WavInfo(string path)
    {
        using var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var r = new BinaryReader(f);
        if (f.Length < 12 || new string(r.ReadChars(4)) != "RIFF") throw new Fail(415, "file_unsupported", "Das ist keine WAV-Datei.");
        r.ReadInt32();
        if (new string(r.ReadChars(4)) != "WAVE") throw new Fail(415, "file_unsupported", "Das ist keine WAV-Datei.");
        int byteRate = 0;
        while (f.Position + 8 <= f.Length)
        {
            string id = new(r.ReadChars(4));
            int size = r.ReadInt32();
            if (id == "data") return (byteRate > 0 ? (f.Length - f.Position) / (double)byteRate : 0, f.Position, byteRate);
            long next = f.Position + size;
            if (id == "fmt ") { r.ReadInt16(); r.ReadInt16(); r.ReadInt32(); byteRate = r.ReadInt32(); }
            f.Position = next;
        }
        return (0, f.Length, byteRate);
    }

    /// <summary>The loudness (0..1) of a stretch of 16-bit PCM.</summary>
    public static double Level(string path, long start, int bytes)
    {
        using var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        var buffer = new byte[bytes];
        f.Position = start;
        int n = f.ReadAtLeast(buffer, bytes, throwOnEndOfStream: false) / 2;
        double sum = 0;
        for (int i = 0; i < n; i++) { double s = BitConverter.ToInt16(buffer, i * 2) / 32768.0; sum += s * s; }
        return n == 0 ? 0 : Math.Sqrt(sum / n);
    }

    /// <summary>The transcript cut from the length: segments of a few seconds, two speakers taking turns unless there is one.</summary>
    public static (List<Segment>, List<Speaker>) Transcript(double seconds, bool oneSpeaker)
    {
        var speakers = oneSpeaker ? new List<Speaker> { new() { Id = "spk_0", Name = "Sprecher 1" } }
            : [new() { Id = "spk_0", Name = "Sprecher 1" }, new() { Id = "spk_1", Name = "Sprecher 2" }];
        var segments = new List<Segment>();
        for (int n = 1; (n - 1) * SegmentSeconds < seconds; n++)
        {
            double start = (n - 1) * SegmentSeconds, end = Math.Min(n * SegmentSeconds, seconds);
            var speaker = speakers[(n - 1) / 2 % speakers.Count];
            string text = $"{speaker.Name} spricht von Sekunde {start:0} bis {end:0}.";
            segments.Add(new Segment { N = n, Start = start, End = end, Speaker = speaker.Id, Text = text, Unsure = end - start < 1 });
        }
        return (segments, speakers);
    }

    private static readonly Regex GlossaryLine = new(@"^- (?<term>.+?)(?: \(gehört: (?<heard>.+)\))?$");

    /// <summary>The glossary skill's terms, each with the form it was heard as ("" for none), from its lines "- Term (gehört: heard)".</summary>
    public static List<(string Term, string Heard)> Glossary(string body) =>
        [.. body.Split('\n').Select(l => GlossaryLine.Match(l.Trim())).Where(g => g.Success).Select(g => (g.Groups["term"].Value, g.Groups["heard"].Value))];

    /// <summary>The cleanup: each line as heard (its original, when it has one) with the glossary's terms in place of their
    /// heard forms, whole words; a line this changes keeps what was heard as its original.</summary>
    public static List<Segment> Cleanup(IEnumerable<Segment> transcript, List<(string Term, string Heard)> glossary) => [.. transcript.Select(t =>
    {
        string heard = t.Original.Length > 0 ? t.Original : t.Text;
        string text = glossary.Where(g => g.Heard.Length > 0)
            .Aggregate(heard, (line, g) => Regex.Replace(line, $@"(?<!\w){Regex.Escape(g.Heard)}(?!\w)", g.Term.Replace("$", "$$")));
        return t with { Text = text, Original = text == heard ? "" : heard };
    })];

    /// <summary>A template's id (its path) from a route: Kestrel leaves an encoded "/" encoded.</summary>
    public static string TemplateId(string id) => id.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase);

    /// <summary>The template a meeting is given: a saved one by its path (its id), else the picked file itself; none for "".</summary>
    public static MeetingTemplate? TemplateOf(List<MeetingTemplate> templates, string path) =>
        path.Length == 0 ? null
        : templates.FirstOrDefault(t => t.Id == path) ?? (File.Exists(path)
            ? new MeetingTemplate { Id = path, Name = Path.GetFileNameWithoutExtension(path), Path = path }
            : throw Wire.NotFound($"Die Vorlage {path}"));

    /// <summary>A template's fields: the paragraphs of a .docx (each up to a colon), the headings (##) of a .md;
    /// none without a template, the standard ones when its file is gone.</summary>
    public static string[] FieldsOf(string path) =>
        path.Length == 0 ? []
        : !File.Exists(path) ? StandardFields
        : path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)
            ? [.. DocxParagraphs(path).Select(p => p.Split(':')[0].Trim()).Where(p => p.Length > 0).Distinct()]
            : [.. File.ReadLines(path).Where(l => l.StartsWith("## ")).Select(l => l[3..].Trim())];

    /// <summary>The text of each paragraph of a .docx.</summary>
    public static List<string> DocxParagraphs(string path)
    {
        try
        {
            using var zip = ZipFile.OpenRead(path);
            using var xml = (zip.GetEntry("word/document.xml") ?? throw new InvalidDataException()).Open();
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            return [.. XDocument.Load(xml).Descendants(w + "p").Select(p => string.Concat(p.Descendants(w + "t").Select(t => t.Value)))];
        }
        catch (Exception e) when (e is InvalidDataException or XmlException)
        {
            // The client gives its own sentence for this on the core's words ("invalid", "template").
            throw new Fail(400, "invalid", "The template cannot be read.");
        }
    }

    /// <summary>Fields filled from the transcript, each citing the line it came from.</summary>
    public static List<MeetingField> Fill(Meeting m, string[] labels) => [.. labels.Select((label, i) =>
    {
        var seg = m.Transcript.Count == 0 ? null : m.Transcript[i % m.Transcript.Count];
        string value = label switch
        {
            "Titel" => m.Title,
            "Datum" => m.CreatedAt.Length >= 10 ? m.CreatedAt[..10] : m.CreatedAt,
            "Teilnehmende" => string.Join(", ", m.Speakers.Select(s => s.Name)),
            _ => seg?.Text ?? "",
        };
        return new MeetingField
        {
            Id = "slot:" + label.ToLowerInvariant().Replace(' ', '_'), Label = label, Value = value,
            Evidence = seg is null || label is "Titel" or "Datum" ? [] : [seg.N], State = value.Length > 0 ? "found" : "empty",
        };
    })];

    /// <summary>A minimal valid .docx: one paragraph per line.</summary>
    public static void WriteDocx(string path, IEnumerable<string> lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, string xml)
        {
            using var w = new StreamWriter(zip.CreateEntry(name).Open());
            w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }
        Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
            + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
            + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
            + "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
        Add("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
        Add("word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
            + string.Concat(lines.Select(l => $"<w:p><w:r><w:t xml:space=\"preserve\">{SecurityElement.Escape(l)}</w:t></w:r></w:p>"))
            + "</w:body></w:document>");
    }
}

public sealed partial class Core
{
    private readonly Dictionary<string, CancellationTokenSource> lives = [];

    public Meeting MeetingOf(string id) => store.Meetings[Find(store.Meetings, m => m.Id == id, "Die Besprechung")];

    /// <summary>Changes one meeting and returns it as it now is.</summary>
    public Meeting SetMeeting(string id, Func<Meeting, Meeting> change) => Do(s =>
    {
        int i = Find(s.Meetings, m => m.Id == id, "Die Besprechung");
        return s.Meetings[i] = change(s.Meetings[i]) with { UpdatedAt = Now() };
    });

    public string MeetingsDir => Path.Combine(store.DataDir, "meetings");

    /// <summary>Transcribes (unless it starts from the transcript), cleans the transcript up with the glossary and fills the fields, with progress events.</summary>
    public void Process(string id, bool again, string? from, string? model)
    {
        bool transcribe = from != "transcript";
        var m = Read(s => MeetingOf(id));
        if (m.ConsentAt.Length == 0) throw new Fail(409, "consent_missing", "Ohne Einwilligung wird nichts transkribiert.");
        if (m.Working) throw new Fail(409, "busy", "Die Besprechung wird schon verarbeitet.");
        if (transcribe && Read(s => s.Speech.Status) != SpeechStatus.Ready) throw new Fail(409, "asr_models_missing", "Die Sprachmodelle fehlen.");
        if (transcribe && (m.Audio.Path.Length == 0 || m.Audio.DeletedAt.Length > 0 || !File.Exists(m.Audio.Path)))
            throw new Fail(409, "invalid", "Es gibt keine Aufnahme.");
        if (!transcribe && m.Transcript.Count == 0) throw new Fail(409, "invalid", "Es gibt noch kein Transkript.");
        string used = model ?? (m.Model.Length > 0 ? m.Model : Read(s => s.DefaultModel));
        SetMeeting(id, x => x with { Status = transcribe ? MeetingStatus.Transcribing : MeetingStatus.Extracting, Model = used, Error = null, FailedAt = "" });
        _ = Task.Run(async () =>
        {
            try { await RunProcess(id, transcribe, used); }
            catch (Exception e) when (e is Fail or IOException)
            {
                var error = e is Fail f ? new WireError { Code = f.Code, Message = f.Message } : new WireError { Code = "asr_failed", Message = e.Message };
                SetMeeting(id, x => x with { Status = MeetingStatus.Failed, Error = error, FailedAt = x.Status == MeetingStatus.Extracting ? "extracting" : "transcribing" });
            }
        });
    }

    private async Task RunProcess(string id, bool transcribe, string model)
    {
        var started = DateTime.UtcNow;
        var m = Read(s => MeetingOf(id));
        if (transcribe)
        {
            double seconds = MeetingWork.WavInfo(m.Audio.Path).Seconds;
            var (segments, speakers) = MeetingWork.Transcript(seconds, Read(s => s.MeetingSettings.OneSpeaker));
            for (int i = 1; i <= 10; i++)
            {
                await Task.Delay(50);
                Emit("meeting", new EventData.MeetingProgressData(id, i / 10.0));
            }
            m = SetMeeting(id, x => x with
            {
                Status = MeetingStatus.Extracting, Transcript = segments, Speakers = speakers, Audio = x.Audio with { Seconds = seconds },
                Usage = [.. x.Usage, new UsageEntry { Step = "transcription", Model = "sprache", Ms = (long)(DateTime.UtcNow - started).TotalMilliseconds, At = Now() }],
            });
        }
        var glossary = MeetingWork.Glossary(Read(s => s.Skills.FirstOrDefault(k => k.Name == "glossar")?.Body ?? ""));
        m = SetMeeting(id, x =>
        {
            long tokens = x.Transcript.Sum(t => t.Text.Length) / 4;
            return x with
            {
                Transcript = MeetingWork.Cleanup(x.Transcript, glossary),
                Usage = [.. x.Usage, new UsageEntry { Step = "cleanup", Model = model, InputTokens = tokens, OutputTokens = tokens, Ms = 50, At = Now() }],
            };
        });
        await Task.Delay(100);
        var labels = MeetingWork.FieldsOf(m.Template);
        SetMeeting(id, x => x with
        {
            Status = MeetingStatus.Review, Fields = MeetingWork.Fill(x, labels),
            Summary = new MeetingSummary
            {
                Text = $"{x.Transcript.Count} Abschnitte in {x.Transcript.LastOrDefault()?.End ?? 0:0} Sekunden, {x.Speakers.Count} Sprecher.",
                Evidence = [.. x.Transcript.Take(3).Select(t => t.N)],
            },
            Usage = [.. x.Usage, new UsageEntry { Step = "extraction", Model = model, InputTokens = x.Transcript.Sum(t => t.Text.Length) / 4, OutputTokens = 40, Ms = 100, At = Now() }],
        });
    }

    /// <summary>The live preview: reads the growing WAV every second and sends one line per few seconds of it.</summary>
    public bool StartLive(string id, string path)
    {
        lock (Gate)
        {
            MeetingOf(id);
            if (!store.MeetingSettings.LivePreview) return false;
            if (lives.Remove(id, out var old)) old.Cancel();
            var cts = lives[id] = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                int sent = 0;
                try
                {
                    while (true)
                    {
                        await Task.Delay(1000, cts.Token);
                        if (!File.Exists(path)) continue;
                        var (seconds, start, rate) = MeetingWork.WavInfo(path);
                        for (; rate > 0 && (sent + 1) * MeetingWork.SegmentSeconds <= seconds; sent++)
                        {
                            int bytes = (int)(rate * MeetingWork.SegmentSeconds);
                            double level = MeetingWork.Level(path, start + (long)sent * bytes, bytes);
                            // A silent stretch is skipped; a quiet one is unsure.
                            Emit("meeting_live", new EventData.MeetingLiveData(id, level < 0.001 ? "" :
                                $"Sekunde {sent * MeetingWork.SegmentSeconds:0} bis {(sent + 1) * MeetingWork.SegmentSeconds:0}: Pegel {level:P0}.",
                                level < 0.02, level < 0.001, false));
                        }
                    }
                }
                catch (Exception e) when (e is OperationCanceledException or IOException or Fail) { }
                Emit("meeting_live", new EventData.MeetingLiveData(id, "", false, false, true));
            });
            return true;
        }
    }

    public void StopLive(string id)
    {
        lock (Gate) if (lives.Remove(id, out var cts)) cts.Cancel();
    }

    public void DownloadSpeech()
    {
        Do(s => { s.Speech = new Speech { Status = SpeechStatus.Downloading, Size = MeetingWork.SpeechSize }; });
        _ = Task.Run(async () =>
        {
            for (int i = 1; i <= 10; i++)
            {
                await Task.Delay(150);
                Emit("speech", new EventData.SpeechProgressData(i / 10.0));
            }
            Do(s => { s.Speech = new Speech { Status = SpeechStatus.Ready, Progress = 1, Size = MeetingWork.SpeechSize }; });
        });
    }

    /// <summary>Writes the meeting's .docx (where asked, else into the meetings folder) and marks it done.</summary>
    public Meeting Export(string id, string? path)
    {
        var m = Read(s => MeetingOf(id));
        string folder = Read(s => s.MeetingSettings.Folder);
        string name = string.Concat((m.Title.Length > 0 ? m.Title : m.Id).Split(Path.GetInvalidFileNameChars())) + ".docx";
        string target = path ?? Path.Combine(Path.IsPathRooted(folder) ? folder : Path.Combine(store.DataDir, folder.Length > 0 ? folder : "transcriptions"), name);
        MeetingWork.WriteDocx(target, [m.Title, .. m.Fields.Select(f => $"{f.Label}: {f.Value}"), m.Summary.Text,
            .. m.Transcript.Select(t => $"[{t.N}] {m.Speakers.FirstOrDefault(s => s.Id == t.Speaker)?.Name ?? t.Speaker}: {t.Text}")]);
        return SetMeeting(id, x => x with { Status = MeetingStatus.Done, Output = target });
    }
}
