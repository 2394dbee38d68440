using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>
/// The Team·settings card: sign in with a Bramenex account, pick a Team,
/// sign out, and keep the Skill fresh.  Everything it shows is the server's
/// <c>team</c>; every action is its own request.
/// </summary>
public sealed partial class TeamSettingsViewModel : ObservableObject, IDisposable
{
	private readonly SettingsContext ctx;
	private readonly Watches watches = new();

	/// <summary>
	/// The request for the Team last picked in the picker.
	/// </summary>
	public Task Choosing { get; private set; } = Task.CompletedTask;

	private bool syncing;

	public SkillSyncViewModel SkillSync { get; }

	public TeamSettingsViewModel(SettingsContext ctx)
	{
		this.ctx = ctx;
		SkillSync = new SkillSyncViewModel(ctx);
		// Same order as in Changed, so the first selection is looked up in these options.
		TeamOptions = OptionsNow();
		SyncTeam();

		watches.On(ctx.State, p => { if (p == "Team") Changed(); });
		watches.On(ctx.Setup, p => { if (p == "SigningIn" || p == "TeamServerField") Changed(); });
	}

	public void Dispose()
	{
		// After this, state changes no longer reach this card.
		watches.Dispose();
		SkillSync.Dispose();
	}

	private Team? TeamNow => ctx.State.Team;
	private TeamMembership? Chosen => TeamNow?.Chosen;

	private void Changed()
	{
		// Options come first, so SyncTeam looks for the selection among the new list.
		TeamOptions = OptionsNow();
		SyncTeam();
		// Most bindables are computed from the state, so an empty name tells bindings that all of
		// them changed.
		OnPropertyChanged(string.Empty);
	}

	// MARK: Bindables

	/// <summary>
	/// The box is open while a sign-in runs, whether or not anything has
	/// come back yet.
	/// </summary>
	public bool Waiting => ctx.Setup.SigningIn;
	public string WaitingText => SettingsTexts.Team_Waiting;
	public string CancelText => SettingsTexts.Common_Cancel;

	[RelayCommand]
	private void CancelSignIn() => ctx.Setup.SigningIn = false;
	public string ReopenText => SettingsTexts.Team_Reopen;

	public bool SignedOut => !Waiting && TeamNow?.SignedIn != true;
	public string IntroText => SettingsTexts.Team_Intro;
	public string SignInText => SettingsTexts.Team_SignInButton;
	/// <summary>
	/// Hidden while a sign-in runs, so an older error does not sit beside the wait box.
	/// </summary>
	public string? TeamError => Waiting || TeamNow?.Error is not { } error ? null : SettingsRules.ErrorText(error);

	[ObservableProperty]
	public partial string? LoginError { get; private set; }

	/// <summary>
	/// Whether the fields for another server are open.  A sign-in that fails
	/// on the address opens them.
	/// </summary>
	[ObservableProperty]
	public partial bool OtherServerOpen { get; set; }

	public string OtherServerText => SettingsTexts.Team_OtherServer;
	public string ServerAddressText => SettingsTexts.Team_ServerAddress;
	public string ServerPlaceholder => "https://teams.example";
	public string OtherServerFooter => SettingsTexts.Team_OtherServerFooter;

	/// <summary>
	/// The sign-in server, as typed in its field.
	/// </summary>
	public string TeamServer
	{
		get => ctx.Setup.TeamServerField;
		set => ctx.Setup.TeamServerField = value;
	}

	[RelayCommand]
	private async Task SignIn()
	{
		LoginError = null;
		// Read before the await, because once SigningIn turns on, Waiting makes SignedOut false.
		var fieldShown = SignedOut;
		try
		{
			await ctx.Setup.StartTeamSignInAsync();
		}
		catch (Exception e) when (e is not OperationCanceledException)
		{
			// The server fields open only for an "invalid" code, and only when the sign-in started
			// from the signed-out form.
			var badAddress = fieldShown && (e as CoreException)?.Code == "invalid";
			if (badAddress)
				OtherServerOpen = true;
			LoginError = badAddress
				? SettingsTexts.Team_BadAddress
				: ErrorTexts.For(e);
		}
	}

	public bool SignedIn => !Waiting && TeamNow?.SignedIn == true;
	public string SignedInAsText => SettingsTexts.Team_SignedInAs;

	/// <summary>The name, or the email when there is none.</summary>
	public string AccountName
	{
		get
		{
			var t = TeamNow;
			if (t == null) return "";
			return t.Name.Length > 0 ? t.Name : t.Email;
		}
	}

	/// <summary>There is a name to show the email next to.</summary>
	public bool ShowEmail => TeamNow?.Name?.Length > 0;
	public string Email => TeamNow?.Email ?? "";

