using UnityEngine;
using System.Collections.Generic;
using static XMLStructure;
using Social = XMLStructure.Social;

public class FriendsProfileManager : CityBuilderProfileManager
{
    public FriendsHubManager FHManager;

    public static Social socialProfile;
    public static FriendsHubManager fHManager;
    private static SocialXPCap socialXPCap;

    public static Social SocialProfile
    {
        get
        {
            return socialProfile;
        }
    }
    public static SocialXPCap SocialXPCap
    {
        get
        {
            return socialXPCap;
        }
    }
    public static bool IsNeighbourMapLoaded { get; set; }
    // Use this for initialization
    public void Awake()
    {
        fHManager = FHManager;
    }


    public override void OnEnable()
    {
		string folderSocial;

		string fPS = "SocialProfile";
		string fCBPS = "CityBuilderSavePlayer";

#if DebugTuto
		folderSocial = "City Builder/XMLTuto";
#else
		folderSocial = "City Builder/XML";
#endif

		string fSC = string.Format("{0}/{1}", folderSocial, "SocialCap");

		socialXPCap = XMLManager.OpenXml<SocialXPCap>(fSC);



		if (OfflineMode)//load dummy social data
		{
			//init currencies
			InitCurrencies(null);

			if (CityBuilderProfileManager.playerSave == null)
			{
				CityBuilderProfileManager.playerSave = XMLManager.OpenSaveFile<CityBuilderPlayerSave>(fCBPS);
			}

			if (CityBuilderProfileManager.playerSave == null)
			{
				CityBuilderProfileManager.playerSave = new CityBuilderPlayerSave();

				CityBuilderProfileManager.playerSave.player = new CityBuilderPlayerSave.Player();
				CityBuilderProfileManager.playerSave.player.levelCamping = 1;
			}

			if (socialProfile == null)
			{
				socialProfile = new Social();

				socialProfile.players = new List<Social.SocialPlayer>();

				Social.SocialPlayer _s = new Social.SocialPlayer();

				_s.playerId = -1;
				_s.facebookId = "-1";

				_s.friendLvl = 50;
				_s.nbStars = 5;
				socialProfile.players.Add(_s);

				socialProfile.socialXP = 0;
				socialProfile.socialLvl = 1;
			}
			if (socialProfile.players.Find(x => x.playerId == -2) == null)
			{
				Social.SocialPlayer _s = new Social.SocialPlayer();
				_s.playerId = -2;
				_s.facebookId = "-2";
				_s.friendLvl = 35;
				_s.nbStars = 3;
				socialProfile.players.Add(_s);
			}
			if (socialProfile.players.Find(x => x.playerId == -3) == null)
			{
				Social.SocialPlayer _s = new Social.SocialPlayer();
				_s.playerId = -3;
				_s.facebookId = "-3";
				_s.friendLvl = 20;
				_s.nbStars = 1;
				socialProfile.players.Add(_s);
			}
			if (socialProfile.socialLvl >= 5)
			{
				socialProfile.socialLvl = 5;
			}
			CityBuilderProfileManager.PlayerSave.player.socialLvl = socialProfile.socialLvl;
		}
		else
		{
			((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Social, string.Empty);
		}
    }
    public override void ExportData()
    {
        ExportSocialProfile();
    }

    public static void CreditSocial(int v)
    {
        CityBuilderManager.AudioInput.Play("collect_buddiz");

        if (socialProfile.socialLvl >= 5)
        {
            socialProfile.socialLvl = 5;

			if (socialProfile.socialXP >= 5000)
            {
                socialProfile.socialXP = 5000;
                return;
            }
        }

        socialProfile.socialXP += v;

        CheckLvlUp();
    }

    public static void LoadRival()
    {
        string fMap, fBIG;

        string folder;

#if DebugTuto
	folder = "City Builder/XMLTuto/Social";
#else
        folder = "City Builder/XML/Social";
#endif

        fMap = string.Format("{0}/RivalMap/{1}", folder, "fakeGrid");
        fBIG = string.Format("{0}/RivalMap/{1}", folder, "PlotBuilding");


        LoadLocalMap(folder, fMap, fBIG);
    }

    public static void LoadNeighbour(int index)
    {
        string fMap, fBIG;

        string folder;

#if DebugTuto
	folder = "City Builder/XMLTuto/Social/Neighbour" + Mathf.Abs(index);
#else
        folder = "City Builder/XML/Social/Neighbour" + Mathf.Abs(index);
#endif

        fMap = string.Format("{0}/{1}", folder, "fakeGrid");
        fBIG = string.Format("{0}/{1}", folder, "PlotBuilding");


        LoadLocalMap(folder, fMap, fBIG);
    }

    public static int GetSocialXPCap()
    {
        if (socialProfile.socialLvl >= 5)
        {
            socialProfile.socialLvl = 5;
        }
        return socialXPCap.xPStep[socialProfile.socialLvl - 1].cap;
    }

    public static void ExportSocialProfile()
    {
        XMLManager.SaveXml<Social>(StorageDataPath.GetInternalDataPath(), "SocialProfile", socialProfile);
    }
    private static void CheckLvlUp()
    {
        if (socialProfile.socialLvl >= 5)
        {
            socialProfile.socialLvl = 5;

            if (socialProfile.socialXP >= 5000)
            {
                socialProfile.socialXP = 5000;
                return;
            }
        }

        if (socialProfile.socialXP >= socialXPCap.xPStep[socialProfile.socialLvl - 1].cap)
        {
            socialProfile.socialXP = socialProfile.socialXP - socialXPCap.xPStep[socialProfile.socialLvl - 1].cap;
            socialProfile.socialLvl++;
            CityBuilderProfileManager.PlayerSave.player.socialLvl = socialProfile.socialLvl;
        }
    }


    private static void LoadLocalMap(string sB, string fMap, string fBIG)
    {
        IsNeighbourMapLoaded = true;
        CityBuilderProfileManager.globalMap = XMLManager.OpenXml<CityBuilderGrid>(fMap);

        CityBuilderProfileManager.globalBuildingInGrid = new CityBuilderBuildingInGrid();

        CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding = new List<CityBuilderBuildingInGrid.PlotBuilding>();


        for (int i = 0; i < CityBuilderProfileManager.globalMap.globalGrid.Count; ++i)
        {
            CityBuilderBuildingInGrid.PlotBuilding tmp = XMLManager.OpenXml<CityBuilderBuildingInGrid.PlotBuilding>(fBIG + i);

            CityBuilderProfileManager.globalBuildingInGrid.ListPlotBuilding.Add(tmp);
        }
    }
}
