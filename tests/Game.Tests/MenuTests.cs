/*
 * Plays the menu's features through the console device and checks both the printed output and the
 * live game objects, including what is still there after a relaunch. Each test begins a run with
 * Session.Launch or Session.Start, sends further console actions with Session.Play and searches
 * the text that comes back. Relaunch starts again on the kept data, so the second half of many
 * tests checks what PlayerPrefs saved. Match and Finish are shared action scripts, Lines builds
 * multi-line expectations and With scopes an environment variable to one block.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Data;
using Gameplay;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The menu's features and what lasts across runs, played on the console device.
	/// </summary>
	public class MenuTests
	{
		/// <summary>
		/// The tints that a switch's Image shows when on and when off, as OptionColours reads them.
		/// </summary>
		private static readonly Color On = new Color(0.3f, 0.8f, 0.3f), Off = new Color(0.5f, 0.5f, 0.5f);
		/// <summary>
		/// Starts a match and waits 20 s, which is long enough for it to end: after one Match, the
		/// statistics test sees GameOver: 1.
		/// </summary>
		private static readonly string[] Match = { "tap Start", "drag TouchPad 0 300", "wait 20" };
		/// <summary>
		/// A first match, through its three reward popups, to the restart and its interstitial.
		/// </summary>
		private static readonly string[] Finish = Match.Concat(new[] { "tap Continue", "tap OK", "tap OK", "tap OK" }).ToArray();

		/// <summary>
		/// The next launch in the same data folder; the consent answer is kept.
		/// </summary>
		private static string Relaunch(params string[] actions) => Session.Start(true, new[] { "wait 1" }.Concat(actions).ToArray());

		/// <summary>
		/// Joins with Environment.NewLine, so a single Contains checks that the lines appear
		/// consecutively and in this order.
		/// </summary>
		private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

		/// <summary>
		/// The variable holds the value only while run executes; finally restores the old value
		/// even when an assertion throws, and a null old value removes the variable again, so later
		/// tests don't see it.
		/// </summary>
		private static void With(string variable, string value, Action run)
		{
			string old = Environment.GetEnvironmentVariable(variable);
			Environment.SetEnvironmentVariable(variable, value);
			try { run(); }
			finally { Environment.SetEnvironmentVariable(variable, old); }
		}

		[Fact]
		public void ConsentButtonIsShownToEuUsersOnlyAsksAgainAndKeepsTheAnswer()
		{
			// Without EU_USER, the options have no Consent button.
			Assert.DoesNotContain("[Consent]", Session.Launch("tap Options", "screen"));
			With("EU_USER", "1", () =>
			{
				Assert.Contains("[Consent]", Session.Launch("tap Options", "screen"));
				// Asking again shows the policy dialog, and answering no is reported as False when
				// the policy closes.
				string asked = Session.Play("tap Consent", "consent no");
				Assert.Contains("Consent dialog: https://docs.google.com/document/d/POLICY_DOCUMENT_ID_1/edit", asked);
				Assert.Contains("On policy close: False", asked);
				// The relaunch keeps the answer: no dialog appears, yet the stored False is
				// reported again.
				string next = Relaunch();
				Assert.DoesNotContain("Consent dialog", next);
				Assert.Contains("On policy close: False", next);
			});
		}

		[Fact]
		public void AdPricesAreDownloadedFromTheServerCachedAndGivenToTheInterstitialThatLoads()
		{
			// The server lists each placement as ad unit|network|price, with entries split by
			// semicolons.
			using (var server = new PriceServer("INTERSTITIAL_AD_UNIT_ID|AdMob|1.5;INTERSTITIAL_AD_UNIT_ID|Unity|0.7"))
			{
				Session.Start();
				Assert.Equal("GET http://db.placements.example/api/getPlacementsPrice/com.dordevel.crowdbattle/google_play -> 200 OK", server.NextLine());
				// The download completes on the frame after the reply comes back, in real time.
				MopubReceiver receiver = UnityEngine.Object.FindObjectOfType<MopubReceiver>();
				// Polls at most 500 times with 10 ms sleeps, advancing the game 0.02 s each time,
				// until the receiver has parsed the reply.
				for (int i = 0; i < 500 && receiver.Prices.Length == 0; i++, Thread.Sleep(10)) Session.Play("wait 0.02");
				// Consent lets ads start; the first interstitial loads from the first listed
				// placement, so the receiver picks its 1.5.
				Assert.Contains("OnInterstitialLoaded: INTERSTITIAL_AD_UNIT_ID|AdMob", Session.Play("consent yes", "wait 1"));
				Assert.Equal(1.5f, receiver.InterstitialPrice);
				// The next interstitial is filled by the next network.
				Assert.Contains("OnInterstitialLoaded: INTERSTITIAL_AD_UNIT_ID|Unity", Session.Play(Finish));
				Assert.Equal(0.7f, receiver.InterstitialPrice);
			}
			// The server can't be reached now: the prices kept from the last download hold.
			Relaunch();
			Assert.Equal(1.5f, UnityEngine.Object.FindObjectOfType<MopubReceiver>().InterstitialPrice);
		}

		[Theory]
		[InlineData("yes", "OptIn")]
		[InlineData("no", "OptOut")]
		public void TenjinStartsAfterConsentWithTheTokenOptedByTheAnswerAndForwardsEvents(string answer, string opt)
		{
			// Nothing tagged with the key is printed before consent is answered; yes prints OptIn
			// and no prints OptOut, each directly before Connect.
			Assert.DoesNotContain("Tenjin", Session.Start());
			Assert.Contains(Lines($"Tenjin[TENJIN_API_KEY]: {opt}", "Tenjin[TENJIN_API_KEY]: Connect"), Session.Play("consent " + answer, "wait 1"));
			// Finish shows an interstitial, and that showing is forwarded as an event with the ad
			// unit as its value.
			Assert.Contains("Tenjin[TENJIN_API_KEY]: SendEvent interstitial_shown = INTERSTITIAL_AD_UNIT_ID", Session.Play(Finish));
		}

		[Fact]
		public void LanguageSwitchCyclesTheLanguagesExampleTogglesAndLabelsFollowAcrossRuns()
		{
			Session.Launch("tap Options");
			// Russian changes both the option labels and the intro slide text.
			string russian = Session.Play("tap Language", "screen");
			Assert.Contains("SoundLabel: Звук вкл", russian);
			Assert.Contains("SlideText: Оставайтесь внутри зоны", russian);
			Assert.Contains("SoundLabel: Sound on", Session.Play("tap Language", "screen"));
			Assert.Contains("SoundLabel: Звук вкл", Session.Play("tap Example", "screen"));
			Assert.Contains("SoundLabel: Sound on", Session.Play("tap Example", "screen"));
			// Trace: Language switches English to Russian, Language switches it back, Example
			// switches to Russian and Example back to English; this last tap leaves Russian for
			// the relaunch to show.
			Session.Play("tap Language");
			Assert.Contains("SoundLabel: Звук вкл", Relaunch("tap Options", "screen"));
		}

		[Fact]
		public void NicknameIsShownEditedKeptAndABlankOneFallsBackToAGeneratedNameThatIsKept()
		{
			// A first launch shows a generated name, Player# and four hex digits, and the match
			// shows the same name.
			string generated = GeneratedName(Session.Launch("screen"));
			Assert.Contains("Nickname: " + generated, Session.Play(Match.Append("screen").ToArray()));
			Assert.Contains("NicknameText: " + generated, Relaunch("screen"));
			// A typed nickname replaces it and is kept across the relaunch.
			Assert.Contains("NicknameText: Alice", Session.Play("type Nickname Alice", "screen"));
			Assert.Contains("NicknameText: Alice", Relaunch("screen"));
			// Typing nothing falls back to a generated name, which stays on the next screen and
			// after a relaunch.
			string blank = GeneratedName(Session.Play("type Nickname", "screen"));
			Assert.Contains("NicknameText: " + blank, Session.Play("screen"));
			Assert.Contains("NicknameText: " + blank, Relaunch("screen"));
		}

		private static string GeneratedName(string screen)
		{
			// The optional \r lets the pattern match either newline; on failure the whole screen
			// becomes the assertion message.
			var name = Regex.Match(screen, @"NicknameText: (Player#[0-9A-F]{4})\r?\n");
			Assert.True(name.Success, screen);
			return name.Groups[1].Value;
		}

		[Fact]
		public void RankExperienceProgressAndTopScoreAreShownWithFullAtTheTopRank()
		{
			Assert.Contains(Lines("Rank: 1", "Experience: 0/30", "RankProgress: 0/30", "TopScore: 0"), Session.Launch("screen"));
			PlayerStatistics.Instance.Log(PlayerStatistics.ParamType.ScoreMax, 42);
			// TopScore refreshes on its own within 1.1 s, with no relaunch needed.
			Assert.Contains("TopScore: 42", Session.Play("wait 1.1", "screen"));
			Users.Instance.Local[Users.Score.Experience] = 70;
			// With 70 experience, 30 reaches rank 2 and 40 is left toward that rank's 120, hence
			// 40/120.
			Assert.Contains(Lines("Rank: 2", "Experience: 40/120", "RankProgress: 40/120", "TopScore: 42"), Relaunch("screen"));
			Users.Instance.Local[Users.Score.Experience] = 500;
			// 500 is past the top rank 5, so the text reads FULL and the bar is set to 1/1.
			Assert.Contains(Lines("Rank: 5", "Experience: FULL", "RankProgress: 1/1"), Relaunch("screen"));
		}

		[Fact]
		public void SkinsGridShowsLockedConditionsPreviewsOnTheCrowdAndConfirmsAnOwnedSkin()
		{
			// Matches each skin toggle's line, the template and its clones alike; six matches mean
			// six skins in the grid.
			const string toggle = @"^Skin(\(Clone\))?: ";
			string grid = Session.Launch("tap Skins", "screen");
			Assert.Equal(6, Regex.Matches(grid, toggle, RegexOptions.Multiline).Count);
			Assert.Contains("Condition: Reach rank 2", grid);

			// Skin 3 (NinjaBlack) is locked until rank 2: the player is rank 1 of 2 and Confirm is
			// disabled, yet the crowd already previews it.
			string locked = Session.Play("tap Skin 3", "screen");
			Assert.Contains(Lines("SkinCondition: Reach rank 2", "SkinProgress: 1/2", "SkinCount: 1/2", "[Confirm] (disabled)"), locked);
			Assert.Equal(new[] { "NinjaBlack" }, PreviewedSkins());
			// Skin 6's condition counts robot matches, and none have been played yet.
			Assert.Contains(Lines("SkinCondition: Play 1 matches as robot", "SkinProgress: 0/1"), Session.Play("tap Skin 6", "screen"));

			// Skin 1 is the owned SoldierRed: exactly one toggle is on and Confirm has no
			// (disabled) mark.
			string owned = Session.Play("tap Skin 1", "screen");
			Assert.Single(Regex.Matches(owned, toggle + "on", RegexOptions.Multiline));
			Assert.Matches(@"(?m)^\[Confirm\]\r?$", owned);
			Assert.Equal(new[] { "SoldierRed" }, PreviewedSkins());
			// Held now so the grid's columns can be changed after Confirm and reopening Skins.
			GridLayoutGroup buttons = GameObject.Find("SkinButtons").GetComponent<GridLayoutGroup>();
			// Confirm logs the change with the skin, its kind and its material.
			Assert.Contains("Amplitude: logEvent change_skin {skin: SoldierRed, skin_kind: Soldier, skin_material: SoldierRed}", Session.Play("tap Confirm"));

			// Four columns leave the last row part full: every button's image stays on the atlas.
			buttons.constraintCount = 4;
			Session.Play("tap Skins");
			Assert.All(buttons.GetComponentsInChildren<RawImage>(), i => Assert.True(i.uvRect.y >= 0 && i.uvRect.y + i.uvRect.height <= 1, i.name + " " + i.uvRect.y));
		}

		/// <summary>
		/// The skins that the local crowd's units show, each once.
		/// </summary>
		internal static string[] PreviewedSkins() =>
			CrowdController.Instance.LocalPlayerCrowd.Units.Select(u => u.GetComponentInChildren<UnitView>().Skin.name).Distinct().ToArray();

		[Fact]
		public void OptionsSwitchSoundMusicAndVibrationWithLabelsAndColoursKeptAcrossRuns()
		{
			// At first every switch is on, with its on label and colour.
			Assert.Contains(Lines("[Sound]", "SoundLabel: Sound on", "[Music]", "MusicLabel: Music on", "[Vibration]", "VibrationLabel: Vibration on"), Session.Launch("tap Options", "screen"));
			Assert.All(OptionColours(), c => Assert.Equal(On, c));
			string offLabels = Lines("[Sound]", "SoundLabel: Sound off", "[Music]", "MusicLabel: Music off", "[Vibration]", "VibrationLabel: Vibration off");
			// One tap each turns all three off.
			Assert.Contains(offLabels, Session.Play("tap Sound", "tap Music", "tap Vibration", "screen"));
			Assert.All(OptionColours(), c => Assert.Equal(Off, c));

			// The intro's slides pop with a sound and a vibration: silent now.
			string next = Relaunch("tap Options", "wait 4", "screen");
			Assert.Contains(offLabels, next);
			// The third slide's event proves the wait reached the slides that would otherwise have
			// made sound.
			Assert.Contains("tutor_show_slide {slide: 3}", next);
			Assert.DoesNotContain("Sound: ", next);
			Assert.DoesNotContain("Vibrate: ", next);
			Assert.All(OptionColours(), c => Assert.Equal(Off, c));
		}

		/// <summary>
		/// Each switch's Image colour, looked up by object name, in Sound, Music, Vibration order.
		/// </summary>
		private static Color[] OptionColours() =>
			new[] { "Sound", "Music", "Vibration" }.Select(n => GameObject.Find(n).GetComponent<Image>().color).ToArray();

		[Fact]
		public void IntroShowsItselfUntilCompletedAdvancesSlideBySlideAndOpensFromOptions()
		{
			// A player who has not finished the intro gets it on launch, not forced, with only
			// slide 1 shown so far.
			string first = Session.Launch();
			Assert.Contains("logEvent tutor_show {show_count: 0, forced: False}", first);
			Assert.Contains("tutor_show_slide {slide: 1}", first);
			Assert.DoesNotContain("{slide: 2}", first);
			// Slide 2 follows 1.5 s later.
			Assert.Contains("tutor_show_slide {slide: 2}", Session.Play("wait 1.5"));
			// After 4.5 s more, slide 3 has been shown and Next is on screen.
			string last = Session.Play("wait 1.5", "wait 3", "screen");
			Assert.Contains("tutor_show_slide {slide: 3}", last);
			Assert.Contains("[Next]", last);
			// Next closes the intro and adds one to the showing count in the user property.
			string closed = Session.Play("tap Next", "screen");
			Assert.Contains("addUserProperty tutor_show_count + 1", closed);
			Assert.DoesNotContain("[Next]", closed);

			// Options' Intro reopens it forced, with the count now 1; 6 s shows each of the three
			// slides exactly once and ends on Next.
			string forced = Session.Play("tap Options", "tap Intro", "wait 6", "screen");
			Assert.Contains("logEvent tutor_show {show_count: 1, forced: True}", forced);
			Assert.All(new[] { 1, 2, 3 }, n => Assert.Single(Regex.Matches(forced, Regex.Escape($"tutor_show_slide {{slide: {n}}}"))));
			Assert.Contains("[Next]", forced);
			// Once completed, the intro does not open by itself on a later launch.
			string next = Relaunch("wait 2", "screen");
			Assert.DoesNotContain("tutor_show", next);
			Assert.DoesNotContain("[Next]", next);
		}

		[Fact]
		public void StatisticsCountSessionsKeepTheFirstLaunchDayAndCountersAcrossRuns()
		{
			string first = Session.Launch(Match);
			Assert.Contains("logEvent Start Session custom {session: 1}", first);
			// inst_day is the first launch's UTC day, as yyyyMMdd.
			Assert.Contains("setUserProperty inst_day = " + DateTime.UtcNow.ToString("yyyyMMdd"), first);
			Assert.Contains("setUserProperties {GameStart: 1, GameOver: 1, ", first);
			// As if the game had been installed on an earlier day.
			PlayerPrefs.SetString("first_launch", "20200101");

			// The second launch counts session 2, reports the stored day rather than today and
			// adds this match to the kept counters.
			string second = Relaunch(Match);
			Assert.Contains("logEvent Start Session custom {session: 2}", second);
			Assert.Contains("setUserProperty inst_day = 20200101", second);
			Assert.Contains("setUserProperties {GameStart: 2, GameOver: 2, ", second);
			// Both matches used the Soldier kind, so its usage count reads 2.
			Assert.Contains("kind_Soldier_usages: 2}", second);
		}

		[Fact]
		public void RestartShowsTheLoadingOverlayWithProgressAndANoteThenHidesIt()
		{
			Assert.DoesNotContain("LoadingProgress", Session.Launch("tap Start", "screen"));
			// Screens taken right after Restart catch the overlay at more than one progress value,
			// 0.3 and 0.9 among them.
			string loading = Session.Play("tap Restart", "screen", "screen", "screen");
			Assert.Contains("LoadingProgress: 0.3/1", loading);
			Assert.Contains("LoadingProgress: 0.9/1", loading);
			// The note is one of three loading tips.
			Assert.Matches("LoadingNote: (Touch neutral units to recruit them|Stay inside the zone|Use your ability when it is charged)\r?\n", loading);
			// Half a second later, the overlay is gone and the menu's Start is back.
			string done = Session.Play("wait 0.5", "screen");
			Assert.DoesNotContain("LoadingProgress", done);
			Assert.DoesNotContain("LoadingNote", done);
			Assert.Contains("[Start]", done);
		}
	}
}
