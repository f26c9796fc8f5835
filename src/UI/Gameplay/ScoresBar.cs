using System.Collections.Generic;
using Gameplay;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.Helpers.Extensions;

namespace UI.Gameplay
{
	/// <summary>
	/// One row per crowd in rating order: its size in its player's skin colour. The first child is
	/// the row template.
	/// </summary>
	public class ScoresBar : MonoBehaviour
	{
		private CrowdController crowd;
		private List<Text> rows;

		public void Init(CrowdController crowdController)
		{
			crowd = crowdController;
		}

		private void Update()
		{
			IReadOnlyList<CrowdController.Crowd> rated = crowd.RatedCrowds;
			for (int i = 0; i < rated.Count; i++)
			{
				Text row = transform.GetChildOrClone(i, ref rows);
				row.text = rated[i].Count.ToString();
				row.color = rated[i].Player.User.Skin.Color;
			}
		}
	}
}
