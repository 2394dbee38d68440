namespace Bramenex.Client.Meetings;

/// <summary>
/// Closes the side pane when there isn't room for it, and opens it again
/// only if nothing else has changed it since.
/// </summary>
public sealed class PanelRoom
{
	private ISidebarPane? pane;

	private bool hid;

	// Set while the change is made here, so that it isn't taken for the user's.
	private bool setting;

	public void Attach(ISidebarPane? sidebar)
	{
		if (pane != null)
		{
			pane.Changed -= OnChanged;
		}
		// Anything closed on an earlier pane is not reopened on this one.
		hid = false;
		pane = sidebar;
		if (pane != null)
		{
			pane.Changed += OnChanged;
		}
	}

	/// <summary>Closes the pane, unless it is already closed or there is room now.</summary>
	/// <param name="width">what there is now, whatever the unit (0 when it isn't known)</param>
	/// <param name="needed">the width below which it has to close</param>
	public void Make(double width, double needed)
	{
		if (pane is not { IsOpen: true } || width >= needed)
		{
			return;
		}
		Set(false);
		hid = true;
	}

	/// <summary>Opens it again, only if it was closed because of this and nothing since.</summary>
	public void GiveBack()
	{
		if (!hid)
		{
			return;
		}
		hid = false;
		Set(true);
	}

	private void Set(bool open)
	{
		setting = true;
		try
		{
			// This is only reached with a pane attached, because Make checks it and hid is cleared
			// on every Attach.
			pane!.IsOpen = open;
		}
		finally
		{
			setting = false;
		}
	}

	private void OnChanged()
	{
		// Anyone else opening or closing the pane cancels the reopen in GiveBack.
		if (!setting)
		{
			hid = false;
		}
	}
}
