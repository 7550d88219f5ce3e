/*
 * Counts roads, decorations, buildings, obstacles and friends, and unlocks achievements from an
 * XML list when a counter equals an entry's step. Update seeds the road, decoration and building
 * counters once from the architect inventory. The public event methods then bump a counter and
 * match entries by a name fragment and a step. Achieve sends the matching id to whichever
 * achievement service instance exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : MonoBehaviour 
{
	public enum TypeOfAchievement
	{
		None = -1,
		Social = 0,
		OneShot,
		OnMap
	}
	Dictionary<TypeOfAchievement, List<float> > AchievementProgress = new Dictionary<TypeOfAchievement, List<float>>();
	public List<float> ProgressSocial;
	public List<float> ProgressOneShot;
	public List<float> ProgressOnMap;
	/// <summary>
	/// Loaded in OnEnable; every lookup below reads this list, so it must be loaded before any
	/// event method runs.
	/// </summary>
	private XMLStructure.Achievements _Achievements;
	private int nbRoad = 0;
	private int nbDeco = 0;
	private int nbBuild = 0;
	private int nbFriend = 0;
	private int nbObstaclesUsed = 0;
	private int nbObstacles = 0;
	/// <summary>
	/// Starting obstacle count used as the base of the obstacle counter in OnBuilding.
	/// </summary>
	public int NbTotalObstacles = 100;

	/// <summary>
	/// Makes the inventory seeding in Update run at most once.
	/// </summary>
	private bool inventoryInit = false;

	private void OnEnable()
	{
		string path = "City Builder/XML/achievements";
		_Achievements = XMLManager.OpenXml<XMLStructure.Achievements>(path);	
	}

	void	Update()
	{
		// Polls each frame until the profile inventory exists, then counts it once.
		if (CityBuilderProfileManager.CurrentInventory != null && !inventoryInit)
		{
			inventoryInit = true;
			foreach (var item in CityBuilderProfileManager.GetItemsForArchitect())
			{
				// Items are sorted by name substring, with "road" checked first, then "deco", and
				// anything else counted as a building. A name containing both "road" and "deco"
				// counts only as a road.
				if (item.Name.Contains("road"))
				{
					nbRoad += item.Quantity;
					continue;
				}
				else if (item.Name.Contains("deco"))
				{
					nbDeco += item.Quantity;
					continue;
				}
				else
				{
					nbBuild += item.Quantity;
				}
			}
		}
	}

	/// <summary>
	/// When reload is true the building is being restored, so the counters still move but no
	/// achievement is checked.
	/// </summary>
	public void	OnBuilding(Building b, bool reload)
	{
		string baseAchievement = string.Empty;
		int nb = 0;
		switch(b.BuildingSettings.CurrentType)
		{
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles:
				if (reload)
				{
					nbObstaclesUsed++;
				}
				else
				{
					nbObstacles++;
				}
				// With a total of 100, three reloaded obstacles and one new one, nb is 100 - 3 + 1
				// = 98.
				nb = (NbTotalObstacles - nbObstaclesUsed + nbObstacles);
				baseAchievement = "achievement_nettoyage_de_printemps";
				break;
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path:
				nbRoad++;
				nb = nbRoad;
				baseAchievement = "achievement_en_route_pour_laventure";
				break;
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco:
				nbDeco++;
				nb = nbDeco;
				baseAchievement = "achievement_des_dcos__gogo";
				break;
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Special:
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame:
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential:
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business:
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure:
			case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House:
				nbBuild++;
				nb = nbBuild;
				baseAchievement = "achievement_le_magnat_du_camping";
				break;
			// Other types leave baseAchievement empty, so no achievement is checked.
			default:
				break;
		}
		if (!reload && baseAchievement != string.Empty)
		{
			// Only entries whose step equals nb unlock, so reaching 5 unlocks the step-5 entry.
			var l = _Achievements.LAchievements.FindAll(x => x.name.Contains(baseAchievement) && (x.step >= nb-1));
			foreach (var aky in l)
			{
				if (aky.step == nb)
				{
					Achieve(aky.id);
				}
			}
		}
	}

	/// <summary>
	/// Follows the OnBuilding scheme: the friend count is compared with each matching entry's step.
	/// </summary>
	public void	NewFriend()
	{
		nbFriend++;
		int nb = nbFriend;
		var l = _Achievements.LAchievements.FindAll(x => x.name.Contains("achievement_la_fte_des_voisins") && (x.step >= nb-1));
		foreach (var aky in l)
		{
			if (aky.step == nb)
			{
				Achieve(aky.id);
			}
		}
	}

	public void	DailyCombo(int day)
	{
		// Find returns only the first entry whose name matches and whose step equals the day.
		var aky = _Achievements.LAchievements.Find(x => x.name.Contains("achievement_fidle_au_poste") && x.step == day);
		if (aky != null)
		{
			Achieve(aky.id);
		}
	}

	public void	NewStars(int nbStar)
	{
		var aky = _Achievements.LAchievements.Find(x => x.name.Contains("achievement_les_stars_du_camping") && x.step == nbStar);
		if (aky != null)
		{
			Achieve(aky.id);
		}
	}

	public void	BuyPlot(PlotManager.Plot ID)
	{
		// The plot enum's integer value is compared with the achievement step.
		var aky = _Achievements.LAchievements.Find(x => x.name.Contains("achievement_un_nouveau_terrain_de_jeu") && x.step == (int)ID);
		if (aky != null)
		{
			Achieve(aky.id);
		}
	}

	/// <summary>
	/// The iOS service is tried first and reports 100 as the progress; the other service is used
	/// only when no iOS instance exists.
	/// </summary>
	void	Achieve(string id)
	{
		var aky = _Achievements.LAchievements.Find(x => x.id == id);
		Debug.Log("Achieve " + aky.name + " -> " + aky.id + " => " + aky.step);
		if (IOSGameCenter.Instance != null)
		{
			IOSGameCenter.Instance.RevealAchievement(id);
			IOSGameCenter.Instance.ReportProgress(id, 100);
		}
		else if (GPGSCenter.Instance != null)
		{
			GPGSCenter.Instance.RevealAchievement(id);
			GPGSCenter.Instance.ReportProgress(id);	
	  	}
	}
}
