using UnityEngine;
using UnityEngine.UI;
using UI;
using static Scenes.SceneBuilder;

namespace Scenes
{
	/// <summary>
	/// Scene 0: the consent dialog, the ad price receiver and the scenes controller with its
	/// loading overlay, all kept across loads.
	/// </summary>
	public static class FirstScene
	{
		public static void Build()
		{
			GameObject policy = Root("PolicyChecker");
			policy.AddComponent<PolicyChecker>();

			GameObject receiver = Root("MopubReceiver");
			receiver.AddComponent<MopubReceiver>();

			GameObject scenes = Root("ScenesController");
			scenes.AddComponent<ScenesController>();
			Transform overlay = Make("Loading", scenes.transform).transform;
			Slider progress = Add<Slider>("LoadingProgress", overlay);
			Label("LoadingNote", overlay).gameObject.AddComponent<LoadingNote>().Set("notesCount", 3);
			overlay.gameObject.AddComponent<Loading>().Set("progressBar", progress);

			scenes.SetActive(true);
			receiver.SetActive(true);
			policy.SetActive(true);
		}
	}
}
