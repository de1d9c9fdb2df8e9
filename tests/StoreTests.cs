/*
 * Drives purchases through AppStore and Monii. A product succeeds only after AppStore.Pay or
 * Monii.Pay marks it paid; an unpaid attempt logs a failure and changes nothing. Covers the coin
 * shop that opens for an unlock the player cannot afford, the unlockable products that set
 * PlayerPrefs flags, and a Monii purchase made during launch.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StoreTests
	{
		// Screen pixels from the bottom-left: Play in the main menu, South America on the map, its
		// unlock button in the preview, and the buy button of the small coin pack.
		static readonly string[] ToUnlockSouthAmerica = { "wait 6", "tap 397 30", "wait 3", "tap 128 110", "wait 1.5", "tap 316 71", "wait 1.5" };
		const string TapSmallPack = "tap 359 195";

		/// <summary>
		/// Three pack buttons drawn means the shop is idle. They vanish while a purchase is
		/// pending.
		/// </summary>
		static bool PackButtonsShown() { return GUI.LastFrame.Count(d => d.texture == "pack_normal") == 3; }

		[Fact]
		public void UnlockShortOfCoinsOpensTheShopWhichClosesOncePaidCoinsCoverIt()
		{
			using (var h = new Harness())
			{
				// A preset story flag makes Play open level select instead of Story.
				File.WriteAllText(h.PrefsFile, "int\tHasShownStoryFlag\t1\n");
				h.Launch().Run(ToUnlockSouthAmerica);
				var shop = Object.FindObjectOfType<ShopOverlay>();
				Assert.True(shop.enabled);
				Assert.True(PackButtonsShown());

				// An unpaid tap hides the buttons while the purchase is pending. It then fails,
				// leaves money at zero and keeps the shop open with its buttons.
				h.Run(TapSmallPack, "wait 0.5");
				Assert.False(PackButtonsShown());
				h.Run("wait 1");
				Assert.Contains("Purchase of coins.small failed or was cancelled.", h.Lines);
				Assert.Equal(0, Persistent.GetMoney());
				Assert.True(shop.enabled && PackButtonsShown());

				// The 100 paid coins are exactly South America's price.
				AppStore.Pay("coins.small");
				h.Run(TapSmallPack, "wait 2");
				Assert.Equal(100, Persistent.GetMoney());
				Assert.False(shop.enabled);
				Assert.DoesNotContain(h.Lines, l => l.StartsWith("Exception"));
			}
		}

		[Fact]
		public void PaidUnlocksSetBoughtSpidersAndAdvertisementRemoved()
		{
			using (var h = new Harness())
			{
				h.Launch().Run("wait 1");
				// Paying before requesting lets both requests succeed within the wait.
				AppStore.Pay(InAppPurchases.spidersId);
				AppStore.Pay(InAppPurchases.removeAdsId);
				InAppPurchases.RequestUnlockablePurchase(InAppPurchases.spidersId);
				InAppPurchases.RequestUnlockablePurchase(InAppPurchases.removeAdsId);
				h.Run("wait 1.5");
				Assert.Equal(1, PlayerPrefs.GetInt("BoughtSpiderUnlocked"));
				Assert.Equal(1, PlayerPrefs.GetInt("AdvertisementRemoved"));
				Assert.False(InAppPurchases.IsAwaitingPurchases());
			}
		}

		[Fact]
		public void MoniiPurchaseSucceedsOnlyWhenItsSerialIsPaid()
		{
			using (var h = new Harness())
			{
				// The first launch's purchase is never paid; on the second launch its serial is
				// paid during the wait.
				h.Launch().Run("wait 3");
				Assert.Contains("Error: Monii purchase failed with error: NotPaid", h.Lines);

				h.Launch().Run("wait 0.5");
				Monii.Pay(Monii.LastPaymentSerial);
				h.Run("wait 0.5");
				Assert.Single(h.Lines, "Monii purchase succeeded!");
			}
		}
	}
}
