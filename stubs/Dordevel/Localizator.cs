// Stand-in for the maker's SDK: the strings of src/Resources/Localization.json by language, and the label that shows them.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Dordevel {
	public static class Localizator {
		private const string Key = "Localizator_Language";
		public static readonly SystemLanguage[] Languages = { SystemLanguage.English, SystemLanguage.Russian };
		public static event Action OnLanguageChanged;
		private static Dictionary<string, Dictionary<string, string>> table;

		static Localizator() {
			Engine.OnReset += () => { table = null; OnLanguageChanged = null; };
		}

		public static SystemLanguage GetLanguage() {
			if (PlayerPrefs.HasKey(Key) && Enum.TryParse(PlayerPrefs.GetString(Key), out SystemLanguage kept)) return kept;
			return Array.IndexOf(Languages, Application.systemLanguage) >= 0 ? Application.systemLanguage : SystemLanguage.English;
		}

		public static void SetLanguage(SystemLanguage language) {
			PlayerPrefs.SetString(Key, language.ToString());
			PlayerPrefs.Save();
			OnLanguageChanged?.Invoke();
		}

		public static void LocalizatorSetEnglish() => SetLanguage(SystemLanguage.English);
		public static void LocalizatorSetRussian() => SetLanguage(SystemLanguage.Russian);

		// A missing key gives the key itself.
		public static string s(string key) {
			table ??= JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(Resources.Load<TextAsset>("Localization").text);
			return key != null && table.TryGetValue(GetLanguage().ToString(), out var strings) && strings.TryGetValue(key, out var text) ? text : key;
		}

		public static string localized(string key) => s(key);
	}

	public class LocalizeText : MonoBehaviour {
		[SerializeField] private string id = "";

		public string ID {
			get => id;
			set { id = value; Refresh(); }
		}

		public Text Text => GetComponent<Text>();

		public static string FirstLetterToUpper(string text) =>
			string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);

		private void Awake() {
			Localizator.OnLanguageChanged += Refresh;
			Refresh();
		}

		private void OnDestroy() => Localizator.OnLanguageChanged -= Refresh;

		private void Refresh() {
			if (!string.IsNullOrEmpty(id) && Text != null) Text.text = Localizator.s(id);
		}
	}
}
