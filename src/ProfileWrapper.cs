/*
 * Converts a player profile into a wrapper in which several nested parts (the map, each building,
 * the inventory, hero task saves, petanque items and the logs) are held as JSON strings, and
 * converts that wrapper back into a profile. ProcessToExport and ProcessToImport each create a new
 * target object and fill it stage by stage. They hand the power-up, social, minigolf, runner,
 * currency and player-save sections to paired Wrapp…ToExport and Wrapp…ToImport helpers that
 * mirror each other field for field. Only the fields named in these copies survive a round trip,
 * so a field added to a profile type must be copied in both directions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Has no fields. Each method reads a source profile and writes into a target it creates or is
/// handed, so one instance can serve any number of conversions.
/// </summary>
public class ProfileWrapper {

	/// <summary>
	/// Subclass of Server.PlayerProfile whose fields below hide the base members of the same name,
	/// swapping structured data for JSON strings or wrapper types. Inherited members such as pID,
	/// currencies, social or powerUp keep their base types and are filled directly.
	/// </summary>
	public class PlayerProfileWrapper : Server.PlayerProfile
	{

		/// <summary>
		/// JSON text of the map grid; import reads it back as XMLStructure.CityBuilderGrid.
		/// </summary>
		public string map;
		/// <summary>
		/// One JSON string per plot building, in the order of the source list; import rebuilds
		/// ListPlotBuilding from them in that same order.
		/// </summary>
		public List<string> buildings;
		public string inventory;
		/// <summary>
		/// Hides the base PlayerSave so that hero entries can carry their task save as a string.
		/// </summary>
		public PlayerSaveWrapp PlayerSave;
		/// <summary>
		/// Serialized logs, or an empty string when log saving is off or the text is longer than
		/// 100000 characters.
		/// </summary>
		public string logs;
		public PetanqueProfileWrapp petanqueProfile;


		 /// <summary>
		 /// Hero save whose taskSave holds JSON text instead of the base task save object.
		 /// </summary>
		 public class HeroSaveWrapp : XMLStructure.HeroSave
		{
			public string taskSave;
		}

		public class PlayerSaveWrapp : XMLStructure.CityBuilderPlayerSave
		{
			/// <summary>
			/// Hides the base player with one whose hero list holds HeroSaveWrapp entries.
			/// </summary>
			public PlayerWrapp player;

			public class PlayerWrapp : XMLStructure.CityBuilderPlayerSave.Player
			{
				public List<HeroSaveWrapp> heros;
			}
		}

		public class PetanqueProfileWrapp : XMLStructure.PetanqueProfile
		{
			/// <summary>
			/// JSON text of the petanque item list, read back as XMLStructure.PetanqueProfile.lItem
			/// on import.
			/// </summary>
			public string Items;
		}

	}


	/// <summary>
	/// Builds a new wrapper from a live profile. Every section of playerData that is read here or
	/// in the helpers must be non-null, because each one is dereferenced without a check. Lists are
	/// rebuilt as new List instances, so later changes to the wrapper's lists leave the source's
	/// lists untouched.
	/// </summary>
	public PlayerProfileWrapper ProcessToExport(Server.PlayerProfile playerData)
	{
		PlayerProfileWrapper PPW = new PlayerProfileWrapper();
		PPW.pID = playerData.pID;
		PPW.fBID = playerData.fBID;

		// The map, the inventory and each building are stored as text; the matching import step
		// calls DeserializeJSON with the concrete type of each one.
		PPW.map = NetManager.SerializeJSON (playerData.map);
		PPW.buildings = new List<string>();
		foreach (XMLStructure.CityBuilderBuildingInGrid.PlotBuilding pB in playerData.buildings.ListPlotBuilding)
		{
			PPW.buildings.Add(NetManager.SerializeJSON (pB));
		}
		PPW.inventory = NetManager.SerializeJSON (playerData.inventory);
		// Each helper writes only its own member of PPW (PlayerSave, currencies, social,
		// minigolfProfile, runnerProfile or powerUp), so none of them depends on another having
		// run first.
		WrappPlayerSaveToExport (PPW, playerData);


		WrappCurrenciesToExport (PPW, playerData);

		WrappSocialToExport (PPW, playerData);

		WrappMiniGolfProfileToExport (PPW, playerData);
		WrappRunnerProfileToExport (PPW, playerData);

		// Petanque is copied inline. The tutorial step and the ads step are copied as values, the
		// items become JSON text, and the AI win list is rebuilt entry by entry.
		PPW.petanqueProfile = new ProfileWrapper.PlayerProfileWrapper.PetanqueProfileWrapp ();
		PPW.petanqueProfile.PetanqueTutorialStep = playerData.petanqueProfile.PetanqueTutorialStep;
		PPW.petanqueProfile.Items = NetManager.SerializeJSON (playerData.petanqueProfile.Items);
		PPW.petanqueProfile.CurrentStepAdsPetanque = playerData.petanqueProfile.CurrentStepAdsPetanque;

		PPW.petanqueProfile.PetanqueIA = new XMLStructure.PetanqueProfile.lIAWin ();
		PPW.petanqueProfile.PetanqueIA.l_IAWin = new List<XMLStructure.PetanqueProfile.IAWin> ();
		// Adds each source entry as it is, whereas import builds new entries that carry only
		// iaIndex and nbWin.
		foreach (XMLStructure.PetanqueProfile.IAWin iaW in playerData.petanqueProfile.PetanqueIA.l_IAWin) {
			PPW.petanqueProfile.PetanqueIA.l_IAWin.Add (iaW);
		}


		WrappPowerUpToExport (PPW, playerData);

		PPW.nbGift = playerData.nbGift;

		// Only some members are carried: consecutiveDays and status of the daily combo,
		// DisconnectionDate and TimeRemainingForEmergency of the timers, and Nb_Session of the
		// analytics. Any other members of those objects stay at their defaults in the wrapper.
		PPW.dailyCombo = new DailyCombo.Combo ();
		PPW.dailyCombo.consecutiveDays = playerData.dailyCombo.consecutiveDays;
		PPW.dailyCombo.status = playerData.dailyCombo.status;

		PPW.timers = new XMLStructure.PlayerTimer();
		PPW.timers.DisconnectionDate = playerData.timers.DisconnectionDate;
		PPW.timers.TimeRemainingForEmergency = playerData.timers.TimeRemainingForEmergency;

		PPW.connectionDate = playerData.connectionDate;

		PPW.analytics = new Server.PlayerAnalytics ();
		PPW.analytics.Nb_Session = playerData.analytics.Nb_Session;
		// Logs are serialized before the size check, so the whole log is turned into text even
		// when it is then dropped.
		PPW.logs = NetManager.SerializeJSON (playerData.logs);

		// Drops the log text when Server.SaveLog is false or the JSON is longer than 100000
		// characters. For example, a 120000-character log is exported as an empty string, while a
		// 40000-character log is kept only if SaveLog is true.
		if (Server.SaveLog == false || PPW.logs.Length > 100000) 
		{
			PPW.logs = string.Empty;
		}

		return PPW;
	}


	/// <summary>
	/// Rebuilds a live profile from a wrapper, in the same section order as ProcessToExport. Each
	/// JSON string is parsed back with DeserializeJSON and its concrete type; the other members are
	/// copied as values or rebuilt entry by entry. Debug.Log markers open and close each stage, so
	/// when a stage throws, the last opening marker without its matching "ended" line names that
	/// stage.
	/// </summary>
	public Server.PlayerProfile ProcessToImport(PlayerProfileWrapper playerData)
	{
		Server.PlayerProfile pP = new Server.PlayerProfile ();

		pP.pID = playerData.pID;
		pP.fBID = playerData.fBID;

		Debug.Log ("Import Map");
		pP.map = NetManager.DeserializeJSON<XMLStructure.CityBuilderGrid> (playerData.map);
		Debug.Log ("Import Map Ended");
		Debug.Log("Import buildings");
		pP.buildings = new XMLStructure.CityBuilderBuildingInGrid ();
		pP.buildings.ListPlotBuilding = new List<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding> ();
		// An empty buildings list gives an empty ListPlotBuilding, while a null list throws here
		// when foreach starts.
		foreach (string pB in playerData.buildings)
		{
			pP.buildings.ListPlotBuilding.Add (NetManager.DeserializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding>(pB));
		}
		Debug.Log("Import buildings ended");
		Debug.Log("Import inventory");
		pP.inventory = NetManager.DeserializeJSON<XMLStructure.CityBuilderInventory> (playerData.inventory);
		Debug.Log("Import inventory ended");
		WrappPlayerSaveToImport (pP, playerData);


		WrappCurrenciesToImport (pP, playerData);

		WrappSocialToImport (pP, playerData);

		WrappMiniGolfProfileToImport (pP, playerData);
		WrappRunnerProfileToImport (pP, playerData);

		Debug.Log("Import petanque");
		pP.petanqueProfile = new XMLStructure.PetanqueProfile ();
		pP.petanqueProfile.PetanqueTutorialStep = playerData.petanqueProfile.PetanqueTutorialStep;
		// Items is parsed back into XMLStructure.PetanqueProfile.lItem, the type that export wrote
		// out as text.
		pP.petanqueProfile.Items = NetManager.DeserializeJSON<XMLStructure.PetanqueProfile.lItem> (playerData.petanqueProfile.Items);
		pP.petanqueProfile.CurrentStepAdsPetanque = playerData.petanqueProfile.CurrentStepAdsPetanque;

		pP.petanqueProfile.PetanqueIA = new XMLStructure.PetanqueProfile.lIAWin ();
		pP.petanqueProfile.PetanqueIA.l_IAWin = new List<XMLStructure.PetanqueProfile.IAWin> ();
		// Each new IAWin keeps only iaIndex and nbWin from the wrapper entry.
		foreach (XMLStructure.PetanqueProfile.IAWin iaW in playerData.petanqueProfile.PetanqueIA.l_IAWin) {
			XMLStructure.PetanqueProfile.IAWin IAWP = new XMLStructure.PetanqueProfile.IAWin ();
			IAWP.iaIndex = iaW.iaIndex;
			IAWP.nbWin = iaW.nbWin;
			pP.petanqueProfile.PetanqueIA.l_IAWin.Add (IAWP);
		}
		Debug.Log("Import petanque ended");

		WrappPowerUpToImport (pP, playerData);

		Debug.Log("Import gift + DC");
		pP.nbGift = playerData.nbGift;

		pP.dailyCombo = new DailyCombo.Combo ();
		pP.dailyCombo.consecutiveDays = playerData.dailyCombo.consecutiveDays;
		pP.dailyCombo.status = playerData.dailyCombo.status;
		Debug.Log("Import gift + DC ended");
		Debug.Log("Import timers");
		pP.timers = new XMLStructure.PlayerTimer();
		pP.timers.DisconnectionDate = playerData.timers.DisconnectionDate;
		pP.timers.TimeRemainingForEmergency = playerData.timers.TimeRemainingForEmergency;
		Debug.Log("Import timers ended");
		pP.connectionDate = playerData.connectionDate;
		Debug.Log("Import analytics");
		pP.analytics = new Server.PlayerAnalytics ();
		pP.analytics.Nb_Session = playerData.analytics.Nb_Session;
		Debug.Log("Import analytics ended");
		Debug.Log("Import logs");
		pP.logs = NetManager.DeserializeJSON<Server.Logs> (playerData.logs);

		// If deserialization gives null, an empty Logs object with an empty _Logs list takes its
		// place, so pP.logs is never null on return.
		if (pP.logs == null) {
			pP.logs = new Server.Logs ();
			pP.logs._Logs = new List<Server.Logs.Log> ();
		}

		Debug.Log("Import logs ended");

		return pP;
	}

	/// <summary>
	/// Copies each power-up as a new entry holding only nbAvailable and PowerUpName, keeping list
	/// order. playerData.powerUp and its list must be non-null.
	/// </summary>
	public void WrappPowerUpToExport(PlayerProfileWrapper pPW, Server.PlayerProfile playerData)
	{
		pPW.powerUp = new XMLStructure.PowerUpProfile ();
		pPW.powerUp._PowerUpProfile = new List<XMLStructure.PowerUpProfile.PowerUp> ();

		foreach (XMLStructure.PowerUpProfile.PowerUp p in playerData.powerUp._PowerUpProfile) {
			XMLStructure.PowerUpProfile.PowerUp pUP = new XMLStructure.PowerUpProfile.PowerUp ();
			pUP.nbAvailable = p.nbAvailable;
			pUP.PowerUpName = p.PowerUpName;
			pPW.powerUp._PowerUpProfile.Add (pUP);
		}
	}

	/// <summary>
	/// Mirror of WrappPowerUpToExport that reads the wrapper's inherited powerUp; the same two
	/// fields are copied.
	/// </summary>
	public void WrappPowerUpToImport(Server.PlayerProfile pP, PlayerProfileWrapper playerData)
	{
		Debug.Log ("wrapp power Up");
		pP.powerUp = new XMLStructure.PowerUpProfile ();
		Debug.Log ("Import powerup");
		pP.powerUp._PowerUpProfile = new List<XMLStructure.PowerUpProfile.PowerUp> ();

		foreach (XMLStructure.PowerUpProfile.PowerUp p in playerData.powerUp._PowerUpProfile) {
			XMLStructure.PowerUpProfile.PowerUp pUP = new XMLStructure.PowerUpProfile.PowerUp ();
			pUP.nbAvailable = p.nbAvailable;
			pUP.PowerUpName = p.PowerUpName;
			pP.powerUp._PowerUpProfile.Add (pUP);
		}
		Debug.Log ("Import powerup ended");
	}

	/// <summary>
	/// Copies each social player field by field (seven fields), then the invitation strings, then
	/// the social level and XP, into new lists on the wrapper. Player and invitation order is kept,
	/// and duplicates are copied as they are.
	/// </summary>
	public void WrappSocialToExport(PlayerProfileWrapper pPW, Server.PlayerProfile playerData)
	{
		pPW.social = new XMLStructure.Social ();
		pPW.social.players = new List<XMLStructure.Social.SocialPlayer> ();

		foreach (XMLStructure.Social.SocialPlayer p in playerData.social.players) {
			XMLStructure.Social.SocialPlayer sP = new XMLStructure.Social.SocialPlayer ();
			sP.dateBinary = p.dateBinary;
			sP.facebookId = p.facebookId;
			sP.friendLvl = p.friendLvl;
			sP.nbStars = p.nbStars;
			sP.giftCollected = p.giftCollected;
			sP.LastVisit = p.LastVisit;
			sP.playerId = p.playerId;
			pPW.social.players.Add (sP);
		}

		pPW.social.socialInvitation = new List<string> ();

		foreach (string s in playerData.social.socialInvitation) {
			pPW.social.socialInvitation.Add (s);
		}

		pPW.social.socialLvl = playerData.social.socialLvl;
		pPW.social.socialXP = playerData.social.socialXP;
	}

	/// <summary>
	/// Same copy as WrappSocialToExport in the other direction. The players list and the invitation
	/// list on the wrapper must both be non-null.
	/// </summary>
	public void WrappSocialToImport(Server.PlayerProfile pP, PlayerProfileWrapper playerData)
	{
		Debug.Log ("wrapp social");
		pP.social = new XMLStructure.Social ();
		Debug.Log ("import social players");
		pP.social.players = new List<XMLStructure.Social.SocialPlayer> ();

		foreach (XMLStructure.Social.SocialPlayer p in playerData.social.players) {
			XMLStructure.Social.SocialPlayer sP = new XMLStructure.Social.SocialPlayer ();
			sP.dateBinary = p.dateBinary;
			sP.facebookId = p.facebookId;
			sP.friendLvl = p.friendLvl;
			sP.nbStars = p.nbStars;
			sP.giftCollected = p.giftCollected;
			sP.LastVisit = p.LastVisit;
			sP.playerId = p.playerId;
			pP.social.players.Add (sP);
		}
		Debug.Log ("import social ended");
		Debug.Log ("import social invitation");
		pP.social.socialInvitation = new List<string> ();

		foreach (string s in playerData.social.socialInvitation) {
			pP.social.socialInvitation.Add (s);
		}
		Debug.Log ("import social invitation ended");
		pP.social.socialLvl = playerData.social.socialLvl;
		pP.social.socialXP = playerData.social.socialXP;
	}

	/// <summary>
	/// Copies the minigolf profile: the tutorial step, the daily status (Date, lastDay and status),
	/// the ads step, and every track record with its rewards. Each reward keeps only validate.
	/// Every record must have a non-null Rewards list, because it is iterated without a check.
	/// </summary>
	public void WrappMiniGolfProfileToExport(PlayerProfileWrapper pPW, Server.PlayerProfile playerData)
	{
		pPW.minigolfProfile = new XMLStructure.MiniGolfProfile ();
		pPW.minigolfProfile.MiniGolfTutorialStep = playerData.minigolfProfile.MiniGolfTutorialStep;
		pPW.minigolfProfile.MiniGolfDailyStatus = new XMLStructure.MiniGolfProfile.DailyStatus ();
		pPW.minigolfProfile.MiniGolfDailyStatus.Date = playerData.minigolfProfile.MiniGolfDailyStatus.Date;
		pPW.minigolfProfile.MiniGolfDailyStatus.lastDay = playerData.minigolfProfile.MiniGolfDailyStatus.lastDay;
		pPW.minigolfProfile.MiniGolfDailyStatus.status = playerData.minigolfProfile.MiniGolfDailyStatus.status;
		pPW.minigolfProfile.CurrentStepAdsGolf = playerData.minigolfProfile.CurrentStepAdsGolf;

		pPW.minigolfProfile.MiniGolfRecord = new List<XMLStructure.MiniGolfProfile.TrackRecord> ();

		foreach (XMLStructure.MiniGolfProfile.TrackRecord t in playerData.minigolfProfile.MiniGolfRecord) {
			XMLStructure.MiniGolfProfile.TrackRecord tR = new XMLStructure.MiniGolfProfile.TrackRecord ();
			tR.BestNbShots = t.BestNbShots;
			tR.Course = t.Course;
			tR.Index = t.Index;
			tR.Rewards = new List<XMLStructure.MiniGolfProfile.Reward> ();

			foreach (XMLStructure.MiniGolfProfile.Reward r in t.Rewards) {
				XMLStructure.MiniGolfProfile.Reward RD = new XMLStructure.MiniGolfProfile.Reward ();
				RD.validate = r.validate;
				tR.Rewards.Add (RD);
			}

			pPW.minigolfProfile.MiniGolfRecord.Add (tR);
		}
	}

	/// <summary>
	/// Reverse of WrappMiniGolfProfileToExport, with the same fields and the same record and reward
	/// order.
	/// </summary>
	public void WrappMiniGolfProfileToImport(Server.PlayerProfile pP, PlayerProfileWrapper playerData)
	{
		Debug.Log ("wrapp minigolf profile");
		pP.minigolfProfile = new XMLStructure.MiniGolfProfile ();
		pP.minigolfProfile.MiniGolfTutorialStep = playerData.minigolfProfile.MiniGolfTutorialStep;
		pP.minigolfProfile.MiniGolfDailyStatus = new XMLStructure.MiniGolfProfile.DailyStatus ();
		pP.minigolfProfile.MiniGolfDailyStatus.Date = playerData.minigolfProfile.MiniGolfDailyStatus.Date;
		pP.minigolfProfile.MiniGolfDailyStatus.lastDay = playerData.minigolfProfile.MiniGolfDailyStatus.lastDay;
		pP.minigolfProfile.MiniGolfDailyStatus.status = playerData.minigolfProfile.MiniGolfDailyStatus.status;
		pP.minigolfProfile.CurrentStepAdsGolf = playerData.minigolfProfile.CurrentStepAdsGolf;

		Debug.Log ("import minigolf record");

		pP.minigolfProfile.MiniGolfRecord = new List<XMLStructure.MiniGolfProfile.TrackRecord> ();

		foreach (XMLStructure.MiniGolfProfile.TrackRecord t in playerData.minigolfProfile.MiniGolfRecord) {
			XMLStructure.MiniGolfProfile.TrackRecord tR = new XMLStructure.MiniGolfProfile.TrackRecord ();
			tR.BestNbShots = t.BestNbShots;
			tR.Course = t.Course;
			tR.Index = t.Index;

			Debug.Log ("import track reward");

			tR.Rewards = new List<XMLStructure.MiniGolfProfile.Reward> ();

			// A record with null Rewards is imported with an empty list instead of failing, so
			// every imported record ends up with a non-null Rewards list.
			if(t.Rewards != null)
			{
				foreach (XMLStructure.MiniGolfProfile.Reward r in t.Rewards) {
					XMLStructure.MiniGolfProfile.Reward RD = new XMLStructure.MiniGolfProfile.Reward ();
					RD.validate = r.validate;
					tR.Rewards.Add (RD);
				}
			}				

			pP.minigolfProfile.MiniGolfRecord.Add (tR);
			Debug.Log ("import track reward ended");
		}
		Debug.Log ("import minigolf record ended");
	}

	/// <summary>
	/// Runner counterpart of WrappMiniGolfProfileToExport, with the same daily status and reward
	/// handling. It copies BestScore in place of BestNbShots and has no tutorial step. Rewards must
	/// be non-null on each record here.
	/// </summary>
	public void WrappRunnerProfileToExport(PlayerProfileWrapper pPW, Server.PlayerProfile playerData)
	{
		pPW.runnerProfile = new XMLStructure.RunnerProfile ();
		pPW.runnerProfile.RunnerDailyStatus = new XMLStructure.RunnerProfile.DailyStatus ();
		pPW.runnerProfile.RunnerDailyStatus.Date = playerData.runnerProfile.RunnerDailyStatus.Date;
		pPW.runnerProfile.RunnerDailyStatus.lastDay = playerData.runnerProfile.RunnerDailyStatus.lastDay;
		pPW.runnerProfile.RunnerDailyStatus.status = playerData.runnerProfile.RunnerDailyStatus.status;
		pPW.runnerProfile.CurrentStepAdsRunner = playerData.runnerProfile.CurrentStepAdsRunner;

		pPW.runnerProfile.RunnerRecord = new List<XMLStructure.RunnerProfile.TrackRecord> ();

		foreach (XMLStructure.RunnerProfile.TrackRecord t in playerData.runnerProfile.RunnerRecord) {
			XMLStructure.RunnerProfile.TrackRecord tR = new XMLStructure.RunnerProfile.TrackRecord ();
			tR.BestScore = t.BestScore;
			tR.Course = t.Course;
			tR.Index = t.Index;
			tR.Rewards = new List<XMLStructure.RunnerProfile.Reward> ();

			foreach (XMLStructure.RunnerProfile.Reward r in t.Rewards) {
				XMLStructure.RunnerProfile.Reward RD = new XMLStructure.RunnerProfile.Reward ();
				RD.validate = r.validate;
				tR.Rewards.Add (RD);
			}

			pPW.runnerProfile.RunnerRecord.Add (tR);
		}
	}

	/// <summary>
	/// Reverse of WrappRunnerProfileToExport; the daily status, ads step and records are copied
	/// back the same way.
	/// </summary>
	public void WrappRunnerProfileToImport(Server.PlayerProfile pP, PlayerProfileWrapper playerData)
	{
		pP.runnerProfile = new XMLStructure.RunnerProfile ();
		pP.runnerProfile.RunnerDailyStatus = new XMLStructure.RunnerProfile.DailyStatus ();
		pP.runnerProfile.RunnerDailyStatus.Date = playerData.runnerProfile.RunnerDailyStatus.Date;
		pP.runnerProfile.RunnerDailyStatus.lastDay = playerData.runnerProfile.RunnerDailyStatus.lastDay;
		pP.runnerProfile.RunnerDailyStatus.status = playerData.runnerProfile.RunnerDailyStatus.status;
		pP.runnerProfile.CurrentStepAdsRunner = playerData.runnerProfile.CurrentStepAdsRunner;

		pP.runnerProfile.RunnerRecord = new List<XMLStructure.RunnerProfile.TrackRecord> ();

		foreach (XMLStructure.RunnerProfile.TrackRecord t in playerData.runnerProfile.RunnerRecord) {
			XMLStructure.RunnerProfile.TrackRecord tR = new XMLStructure.RunnerProfile.TrackRecord ();
			tR.BestScore = t.BestScore;
			tR.Course = t.Course;
			tR.Index = t.Index;

			tR.Rewards = new List<XMLStructure.RunnerProfile.Reward> ();

			// As in the minigolf import, null Rewards become an empty list.
			if(t.Rewards != null)
			{
				foreach (XMLStructure.RunnerProfile.Reward r in t.Rewards) {
					XMLStructure.RunnerProfile.Reward RD = new XMLStructure.RunnerProfile.Reward ();
					RD.validate = r.validate;
					tR.Rewards.Add (RD);
				}
			}

			pP.runnerProfile.RunnerRecord.Add (tR);
		}
	}


	/// <summary>
	/// Copies maxEnergy and each currency entry (Amount and Id) into a new list, keeping order and
	/// any duplicate Ids as they are.
	/// </summary>
	public void WrappCurrenciesToExport(PlayerProfileWrapper pPW, Server.PlayerProfile playerData)
	{
		pPW.currencies = new XMLStructure.Currencies ();
		pPW.currencies.maxEnergy = playerData.currencies.maxEnergy;
		pPW.currencies.listOfCurrency = new List<XMLStructure.Currencies.LocalCurrency> ();

		foreach (XMLStructure.Currencies.LocalCurrency l in playerData.currencies.listOfCurrency) {
			XMLStructure.Currencies.LocalCurrency lc = new XMLStructure.Currencies.LocalCurrency ();
			lc.Amount = l.Amount;
			lc.Id = l.Id;
			pPW.currencies.listOfCurrency.Add (lc);
		}
	}

	/// <summary>
	/// Reverse of WrappCurrenciesToExport; the currency list on the wrapper must be non-null.
	/// </summary>
	public void WrappCurrenciesToImport(Server.PlayerProfile pP, PlayerProfileWrapper playerData)
	{
		Debug.Log ("Wrapp Currencies");
		pP.currencies = new XMLStructure.Currencies ();
		pP.currencies.maxEnergy = playerData.currencies.maxEnergy;

		Debug.Log ("import lC");

		pP.currencies.listOfCurrency = new List<XMLStructure.Currencies.LocalCurrency> ();

		foreach (XMLStructure.Currencies.LocalCurrency l in playerData.currencies.listOfCurrency) {
			XMLStructure.Currencies.LocalCurrency lc = new XMLStructure.Currencies.LocalCurrency ();
			lc.Amount = l.Amount;
			lc.Id = l.Id;
			pP.currencies.listOfCurrency.Add (lc);
		}
		Debug.Log ("import lC ended");
	}

	/// <summary>
	/// Copies the city-builder player save into the wrapper. Most members are copied as values.
	/// Heroes become HeroSaveWrapp entries with taskSave as JSON text, both mission lists are
	/// rebuilt entry by entry, and levelCamping is capped at 50.
	/// </summary>
	public void WrappPlayerSaveToExport(PlayerProfileWrapper pPW, Server.PlayerProfile playerData)
	{
		pPW.PlayerSave = new PlayerProfileWrapper.PlayerSaveWrapp ();
		pPW.PlayerSave.player = new PlayerProfileWrapper.PlayerSaveWrapp.PlayerWrapp ();
		pPW.PlayerSave.player.ConstructBusiness = playerData.PlayerSave.player.ConstructBusiness;
		pPW.PlayerSave.player.ConstructEssantial = playerData.PlayerSave.player.ConstructEssantial;
		pPW.PlayerSave.player.ConstructLeisure = playerData.PlayerSave.player.ConstructLeisure;
		pPW.PlayerSave.player.ConstructMinigame = playerData.PlayerSave.player.ConstructMinigame;
		pPW.PlayerSave.player.ConstructRelic = playerData.PlayerSave.player.ConstructRelic;
		pPW.PlayerSave.player.ConstructSpecial = playerData.PlayerSave.player.ConstructSpecial;
		pPW.PlayerSave.player.currentStepTuto = playerData.PlayerSave.player.currentStepTuto;
		pPW.PlayerSave.player.energyTotal = playerData.PlayerSave.player.energyTotal;
		pPW.PlayerSave.player.freePopulation = playerData.PlayerSave.player.freePopulation;
		pPW.PlayerSave.player.goldTotal = playerData.PlayerSave.player.goldTotal;
		pPW.PlayerSave.player.hcTotal = playerData.PlayerSave.player.hcTotal;
		pPW.PlayerSave.player.heros = new List<PlayerProfileWrapper.HeroSaveWrapp> ();

		// Each hero carries thirteen fields, and taskSave is the only one turned into text.
		foreach (XMLStructure.HeroSave h in playerData.PlayerSave.player.heros) {
			PlayerProfileWrapper.HeroSaveWrapp hW = new PlayerProfileWrapper.HeroSaveWrapp ();
			hW.busy = h.busy;
			hW.Collect = h.Collect;
			hW.currentActivity = h.currentActivity;
			hW.headSet = h.headSet;
			hW.idHat = h.idHat;
			hW.model = h.model;
			hW.name = h.name;
			hW.onRoad = h.onRoad;
			hW.specialty = h.specialty;
			hW.StartTimerActivity = h.StartTimerActivity;
			hW.taskSave = NetManager.SerializeJSON (h.taskSave);
			hW.texture = h.texture;
			hW.Unlock = h.Unlock;
			pPW.PlayerSave.player.heros.Add (hW);
		}

		// Caps levelCamping at 50: a saved level of 73 is exported as 50, while 50 or 12 pass
		// through unchanged.
		pPW.PlayerSave.player.levelCamping = playerData.PlayerSave.player.levelCamping <= 50 ? playerData.PlayerSave.player.levelCamping : 50;
		pPW.PlayerSave.player.maxPopulation = playerData.PlayerSave.player.maxPopulation;

		pPW.PlayerSave.player.MissionComplete = new List<string> ();
		foreach (string s in playerData.PlayerSave.player.MissionComplete) {
			pPW.PlayerSave.player.MissionComplete.Add (s);
		}

		pPW.PlayerSave.player.MissionsStock = new List<XMLStructure.CityBuilderMissionSaveData> ();
		// Mission entries keep active, countValide, Finish and ID, while MissionComplete above is
		// a plain copy of its strings.
		foreach (XMLStructure.CityBuilderMissionSaveData cMS in playerData.PlayerSave.player.MissionsStock) {
			XMLStructure.CityBuilderMissionSaveData cMSaveD = new XMLStructure.CityBuilderMissionSaveData ();
			cMSaveD.active = cMS.active;
			cMSaveD.countValide = cMS.countValide;
			cMSaveD.Finish = cMS.Finish;
			cMSaveD.ID = cMS.ID;
			pPW.PlayerSave.player.MissionsStock.Add (cMSaveD);
		}

		pPW.PlayerSave.player.name = playerData.PlayerSave.player.name;
		pPW.PlayerSave.player.nbStars = playerData.PlayerSave.player.nbStars;
		pPW.PlayerSave.player.smileyTotal = playerData.PlayerSave.player.smileyTotal;
		pPW.PlayerSave.player.socialLvl = playerData.PlayerSave.player.socialLvl;
		pPW.PlayerSave.player.xp = playerData.PlayerSave.player.xp;
		pPW.PlayerSave.player.xpCap = playerData.PlayerSave.player.xpCap;
		pPW.PlayerSave.player.DailyAds = playerData.PlayerSave.player.DailyAds;
		pPW.PlayerSave.player.CurrentStepAds = playerData.PlayerSave.player.CurrentStepAds;
	}

	/// <summary>
	/// Reverse of WrappPlayerSaveToExport, turning each hero's taskSave text back into
	/// XMLStructure.HeroSave.TaskSave.
	/// </summary>
	public void WrappPlayerSaveToImport(Server.PlayerProfile pP, PlayerProfileWrapper playerData)
	{
		Debug.Log ("Wrapp PlayerSave");
		pP.PlayerSave = new XMLStructure.CityBuilderPlayerSave ();
		pP.PlayerSave.player = new XMLStructure.CityBuilderPlayerSave.Player ();
		pP.PlayerSave.player.ConstructBusiness = playerData.PlayerSave.player.ConstructBusiness;
		pP.PlayerSave.player.ConstructEssantial = playerData.PlayerSave.player.ConstructEssantial;
		pP.PlayerSave.player.ConstructLeisure = playerData.PlayerSave.player.ConstructLeisure;
		pP.PlayerSave.player.ConstructMinigame = playerData.PlayerSave.player.ConstructMinigame;
		pP.PlayerSave.player.ConstructRelic = playerData.PlayerSave.player.ConstructRelic;
		pP.PlayerSave.player.ConstructSpecial = playerData.PlayerSave.player.ConstructSpecial;
		pP.PlayerSave.player.currentStepTuto = playerData.PlayerSave.player.currentStepTuto;
		pP.PlayerSave.player.energyTotal = playerData.PlayerSave.player.energyTotal;
		pP.PlayerSave.player.freePopulation = playerData.PlayerSave.player.freePopulation;
		pP.PlayerSave.player.goldTotal = playerData.PlayerSave.player.goldTotal;
		pP.PlayerSave.player.hcTotal = playerData.PlayerSave.player.hcTotal;

		Debug.Log ("import hero");

		pP.PlayerSave.player.heros = new List<XMLStructure.HeroSave> ();

		foreach (ProfileWrapper.PlayerProfileWrapper.HeroSaveWrapp h in playerData.PlayerSave.player.heros) {
			XMLStructure.HeroSave hW = new XMLStructure.HeroSave ();
			hW.busy = h.busy;
			hW.Collect = h.Collect;
			hW.currentActivity = h.currentActivity;
			hW.headSet = h.headSet;
			hW.idHat = h.idHat;
			hW.model = h.model;
			hW.name = h.name;
			hW.onRoad = h.onRoad;
			hW.specialty = h.specialty;
			hW.StartTimerActivity = h.StartTimerActivity;
			hW.taskSave = NetManager.DeserializeJSON<XMLStructure.HeroSave.TaskSave> (h.taskSave);
			hW.texture = h.texture;
			hW.Unlock = h.Unlock;
			pP.PlayerSave.player.heros.Add (hW);
		}
		Debug.Log ("import hero ended");

		Debug.Log ("import lvl+pop");

		// Applies the same cap of 50 as export, so a wrapper holding 60 is imported as 50.
		pP.PlayerSave.player.levelCamping = playerData.PlayerSave.player.levelCamping <= 50 ? playerData.PlayerSave.player.levelCamping : 50;;
		pP.PlayerSave.player.maxPopulation = playerData.PlayerSave.player.maxPopulation;

		Debug.Log ("import lvl+pop ended");

		Debug.Log ("import missionC");
		
		pP.PlayerSave.player.MissionComplete = new List<string> ();
		foreach (string s in playerData.PlayerSave.player.MissionComplete) {
			pP.PlayerSave.player.MissionComplete.Add (s);
		}
		Debug.Log ("import missionC ended");
		Debug.Log ("import missionS");
		pP.PlayerSave.player.MissionsStock = new List<XMLStructure.CityBuilderMissionSaveData> ();
		foreach (XMLStructure.CityBuilderMissionSaveData cMS in playerData.PlayerSave.player.MissionsStock) {
			XMLStructure.CityBuilderMissionSaveData cMSaveD = new XMLStructure.CityBuilderMissionSaveData ();
			cMSaveD.active = cMS.active;
			cMSaveD.countValide = cMS.countValide;
			cMSaveD.Finish = cMS.Finish;
			cMSaveD.ID = cMS.ID;
			pP.PlayerSave.player.MissionsStock.Add (cMSaveD);
		}
		Debug.Log ("import missionS ended");
		pP.PlayerSave.player.name = playerData.PlayerSave.player.name;
		pP.PlayerSave.player.nbStars = playerData.PlayerSave.player.nbStars;
		pP.PlayerSave.player.smileyTotal = playerData.PlayerSave.player.smileyTotal;
		pP.PlayerSave.player.socialLvl = playerData.PlayerSave.player.socialLvl;
		pP.PlayerSave.player.xp = playerData.PlayerSave.player.xp;
		pP.PlayerSave.player.xpCap = playerData.PlayerSave.player.xpCap;
		pP.PlayerSave.player.DailyAds = playerData.PlayerSave.player.DailyAds;
		pP.PlayerSave.player.CurrentStepAds = playerData.PlayerSave.player.CurrentStepAds;
		Debug.Log ("wrapp playerSave ended");
	}



}
