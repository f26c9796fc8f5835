/*
 * Builds the match scene in code. A World tree holds the gameplay controllers, effects, zone, path
 * grid, bonuses and camera, and a HUD tree holds every screen, each starting hidden. Prefab
 * objects come from Engine.NewPrefab and are handed to the components that use them, while scene
 * objects come from Make, Add, Label and Button. Components are wired by chained Set calls that
 * return the same component. The path grid is built before the bonuses because every bonus is
 * placed on one of its points.
 */
using System;
using Data;
using Dordevel;
using Dordevel.UI;
using Gameplay;
using Gameplay.Apocalypses;
using Gameplay.Bonuses;
using Gameplay.Paths;
using Gameplay.Units;
using InputWrapper;
using UI;
using UI.Gameplay;
using UI.Screens;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes.SceneBuilder;

namespace Scenes
{
	/// <summary>
	/// Scene 1: the world of the match and the HUD with its screens, rebuilt on each restart.
	/// </summary>
	public static class GameScene
	{
		/// <summary>
		/// The grid is PathsSize by PathsSize points, spaced PathsStep world units apart. With 5
		/// and 12, the points span -24 to 24 on both axes.
		/// </summary>
		private const int PathsSize = 5;
		private const float PathsStep = 12;
		/// <summary>
		/// Each name loads the Perk asset at Resources "Perks/&lt;name&gt;" and makes one bonus.
		/// While PathsSize is 5, the placement in BuildWorld allows at most ten names, because an
		/// eleventh would index row 5 of the grid.
		/// </summary>
		private static readonly string[] perks = { "Speed", "Ghost", "Invisible", "Crowd", "Radius", "Bomb", "Rage" };

		public static void Build()
		{
			// The world is built before the HUD, and both roots are activated only once both trees
			// exist, the world first.
			GameObject world = BuildWorld();
			GameObject hud = BuildHud();
			world.SetActive(true);
			hud.SetActive(true);
		}

		/// <summary>
		/// The asset that the SpawnObject perk names.
		/// </summary>
		public static GameObject PerkBomb()
		{
			GameObject bomb = Engine.NewPrefab("PerkBomb");
			bomb.AddComponent<PerkSpawnBomb>();
			return bomb;
		}

		#region World

		private static GameObject BuildWorld()
		{
			GameObject world = Root("World");
			Transform root = world.transform;

			// All the match controllers share one Gameplay object. UnitsController and
			// InputController are added separately because each needs a prefab set on it.
			GameObject gameplay = Make("Gameplay", root, typeof(GameModeController), typeof(GameplayController), typeof(PlayersController), typeof(CrowdController));
			// The strings given to Set are serialized field names, as "directionProviders" is
			// InputController's array, so renaming a field means changing its string here too.
			gameplay.AddComponent<UnitsController>().Set("unitPrefab", UnitPrefab());
			// Only the touch pad is listed, so index 0 is the one prefab InputController can hand
			// out; any other index gives null.
			gameplay.AddComponent<InputController>().Set("directionProviders", new InputDirectionProvider[] { TouchPadPrefab() });

			// Sparks is a child of Explosion, and Explosion is passed as the root of the explosion
			// particles.
			ParticleSystem explosion = Add<ParticleSystem>("Explosion", root);
			Add<ParticleSystem>("Sparks", explosion.transform);
			ParticleSystem projectiles = Add<ParticleSystem>("Projectiles", root);
			projectiles.main.startLifetime = 0.4f;
			// DamageUp and SpeedTrail are prefabs rather than scene objects, and FXController
			// receives their components, not the GameObjects.
			GameObject damageUp = Engine.NewPrefab("DamageUp");
			damageUp.AddComponent<ParticleSystem>();
			GameObject speedTrail = Engine.NewPrefab("SpeedTrail");
			speedTrail.AddComponent<TrailRenderer>();
			gameplay.AddComponent<FXController>()
				.Set("scoreParticles", Add<ParticleSystem>("ScoreParticles", root))
				.Set("explosionParticlesRoot", explosion)
				.Set("projectiles", projectiles)
				.Set("flashParticles", Add<ParticleSystem>("Flash", root))
				.Set("damageUpParticlesPrefab", damageUp.GetComponent<ParticleSystem>())
				.Set("speedTrailPrefab", speedTrail.GetComponent<TrailRenderer>());

			// The zone's view and particles are children of the Zone object, and all of its tuning
			// numbers are set here in code.
			GameObject zone = Make("Zone", root);
			zone.AddComponent<Zone>()
				.Set("view", Make("ZoneView", zone.transform).transform)
				.Set("particles", Add<ParticleSystem>("ZoneParticles", zone.transform))
				.Set("radiusInitial", 40f)
				.Set("radiusFinal", 12f)
				.Set("duration", 60f)
				.Set("iterationsCount", 6);

			// The grid must exist before the bonuses, which take their positions from its points.
			PathPoint[,] points = BuildPaths(root);

			Transform bonuses = Make("Bonuses", root).transform;
			for (int i = 0; i < perks.Length; i++)
			{
				GameObject bonus = Make("Bonus_" + perks[i], bonuses);
				// Bonus i sits on column i % 5 and row 1 + (i / 5) * 2, using integer division.
				// Indices 0 to 4 take row 1, so Speed lands at (-24, -12). Indices 5 and 6 take
				// row 3, so Bomb lands at (-24, 12) and Rage at (-12, 12).
				bonus.transform.position = points[i % PathsSize, 1 + i / PathsSize * 2].transform.position;
				// The collider is a trigger, so units overlap bonuses instead of bouncing off
				// them.
				bonus.AddComponent<CircleCollider2D>().isTrigger = true;
				bonus.AddComponent<BonusTakeAbility>()
					.Set("view", Make("View", bonus.transform))
					.Set("ability", Resources.Load<Perk>("Perks/" + perks[i]));
			}
			// BonusesController is added only after every bonus child exists.
			bonuses.gameObject.AddComponent<BonusesController>();

			GameObject camera = Make("Main Camera", root, typeof(Camera));
			camera.AddComponent<GameplayCamera>();
			return world;
		}

