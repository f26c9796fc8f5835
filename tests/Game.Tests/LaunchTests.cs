/*
 * Launches the game, answers consent yes and checks that the policy document is asked for, the ad
 * SDK starts with its networks and the Start screen shows.
 */
using Xunit;

namespace Game.Tests
{
	public class LaunchTests
	{
		[Fact]
		public void LaunchAsksConsentStartsAdsAndOpensTheGame()
		{
			string launch = Session.Start();
			Assert.Contains("POLICY_DOCUMENT_ID_1", launch);
			string after = Session.Play("consent yes", "wait 1", "screen");
			Assert.Contains("MoPub: InitializeSdk INTERSTITIAL_AD_UNIT_ID networks: AdMob, Unity, AppLovin, Facebook, IronSource", after);
			Assert.Contains("[Start]", after);
		}
	}
}
