// Stand-in for the maker's SDK: the ad and analytics bridge (interstitials through the MoPub stand-in, the game's analytics, which get the ad events).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dordevel {
	public static class DordevelLocator {
		private static Plugin plugin;

		static DordevelLocator() {
			Engine.OnReset += () => plugin = null;
		}

		public static Plugin getPlugin() => plugin ??= new Plugin();
	}

	public class Plugin {
		private List<AbstractAnalytics> analytics;
		private string adUnitId;

		internal Plugin() {
			MoPubManager.OnSdkInitializedEvent += OnSdkInitialized;
		}

		public bool CanShowPersonalizedAds => PlayerPrefs.GetInt("CanShowPersonalizedAds", 1) == 1;

		public void ShowInterstitial() {
			if (adUnitId == null) return;
			MoPubAndroid.ShowInterstitialAd(adUnitId, CanShowPersonalizedAds);
			foreach (AbstractAnalytics service in analytics) service.SendEvent("interstitial_shown", adUnitId);
			MoPubAndroid.RequestInterstitialAd(adUnitId);
		}

		private void OnSdkInitialized(string adUnit) {
			adUnitId = adUnit;
			if (analytics == null) {
				string sdk = typeof(AbstractAnalytics).Assembly.GetName().Name;
				analytics = AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == sdk)).SelectMany(a => a.GetTypes())
					.Where(t => t.IsSubclassOf(typeof(AbstractAnalytics)) && !t.IsAbstract)
					.Select(t => (AbstractAnalytics)Activator.CreateInstance(t)).ToList();
				foreach (AbstractAnalytics service in analytics) service.Init();
			}
			MoPubAndroid.RequestInterstitialAd(adUnitId);
		}
	}

	public abstract class AbstractAnalytics {
		public abstract void GetStatus();
		public abstract void Init();
		public abstract void SessionStart(Dictionary<string, object> dict);
		public abstract void SendEvent(string p1);
		public abstract void SendEvent(string p1, Dictionary<string, object> properties);
		public abstract void SendEvent(string p1, string p2);
		public abstract void SendEvent(string p1, string p2, string p3);
		public abstract void SendEvent(string p1, string p2, string p3, string p4);
		public abstract void SendEvent(string p1, string p2, string p3, string p4, string p5);
		public abstract void SetUserProperties(Dictionary<string, object> dict);
	}
}