		private static PathPoint[,] BuildPaths(Transform root)
		{
			GameObject paths = Make("Paths", root);
			PathPoint[,] points = new PathPoint[PathsSize, PathsSize];
			for (int x = 0; x < PathsSize; x++)
			{
				for (int y = 0; y < PathsSize; y++)
				{
					points[x, y] = Add<PathPoint>($"PathPoint_{x}_{y}", paths.transform);
					// PathsSize / 2 is integer division and gives 2, so point (0, 0) sits at (-24,
					// -24, 0) and point (2, 2) at the origin. The whole grid lies in the z = 0
					// plane.
					points[x, y].transform.position = new Vector3(x - PathsSize / 2, y - PathsSize / 2) * PathsStep;
				}
			}
			// Each point links to its neighbours across and down the grid.
			for (int x = 0; x < PathsSize; x++)
			{
				for (int y = 0; y < PathsSize; y++)
				{
					// The edge checks keep links inside the grid: a corner gets 2 links, a side
					// point 3 and an inner point 4. Each link is also added from the other end, so
					// every link runs both ways.
					var links = new System.Collections.Generic.List<PathPoint>();
					if (x > 0) links.Add(points[x - 1, y]);
					if (x < PathsSize - 1) links.Add(points[x + 1, y]);
					if (y > 0) links.Add(points[x, y - 1]);
					if (y < PathsSize - 1) links.Add(points[x, y + 1]);
					points[x, y].Set("links", links.ToArray());
				}
			}
			// PathsController is added after all 25 points exist, because its Awake collects the
			// PathPoint children once and never looks again.
			paths.AddComponent<PathsController>();
			return points;
		}

		private static Unit UnitPrefab()
		{
			GameObject unit = Engine.NewPrefab("Unit");
			unit.layer = Layers.Unit;
			unit.AddComponent<Rigidbody2D>();
			// The unit has two circle colliders: a solid body of radius 0.5 and a trigger area of
			// radius 3 around it.
			unit.AddComponent<CircleCollider2D>().radius = 0.5f;
			CircleCollider2D area = unit.AddComponent<CircleCollider2D>();
			area.radius = 3;
			area.isTrigger = true;
			GameObject view = Make("View", unit.transform, typeof(Renderer));
			view.AddComponent<UnitView>().Set("view", view.GetComponent<Renderer>());
			unit.AddComponent<UnitControllerAICreep>();
			return unit.GetComponent<Unit>();
		}

