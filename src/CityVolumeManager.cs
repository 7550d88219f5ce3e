/*
 * Binds a music or SFX toggle to the game's audio sources and keeps its mute state in PlayerPrefs
 * under "Music" or "SFX", where 0 means muted and 1 means unmuted.
 */
using UnityEngine;

public class CityVolumeManager : VolumeManager {

	public bool IsMusic, IsSFX;
	
	public void ChangePlayerPrefsPublic()
	{
		ChangePlayerPrefs();
	}

    public void ClickSound()
    {
        Click();
    }

	/// <summary>
	/// Appends to ASource on every call. With both flags set, all three sources are added and the
	/// key ends up as "SFX". A missing key counts as unmuted.
	/// </summary>
	public void InitToggle()
	{
		string _AudioType = string.Empty;

		if(IsMusic)
		{			
			ASource.Add(CityBuilderManager.AudioMusic.ASource);
			_AudioType = "Music";			
		}
		if(IsSFX)
		{
			ASource.Add(CityBuilderManager.AudioInput.ASource);
			ASource.Add(CityBuilderManager.AudioSFX.ASource);
			_AudioType = "SFX";
		}

		bool _mute = false;
		if(PlayerPrefs.HasKey(_AudioType))
		{
			if(PlayerPrefs.GetInt(_AudioType) == 0)
				_mute = true;
		}

		for(int i = 0; i < ASource.Count; i++)
		{
			ASource[i].mute = _mute;
		}

		GetComponent<UnityEngine.UI.Toggle>().isOn = !_mute;
	}

	/// <summary>
	/// IsMusic alone picks the key here, and only the first source's mute flag is saved, so ASource
	/// must not be empty.
	/// </summary>
	protected override void ChangePlayerPrefs()
	{
		string _AudioType = string.Empty;

		if(IsMusic)
		{
			_AudioType = "Music";
		}
		else
		{
			_AudioType = "SFX";
		}

		if(ASource[0].mute)
		{
			PlayerPrefs.SetInt(_AudioType,0);
		}
		else
		{
			PlayerPrefs.SetInt(_AudioType,1);
		}
		PlayerPrefs.Save();
	}
}
