using System;
using System.Linq;
using System.Text.RegularExpressions;
using Data;
using Gameplay;
using Gameplay.Apocalypses;
using Gameplay.Units;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A match, from the start to the rewards and the restart, played on the console device.
	/// </summary>
	public class MatchTests
	{
		/// <summary>
		/// First launch, consent given, the intro gone: on the main menu.
		/// </summary>
		private static string Menu(params string[] actions) =>
			Session.Launch(new[] { "tap Next", "wait 3", "tap Next" }.Concat(actions).ToArray());

		private static CrowdController.Crowd Local => CrowdController.Instance.LocalPlayerCrowd;

		private static CrowdController.Crowd Bot => CrowdController.Instance.Crowds.First(c => !c.Player.IsLocal);

		[Fact]
		public void MatchJoinsBotsSteersRecruitsWalksCreepsShrinksTheZoneFightsAndShowsTheHud()
		{
			Menu();
			UnitsController units = UnitsController.Instance;
			Unit leader = units.LocalPlayerUnit;
			Vector2 from = leader.Position;
			int size = Local.Count;
			string s = Session.Play("tap Start", "drag TouchPad -300 0", "wait 1.5", "screen", "release TouchPad");
			// A shot re-aims at its moving target, and a later shot takes no earlier one's target.
			Transform first = new GameObject("First").transform, second = new GameObject("Second").transform;
			first.position = leader.Position + new Vector2(5, 0);
			second.position = leader.Position + new Vector2(0, 5);
			FXController.Instance.Projectile(leader.Position, first);
			Session.Play("wait 0.1");
			FXController.Instance.Projectile(leader.Position, second);
			first.position += new Vector3(0, 3);
			Session.Play("wait 0.1");
			var shots = new ParticleSystem.Particle[2];
			GameObject.Find("Projectiles").GetComponent<ParticleSystem>().GetParticles(shots);
			float Miss(int shot, Transform target) => ((Vector2)(shots[shot].position + shots[shot].velocity * shots[shot].remainingLifetime - target.position)).magnitude;
			Assert.True(Miss(0, first) < 0.01f && Miss(1, second) < 0.01f, Miss(0, first) + " " + Miss(1, second));
			Assert.Equal(5, CrowdController.Instance.Crowds.Count);
			Assert.True(leader.Position.x < from.x - 5 && Mathf.Abs(leader.Position.y - from.y) < 0.1f, leader.Position.ToString());
			Assert.True(Local.Count > size);
			Assert.Contains("Sound: POP_Brust_02", s);
			Assert.Contains("Sound: ZoneAlert", s);
			Assert.Contains("ZoneMessage: The zone is shrinking!", s);
			Assert.True(Zone.Instance.Radius < 40);
			Assert.True(units.UnitsCountLimit < 80);
			Assert.Equal(5, Regex.Matches(s, @"^Score(\(Clone\))?: \d+$", RegexOptions.Multiline).Count);
			Assert.Contains("Timer: 0:01\nKills: 0\nAlive: 5\n", s);
			Assert.DoesNotContain("UnderAttack", s);

			// A creep on its way to a path point reaches it and goes on to a linked one.
			Unit creep = units.Units.First(u => u.Crowd == null && u.MoveTarget && (u.Position - (Vector2)u.MoveTarget.position).magnitude > 4);
			Transform point = creep.MoveTarget;
			float distance = (creep.Position - (Vector2)point.position).magnitude;
			Session.Play("wait 0.5");
			Assert.True((creep.Position - (Vector2)point.position).magnitude < distance - 1);
			Session.Play("wait 2");
			Assert.NotSame(point, creep.MoveTarget);
			Assert.Equal(12, (point.position - creep.MoveTarget.position).magnitude, 3);

			// A unit left outside the zone is killed.
			Unit outside = units.Units.First(u => u.Crowd == null);
			outside.Position = (Vector2)Zone.Instance.transform.position + new Vector2(Zone.Instance.Radius + 5, 0);
			Session.Play("wait 0.3");
			Assert.True(outside == null);

			// A bot's crowd next to the leader: both shoot, units die, the vignette shows.
			CrowdController.Crowd bot = Bot;
			Unit[] fighters = Local.Units.Concat(bot.Units).ToArray();
			bot.Master.Position = leader.Position + new Vector2(2, 0);
			s = Session.Play("wait 0.1", "screen");
			Assert.Contains("Sound: Shoot", s);
			Assert.Contains("UnderAttack: Under attack!", s);
			Assert.DoesNotContain("ZoneMessage", s);
			Session.Play("wait 1");
			Assert.Contains(fighters, u => u == null);

			// The zone's next step, 10 s after the first, lowers the cap again with the popup.
			int cap = units.UnitsCountLimit;
			s = Session.Play("wait 5", "screen");
			Assert.Contains("ZoneMessage: The zone is shrinking!", s);
			Assert.True(units.UnitsCountLimit < cap);
		}

		[Fact]
		public void AbilityChargesIsUsedByTheButtonHintedTakenFromBonusesAndEachPerkWorks()
		{
			Menu();
			CrowdController.Crowd crowd = Local;
			float charge = crowd.AbilityCharge;
			string s = Session.Play("wait 7", "tap Start", "screen");
			Assert.True(charge < 0.5f && crowd.AbilityCharge == 1);
			Assert.Equal("Speed", crowd.Ability.name);
			Assert.Contains("[Ability]\nAbilityDescription: Speed up\n", s);
			Assert.Contains("AbilityHint: Tap to use your ability", s);

			Unit master = crowd.Master;
			s = Session.Play("tap Ability", "screen");
			Assert.Contains("Sound: ELECTRIC Power Up 01", s);
			Assert.Contains("[Ability] (disabled)", s);
			Assert.DoesNotContain("AbilityHint", s);
			Assert.Equal(1, PlayerStatistics.Instance.Get(PlayerStatistics.ParamType.AbilityUsed));
			Assert.Equal(7.5f, master.MoveSpeed);
			s = Session.Play("wait 5", "screen");
			Assert.Equal(5f, master.MoveSpeed);
			Assert.Null(crowd.Ability);
			Assert.DoesNotContain("[Ability]", s);

			// The leader walks onto the Radius bonus (at 24, -12) and takes its perk, then turns to the centre.
			Assert.Equal(new Vector2(24, 12), master.Position);
			s = Session.Play("drag TouchPad 0 -300", "wait 4.5", "screen", "release TouchPad", "drag TouchPad -300 150");
			Assert.Equal("Radius", crowd.Ability.name);
			Assert.Contains("[Ability] (disabled)\nAbilityDescription: Longer reach\n", s);

			// Each perk while it runs (a short charge), and after.
			foreach (var (perk, value, during, after) in new (string, Func<float>, float, float)[]
			{
				("Crowd", () => crowd.Count, Mathf.RoundToInt(crowd.Count * 1.5f) + 2, 25),
				("Ghost", () => crowd.Units.Select(u => u.gameObject.layer).Distinct().Single(), Layers.UnitNoclip, Layers.Unit),
				("Invisible", () => crowd.Units.Select(u => u.gameObject.layer).Distinct().Single(), Layers.UnitInvisible, Layers.Unit),
				("Radius", () => master.Area.radius, 4.5f, 3),
				("Rage", () => master.HitPeriod, 0.25f, 0.5f),
			})
			{
				crowd.Ability = Resources.Load<Perk>("Perks/" + perk);
				crowd.AbilityCharge = 0.05f;
				crowd.IsAbilityInUse = true;
				Assert.True(during == value(), perk);
				Session.Play("wait 0.3");
				Assert.True(after == value() && !crowd.IsAbilityInUse, perk);
			}

			// The bomb goes off after the perk's duration and pushes the units around it.
			crowd.Ability = Resources.Load<Perk>("Perks/Bomb");
			crowd.IsAbilityInUse = true;
			PerkSpawnBomb bomb = master.GetComponentInChildren<PerkSpawnBomb>();
			Assert.NotNull(bomb);
			Session.Play("wait 4.9");
			Assert.DoesNotContain(crowd.Units, u => u.Body.velocity.magnitude > 15);
			while (bomb != null)
			{
				Session.Play("wait 0.02");
			}
			Assert.Contains(crowd.Units, u => u.Body.velocity.magnitude > 15);

			// Switched on with no perk, the ability is not in use and charges again.
			crowd.Ability = null;
			crowd.IsAbilityInUse = true;
			float spent = crowd.AbilityCharge;
			Session.Play("wait 0.1");
			Assert.True(!crowd.IsAbilityInUse && crowd.AbilityCharge > spent);
		}

		[Fact]
		public void KillingABotsLeaderShowsAPopupNamingIt()
		{
			Menu("tap Start", "wait 1");
			// A bot's leader without followers is put next to the local crowd, which shoots it.
			CrowdController.Crowd bot = Bot;
			foreach (Unit unit in bot.Units.Where(u => !u.IsMaster).ToArray())
			{
				UnitsController.Instance.Kill(unit);
			}
			bot.Master.Position = Local.Master.Position + new Vector2(2, 0);
			// It recruits a unit while the shot flies; the unit dies with it.
			Session.Play("wait 0.1");
			bot.Add(UnitsController.Instance.Get(true));
			string s = Session.Play("wait 0.5", "screen");
			Assert.Equal(0, bot.Count);
			string color = ColorUtility.ToHtmlStringRGB(bot.Player.User.Skin.Color);
			Assert.Contains($"KillMessage: You killed <color=#{color}>{bot.Player.User.Name}</color>", s);
			Assert.Contains("Kills: 1", s);
			Assert.DoesNotContain("KillMessage", Session.Play("wait 2", "screen"));
			// The next match counts its own kills.
			Assert.Contains("Kills: 0", Session.Play("tap Restart", "wait 1", "tap Start", "screen"));
		}

		[Fact]
		public void LeavingTheZoneLosesWithTheLeaderboardRowAndTheRewardByPlace()
		{
			string s = Menu("type Nickname Alice", "tap Start", "drag TouchPad 0 300", "wait 8", "screen");
			Assert.Equal(GameModeController.Outcome.LoseWithZone, GameModeController.Instance.GameResult);
			// The crowds still alive rank above the dead local one; the reward is the place's.
			int place = int.Parse(Regex.Match(s, @"Place: (\d)").Groups[1].Value);
			int reward = new[] { 100, 80, 60, 50, 40 }[place - 1];
			Assert.True(place > CrowdController.Instance.AliveCount);
			Assert.Contains($"Place: {place}\nNickname: Alice\nKills: 0\nScore: 0\nRowExperience: {reward}\nTitle: The zone got you\nReward: {reward}\n[Continue]", s);
			Assert.Equal(reward, Users.Instance.Local[Users.Score.Experience]);
		}

		[Fact]
		public void ContinueShowsTheRankUpThenTheUnlockedSkinAndKindThenRestartsWithAnAd()
		{
			Menu();
			// 10 experience before the match: the reward for any place reaches rank 2.
			Users.Instance.Local[Users.Score.Experience] = 10;
			Session.Play("tap Start", "drag TouchPad 0 300", "wait 8");
			string s = Session.Play("tap Continue", "screen");
			Assert.Contains("NewRank: 2\nRewardTitle: New rank!\n[OK]", s);
			s = Session.Play("tap OK", "screen");
			Assert.Contains("RewardTitle: New skin!\n[OK]", s);
			Assert.True(Users.Instance.Local.IsOwned(Resources.Load<Data.Skins.Skin>("Skins/SoldierBlue")));
			s = Session.Play("tap OK", "screen");
			Assert.Contains("RewardTitle: New kind!\n[OK]", s);
			Assert.True(Users.Instance.Local.IsOwned(Resources.Load<Data.Skins.Skin>("Skins/NinjaBlack")));
			s = Session.Play("tap OK", "screen");
			Assert.Contains("MoPub: interstitial shown", s);
			Assert.Contains("LoadingProgress:", s);
			s = Session.Play("wait 1", "screen");
			Assert.DoesNotContain("LoadingProgress", s);
			Assert.Contains("Rank: 2\n", s);
			Assert.Contains("[Start]", s);
		}
	}
}