		/// <summary>
		/// A prefab of the HUD: laid out by a RectTransform.
		/// </summary>
		private static GameObject UiPrefab(string name)
		{
			GameObject prefab = Engine.NewPrefab(name);
			// In Unity, adding a RectTransform replaces the object's Transform, so the prefab can
			// be laid out inside a canvas.
			prefab.AddComponent<RectTransform>();
			return prefab;
		}

		private static InputDirectionProvider TouchPadPrefab()
		{
			GameObject provider = UiPrefab("TouchPadProvider");
			InputProviderUI input = provider.AddComponent<InputProviderUI>();
			// The TouchPad child is pointed back at the provider on the root, and that provider is
			// what InputController receives.
			Add<InputUITouchPad>("TouchPad", provider.transform).Set("inputProvider", input);
			return input;
		}

		#endregion

		#region HUD

		private static GameObject BuildHud()
		{
			GameObject hud = Root("HUD");
			hud.AddComponent<HUDController>();
			Transform root = hud.transform;
			BuildMainMenu(Screen<MainMenuScreen>("MainMenuScreen", root));
			BuildSkins(Screen<SkinsScreen>("SkinsScreen", root));
			BuildOptions(Screen<OptionsPopup>("OptionsPopup", root));
			BuildIntro(Screen<IntroPopup>("IntroPopup", root));
			BuildGameplay(Screen<GameplayScreen>("GameplayScreen", root));
			BuildFinish(Screen<FinishScreen>("FinishScreen", root));
			BuildReward(Screen<RewardPopup>("RewardPopup", root));
			// KillPopup and ZonePopup need only a label each, so they are filled in place rather
			// than by a Build method.
			KillPopup kill = Screen<KillPopup>("KillPopup", root);
			kill.Set("message", Label("KillMessage", kill.transform));
			Label("ZoneMessage", Screen<ZonePopup>("ZonePopup", root).transform, "zone_popup");
			return hud;
		}

		/// <summary>
		/// Screens start hidden; ScreenController shows them.
		/// </summary>
		private static T Screen<T>(string name, Transform root) where T : AbstractScreen
		{
			T screen = Add<T>(name, root);
			// Deactivating the GameObject also stops the screen's Update until something shows it.
			screen.gameObject.SetActive(false);
			return screen;
		}

		private static void BuildMainMenu(MainMenuScreen menu)
		{
			Transform root = menu.transform;
			InputField nickname = Add<InputField>("Nickname", root);
			// The input field draws its text through the NicknameText label, which is made as its
			// child.
			nickname.textComponent = Label("NicknameText", nickname.transform);
			UserStats stats = Add<UserStats>("UserStats", root)
				.Set("rank", Label("Rank", root))
				.Set("vacantExperience", Label("Experience", root))
				.Set("rankProgress", Add<Slider>("RankProgress", root));
			Text topScore = Label("TopScore", root);
			// TopScore sits on its own label and writes into it.
			topScore.gameObject.AddComponent<TopScore>().Set("scoreLabel", topScore);
			menu.Set("nicknameField", nickname).Set("userStats", stats);
			Button("Skins", root, menu.ShowSkins);
			Button("Options", root, menu.ShowOptions);
			Button("Start", root, menu.StartGame);
		}

		private static void BuildSkins(SkinsScreen skins)
		{
			Transform root = skins.transform;
			GridLayoutGroup grid = Add<GridLayoutGroup>("SkinButtons", root);
			grid.constraintCount = 3;
			SkinButton button = Add<SkinButton>("Skin", grid.transform);
			button.Set("view", Add<RawImage>("Preview", button.transform)).Set("infoText", Label("Condition", button.transform));
			// The ToggleGroup is put on the grid and assigned to the button's Toggle, so at most
			// one toggle in that group is on at a time.
			button.GetComponent<Toggle>().group = grid.gameObject.AddComponent<ToggleGroup>();
			Transform places = Make("SkinPlaces", root).transform;
			SkinPlace place = Add<SkinPlace>("SkinPlace", places);
			// The preview place holds a UnitView sized 2 by 2.
			place.Set("view", Add<UnitView>("View", place.transform)).Set("size", new Vector2(2, 2));
			GameObject info = Make("SkinInfo", root);
			skins.Set("skinButtonsPlace", grid.transform)
				.Set("skinCameraPlace", places)
				.Set("skinInfoRoot", info)
				.Set("skinInfoMessage", Label("SkinCondition", info.transform))
				.Set("skinInfoProgress", Add<Slider>("SkinProgress", info.transform))
				.Set("skinInfoCount", Label("SkinCount", info.transform))
				.Set("skinsGrid", grid)
				.Set("confirmButton", Button("Confirm", root, skins.ConfirmChanges))
				.Set("cameraOffset", new Vector3(0, -2, -10));
			Button("Back", root, skins.OnBackPressed);
		}

