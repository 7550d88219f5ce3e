/*
 * Mutes or unmutes every listed AudioSource together and swaps the mute and unmute icons, with the
 * first source's mute state used as the reference.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class VolumeManager : MonoBehaviour
{
		public List<AudioSource> ASource;

		public GameObject SoundUnmute;
		public GameObject SoundMute;

		void OnEnable ()
		{
				UpdateIcon ();
		}

		public void Click ()
		{
				// With a Toggle, sources end up muted when it is off. Without one, the first
				// source's state is flipped for all: if it was muted, every source becomes
				// unmuted.
				bool isMute = false;
				if (GetComponent<Toggle> () != null) {
						isMute = GetComponent<Toggle> ().isOn;
				} else {
						isMute = ASource [0].mute;
				}
				foreach (AudioSource audioS in ASource) {
						audioS.mute = !isMute;
				}
				UpdateIcon ();
		}

		protected virtual void ChangePlayerPrefs ()
		{
				// Saves Music as 0 when the first source is muted and 1 otherwise; Click does not
				// call this.
				if (ASource [0].mute) {
						PlayerPrefs.SetInt ("Music", 0);
						PlayerPrefs.Save ();

				} else {
						PlayerPrefs.SetInt ("Music", 1);
						PlayerPrefs.Save ();
				}
		}

		protected void UpdateIcon ()
		{
				if (SoundMute != null) {
						SoundMute.SetActive (ASource [0].mute);
				}
				if (SoundUnmute != null) {
						SoundUnmute.SetActive (!ASource [0].mute);
				}
		}
}
