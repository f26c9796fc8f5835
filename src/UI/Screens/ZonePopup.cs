/*
 * Popup that plays the zone alert sound and closes itself through OnBackPressed after showDuration
 * seconds.
 */
using UnityEngine;
using Dordevel;
using Dordevel.UI;

namespace UI.Screens
{
	public class ZonePopup : AbstractPopup
	{
		[SerializeField][Range(0f, 5f)]
		private float showDuration = 2f;

		public override void Show(params object[] args)
		{
			base.Show(args);
			SoundManager.Play("ZoneAlert");
			Invoke(nameof(OnBackPressed), showDuration);
		}
	}
}
