/*
 * Keeps the player's counters in one singleton: an int per ParamType, plus usage counts keyed by
 * skin kind name and by perk name. Init must run first; it loads the counters from SavePrefs and
 * reports the session to Amplitude. Log and the Add methods change the counters in memory and only
 * schedule a write. Update later writes all six parallel arrays together. SetProperties and
 * CheckFingerPrint push values to Amplitude as user properties.
 */
using System;
using Data.Skins;
using System.Collections.Generic;
using System.Linq;
using Dordevel;
using Dordevel.Crypto;
using Dordevel.Helpers;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;
using UnityEngine;
using UnityEngine.Events;

namespace Data
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class PlayerStatistics : SingletonBehaviour<PlayerStatistics>
    {
        /// <summary>
        /// Values are stored as ints in the saved key array. AbilityUsed = 9 leaves 7 and 8 unused,
        /// so renumbering members would attach saved counts to the wrong types.
        /// </summary>
        public enum ParamType
        {
            Session, GameStart, GameOver, GameWon,
            PlaceSumm, Kill, Death,
            AbilityUsed = 9, EnergyGain,
            ScoreMax
        }

        public readonly UnityEvent<ParamType, int, object> OnChanged =
            new UnityEventConcrete<ParamType, int, object>();

        private readonly Dictionary<string, int> skinKindUsage = new Dictionary<string, int>();
        private readonly Dictionary<string, int> perkUsage = new Dictionary<string, int>();
        private readonly Dictionary<ParamType, int> paramValues = new Dictionary<ParamType, int>();
        private readonly Dictionary<ParamType, int> capturedValues = new Dictionary<ParamType, int>();
        private bool initialized;
        /// <summary>
        /// A value of -1 means no write is pending. Otherwise it holds the Time.time after which
        /// Update saves.
        /// </summary>
        private float saveTime = -1;

        /// <summary>
        /// Loads only once per instance. Saved keys and values are paired by index up to the
        /// shorter array. Dictionary.Add throws on a repeated ParamType, while the name maps let a
        /// later duplicate overwrite an earlier one.
        /// </summary>
        public void Init()
        {
            if (initialized) return;
            initialized = true;
            var paramValueKeys = SavePrefs.Get("PlayerStatistics_keys", new int[0]);
            var paramValueValues = SavePrefs.Get("PlayerStatistics_values", new int[0]);
            for (var i = 0; i < paramValueKeys.Length && i < paramValueValues.Length; i++)
                paramValues.Add((ParamType)paramValueKeys[i], paramValueValues[i]);
            var skinKindNames = SavePrefs.Get("PlayerStatistics_Kinds", new string[0]);
            var skinKindValues = SavePrefs.Get("PlayerStatistics_KindsCount", new int[0]);
            for (var i = 0; i < skinKindNames.Length && i < skinKindValues.Length; i++)
                skinKindUsage[skinKindNames[i]] = skinKindValues[i];
            var perkNames = SavePrefs.Get("PlayerStatistics_Perks", new string[0]);
            var perkValues = SavePrefs.Get("PlayerStatistics_PerksCount", new int[0]);
            for (var i = 0; i < perkNames.Length && i < perkValues.Length; i++)
                perkUsage[perkNames[i]] = perkValues[i];
            CheckFingerPrint();
            // On the very first launch the counter is 0, so it is bumped to 1 before reporting. On
            // every launch the reported number is then the launch count: first launch reports 1
            // and stores 2, second reports 2 and stores 3.
            var session = Get(ParamType.Session);
            if (session == 0)
            {
                Log(ParamType.Session);
                session = 1;
            }

            Amplitude.Instance.logEvent("Start Session custom",
                new Dictionary<string, object> {{"session", session}});
            Log(ParamType.Session);
            if (!SavePrefs.HasKey("first_launch")) SavePrefs.Set("first_launch", DateTime.UtcNow.ToString("yyyyMMdd"));
            Amplitude.Instance.setUserProperty("inst_day", SavePrefs.Get("first_launch", DateTime.UtcNow.ToString("yyyyMMdd")));
            SavePrefs.Save();
        }

        public int Get(ParamType type) => paramValues.ContainsKey(type) ? paramValues[type] : 0;

        public int GetSkinKindUsed(Kind kind) => skinKindUsage.TryGetValue(kind.name, out var kindValue) ? kindValue : 0;

        public void AddSkinKindUsed(Kind kind)
        {
            if (skinKindUsage.ContainsKey(kind.name)) skinKindUsage[kind.name]++;
            else skinKindUsage.Add(kind.name, 1);
            SaveDelayed();
        }

        public int GetPerkUsed(Perk perk) => perkUsage.TryGetValue(perk.name, out var perkValue) ? perkValue : 0;

        public void AddPerkUsed(Perk perk)
        {
            if (perkUsage.ContainsKey(perk.name)) perkUsage[perk.name]++;
            else perkUsage.Add(perk.name, 1);
            SaveDelayed();
        }

        /// <summary>
        /// Adds the value to the running total, except ScoreMax, which keeps the larger value. For
        /// example, ScoreMax 120 followed by Log(ScoreMax, 90) stays 120. The first log of any type
        /// stores the value as given. Listeners receive the new total, not the increment.
        /// </summary>
        public void Log(ParamType type, int value = 1, object info = null)
        {
            if (paramValues.ContainsKey(type))
            {
                if (type == ParamType.ScoreMax) paramValues[type] = Mathf.Max(paramValues[type], value);
                else paramValues[type] += value;
            }
            else
            {
                paramValues.Add(type, value);
            }

            OnChanged.Invoke(type, paramValues[type], info);
            SaveDelayed();
        }

        /// <summary>
        /// Returns the growth since the previous capture of this type and moves the baseline to the
        /// current value. The first call only records a baseline and returns 0. For example, Kill
        /// captured at 5, then three kills: the call returns 3 and the baseline becomes 8.
        /// </summary>
        public int CaptureChange(ParamType type)
        {
            var actual = Get(type);
            var result = capturedValues.TryGetValue(type, out var captured) ? actual - captured : 0;
            capturedValues[type] = actual;
            return result;
        }

        public int GetChange(ParamType type) => !capturedValues.TryGetValue(type, out var captured) ? 0 : Get(type) - captured;

        /// <summary>
        /// Each change pushes the write one second further out, so a burst of changes is written
        /// once, about a second after the last of them.
        /// </summary>
        private void SaveDelayed() => saveTime = Time.time + 1;

        /// <summary>
        /// Keys and Values of the same unmodified dictionary enumerate in matching order, which
        /// keeps each name array aligned with its count array.
        /// </summary>
        private void Save()
        {
            SavePrefs.Set("PlayerStatistics_Kinds", skinKindUsage.Keys.ToArray());
            SavePrefs.Set("PlayerStatistics_KindsCount", skinKindUsage.Values.ToArray());
            SavePrefs.Set("PlayerStatistics_Perks", perkUsage.Keys.ToArray());
            SavePrefs.Set("PlayerStatistics_PerksCount", perkUsage.Values.ToArray());
            SavePrefs.Set("PlayerStatistics_keys", paramValues.Keys.Select(e => (int)e).ToArray());
            SavePrefs.Set("PlayerStatistics_values", paramValues.Values.ToArray());
            SavePrefs.Save();
        }

        private void CheckFingerPrint()
        {
            var match = Crypto.GetFingerprint() == "af111c4bc8d06c495a74f19a7dba242e19d41b2a";
            Amplitude.Instance.setUserProperty("fingerprint_check", match);
        }

        /// <summary>
        /// Sends every defined ParamType except Session under its enum name, with 0 for types never
        /// logged. Per-kind and per-perk counts follow as kind_X_usages and perk_X_usages.
        /// </summary>
        public void SetProperties()
        {
            var userProperties = new Dictionary<string, object>();
            // ReSharper disable once ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (ParamType param in Enum.GetValues(typeof(ParamType)))
            {
                if (param == ParamType.Session) continue;
                userProperties.Add(param.ToString(), Get(param));
            }

            foreach (var pair in skinKindUsage) userProperties.Add($"kind_{pair.Key}_usages", pair.Value);
            foreach (var pair in perkUsage) userProperties.Add($"perk_{pair.Key}_usages", pair.Value);

            Amplitude.Instance.setUserProperties(userProperties);
        }

        private void Update()
        {
            if (0 < saveTime && saveTime < Time.time)
            {
                Save();
                saveTime = -1;
            }
        }
    }
}
