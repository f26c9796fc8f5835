using UnityEngine;

namespace Gameplay
{
	/// <summary>
	/// The units' physics layers, as the project's layer settings name them.
	/// </summary>
	public static class Layers
	{
		public const int Unit = 8;
		public const int UnitNoclip = 9;
		public const int UnitInvisible = 10;

		public const int UnitMask = 1 << Unit;
		public const int UnitNoclipMask = 1 << UnitNoclip;

		/// <summary>
		/// The project's layer collision settings: an invisible unit meets no unit of the other
		/// layers. Called once at launch.
		/// </summary>
		public static void Setup()
		{
			Physics2D.IgnoreLayerCollision(UnitInvisible, Unit);
			Physics2D.IgnoreLayerCollision(UnitInvisible, UnitNoclip);
		}
	}
}
