/*
 * Holds the BGM and sound-effect volumes in 0..1. They are read lazily from PlayerPrefs and pushed
 * to every SoundManager on change, and Save writes both back.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// BGM と効果音の音量設定. 変えると鳴っている音に反映し、Save で端末に保存する
	/// </summary>
	public class VolumeSettingManager : ApplicationMonoBehaviour<VolumeSettingManager>
	{
		private const string KeyBgm = "VolumeSetting.Bgm";
		private const string KeySe = "VolumeSetting.Se";

		/// <summary>
		/// -1 means not read yet; the first get loads the saved value, or 1 if there is none.
		/// </summary>
		private float bgm = -1f;
		private float se = -1f;

		public float Bgm
		{
			get
			{
				if (bgm < 0f) bgm = PlayerPrefs.GetFloat(KeyBgm, 1f);
				return bgm;
			}
			set
			{
				// Out-of-range values are clamped, e.g. 1.4 becomes 1; the change is kept only in
				// memory until Save.
				bgm = Mathf.Clamp01(value);
				Apply();
			}
		}

		public float Se
		{
			get
			{
				if (se < 0f) se = PlayerPrefs.GetFloat(KeySe, 1f);
				return se;
			}
			set
			{
				se = Mathf.Clamp01(value);
				Apply();
			}
		}

		/// <summary>端末に保存する</summary>
		public void Save()
		{
			PlayerPrefs.SetFloat(KeyBgm, Bgm);
			PlayerPrefs.SetFloat(KeySe, Se);
			PlayerPrefs.Save();
		}

		/// <summary>今鳴っている BGM(なければ null)</summary>
		public SoundManager GetSoundManager()
		{
			foreach (SoundManager sound in FindObjectsOfType<SoundManager>())
			{
				// Returns the first SoundManager found that is on the BGM cue sheet and playing.
				if (sound.cueSheet == SoundManager.CueSheet.BGM && sound.IsPlaying())
				{
					return sound;
				}
			}
			return null;
		}

		/// <summary>鳴っている音に音量を反映する</summary>
		private void Apply()
		{
			foreach (SoundManager sound in FindObjectsOfType<SoundManager>())
			{
				sound.SetSettingVolume();
			}
		}
	}
}
