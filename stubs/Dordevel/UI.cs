// Stand-in for the maker's SDK: screens and popups of the HUD, switched by ScreenController.
using System;
using System.Collections.Generic;
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Dordevel.UI {
	public class ScreenController : SingletonBehaviour<ScreenController> {
		protected override bool Destroyable => true;

		private AbstractScreen[] screens;
		private readonly List<AbstractScreen> history = new List<AbstractScreen>();
		private readonly List<AbstractScreen> popups = new List<AbstractScreen>();
		private AbstractScreen current;

		protected override void Awake() {
			base.Awake();
			screens = GetComponentsInChildren<AbstractScreen>(true);
			foreach (AbstractScreen screen in screens) screen.gameObject.SetActive(false);
		}

		// A popup opens over the current screen; another screen hides the current one and remembers it.
		public static void Show<T>(object[] args = null) where T : AbstractScreen {
			ScreenController controller = Instance;
			if (controller == null) return;
			AbstractScreen screen = Array.Find(controller.screens, s => s is T);
			if (screen == null) return;
			if (!screen.initialized) {
				screen.initialized = true;
				screen.Init();
			}
			if (screen is AbstractPopup) {
				controller.popups.Remove(screen);
				controller.popups.Add(screen);
			} else if (controller.current != screen) {
				int index = controller.history.IndexOf(screen);
				if (index >= 0) controller.history.RemoveRange(index, controller.history.Count - index);
				else if (controller.current != null) controller.history.Add(controller.current);
				controller.current?.Hide(null);
				controller.current = screen;
			}
			screen.Show(args);
		}

		// Closes an open popup, or returns from the current screen to the one it replaced.
		internal static void Back(AbstractScreen screen) {
			ScreenController controller = Instance;
			if (controller == null) return;
			if (controller.popups.Remove(screen)) {
				screen.Hide(null);
			} else if (screen == controller.current && controller.history.Count > 0) {
				AbstractScreen previous = controller.history[controller.history.Count - 1];
				controller.history.RemoveAt(controller.history.Count - 1);
				screen.Hide(null);
				controller.current = previous;
				previous.Show();
			}
		}

		private void Update() {
			if (!Input.GetKeyDown(KeyCode.Escape)) return;
			if (popups.Count > 0) popups[popups.Count - 1].OnBackPressed();
			else current?.OnBackPressed();
		}
	}

	public abstract class AbstractScreen : MonoBehaviour {
		internal bool initialized;

		public virtual void Init() { }

		public virtual void Show(params object[] args) => gameObject.SetActive(true);

		public virtual void Hide(Action onHideCallback) {
			gameObject.SetActive(false);
			onHideCallback?.Invoke();
		}

		public virtual void OnBackPressed() => ScreenController.Back(this);
	}

	public abstract class AbstractPopup : AbstractScreen { }
}
