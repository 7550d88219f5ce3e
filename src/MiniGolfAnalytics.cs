using System.Collections.Generic;

public class MiniGolfAnalytics
{
	/// <summary>
	/// Event name has course and track from one with two digits, so course 0 track 4 gives
	/// "Track_01_05".
	/// </summary>
	public static void LaunchTrackEvent(int idCourse, int idTrack, int nbShot, bool fullReward, bool unlock)
	{
		// CREATION DICTIONNARY
		var param = new Dictionary<string, object>();

		// INIT PARAMETER REQUIEREMENT FOR MINIGOLF
		param.Add("Best Shot", nbShot);
		// Flags are sent as 1 or 0 instead of bools.
		param.Add("Full Reward", fullReward ? 1 : 0);
		param.Add("Unlock", unlock ? 1 : 0);

		// INIT CUSTOM EVENT NAME
		var eventName = string.Format("Track_{0:00}_{1:00}", idCourse + 1, idTrack + 1);
	}
}