	/// <summary>
	/// SignedIn holds only when TeamNow is not null, so the ! here follows from it.
	/// </summary>
	public bool ShowNoTeam => SignedIn && TeamNow!.Teams.Count == 0;
	public string NoTeamText =>
		SettingsRules.Format(SettingsTexts.Team_NoTeamYet, Email);

	public string TeamText => SettingsTexts.Team_Team;
	public bool ShowPicker => SignedIn && TeamNow!.Teams.Count > 1;

	[ObservableProperty]
	public partial IReadOnlyList<Choice> TeamOptions { get; private set; }

	[ObservableProperty]
	public partial Choice? SelectedTeam { get; set; }

	public bool ShowTeamName => SignedIn && TeamNow!.Teams.Count == 1 && Chosen != null;
	public string TeamName => Chosen?.Name ?? "";

	public bool ShowChosen => SignedIn && Chosen != null;
	public string RoleLabel => SettingsTexts.Team_Role;
	public string RoleText => Chosen?.Role == "admin"
		? SettingsTexts.Team_RoleAdmin : SettingsTexts.Team_RoleMember;
	public string LastSyncedLabel => SettingsTexts.Team_LastSynced;

	/// <summary>
	/// With no sync time an empty string goes in. When this is null, ShowLastSynced hides the row.
	/// </summary>
	public string? LastSynced => SettingsRules.Relative(TeamNow?.SyncedAt ?? "", ctx.Now(), ctx.Zone);
	public bool ShowLastSynced => ShowChosen && LastSynced != null;

	public bool ShowSignInAgain => SignedIn && TeamNow!.Error?.Code == "signed_out";
	public string SignInAgainText => SettingsTexts.Team_SignInAgain;

	public bool ShowCreate => ShowNoTeam;
	public string CreateText => SettingsTexts.Team_Create;

	public bool ShowManage => SignedIn && Chosen?.Role == "admin";
	public string ManageText => SettingsTexts.Team_Manage;

	public bool ShowCheckAgain => ShowNoTeam;
	public string CheckAgainText => SettingsTexts.Team_CheckAgain;

	/// <summary>
	/// Hidden when the server reports "signed_out", since the sign-in-again button takes its place.
	/// </summary>
	public bool ShowSync => SignedIn && Chosen != null && TeamNow!.Error?.Code != "signed_out";
	public string SyncText => SettingsTexts.Team_SyncNow;

	public string SignOutText => SettingsTexts.Team_SignOutEllipsis;

	private List<Choice> OptionsNow()
	{
		var list = (TeamNow?.Teams ?? Array.Empty<TeamMembership>())
			.Select(t => new Choice(t.Id, t.Name)).ToList();
		// No Team chosen among those listed, so the menu has somewhere to
		// stand, worded as asking which one.
		if (Chosen == null)
			list.Insert(0, new Choice(TeamNow?.TeamId ?? "", SettingsTexts.Team_PleaseChoose));
		return list;
	}

	private void SyncTeam()
	{
		// Set while the picker is moved to the server's Team, so OnSelectedTeamChanged does not
		// send that move back as a new choice.
		syncing = true;
		try
		{
			SelectedTeam = TeamOptions.FirstOrDefault(o => o.Value == (Chosen?.Id ?? TeamNow?.TeamId ?? ""));
		}
		finally
		{
			syncing = false;
		}
	}

	// MARK: What the main window does

	[RelayCommand]
	private void OpenTeamServer() => ctx.Setup.OpenTeamServer();

	// MARK: Requests

	[RelayCommand]
	private Task Sync() => Attempt(api => api.SyncTeamAsync());

	[RelayCommand]
	private async Task SignOut()
	{
		if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
			SettingsTexts.Team_SignOutTitle, SettingsTexts.Team_SignOutMessage,
			SettingsTexts.Team_SignOut, Destructive: true))) return;
		await Attempt(api => api.SignOutAsync());
	}

	private async Task Attempt(Func<CoreApi, Task> call)
	{
		LoginError = null;
		try
		{
			await call(ctx.Setup.Api());
		}
		catch (Exception e) when (e is not OperationCanceledException)
		{
			// Put the picker back on whatever the server still holds.
			LoginError = ErrorTexts.For(e);
			// A failed request can leave the picker on the user's pick, so this moves it back to
			// the server's Team.
			SyncTeam();
		}
	}

	partial void OnSelectedTeamChanged(Choice? value)
	{
		// Ignores moves made by SyncTeam, a placeholder with an empty id, and picking the Team the
		// server already holds.
		if (syncing || value is not { Value.Length: > 0 } || value.Value == TeamNow?.TeamId)
			return;
		// Kept so the request can be awaited. Attempt shows failures on the card instead of
		// throwing, except for cancellation.
		Choosing = Attempt(api => api.ChooseTeamAsync(value.Value));
	}
}
