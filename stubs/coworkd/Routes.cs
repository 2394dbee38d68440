// A stand-in for the core (coworkd): every route CoreApi calls, as minimal-API endpoints. Bodies and answers are
// the client's own wire records; refusals carry the codes the client reads.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.Bodies;
using Bramenex.Client.Wire.SkillBodies;
using static Coworkd.Wire;

namespace Coworkd;

public static class Routes
{
    /// <summary>The directory of services the stand-in holds, searched by query.</summary>
    private static readonly DirectoryService[] DirectoryServices =
    [
        new() { Name = "Kalender", Description = "Termine lesen und anlegen", Url = "https://kalender.example.org/mcp" },
        new() { Name = "Aufgaben", Description = "Aufgabenlisten des Teams", Url = "https://aufgaben.example.org/mcp" },
        new() { Name = "Wiki", Description = "Seiten suchen und lesen", Url = "https://wiki.example.org/mcp" },
        new() { Name = "Tickets", Description = "Tickets suchen, anlegen und kommentieren", Url = "https://tickets.example.org/mcp" },
        new() { Name = "Dateiablage", Description = "Dokumente der Firma", Url = "https://ablage.example.org/mcp" },
    ];

    /// <summary>What a connector carries while its sign-in is needed or was cancelled; signing in clears it.</summary>
    private static readonly WireError SignedOutError = new() { Code = "signed_out", Message = "Anmeldung nötig." };

    private static readonly Regex PersonalData = new(@"[\w.+-]+@[\w-]+\.[\w.]+|\+?\d[\d /-]{7,}\d");

    /// <summary>Sign-ins waiting for their page to be opened: ticket → what it completes.</summary>
    private static readonly Dictionary<string, Action<Store>> SignIns = [];

