// Stand-in for the MoPub ad SDK: prints what it is asked, raises its events on a later frame, interstitials load at once, filled by the networks in turn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MoPubBase {
	public class SdkConfiguration {
		public string AdUnitId;
		public MediatedNetwork[] MediatedNetworks;
	}

	public abstract class MediatedNetwork {
		public string Name => GetType().Name;
	}

	public static class SupportedNetwork {
		public class AdMob : MediatedNetwork { }
		public class Unity : MediatedNetwork { }
		public class AppLovin : MediatedNetwork { }
		public class Facebook : MediatedNetwork { }
		public class IronSource : MediatedNetwork { }
	}

	public static class Consent {
		public enum Status { Unknown, Denied, Consented }
	}
}

public class MoPubAndroid : MoPubBase {
	private static string[] networks = new string[0];
	private static int loads;
	private static MoPubRunner runner;
	private static readonly Queue<Action> later = new Queue<Action>();

	static MoPubAndroid() {
		Engine.OnReset += () => { networks = new string[0]; loads = 0; later.Clear(); };
	}

	/// <summary>
	/// This reads an environment variable, while the MoPub SDK answers from its own stored consent
	/// state.
	/// </summary>
	public static bool ShouldShowConsentDialog => Environment.GetEnvironmentVariable("MOPUB_CONSENT") == "1";

	public static void InitializeSdk(SdkConfiguration config) {
		Dordevel.DordevelLocator.getPlugin();
		networks = config.MediatedNetworks.Select(n => n.Name).ToArray();
		Engine.Out.WriteLine("MoPub: InitializeSdk " + config.AdUnitId + " networks: " + string.Join(", ", networks));
		Later(() => MoPubManager.OnSdkInitializedEvent?.Invoke(config.AdUnitId));
	}

	public static void LoadConsentDialog() {
		Engine.Out.WriteLine("MoPub: LoadConsentDialog");
		Later(() => MoPubManager.OnConsentDialogLoadedEvent?.Invoke());
	}

	public static void ShowConsentDialog() {
		Engine.Out.WriteLine("MoPub: ShowConsentDialog");
		// No dialog appears and the status always becomes consented, while the real MoPub dialog
		// reports the user's choice.
		MoPubManager.OnConsentStatusChangedEvent?.Invoke(Consent.Status.Unknown, Consent.Status.Consented, true);
	}

	// Used by the SDK bridge: the ad loads at once and is reported to "MopubReceiver" as the native plugin does.
	public static void RequestInterstitialAd(string adUnitId) {
		string network = networks.Length > 0 ? networks[loads++ % networks.Length] : "";
		Engine.Out.WriteLine("MoPub: interstitial loaded " + adUnitId);
		GameObject.Find("MopubReceiver")?.SendMessage("OnInterstitialLoaded", adUnitId + "|" + network);
	}

	/// <summary>
	/// This only prints; no shown or dismissed event follows, unlike in the MoPub SDK.
	/// </summary>
	public static void ShowInterstitialAd(string adUnitId, bool personalized) {
		Engine.Out.WriteLine("MoPub: interstitial shown " + adUnitId + (personalized ? " (personalized)" : " (non-personalized)"));
	}

	private static void Later(Action action) {
		later.Enqueue(action);
		if (runner == null) {
			GameObject go = new GameObject("MoPubRunner");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<MoPubRunner>();
		}
	}

	// Runs the queued events one frame later.
	private class MoPubRunner : MonoBehaviour {
		private void Update() {
			for (int n = later.Count; n > 0; n--) later.Dequeue()();
		}
	}
}

public static class MoPubManager {
	static MoPubManager() {
		Engine.OnReset += () => {
			OnSdkInitializedEvent = null;
			OnConsentDialogLoadedEvent = null;
			OnConsentDialogFailedEvent = null;
			OnConsentStatusChangedEvent = null;
		};
	}

	public static Action<string> OnSdkInitializedEvent;
	public static Action OnConsentDialogLoadedEvent;
	public static Action<string> OnConsentDialogFailedEvent;
	public static Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
}