		private static void BuildOptions(OptionsPopup options)
		{
			Transform root = options.transform;
			// Each pair is a setting name and its handler. For "sound", the loop makes a Sound
			// button whose SoundLabel child fills soundLabel and whose own Image fills
			// soundGraphic.
			var switches = new (string, UnityAction)[] { ("sound", options.SwitchSound), ("music", options.SwitchMusic), ("vibration", options.SwitchVibration) };
			foreach ((string setting, UnityAction onClick) in switches)
			{
				string name = LocalizeText.FirstLetterToUpper(setting);
				Button button = Button(name, root, onClick);
				options.Set(setting + "Label", Label(name + "Label", button.transform))
					.Set(setting + "Graphic", button.gameObject.AddComponent<Image>());
			}
			options.Set("colorEnabled", new Color(0.3f, 0.8f, 0.3f)).Set("colorDisabled", new Color(0.5f, 0.5f, 0.5f));
			Button("Language", root, options.SwitchLanguage);
			Button("Intro", root, options.ShowIntro);
			Button consent = Button("Consent", root);
			// Consent and Example have no popup method, so each button calls a component added
			// onto the button itself.
			consent.onClick.AddListener(consent.gameObject.AddComponent<ConsentButton>().ShowConsentDialog);
			Button example = Button("Example", root);
			example.onClick.AddListener(example.gameObject.AddComponent<Example>().ToggleLanguage);
			Button("Close", root, options.OnBackPressed);
		}

		private static void BuildIntro(IntroPopup intro)
		{
			// Three slides are built, Slide1 to Slide3, with text keys intro_slide_1 to
			// intro_slide_3.
			IntroSlide[] slides = new IntroSlide[3];
			for (int i = 0; i < slides.Length; i++)
			{
				slides[i] = Add<IntroSlide>("Slide" + (i + 1), intro.transform);
				// The Show animation of each slide gets an event at 0.5 that calls NotifyShown.
				slides[i].GetComponent<Animator>().AddEvent("Show", 0.5f, nameof(IntroSlide.NotifyShown));
				Label("SlideText", slides[i].transform, "intro_slide_" + (i + 1));
			}
			intro.Set("slides", slides);
			Button("Next", intro.transform, intro.ShowNext);
		}

		private static void BuildGameplay(GameplayScreen screen)
		{
			Transform root = screen.transform;
			ScoresBar scores = Add<ScoresBar>("Scores", root);
			Label("Score", scores.transform);
			Text timer = Label("Timer", root);
			Text kills = Label("Kills", root);
			Text alive = Label("Alive", root);
			Vignette vignette = Add<Vignette>("Vignette", root);
			GameObject overlay = Label("UnderAttack", vignette.transform, "under_attack").gameObject;
			// Timer, KillsCount and AliveCount each sit on the label they write to, and the
			// UnderAttack label becomes the vignette's overlay.
			screen.Set("scoresBar", scores)
				.Set("marks", BuildMarks(root))
				.Set("timer", timer.gameObject.AddComponent<UI.Gameplay.Timer>().Set("time", timer))
				.Set("killsCount", kills.gameObject.AddComponent<KillsCount>().Set("count", kills))
				.Set("aliveCount", alive.gameObject.AddComponent<AliveCount>().Set("count", alive))
				.Set("vignette", vignette.Set("overlay", overlay));

			Button ability = Add<Button>("Ability", root);
			ability.gameObject.AddComponent<AbilityButton>()
				.Set("progress", Add<Image>("AbilityProgress", ability.transform))
				.Set("icon", Add<Image>("AbilityIcon", ability.transform))
				.Set("description", Label("AbilityDescription", ability.transform).gameObject.AddComponent<LocalizeText>());
			GameObject hintView = Label("AbilityHint", Make("Hint", root).transform, "ability_hint").gameObject;
			// AbilityHint goes on the Hint object, which is the label's parent, and is given both
			// the ability button and the label.
			hintView.transform.parent.gameObject.AddComponent<AbilityHint>().Set("abilityButton", ability).Set("view", hintView);
			Add<InputUISpawner>("Input", root);
			Button("Restart", root, screen.RestartLevel);
		}

