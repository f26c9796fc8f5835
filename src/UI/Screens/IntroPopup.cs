/*
 * Runs the tutorial slideshow. Show resets progress and schedules the first slide, and each slide
 * reports back once shown, which schedules the next one after autoShowDelay. When every slide has
 * reported, the next advance raises the saved show count and closes through the base back
 * handling. Back presses and the public ShowNext advance right away.
 */
using System.Collections.Generic;
using UnityEngine;
using Dordevel;
using Dordevel.Helpers.Extensions;
using Dordevel.UI;

namespace UI.Screens {
	public class IntroPopup : AbstractPopup {
		/// <summary>
		/// SavePrefs key for the completed run count that HUDController checks at startup.
		/// </summary>
		const string keyShowCount = "IntroPopup_ShowCount";
		public static int ShowCount {
			get {
				return SavePrefs.GetInt(keyShowCount);
			}
			set {
				SavePrefs.SetInt(keyShowCount, value);
			}
		}

		[SerializeField] private IntroSlide[] slides = null;
		[SerializeField, Range(0f, 10f)] private float autoShowDelay = 1f;

		private readonly HashSet<IntroSlide> shownSlides = new HashSet<IntroSlide>();
		private int slideIndex;

		public override void Show(object[] args = null) {
			base.Show(args);

			slideIndex = 0;
			shownSlides.Clear();

			// Each slide keeps one listener, however often the intro is shown.
			foreach (IntroSlide slide in slides) {
				slide.OnShown.RemoveListener(OnShown);
				slide.OnShown.AddListener(OnShown);
			}

			Invoke(nameof(ShowNext), 0.25f);

			Dictionary<string, object> param = new Dictionary<string, object> {
				{ "show_count", ShowCount }
			};

			// A bool first argument is logged as forced: HUDController passes false and
			// OptionsPopup passes true.
			if (args != null && args.Length > 0 && args[0] is bool forced) {
				param.Add("forced", forced);
			}

			Amplitude.Instance.logEvent("tutor_show", param);
		}

		public void ShowNext() {
			// Clears any pending auto-advance, so a manual press and the timer cannot both
			// advance.
			CancelInvoke();
			if (shownSlides.Count == slides.Length) {
				ShowCount++;
				Amplitude.Instance.addUserProperty("tutor_show_count", 1);
				base.OnBackPressed();
			} else {
				if (slideIndex < slides.Length) {
					// The index moves only once the current slide has reported shown. A press
					// before that shows the same slide again.
					if (shownSlides.Contains(slides[slideIndex])) {
						slideIndex++;
					}
					slides[slideIndex].IsShow = true;
				}
			}
		}

		public override void OnBackPressed() {
			ShowNext();
		}

		private void OnShown(IntroSlide slide) {
			shownSlides.Add(slide);
			Amplitude.Instance.logEvent("tutor_show_slide", new Dictionary<string, object>{
				{ "slide", shownSlides.Count }
			});

			// The last slide gets no timer, so closing waits for a press or a ShowNext call.
			if (shownSlides.Count != slides.Length) {
				Invoke(nameof(ShowNext), autoShowDelay);
			}
		}
	}
}
