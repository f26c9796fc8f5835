/*
 * Options popup that cycles the language and toggles sound, music and vibration through the
 * localizer and the sound manager, logging each change to analytics. OnChange rewrites all three
 * labels and colours. It runs before every Show, after every toggle and on every language change.
 * The toggles call it last, so its on/off test sets the final state of each label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Singletons;
using Dordevel.UI;
using Gameplay;

namespace UI.Screens {
	public class OptionsPopup : AbstractPopup {
		[SerializeField] private Text soundLabel = null;
		[SerializeField] private Text musicLabel = null;
		[SerializeField] private Text vibrationLabel = null;

		[SerializeField] private Graphic soundGraphic = null;
		[SerializeField] private Graphic musicGraphic = null;
		[SerializeField] private Graphic vibrationGraphic = null;

		[SerializeField] private Color colorEnabled = default;
		[SerializeField] private Color colorDisabled = default;


		public void SwitchLanguage() {
			// A language missing from the list gives -1 and wraps to the first language. The
			// modulo also wraps the last to the first: with three languages, index 2 becomes 3 % 3
			// = 0.
			int langIndex = Array.IndexOf(Localizator.Languages, Localizator.GetLanguage());
			langIndex += 1;
			langIndex %= Localizator.Languages.Length;
			Localizator.SetLanguage(Localizator.Languages[langIndex]);
			
			Amplitude.Instance.logEvent("switch_language", new System.Collections.Generic.Dictionary<string, object>{
				{"name" , Localizator.GetLanguage().ToString()}
				});
			Amplitude.Instance.setUserProperty("language", Localizator.GetLanguage().ToString());
			
		}

		public void SwitchSound() {
			// Sound flips on a 0.5 threshold, so a level of 0.3 goes to 1 and 0.7 goes to 0. Music
			// below flips at any level above zero, so 0.3 goes to 0.
			SoundManager.SetSoundLevel(SoundManager.GetSoundLevel() > 0.5f ? 0f : 1f);
			soundLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("sound") + " " + Localizator.localized(SoundManager.GetSoundLevel() > 0f ? "on" : "off"));
			// After the flip the level is 0 or 1, so the 0.5 test gives the new state.
			bool state = SoundManager.GetSoundLevel() > 0.5f;
			Amplitude.Instance.logEvent("switch_sound", new System.Collections.Generic.Dictionary<string, object>{{"state",
				state	}});
			Amplitude.Instance.setUserProperty("sound", state);
			OnChange();
		}

		public void SwitchMusic() {
			SoundManager.SetMusicLevel(SoundManager.GetMusicLevel() > 0f ? 0f : 1f);
			musicLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("music") + " " + Localizator.localized(SoundManager.GetMusicLevel() > 0f ? "on" : "off"));
			bool state = SoundManager.GetMusicLevel() > 0.5f;
			Amplitude.Instance.logEvent("switch_music", new System.Collections.Generic.Dictionary<string, object>{{"state",
				state	}});
			Amplitude.Instance.setUserProperty("music", state);
			OnChange();
		}

		public void SwitchVibration() {
			SoundManager.SetVibration(!SoundManager.GetVibration());
			vibrationLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("vibration") + " " + Localizator.localized(SoundManager.GetVibration() ? "on" : "off"));
			bool state = SoundManager.GetVibration();
			Amplitude.Instance.logEvent("switch_vibration", new System.Collections.Generic.Dictionary<string, object>{{"state",
				state	}});
			Amplitude.Instance.setUserProperty("vibration", state);
			OnChange();
		}

		public void ShowIntro() {
			ScreenController.Show<IntroPopup>(new object[] { true });
		}


		private void Awake() {
			// The language event is static, so it is subscribed once per instance here and removed
			// in OnDestroy. A language switch, including one made from this popup, refreshes the
			// labels in the new language.
			Localizator.OnLanguageChanged += OnChange;
		}

		private void OnDestroy() {
			Localizator.OnLanguageChanged -= OnChange;
		}

		private void OnChange() {
			// Levels at or below the tiny threshold count as off, so a near-zero float still reads
			// off.
			bool isSoundOn = SoundManager.GetSoundLevel() > 1e-06f;
			soundLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("sound") + " " + Localizator.localized(isSoundOn ? "on" : "off"));
			soundGraphic.color = isSoundOn ? colorEnabled : colorDisabled;

			bool isMusicOn = SoundManager.GetMusicLevel() > 1e-06f;
			musicLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("music") + " " + Localizator.localized(isMusicOn ? "on" : "off"));
			musicGraphic.color = isMusicOn ? colorEnabled : colorDisabled;

			bool isVibrationOn = SoundManager.GetVibration();
			vibrationLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("vibration") + " " + Localizator.localized(isVibrationOn ? "on" : "off"));
			vibrationGraphic.color = isVibrationOn ? colorEnabled : colorDisabled;
		}

		public override void Show(object[] args = null) {
			// Refreshed before the base Show, so the popup appears with current labels.
			OnChange();

			base.Show(args);
		}
	}
}