		private static HUDMarks BuildMarks(Transform root)
		{
			// Three mark prefabs are made: a direction mark, an out-of-view arrow for players, and
			// a bonus mark whose Arrow child is both rotated and shown.
			GameObject direction = UiPrefab("DirectionMark");
			direction.AddComponent<PlayerDirectionMark>().Set("graphic", direction.AddComponent<Image>());
			GameObject outOfView = UiPrefab("PlayerMark");
			Image arrow = outOfView.AddComponent<Image>();
			outOfView.AddComponent<PlayerOutOfViewMark>().Set("graphic", arrow).Set("canvasRenderer", arrow.GetComponent<CanvasRenderer>());
			GameObject bonus = UiPrefab("BonusMark");
			Image bonusArrow = Add<Image>("Arrow", bonus.transform);
			bonus.AddComponent<BonusOutOfViewMark>()
				.Set("rotateTransform", bonusArrow.GetComponent<RectTransform>())
				.Set("visibleObjects", new[] { bonusArrow.gameObject })
				.Set("icon", Add<Image>("Icon", bonus.transform));
			// Other players get both the direction and the out-of-view mark, while the local
			// player gets only the direction mark. The same direction prefab serves both arrays.
			return Add<HUDMarks>("Marks", root)
				.Set("playerInfoPrefabs", new HUDMarks.PlayerMarkBehaviour[] { direction.GetComponent<PlayerDirectionMark>(), outOfView.GetComponent<PlayerOutOfViewMark>() })
				.Set("localPlayerInfoPrefabs", new HUDMarks.PlayerMarkBehaviour[] { direction.GetComponent<PlayerDirectionMark>() })
				.Set("bonusMarkPrefab", bonus.GetComponent<BonusOutOfViewMark>());
		}

		private static void BuildFinish(FinishScreen finish)
		{
			Transform root = finish.transform;
			Transform leaderboard = Make("Leaderboard", root).transform;
			// A single leaderboard row is built with every cell. Its graphics array is empty, and
			// the row's own Image serves as its panel.
			LeaderboardRow row = Add<LeaderboardRow>("Row", leaderboard);
			Transform cells = row.transform;
			row.Set("badge", Add<Image>("Badge", cells))
				.Set("place", Label("Place", cells))
				.Set("nickname", Label("Nickname", cells))
				.Set("kills", Label("Kills", cells))
				.Set("score", Label("Score", cells))
				.Set("experience", Label("RowExperience", cells))
				.Set("aliveVisible", Make("Alive", cells))
				.Set("deadVisible", Make("Dead", cells))
				.Set("graphics", new Graphic[0])
				.Set("colorLocalPlayer", new Color(1f, 0.9f, 0.3f))
				.Set("panel", row.gameObject.AddComponent<Image>());
			finish.Set("title", Label("Title", root).gameObject.AddComponent<LocalizeText>())
				.Set("leaderboardPlace", leaderboard)
				.Set("rewardExperience", Label("Reward", root))
				.Set("loseVisible", Make("LoseVisible", root))
				.Set("winVisible", Make("WinVisible", root));
			Button("Continue", root, finish.OnBackPressed);
		}

		private static void BuildReward(RewardPopup reward)
		{
			Transform root = reward.transform;
			// The rank reward and the skin reward are separate children: one holds the new rank
			// label, the other a UnitView of the skin.
			GameObject rank = Make("RankReward", root);
			GameObject skin = Make("SkinReward", root);
			reward.Set("title", Label("RewardTitle", root).gameObject.AddComponent<LocalizeText>())
				.Set("rankReward", rank)
				.Set("rank", Label("NewRank", rank.transform))
				.Set("skinReward", skin)
				.Set("unitView", Add<UnitView>("SkinView", skin.transform));
			Button("OK", root, reward.OnBackPressed);
		}

		#endregion
	}
}
