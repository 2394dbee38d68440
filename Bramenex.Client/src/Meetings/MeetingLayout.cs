using System;
using Bramenex.Client.State;

namespace Bramenex.Client.Meetings;

/// <summary>
/// The arithmetic of the Meetings window, kept apart from the screen so that
/// it can be checked: everything adds up and nothing overlaps.
/// </summary>
public static class MeetingLayout
{
	public const double Cards = 320;

	public const double Transcript = 280;

	public const double Chat = 360;

	public const double Divider = 1;

	public const double RoomForChat = 680;

	/// <summary>Whether there is room for the text as well, with the chat open.</summary>
	public static bool ShowsTranscript(bool chat, double room) =>
		!chat || room <= 0 || room - Chat - Divider >= 600;

	/// <returns>what is left beside the card, and what is the transcript's, in device units</returns>
	public static (double Left, double Transcript) Columns(double width, bool transcript)
	{
		if (!transcript)
		{
			return (Math.Max(width, 0), 0);
		}
		// A width under one divider gives zero for both columns.
		var both = Math.Max(width - Divider, 0);
		var text = both * 4 / 9;
		// Below 600 the 4/9 share stands even under 280. At exactly 600 it is raised from 266.7 to
		// 280, which leaves 320, the card width.
		if (both >= 600)
		{
			text = Math.Max(text, Transcript);
		}
		return (both - text, text);
	}
}
