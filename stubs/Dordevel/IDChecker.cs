// Stand-in for the maker's SDK: tokens and custom ids from src/Resources/TokenSettings.json, and the package fingerprint.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using UnityEngine;

namespace Dordevel.IDChecker {
	public enum TokenType { Mopub_interstitial, Tenjin }

	public static class DordevelIDChecker {
		public static string GetTokenByType(TokenType type) => Setting(type.ToString());

		internal static string Setting(string key) =>
			JsonSerializer.Deserialize<Dictionary<string, string>>(Resources.Load<TextAsset>("TokenSettings").text).GetValueOrDefault(key, "");
	}
}

namespace DordevelSDK {
	public class DordevelCustomID {
		public static readonly DordevelCustomID Instance = new DordevelCustomID();
		public string TenjinKey => Dordevel.IDChecker.DordevelIDChecker.Setting("TenjinKey");
	}
}

namespace Dordevel.Crypto {
	public static class Crypto {
		// SHA-1 (lowercase hex) of the running game's assembly file, standing in for the package signature.
		public static string GetFingerprint() =>
			System.Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(Assembly.GetEntryAssembly().Location)));
	}
}
