using System.Collections.Generic;
using static XMLStructure;

/// <summary>
/// Level requirements of the locked areas (plots) that an area-purchase mission asks to buy.
/// </summary>
public class LockedAreaPlayMakerHelper
{
	public static readonly LockedAreaPlayMakerHelper Instance = new LockedAreaPlayMakerHelper();

	public bool forceDismissPopUp;

	/// <summary>
	/// One camping level per "plot_N" bought by the mission's goals, read from the plot's first
	/// evolution in the buildings settings; null when the mission buys no plot.
	/// </summary>
	public static int[] GetLockedAreaRequirementsFromMission(string missionId)
	{
		CityBuilderMission.Settings mission = CityBuilderProfileManager.Mission.MissionSettings.Find(x => x.ID == missionId);
		if (mission == null || mission.goals == null)
			return null;

		List<int> requirements = new List<int>();
		foreach (Goals goal in mission.goals)
		{
			if (goal.WinCondition != UNLOCKEDWIN.buyItem && goal.WinCondition != UNLOCKEDWIN.ownItem || goal.ElementID == null || !goal.ElementID.StartsWith("plot_"))
				continue;

			CityBuilderBuildingsSettings.Settings settings = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == goal.ElementID);
			if (settings != null && settings.BuildingsEvolutionSettings.Count > 0)
				requirements.Add(settings.BuildingsEvolutionSettings[0].UnlockLvl);
		}
		return requirements.Count > 0 ? requirements.ToArray() : null;
	}
}
