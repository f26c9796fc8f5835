/*
 * Checks single rules of the game by calling its controllers and data objects directly after a
 * session has started, rather than only through console taps. Session starts the game, and
 * Session.Play or Engine.Frame advances it; assertions then read state held by singletons such as
 * Users.Instance, PlayerStatistics.Instance, CrowdController.Instance and
 * UnitsController.Instance. Free lists units in no crowd for tests to recruit or place. Kill
 * defers deaths through a coroutine so that they land where the game's own kills do. Several tests
 * restart with Session.Start(true) to see what was saved.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using Data;
using Data.Skins;
using Gameplay;
using Gameplay.Apocalypses;
using Gameplay.Paths;
using Gameplay.Units;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Stat = Data.PlayerStatistics.ParamType;

namespace Game.Tests
{
	/// <summary>
	/// The rules that the game's features rest on, each through the game's own code.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Units in no crowd, in UnitsController's order; tests take them by index to recruit or
		/// place.
		/// </summary>
		private static Unit[] Free() => UnitsController.Instance.Units.Where(u => u.Crowd == null).ToArray();

		/// <summary>
		/// Kills the crowds' units where the game's own kills happen: after the next physics step.
		/// </summary>
		private static void Kill(params CrowdController.Crowd[] crowds)
		{
			UnitsController.Instance.StartCoroutine(Routine());
			IEnumerator Routine()
			{
				yield return new WaitForFixedUpdate();
				// ToArray copies the units first, since each kill takes a unit out of its crowd
				// while the list is being walked.
				foreach (Unit unit in crowds.SelectMany(c => c.Units).ToArray()) UnitsController.Instance.Kill(unit);
			}
		}

		[Fact]
		public void AdPricesSkipMalformedEntriesMergeTheDownloadIntoTheCacheAndMatchPlacementsExactly()
		{
			// The download body has spaces around its entries and one entry with no fields.
			const string key = "_lastLoadedPrices32525756rdfb33b43b", body = "A|x|3; D|w|4 ;junk";
			Session.Start();
			// Parsed: A|x at 1.5 with the leading space trimmed, bad (no fields) and B|y (price
			// not a number) dropped, C|z at 2 with its extra field ignored, and the empty tail
			// skipped.
			PlayerPrefs.SetString(key, " A|x|1.5;bad;B|y|oops;C|z|2|extra;");
			// A device whose decimal separator is a comma reads the server's prices the same.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			using (new PriceServer(body))
			try
			{
				// Relaunches on the cache just written; the first read shows only the cached
				// prices.
				Session.Start(true);
				var receiver = Object.FindObjectOfType<MopubReceiver>();
				// Invariant formatting prints 1.5, not 1,5, under de-DE.
				string Prices() => string.Join("; ", receiver.Prices.Select(p => p.Placement + " " + p.Price.ToString(CultureInfo.InvariantCulture)));
				Assert.Equal("A|x 1.5; C|z 2", Prices());
				// Advances frames, 10 ms apart and at most 500, until the download is stored; the
				// cache keeps the body verbatim, junk included.
				for (int i = 0; i < 500 && PlayerPrefs.GetString(key) != body; i++)
				{
					Thread.Sleep(10);
					Engine.Frame();
				}
				Assert.Equal(body, PlayerPrefs.GetString(key));
				// Merged: A|x takes the new 3, C|z keeps its cached 2, D|w is added at 4 with its
				// spaces trimmed, and junk is skipped.
				Assert.Equal("A|x 3; C|z 2; D|w 4", Prices());
				receiver.OnInterstitialLoaded("D|w");
				Assert.Equal(4f, receiver.InterstitialPrice);
				// Placement names match by case: d|w finds nothing and the price falls to 0.
				receiver.OnInterstitialLoaded("d|w");
				Assert.Equal(0f, receiver.InterstitialPrice);
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		/// <summary>
		/// Rows traced: -5 clamps to 0, which is rank 1 with 30 to go; exactly 30 is rank 2 with
		/// nothing gained yet and 120 to go; 2000000 clamps to 999999 at the top rank 5, where
		/// 999499 is vacant (999999 minus rank 5's 500) and there is no next delta.
		/// </summary>
		[Theory]
		[InlineData(-5, 0, 1, 0, 30)]
		[InlineData(30, 30, 2, 0, 120)]
		[InlineData(2000000, 999999, 5, 999499, 0)]
		public void ExperienceIsClampedAndGivesTheRankFromExactThresholds(int set, int kept, int rank, int vacant, int nextDelta)
		{
			Session.Start();
			Users.User local = Users.Instance.Local;
			local[Users.Score.Experience] = set;
			Assert.Equal((kept, rank, vacant, nextDelta), (local[Users.Score.Experience], local.Rank, local.VacantExperience, local.NextRankExperienceDelta));
		}

		[Fact]
		public void OwningASkinMatchesWholeNamesOnlyAndAnnouncesEachSkinOnce()
		{
			Session.Start();
			Users.User local = Users.Instance.Local;
			// Bare skins carrying only a name, which is all that owning goes by here.
			Skin Named(string name)
			{
				var skin = ScriptableObject.CreateInstance<Skin>();
				skin.name = name;
				return skin;
			}
			Skin longer = Named("NinjaBlack"), head = Named("Ninja"), tail = Named("Black");
			int announced = 0;
			local.OnSkinOwned.AddListener(_ => announced++);
			// Owning NinjaBlack must not own Ninja or Black, as a substring match would.
			local.Own(longer);
			Assert.False(local.IsOwned(head) || local.IsOwned(tail));
			local.Own(tail);
			// Owning NinjaBlack a second time is not announced again, so two skins give two
			// announcements.
			local.Own(longer);
			Assert.True(local.IsOwned(tail));
			Assert.False(local.IsOwned(head));
			Assert.Equal(2, announced);
		}

		[Fact]
		public void BotNicknamesComeEachOnceThenRepeatInTheSameOrder()
		{
			Session.Start();
			// RandomNickname is a property, so each read draws the next name.
			string[] names = Enumerable.Range(0, 16).Select(_ => Users.Instance.RandomNickname).ToArray();
			Assert.Equal(8, names.Take(8).Distinct().Count());
			// The first eight draws all differ, and the next eight repeat them in the same order.
			Assert.Equal(names.Take(8), names.Skip(8));
		}

		[Fact]
		public void StatisticsKeepTheTopScoreAccumulateTheRestCaptureChangesAndAreKeptAcrossRuns()
		{
			Session.Launch();
			PlayerStatistics stat = PlayerStatistics.Instance;
			// The session count before the relaunch, to compare after it.
			int session = stat.Get(Stat.Session);
			// Nothing has been logged since the last capture, so the change is 0.
			Assert.Equal(0, stat.CaptureChange(Stat.Kill));
			stat.Log(Stat.ScoreMax, 7);
			// ScoreMax keeps the higher 7; Kill adds 2 and then the default 1, for 3.
			stat.Log(Stat.ScoreMax, 5);
			stat.Log(Stat.Kill, 2);
			stat.Log(Stat.Kill);
			Assert.Equal(3, stat.GetChange(Stat.Kill));
			// CaptureChange returns the pending change and resets it, whereas GetChange only reads
			// it.
			Assert.Equal(3, stat.CaptureChange(Stat.Kill));
			Assert.Equal(0, stat.GetChange(Stat.Kill));
			stat.AddPerkUsed(Resources.Load<Perk>("Perks/Rage"));
			// The game scene's next start initialises the statistics again: nothing is counted twice.
			stat.Init();
			// More than a second passes, so the statistics are saved before the relaunch.
			Session.Play("wait 1.1");
			Session.Start(true, "wait 1");
			stat = PlayerStatistics.Instance;
			// After the relaunch: top score 7, kills 3, Rage used once and one more session, none
			// doubled by the extra Init.
			Assert.Equal((7, 3, 1, session + 1), (stat.Get(Stat.ScoreMax), stat.Get(Stat.Kill), stat.GetPerkUsed(Resources.Load<Perk>("Perks/Rage")), stat.Get(Stat.Session)));
		}

		[Fact]
		public void AMatchsStatisticsAreSavedASecondAfterItEndsThoughTheSceneRestartsAtOnce()
		{
			Session.Launch("tap Start", "wait 2");
			Kill(CrowdController.Instance.LocalPlayerCrowd);
			Session.Play("wait 0.1");
			// What the finish screen does once no popup is left.
			Scenes.ScenesController.Instance.Restart();
			// 1.5 s passes after the restart for the delayed save; then a relaunch reads GameOver
			// 1.
			Session.Play("wait 1.5");
			Session.Start(true, "wait 1");
			Assert.Equal(1, PlayerStatistics.Instance.Get(Stat.GameOver));
		}

		[Fact]
		public void ContentDeliversTheFirstSatisfiedBundleOnEachCheck()
		{
			Session.Launch();
			ContentController content = ContentController.Instance;
			Users.User local = Users.Instance.Local;
			Skin S(string name) => Skins.Instance[name];
			// The starting skin SoldierRed is owned, so it has no condition.
			Assert.True(local.IsOwned(S("SoldierRed")));
			Assert.Null(content.GetCondition(S("SoldierRed")));
			string[] order = { "SoldierBlue", "NinjaBlack", "RobotGreen" };
			var conditions = order.Select(n => content.GetCondition(S(n))).ToArray();
			// Before anything is done, NinjaBlack already shows 1/2, the player's rank 1 of 2.
			Assert.Equal(new[] { "0/1", "1/2", "0/1" }, conditions.Select(c => c.Progress + "/" + c.ProgressMax));
			Assert.False(content.CheckAndDeliver());

			// Using SoldierBlue's kind, reaching 30 experience (rank 2) and one won game satisfy
			// all three conditions.
			PlayerStatistics.Instance.AddSkinKindUsed(S("SoldierBlue").Kind);
			local[Users.Score.Experience] = 30;
			PlayerStatistics.Instance.Log(Stat.GameWon);
			Assert.All(conditions, c => Assert.True(c.IsSatisfied));
			// Each check delivers exactly one skin, in the listed order: after check i, skins 0 to
			// i are owned.
			for (int i = 0; i < order.Length; i++)
			{
				Assert.True(content.CheckAndDeliver());
				Assert.Equal(order.Select((_, j) => j <= i), order.Select(n => local.IsOwned(S(n))));
			}
			// With all three delivered, a further check finds nothing.
			Assert.False(content.CheckAndDeliver());
		}

		[Fact]
		public void AFullCrowdTakesNoUnitUnlessToldToIgnoreItsCapAndRecruitsAgainWhenThereIsRoom()
		{
			Session.Launch("tap Start");
			CrowdController.Crowd local = CrowdController.Instance.LocalPlayerCrowd;
			Unit[] free = Free();
			// A second crowd for the same player, with a free unit as its leader and, going by the
			// asserts, a cap of two units.
			var crowd = new CrowdController.Crowd(local.Player, false, 2) { Master = free[0] };
			crowd.Master.Position = new Vector2(6, 33);
			// The leader and free[1] fill the cap, so free[2] is refused and stays free.
			Assert.True(crowd.Add(free[1]));
			Assert.False(crowd.Add(free[2]));
			Assert.Null(free[2].Crowd);
			// Passing true ignores the cap.
			Assert.True(crowd.Add(free[2], true));
			// local then takes free[2] over, leaving crowd with just its first two.
			Assert.True(local.Add(free[2]));
			Assert.Equal(new[] { free[0], free[1] }, crowd.Units);

			// free[3] touches the full crowd's leader but is not recruited.
			free[3].Position = crowd.Master.Position;
			Session.Play("wait 0.02");
			Assert.Null(free[3].Crowd);
			// Once free[1] dies there is room, and the next step recruits free[3].
			UnitsController.Instance.Kill(free[1]);
			Session.Play("wait 0.02");
			Assert.Same(crowd, free[3].Crowd);
		}

		[Theory]
		[InlineData("Crowd", 10, 17)]
		[InlineData("Speed", 10, 10)]
		public void ACrowdPerkScalesTheSizeBeforeAddingItsDelta(string perk, int size, int changed)
		{
			// Crowd changes 10 to 17; Speed leaves the size as it is.
			Assert.Equal(changed, Resources.Load<Perk>("Perks/" + perk).ChangeCrowdSize(size));
		}

		[Theory]
		[InlineData("the bots die", "Win", "Victory!", 100)]
		[InlineData("three bots die first", "LoseWithZone", "The zone got you", 80)]
		[InlineData("no zone", "Lose", "Defeat", 40)]
		[InlineData("fought", "CoopWithZone", "Defeated by {0} in the zone", 40)]
		[InlineData("fought over a second ago", "LoseWithZone", "The zone got you", 40)]
		public void TheMatchEndsWithTheOutcomeOfHowTheLocalCrowdEndedAndRewardsItsPlace(string how, string outcome, string title, int experience)
		{
			Session.Launch("tap Start");
			CrowdController.Crowd local = CrowdController.Instance.LocalPlayerCrowd;
			CrowdController.Crowd[] bots = CrowdController.Instance.Crowds.Where(c => c != local).ToArray();
			// Without the zone, the local crowd's death is a plain Lose.
			if (how == "no zone") Object.Destroy(Zone.Instance.gameObject);
			// The fought rows put the leader on the first bot's leader so the two crowds meet.
			if (how.StartsWith("fought")) local.Master.Position = bots[0].Master.Position;
			// Kills 4 or 3 of the bots, or none.
			Kill(bots.Take(how == "the bots die" ? 4 : how == "three bots die first" ? 3 : 0).ToArray());
			Session.Play("wait 0.02");
			if (how.StartsWith("fought")) Assert.Same(bots[0], UnitsController.Instance.LocalPlayerUnit.LastOpponentCrowd);
			// Moving away and waiting 1.1 s lets the last opponent lapse, so the death counts as
			// the zone's.
			if (how.EndsWith("ago"))
			{
				local.Master.Position = new Vector2(6, 33);
				Session.Play("wait 1.1");
			}
			// Every outcome but Win comes from the local crowd dying.
			if (outcome != "Win") Kill(local);
			string finish = Session.Play("wait 0.1", "screen");
			Assert.Equal(outcome, GameModeController.Instance.GameResult.ToString());
			Users.User opponent = bots[0].Player.User;
			// A title with {0} names the last opponent in its skin colour as a rich-text color
			// tag; the other titles pass through Format unchanged.
			Assert.Contains("Title: " + string.Format(title, $"<color=#{ColorUtility.ToHtmlStringRGB(opponent.Skin.Color)}>{opponent.Name}</color>"), finish);
			// Rewards by place: 100 for a win, 80 when three bots died first and 40 otherwise.
			Assert.Equal(experience, Users.Instance.Local[Users.Score.Experience]);
			Assert.Equal(outcome == "Win" ? 1 : 0, PlayerStatistics.Instance.Get(Stat.GameWon));
		}

		[Fact]
		public void TheZoneKillsACrowdOutsideItAUnitAtATimeAndItsLeaderLast()
		{
			Session.Launch("tap Start");
			CrowdController.Crowd local = CrowdController.Instance.LocalPlayerCrowd;
			foreach (Unit unit in Free().Take(4)) local.Add(unit);
			// Five units beyond the zone's edge, each placed 0.1 higher than the last.
			Vector2 outside = (Vector2)Zone.Instance.transform.position + new Vector2(Zone.Instance.Radius + 5, 0);
			int size = 0;
			foreach (Unit unit in local.Units) unit.Position = outside + new Vector2(0, 0.1f * size++);
			for (int frame = 1; local.Count > 0; frame++)
			{
				Engine.Frame();
				// Master converts to false once the leader is gone; while two or more units are
				// left, it must still be there.
				Assert.True(local.Count <= 1 || local.Master, "the leader dies last");
				// frame / 5 counts 0.1 s as five frames, so deaths keep to one per 0.1 s with two
				// of slack; the 150-frame bound ends the test if the crowd never dies.
				Assert.True(size - local.Count <= frame / 5 + 2, "a unit each 0.1 s at most");
				Assert.True(frame < 150);
			}
		}

		[Fact]
		public void OnlyALeaderTakesABonusAndOnlyWhileItIsShown()
		{
			Session.Launch("tap Start");
			CrowdController.Crowd local = CrowdController.Instance.LocalPlayerCrowd, bot = CrowdController.Instance.Crowds.First(c => c != local);
			Vector2 bonus = GameObject.Find("Bonus_Rage").transform.position;
			Unit follower = Free()[0];
			local.Add(follower);
			// A follower on the bonus leaves the ability at Speed.
			follower.Position = bonus;
			Session.Play("wait 0.02");
			Assert.Equal("Speed", local.Ability.name);
			// The leader on it takes Rage.
			local.Master.Position = bonus;
			Session.Play("wait 0.02");
			Assert.Equal("Rage", local.Ability.name);
			// The bonus is taken and no longer shown, so the bot's leader gets nothing.
			bot.Master.Position = bonus;
			Session.Play("wait 0.02");
			Assert.NotEqual("Rage", bot.Ability.name);
		}

		[Fact]
		public void LeavingTheSkinsWithoutConfirmingShowsTheSavedSkinOnTheCrowdAgain()
		{
			Session.Launch("tap Skins", "tap Skin 3");
			Assert.Equal(new[] { "NinjaBlack" }, MenuTests.PreviewedSkins());
			// Back without Confirm puts the saved SoldierRed back on the crowd and leaves the
			// saved skin unchanged.
			Session.Play("tap Back");
			Assert.Equal(new[] { "SoldierRed" }, MenuTests.PreviewedSkins());
			Assert.Equal("SoldierRed", Users.Instance.Local.Skin.name);
		}

		[Theory]
		[InlineData(1, 0.2f, "PathPoint_3_2")]
		[InlineData(0, 1, "PathPoint_2_3")]
		public void APathPointLeadsToTheLinkMostAheadOrARandomOneOrNone(float x, float y, string next)
		{
			Session.Launch();
			var point = GameObject.Find("PathPoint_2_2").GetComponent<PathPoint>();
			// Direction (1, 0.2), mostly along x, leads to PathPoint_3_2, and (0, 1) along y leads
			// to PathPoint_2_3.
			Assert.Equal(next, point.GetNext(new Vector3(x, y), false).name);
			// With random set, any one of the four links may come.
			Assert.Contains(point.GetNext(Vector3.zero, true).name, new[] { "PathPoint_1_2", "PathPoint_3_2", "PathPoint_2_1", "PathPoint_2_3" });
			// A point with no links gives null.
			Assert.Null(new GameObject("Lone").AddComponent<PathPoint>().GetNext(Vector3.right, false));
		}
	}
}