    public static void Map(WebApplication app, Core core)
    {
        app.MapGet("/events", core.Events);
        app.MapGet("/signin/{ticket}", (string ticket) =>
        {
            Action<Store>? done;
            lock (core.Gate) SignIns.Remove(ticket, out done);
            if (done is null) return Results.Content("<p>Diese Anmeldung ist abgelaufen.</p>", "text/html; charset=utf-8");
            core.Do(done);
            return Results.Content("<p>Angemeldet. Du kannst dieses Fenster schließen.</p>", "text/html; charset=utf-8");
        });

        // ---- chats ----
        app.MapGet("/chats/{id}", (string id) => Json(core.Read(_ => core.ChatOf(id))));
        app.MapGet("/models", () => Json(new ModelList { Models = core.Read(Models) }));
        app.MapPost("/chats", async (HttpRequest r) =>
        {
            var b = await Body<NewChat>(r);
            return Json(core.Do(_ => core.NewChat(b.AgentId, b.Model, b.Folder, b.Effort)));
        });
        app.MapPost("/chats/{id}/messages", async (string id, HttpRequest r) =>
        {
            var b = await Body<NewMessage>(r);
            core.SendMessage(id, b.Text, b.Attachments ?? []);
            return Results.NoContent();
        });
        app.MapPost("/chats/{id}/cancel", (string id) => { core.Cancel(id); return Results.NoContent(); });
        app.MapPost("/chats/{id}/tools/{call}", async (string id, string call, HttpRequest r) =>
        {
            var b = await Body<Approval>(r);
            core.Approve(id, call, b.Allow, b.Always ?? false);
            return Results.NoContent();
        });
        app.MapPatch("/chats/{id}", async (string id, HttpRequest r) =>
        {
            var p = await Body<ChatPatch>(r);
            return Json(core.Do(s =>
            {
                int i = Core.Find(s.Chats, c => c.Id == id, "Den Chat");
                var c = s.Chats[i];
                if (p.Folder is { Length: > 0 } f && !Directory.Exists(f)) throw NotFound($"Den Ordner {f}");
                return s.Chats[i] = c with
                {
                    Title = p.Title ?? c.Title, Auto = p.Auto ?? c.Auto, Model = p.Model ?? c.Model, Folder = p.Folder ?? c.Folder,
                    Effort = p.Effort ?? c.Effort, Connectors = p.Connectors ?? c.Connectors, Archived = p.Archived ?? c.Archived,
                    Skills = p.Skills ?? c.Skills, UpdatedAt = Core.Now(),
                };
            }) with { Messages = [] });
        });
        app.MapDelete("/chats/{id}", (string id) =>
        {
            core.Cancel(id);
            core.Do(s => s.Chats.RemoveAt(Core.Find(s.Chats, c => c.Id == id, "Den Chat")));
            return Results.NoContent();
        });
        app.MapPost("/meetings/{id}/chat", (string id) => Json(core.Do(s =>
        {
            var m = core.MeetingOf(id);
            if (s.Chats.FirstOrDefault(c => c.MeetingId == id) is { } chat) return chat;
            var made = core.NewChat(s.Agents.First(a => a.Builtin).Id) with { MeetingId = id, Title = m.Title };
            s.Chats[^1] = made;
            return made;
        })));

        // ---- memory ----
        app.MapPut("/memory/enabled", async (HttpRequest r) =>
        {
            var b = await Body<MemoryEnabled>(r);
            return Json(Memory(core, s => s.Memory = s.Memory with { Enabled = b.Enabled }));
        });
        app.MapPost("/memory/notes", async (HttpRequest r) =>
        {
            var b = await Body<MemoryText>(r);
            return Json(Memory(core, _ => core.AddNote(b.Text)));
        });
        app.MapPut("/memory/notes/{id}", async (string id, HttpRequest r) =>
        {
            var b = await Body<MemoryText>(r);
            if (b.Text.Trim().Length == 0) throw Invalid("Eine leere Notiz gibt es nicht.");
            return Json(Memory(core, s =>
            {
                var entries = s.Memory.Entries.ToList();
                int i = Core.Find(entries, e => e.Id == id, "Die Notiz");
                entries[i] = entries[i] with { Text = b.Text.Trim() };
                s.Memory = s.Memory with { Entries = entries };
            }));
        });
        app.MapDelete("/memory/notes/{id}", (string id) => Json(Memory(core, s =>
        {
            var entries = s.Memory.Entries.ToList();
            entries.RemoveAt(Core.Find(entries, e => e.Id == id, "Die Notiz"));
            s.Memory = s.Memory with { Entries = entries };
        })));
        app.MapDelete("/memory/notes", () => Json(Memory(core, s => s.Memory = s.Memory with { Entries = [] })));

        // ---- connections and models ----
        app.MapPost("/connections", async (HttpRequest r) =>
        {
            var b = await Body<NewConnection>(r);
            if (b.ApiKey.Trim().Length == 0) throw new Fail(400, "bad_key", "Ohne Schlüssel geht es nicht.");
            if (b.BaseURL.Length > 0 && !IsWebAddress(b.BaseURL)) throw Invalid($"{b.BaseURL} ist keine Adresse.");
            return Json(core.Do(s =>
            {
                var c = new Connection { Id = Core.NewId(), Name = b.Name, Kind = b.Kind, BaseURL = b.BaseURL, HasKey = true };
                s.Connections.Add(c);
                s.Secrets["connection:" + c.Id] = b.ApiKey;
                return c;
            }));
        });
        app.MapDelete("/connections/{id}", (string id) =>
        {
            core.Do(s =>
            {
                s.Connections.RemoveAt(Core.Find(s.Connections, c => c.Id == id, "Die Verbindung"));
                s.Secrets.Remove("connection:" + id);
            });
            return Results.NoContent();
        });
        app.MapPut("/models/default", async (HttpRequest r) =>
        {
            var b = await Body<DefaultModel>(r);
            core.Do(s => s.DefaultModel = Models(s).Any(m => m.Id == b.Model) ? b.Model : throw NotFound($"Das Modell {b.Model}"));
            return Results.NoContent();
        });

        // ---- connectors ----
        app.MapPost("/connectors", async (HttpRequest r) =>
        {
            var b = await Body<SettingsBodies.NewConnector>(r);
            if (!IsWebAddress(b.Url)) throw Invalid($"{b.Url} ist keine Adresse.");
            return Json(core.Do(s =>
            {
                var c = new Connector
                {
                    Id = Core.NewId(), Name = b.Name.Length > 0 ? b.Name : new Uri(b.Url).Host, Url = b.Url, HasKey = b.ApiKey.Length > 0,
                    SignIn = b.ApiKey.Length > 0 ? "" : "needed", Error = b.ApiKey.Length > 0 ? null : SignedOutError, Tools = ToolsOf(b.Url),
                };
                if (b.ApiKey.Length > 0) s.Secrets["connector:" + c.Id] = b.ApiKey;
                s.Connectors.Add(c);
                return c;
            }));
        });
        app.MapPost("/connectors/mailbox", async (HttpRequest r) =>
        {
            var b = await Body<SettingsBodies.NewMailbox>(r);
            if (!Regex.IsMatch(b.Mail.Address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw Invalid($"{b.Mail.Address} ist keine E-Mail-Adresse.");
            if (b.ApiKey.Length == 0) throw new Fail(400, "bad_key", "Ohne Passwort geht es nicht.");
            string domain = b.Mail.Address.Split('@')[1];
            // A reserved never-resolving domain (RFC 2606) stands for a mail server that can't be reached.
            if (b.Mail.Imap.Length == 0 && domain.EndsWith(".invalid")) throw new Fail(502, "unreachable", $"{domain} ist nicht erreichbar.");
            return Json(core.Do(s =>
            {
                var c = new Connector
                {
                    Id = Core.NewId(), Name = b.Mail.Address, Url = "mailto:" + b.Mail.Address, HasKey = true,
                    Mail = b.Mail with { Imap = b.Mail.Imap.Length > 0 ? b.Mail.Imap : "imap." + domain, Smtp = b.Mail.Smtp.Length > 0 ? b.Mail.Smtp : "smtp." + domain },
                    Tools = [new() { Name = "read_mail", Description = "E-Mails lesen", ReadOnly = true }, new() { Name = "send_mail", Description = "E-Mails senden" }],
                };
                s.Secrets["connector:" + c.Id] = b.ApiKey;
                s.Connectors.Add(c);
                return c;
            }));
        });
        app.MapDelete("/connectors/{id}", (string id) =>
        {
            core.Do(s => { s.Connectors.RemoveAt(Core.Find(s.Connectors, c => c.Id == id, "Den Dienst")); s.Secrets.Remove("connector:" + id); });
            return Results.NoContent();
        });
        app.MapPost("/connectors/{id}/refresh", (string id) =>
        {
            // A sign-in still needed stays an error.
            Connector(core, id, c => c with { Error = c.SignIn == "needed" ? c.Error : null, Tools = c.Mail is null ? ToolsOf(c.Url) : c.Tools });
            return Results.NoContent();
        });
        app.MapPut("/connectors/{id}/tools/{tool}", async (string id, string tool, HttpRequest r) =>
        {
            var b = await Body<ToolPermission>(r);
            if (b.Permission is not ("allow" or "ask" or "block" or "")) throw Invalid($"{b.Permission} gibt es nicht.");
            Connector(core, id, c => c.Tools.Any(t => t.Name == tool)
                ? c with { Permissions = new Dictionary<string, string>(c.Permissions) { [tool] = b.Permission } }
                : throw NotFound($"Das Werkzeug {tool}"));
            return Results.NoContent();
        });
        app.MapPost("/connectors/{id}/login", (string id, HttpRequest r) =>
        {
            Connector(core, id, c => c with { SignIn = "waiting" });
            return Json(new AuthUrl(SignIn(core, r, s =>
            {
                int i = s.Connectors.FindIndex(c => c.Id == id);
                if (i >= 0) s.Connectors[i] = s.Connectors[i] with { SignIn = "done", HasKey = true, Error = null };
            })));
        });
        app.MapDelete("/connectors/{id}/login", (string id) =>
        {
            Connector(core, id, c => c.SignIn == "waiting" ? c with { SignIn = "needed", Error = SignedOutError } : c);
            return Results.NoContent();
        });
        app.MapGet("/directory", (string? q) => Json(new DirectoryList([.. DirectoryServices.Where(d => (q ?? "").Trim().Length == 0
            || d.Name.Contains(q!.Trim(), StringComparison.OrdinalIgnoreCase) || d.Description.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))])));

        // ---- team ----
        app.MapPost("/team/login", async (HttpRequest r) =>
        {
            var b = await Body<TeamLogin>(r);
            if (!IsWebAddress(b.ServerURL)) throw Invalid($"{b.ServerURL} ist keine Adresse.");
            string host = new Uri(b.ServerURL).Host;
            // A server of one's own (not the Team service's address) has no team yet; its ServerURL is a page of the stand-in.
            bool own = !b.ServerURL.TrimEnd('/').Equals(TeamService.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
            string page = $"{r.Scheme}://{r.Host}/team-server/{host}";
            return Json(new AuthUrl(SignIn(core, r, s =>
            {
                s.Team = new Team
                {
                    ServerURL = own ? page : b.ServerURL, Email = "du@" + host, Name = "Du",
                    Teams = own ? [] : [new() { Id = host, Name = host, Role = "member" }, new() { Id = host + "-projekte", Name = host + " Projekte", Role = "member" }],
                };
                if (own) FindOwnTeam(s, s.Team, host);
            })));
        });
        app.MapGet("/team-server/{host}", (string host) =>
        {
            // The own server's page: opening it makes the team there, with the signed-in account as its admin.
            bool made = core.Do(s => OwnServer(s.Team) == host && s.Secrets.TryAdd("team-server:" + host, "admin"));
            return Results.Content(core.Read(s => OwnServer(s.Team) == host)
                ? $"<p>{(made ? "Angelegt" : "Schon da")}: das Team {host}, du bist sein Admin. Klick in Bramenex auf „Noch einmal prüfen“.</p>"
                : "<p>Dieser Team-Server gehört zu keiner Anmeldung.</p>", "text/html; charset=utf-8");
        });
        app.MapPut("/team/choice", async (HttpRequest r) =>
        {
            var b = await Body<TeamChoice>(r);
            core.Do(s =>
            {
                var team = SignedIn(s);
                Choose(s, team.Teams.Any(t => t.Id == b.TeamId) ? team : throw NotFound($"Das Team {b.TeamId}"), b.TeamId);
            });
            return Results.NoContent();
        });
        app.MapPost("/team/sync", () =>
        {
            core.Do(s =>
            {
                s.Team = SignedIn(s) with { SyncedAt = Core.Now() };
                if (OwnServer(s.Team) is { } host) FindOwnTeam(s, s.Team, host);
            });
            return Results.NoContent();
        });
        app.MapDelete("/team", () => { core.Do(s => { s.Team = null; s.Connections.RemoveAll(c => c.Managed); }); return Results.NoContent(); });
        app.MapPut("/skill-sync", async (HttpRequest r) =>
        {
            var b = await Body<SettingsBodies.SkillSyncChange>(r);
            return Json(core.Do(s =>
            {
                string? known = s.Secrets.GetValueOrDefault("skill-sync");
                string? code = b.Reset || b.NewPassword is not null ? b.Password ?? b.NewPassword : b.Password;
                if (string.IsNullOrEmpty(code)) throw Invalid("Der Code fehlt.");
                if (!b.Reset && b.NewPassword is null && known is not null && known != code)
                    throw new Fail(403, "wrong_password", "Der Code stimmt nicht.");
                s.Secrets["skill-sync"] = code;
                return s.SkillSync = new SkillSync { State = "on", SyncedAt = Core.Now() };
            }));
        });
        app.MapDelete("/skill-sync", () => { core.Do(s => s.SkillSync = new SkillSync { State = "off" }); return Results.NoContent(); });

        // ---- agents and skills ----
        app.MapPost("/agents", async (HttpRequest r) =>
        {
            var a = await Body<Agent>(r);
            if (a.Name.Trim().Length == 0) throw Invalid("Der Agent braucht einen Namen.");
            return Json(core.Do(s =>
            {
                if (a.Id.Length == 0) { var made = a with { Id = Core.NewId(), Builtin = false }; s.Agents.Add(made); return made; }
                int i = Core.Find(s.Agents, x => x.Id == a.Id, "Den Agenten");
                return s.Agents[i] = a with { Builtin = s.Agents[i].Builtin, Managed = s.Agents[i].Managed };
            }));
        });
        app.MapDelete("/agents/{id}", (string id) =>
        {
            core.Do(s =>
            {
                int i = Core.Find(s.Agents, a => a.Id == id, "Den Agenten");
                if (!s.Agents[i].CanDelete) throw new Fail(403, "forbidden", "Diesen Agenten kannst du nicht löschen.");
                s.Agents.RemoveAt(i);
            });
            return Results.NoContent();
        });
        app.MapGet("/skills/{id}", (string id) => Json(core.Read(s => s.Skills[Core.Find(s.Skills, k => k.Id == id, "Den Skill")])));
        app.MapPost("/skills", async (HttpRequest r) =>
        {
            var b = await Body<SkillText>(r);
            return Json(core.Do(s => AddSkill(s, b.Name, b.Title, b.Description, b.Body)));
        });
        app.MapPut("/skills/{id}", async (string id, HttpRequest r) =>
        {
            var b = await Body<SkillText>(r);
            return Json(core.Do(s =>
            {
                int i = Core.Find(s.Skills, k => k.Id == id, "Den Skill");
                if (b.BaseSha256 is { } sha && sha != s.Skills[i].Sha256)
                    throw new Fail(409, "conflict", "Der Skill wurde inzwischen geändert.");
                // A taken Kurzname is refused as invalid; conflict is for a version that moved.
                if (s.Skills.Any(k => k.Id != id && k.Name == b.Name)) throw Invalid($"Einen Skill {b.Name} gibt es schon.");
                return s.Skills[i] = s.Skills[i] with { Name = b.Name, Title = b.Title, Description = b.Description, Body = b.Body, Sha256 = Sha(b.Body), UpdatedAt = Core.Now() };
            }));
        });
        app.MapPost("/skills/{id}/proposals", async (string id, HttpRequest r) =>
        {
            var b = await Body<SkillProposal>(r);
            core.Read(s =>
            {
                if (s.Skills[Core.Find(s.Skills, k => k.Id == id, "Den Skill")].Source != "admin") throw Invalid("Nur Team-Skills bekommen Vorschläge.");
                return SignedIn(s);
            });
            if (!b.ConfirmPersonalData && PersonalData.IsMatch(b.Body + " " + b.Reason))
                throw new Fail(422, "personal_data", "Der Vorschlag enthält eine E-Mail-Adresse oder Telefonnummer.");
            return Json(new ProposalId(Core.NewId()));
        });
        app.MapDelete("/skills/{id}", (string id) =>
        {
            core.Do(s => s.Skills.RemoveAt(Core.Find(s.Skills, k => k.Id == id, "Den Skill")));
            return Results.NoContent();
        });
        app.MapPut("/skills/{id}/off", async (string id, HttpRequest r) =>
        {
            var b = await Body<OffRequest>(r);
            core.Do(s => { int i = Core.Find(s.Skills, k => k.Id == id, "Den Skill"); s.Skills[i] = s.Skills[i] with { Off = b.Off }; });
            return Results.NoContent();
        });
        app.MapPost("/skills/import", async (HttpRequest r) =>
        {
            var b = await Body<ImportRequest>(r);
            var (text, dropped) = ReadSkillFile(b.Path);
            var (name, title, description, body) = ParseSkill(text, Path.GetFileNameWithoutExtension(b.Path));
            return Json(core.Do(s =>
            {
                int i = s.Skills.FindIndex(k => k.Name == name);
                if (i >= 0 && !b.Replace) throw new Fail(409, "conflict", $"Einen Skill {name} gibt es schon.");
                var skill = i >= 0
                    ? s.Skills[i] = s.Skills[i] with { Title = title, Description = description, Body = body, Sha256 = Sha(body), UpdatedAt = Core.Now() }
                    : AddSkill(s, name, title, description, body);
                return new ImportResult(skill, dropped);
            }));
        });
        app.MapPost("/skills/{id}/share", async (string id, HttpRequest r) =>
        {
            var b = await Body<ShareRequest>(r);
            var skill = core.Read(s =>
            {
                if (SignedIn(s).Chosen is null) throw new Fail(409, "signed_out", "Zum Teilen brauchst du ein Team.");
                return s.Skills[Core.Find(s.Skills, k => k.Id == id, "Den Skill")];
            });
            if (!b.ConfirmPersonalData && PersonalData.IsMatch(skill.Title + " " + skill.Description + " " + skill.Body))
                throw new Fail(422, "personal_data", "Der Skill enthält eine E-Mail-Adresse oder Telefonnummer.");
            return Json(new SharedSkill(Core.NewId(), "pending"));
        });
        app.MapPost("/glossary", async (HttpRequest r) =>
        {
            var b = await Body<GlossaryTerm>(r);
            if (b.Term.Trim().Length == 0) throw Invalid("Der Begriff fehlt.");
            return Json(core.Do(s =>
            {
                string line = b.Heard is { Length: > 0 } heard && heard != b.Term ? $"- {b.Term.Trim()} (gehört: {heard.Trim()})" : $"- {b.Term.Trim()}";
                int i = s.Skills.FindIndex(k => k.Name == "glossar");
                var skill = i >= 0 ? s.Skills[i] : AddSkill(s, "glossar", "Glossar", "Begriffe für Transkripte", "");
                bool changed = !skill.Body.Split('\n').Contains(line);
                if (changed)
                {
                    // The term held with another heard form is a conflict; the very same line again is no change.
                    if (MeetingWork.Glossary(skill.Body).Any(g => g.Term == b.Term.Trim()))
                        throw new Fail(409, "conflict", $"Den Begriff {b.Term.Trim()} gibt es im Glossar schon.");
                    string body = skill.Body.Length == 0 ? line : skill.Body + "\n" + line;
                    skill = s.Skills[s.Skills.FindIndex(k => k.Id == skill.Id)] = skill with { Body = body, Sha256 = Sha(body), UpdatedAt = Core.Now() };
                }
                return new GlossaryAdded(skill, changed, s.Team?.Chosen is not null);
            }));
        });

        // ---- routines ----
        app.MapPost("/routines", async (HttpRequest r) =>
        {
            var b = await Body<Routine>(r);
            if (b.Name.Trim().Length == 0) throw Invalid("Die Routine braucht einen Namen.");
            return Json(core.Do(s =>
            {
                Core.Find(s.Agents, a => a.Id == b.AgentId, "Den Agenten");
                var routine = b with { Id = b.Id.Length > 0 ? b.Id : Core.NewId(), NextRunAt = b.Enabled ? Core.NextRun(b.Schedule, DateTime.Now) : "" };
                int i = s.Routines.FindIndex(x => x.Id == routine.Id);
                if (i >= 0) s.Routines[i] = routine with { LastRunAt = s.Routines[i].LastRunAt, LastChatId = s.Routines[i].LastChatId };
                else if (b.Id.Length > 0) throw NotFound("Die Routine");
                else s.Routines.Add(routine);
                return routine;
            }));
        });
        app.MapPost("/routines/{id}/run", (string id) => Json(new RoutineRun(core.RunRoutine(id))));
        app.MapDelete("/routines/{id}", (string id) =>
        {
            core.Do(s => s.Routines.RemoveAt(Core.Find(s.Routines, x => x.Id == id, "Die Routine")));
            return Results.NoContent();
        });

        // ---- meetings ----
        app.MapGet("/meetings/{id}", (string id) => Json(core.Read(_ => core.MeetingOf(id))));
        app.MapPost("/meetings", async (HttpRequest r) =>
        {
            var b = await Body<NewMeeting>(r);
            return Json(core.Do(s =>
            {
                // The client sends a template's path ("" for none); a body without one gets the default.
                var template = b.Template is { } t ? MeetingWork.TemplateOf(s.Templates, t) : s.Templates.FirstOrDefault(x => x.IsDefault);
                var m = new Meeting
                {
                    Id = Guid.NewGuid().ToString(), Title = b.Title ?? $"Besprechung am {DateTime.Now:dd.MM.yyyy HH:mm}", CreatedAt = Core.Now(), UpdatedAt = Core.Now(),
                    Template = template?.Path ?? "", TemplateName = template?.Name ?? "", Model = b.Model ?? s.DefaultModel, Status = MeetingStatus.New,
                };
                // The recorder writes into the meeting's folder, so it is there at once.
                Directory.CreateDirectory(Path.Combine(core.MeetingsDir, m.Id));
                s.Meetings.Add(m);
                return m;
            }));
        });
        app.MapPost("/meetings/{id}/consent", (string id) => Json(core.SetMeeting(id, m => m with { ConsentAt = Core.Now() })));
        app.MapPut("/meetings/{id}/checked", async (string id, HttpRequest r) =>
        {
            var b = await Body<MeetingChecked>(r);
            return Json(core.SetMeeting(id, m => m with { Checked = b.Checked }));
        });
        app.MapPatch("/meetings/{id}/fields/{field}", async (string id, string field, HttpRequest r) =>
        {
            var b = await Body<FieldPatch>(r);
            return Json(core.SetMeeting(id, m =>
            {
                var fields = m.Fields.ToList();
                int i = Core.Find(fields, f => f.Id == field, "Das Feld");
                var f = fields[i];
                bool confirmed = b.Confirmed ?? (b.Value is null && f.Confirmed);
                fields[i] = f with { Value = b.Value ?? f.Value, Confirmed = confirmed, State = confirmed ? "confirmed" : b.Value is not null ? "edited" : f.State };
                return m with { Fields = fields };
            }));
        });
        app.MapPatch("/meetings/{id}/summary", async (string id, HttpRequest r) =>
        {
            var b = await Body<SummaryPatch>(r);
            return Json(core.SetMeeting(id, m => m with { Summary = m.Summary with { Text = b.Text ?? m.Summary.Text, Confirmed = b.Confirmed ?? m.Summary.Confirmed } }));
        });
        app.MapPatch("/meetings/{id}", async (string id, HttpRequest r) =>
        {
            var b = await Body<MeetingUpdate>(r);
            // A template's path, or "" for none; left out, the template stays.
            var template = b.Template is { } t ? core.Read(s => MeetingWork.TemplateOf(s.Templates, t)) : null;
            var changed = core.SetMeeting(id, m => m with
            {
                Title = b.Title ?? m.Title, Model = b.Model ?? m.Model,
                Template = b.Template is null ? m.Template : template?.Path ?? "", TemplateName = b.Template is null ? m.TemplateName : template?.Name ?? "",
                // A new template asks for its fields again.
                Fields = b.Template is not null && b.Template != m.Template ? [] : m.Fields,
                Speakers = [.. m.Speakers.Select(sp => b.Speakers?.FirstOrDefault(n => n.Id == sp.Id) is { } n ? sp with { Name = n.Name } : sp)],
            });
            // A template picked (or picked again) on a transcribed meeting fills its fields anew, as the client says.
            if (template is not null && changed is { Fields.Count: 0, Transcript.Count: > 0, Working: false }) core.Process(id, true, "transcript", null);
            return Json(core.Read(_ => core.MeetingOf(id)));
        });
        app.MapPost("/meetings/{id}/speakers/merge", async (string id, HttpRequest r) =>
        {
            var b = await Body<SpeakersMerge>(r);
            return Json(core.SetMeeting(id, m => Merge(m, b.From, b.Into)));
        });
        app.MapPost("/meetings/{id}/speakers/join", (string id) =>
            Json(core.SetMeeting(id, m => m.Speakers.Count < 2 ? m : Merge(m, [.. m.Speakers.Skip(1).Select(sp => sp.Id)], m.Speakers[0].Id))));
        app.MapPost("/meetings/{id}/export", async (string id, HttpRequest r) =>
        {
            var b = await Body<ExportTarget>(r);
            return Json(core.Export(id, b.Path));
        });
        app.MapPut("/meetings/{id}/audio", async (string id, HttpRequest r) =>
        {
            var b = await Body<AudioAttachment>(r);
            if (!File.Exists(b.Path)) throw NotFound($"Die Aufnahme {b.Path}");
            double seconds = MeetingWork.WavInfo(b.Path).Seconds;
            return Json(core.SetMeeting(id, m => m with { Audio = new MeetingAudio { Path = b.Path, Seconds = seconds }, Status = MeetingStatus.Recorded }));
        });
        app.MapDelete("/meetings/{id}/audio", (string id) =>
        {
            core.SetMeeting(id, m =>
            {
                if (m.Audio.Path.Length > 0) File.Delete(m.Audio.Path);
                // An empty path is "no recording" to the client; deletedAt stays as its tombstone.
                return m with { Audio = m.Audio with { Path = "", DeletedAt = Core.Now() } };
            });
            return Results.NoContent();
        });
        app.MapPost("/meetings/{id}/live", async (string id, HttpRequest r) =>
        {
            var b = await Body<LiveStart>(r);
            return Json(new LiveAnswer(core.StartLive(id, b.Path)));
        });
        app.MapDelete("/meetings/{id}/live", (string id) => { core.StopLive(id); return Results.NoContent(); });
        app.MapPost("/meetings/{id}/process", async (string id, HttpRequest r) =>
        {
            var b = await Body<Process>(r);
            core.Process(id, b.Again, b.From, b.Model);
            return Results.NoContent();
        });
        app.MapDelete("/meetings/{id}", (string id) =>
        {
            core.StopLive(id);
            core.Do(s => s.Meetings.RemoveAt(Core.Find(s.Meetings, m => m.Id == id, "Die Besprechung")));
            string folder = Path.Combine(core.MeetingsDir, id);
            if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
            return Results.NoContent();
        });
        app.MapPost("/speech/models", () => { core.DownloadSpeech(); return Results.NoContent(); });
        app.MapDelete("/speech/models", () => { core.Do(s => s.Speech = new Speech { Status = SpeechStatus.Missing, Size = MeetingWork.SpeechSize }); return Results.NoContent(); });
        app.MapPost("/meeting-templates", async (HttpRequest r) =>
        {
            var b = await Body<NewMeetingTemplate>(r);
            if (!File.Exists(b.Path)) throw NotFound($"Die Datei {b.Path}");
            if (!b.Path.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) && !b.Path.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
                throw new Fail(415, "file_unsupported", "Vorlagen sind Word-Dokumente (.docx) oder Markdown-Dateien (.md).");
            int fields = MeetingWork.FieldsOf(b.Path).Length;
            core.Do(s =>
            {
                // The path is the template's id: the same file added again is updated in place.
                var t = new MeetingTemplate { Id = b.Path, Name = b.Name ?? Path.GetFileNameWithoutExtension(b.Path), Path = b.Path, Fields = fields };
                int i = s.Templates.FindIndex(x => x.Id == b.Path);
                if (i < 0) s.Templates.Add(t); else s.Templates[i] = t with { IsDefault = s.Templates[i].IsDefault };
            });
            return Results.NoContent();
        });
        app.MapPatch("/meeting-templates/{id}", async (string id, HttpRequest r) =>
        {
            var b = await Body<MeetingTemplatePatch>(r);
            id = MeetingWork.TemplateId(id);
            core.Do(s =>
            {
                int i = Core.Find(s.Templates, t => t.Id == id, "Die Vorlage");
                if (b.Default == true) s.Templates = [.. s.Templates.Select(t => t with { IsDefault = false })];
                s.Templates[i] = s.Templates[i] with { Name = b.Name ?? s.Templates[i].Name, IsDefault = b.Default ?? s.Templates[i].IsDefault };
            });
            return Results.NoContent();
        });
        app.MapDelete("/meeting-templates/{id}", (string id) =>
        {
            core.Do(s =>
            {
                // The default may go too: then no template is default.
                s.Templates.RemoveAt(Core.Find(s.Templates, t => t.Id == MeetingWork.TemplateId(id), "Die Vorlage"));
            });
            return Results.NoContent();
        });
        app.MapPatch("/meeting-settings", async (HttpRequest r) =>
        {
            var b = await Body<MeetingSettingsPatch>(r);
            if (b.AudioRetentionDays is < 0) throw Invalid("Die Tage können nicht negativ sein.");
            core.Do(s => s.MeetingSettings = s.MeetingSettings with
            {
                Folder = b.Folder ?? s.MeetingSettings.Folder, AudioRetentionDays = b.AudioRetentionDays ?? s.MeetingSettings.AudioRetentionDays,
                OneSpeaker = b.OneSpeaker ?? s.MeetingSettings.OneSpeaker, Expert = b.Expert ?? s.MeetingSettings.Expert,
                LivePreview = b.LivePreview ?? s.MeetingSettings.LivePreview,
            });
            return Results.NoContent();
        });
    }

    /// <summary>Two models per connection, named after it.</summary>
    private static List<ModelInfo> Models(Store s) => [.. s.Connections.SelectMany(c => new[]
    {
        new ModelInfo { Id = c.Id + "/schnell", Name = c.Name + " Schnell", ConnectionId = c.Id, Wire = c.Kind, Description = "Schnelle Antworten", Recommended = true },
        new ModelInfo { Id = c.Id + "/gruendlich", Name = c.Name + " Gründlich", ConnectionId = c.Id, Wire = c.Kind, Effort = true, Description = "Denkt länger nach" },
    })];

    private static Memory Memory(Core core, Action<Store> change) => core.Do(s =>
    {
        change(s);
        core.EmitMemory();
        return s.Memory;
    });

    internal static void Connector(Core core, string id, Func<Connector, Connector> change) => core.Do(s =>
    {
        int i = Core.Find(s.Connectors, c => c.Id == id, "Den Dienst");
        s.Connectors[i] = change(s.Connectors[i]);
    });

    /// <summary>A reading and a writing tool, named after the service's host.</summary>
    private static List<ConnectorTool> ToolsOf(string url)
    {
        string host = new Uri(url).Host.Split('.')[0];
        return [new() { Name = host + "_lesen", Description = $"Aus {host} lesen", ReadOnly = true }, new() { Name = host + "_schreiben", Description = $"In {host} schreiben" }];
    }

    /// <summary>A sign-in page on the stand-in itself; opening it completes <paramref name="done"/>.</summary>
    private static string SignIn(Core core, HttpRequest r, Action<Store> done)
    {
        string ticket = Core.NewId();
        lock (core.Gate) SignIns[ticket] = done;
        return $"{r.Scheme}://{r.Host}/signin/{ticket}";
    }

    /// <summary>The Team service's address, as the client's SetupModel.TeamServer falls back to it.</summary>
    private static string TeamService => (Environment.GetEnvironmentVariable("BRAMENEX_TEAMS_URL") ?? "").Trim() is { Length: > 0 } url ? url : "https://teams.example";

    /// <summary>The host of the server of one's own a team is signed in on, from its page's address; null for the Team service.</summary>
    public static string? OwnServer(Team? team) =>
        Uri.TryCreate(team?.ServerURL, UriKind.Absolute, out var u) && u.Segments is [_, "team-server/", var host] ? host : null;

    /// <summary>A server of one's own with a team made on its page: the account is that team's admin and works in it.</summary>
    private static void FindOwnTeam(Store s, Team team, string host)
    {
        if (team.Teams.Count == 0 && s.Secrets.ContainsKey("team-server:" + host))
            Choose(s, team with { Teams = [new() { Id = host, Name = host, Role = "admin" }] }, host);
    }

    /// <summary>Works in one of the account's teams; the chosen team hands down its own connection, managed by the team.</summary>
    private static void Choose(Store s, Team team, string teamId)
    {
        s.Team = team with { TeamId = teamId, SyncedAt = Core.Now() };
        s.Connections.RemoveAll(c => c.Managed);
        s.Connections.Add(new Connection { Id = "team-" + teamId, Name = teamId, Kind = "team", BaseURL = team.ServerURL, HasKey = true, Managed = true });
    }

    private static Team SignedIn(Store s) => s.Team is { SignedIn: true } t ? t : throw new Fail(401, "signed_out", "Du bist nicht beim Team angemeldet.");

    private static bool IsWebAddress(string url) => Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Scheme is "http" or "https" && u.Host.Length > 0;

    private static string Sha(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    private static Skill AddSkill(Store s, string name, string title, string description, string body)
    {
        if (!Regex.IsMatch(name, "^[a-z0-9][a-z0-9-]*$")) throw Invalid($"„{name}“ taugt nicht als Name: nur Kleinbuchstaben, Ziffern und Bindestriche.");
        if (s.Skills.Any(k => k.Name == name)) throw Invalid($"Einen Skill {name} gibt es schon.");
        var skill = new Skill
        {
            Id = Core.NewId(), Source = "local", Name = name, Title = title.Length > 0 ? title : name, Description = description,
            Body = body, Sha256 = Sha(body), Author = s.Team?.Email ?? "", UpdatedAt = Core.Now(),
        };
        s.Skills.Add(skill);
        return skill;
    }

    /// <summary>A skill file's text: a .md as it is, a .zip's SKILL.md (or first .md), counting the other files as dropped.</summary>
    private static (string Text, int Dropped) ReadSkillFile(string path)
    {
        if (!File.Exists(path)) throw NotFound($"Die Datei {path}");
        if (path.EndsWith(".md", StringComparison.OrdinalIgnoreCase)) return (File.ReadAllText(path), 0);
        if (!path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) throw new Fail(415, "file_unsupported", "Skills kommen als .md oder .zip.");
        using var zip = ZipFile.OpenRead(path);
        var files = zip.Entries.Where(e => e.Name.Length > 0).ToList();
        var md = files.FirstOrDefault(e => e.Name.Equals("SKILL.md", StringComparison.OrdinalIgnoreCase))
            ?? files.FirstOrDefault(e => e.Name.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
            ?? throw new Fail(422, "file_no_text", "Im Archiv ist keine .md-Datei.");
        using var reader = new StreamReader(md.Open());
        return (reader.ReadToEnd(), files.Count - 1);
    }

    /// <summary>Name, title and description from a "---" front matter, else from the file name and the first heading.</summary>
    private static (string Name, string Title, string Description, string Body) ParseSkill(string text, string fileName)
    {
        var meta = new Dictionary<string, string>();
        string body = text;
        var front = Regex.Match(text, @"\A---\r?\n(?<meta>.*?)\r?\n---\r?\n?", RegexOptions.Singleline);
        if (front.Success)
        {
            foreach (var line in front.Groups["meta"].Value.Split('\n'))
                if (line.Split(':', 2) is [var k, var v]) meta[k.Trim()] = v.Trim();
            body = text[front.Length..];
        }
        string name = meta.GetValueOrDefault("name") ?? Regex.Replace(fileName.ToLowerInvariant(), "[^a-z0-9-]+", "-").Trim('-');
        string title = meta.GetValueOrDefault("title") ?? Regex.Match(body, @"^#\s+(.+)$", RegexOptions.Multiline).Groups[1].Value.Trim();
        return (name, title, meta.GetValueOrDefault("description") ?? "", body.Trim());
    }

    private static Meeting Merge(Meeting m, IReadOnlyList<string> from, string into)
    {
        if (!m.Speakers.Any(sp => sp.Id == into)) throw NotFound($"Den Sprecher {into}");
        return m with
        {
            Speakers = [.. m.Speakers.Where(sp => sp.Id == into || !from.Contains(sp.Id))],
            Transcript = [.. m.Transcript.Select(t => from.Contains(t.Speaker) ? t with { Speaker = into } : t)],
        };
    }
}
