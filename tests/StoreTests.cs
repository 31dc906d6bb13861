/*
 * Exercises the store in two ways: end to end through a running game host, and on a bare Config
 * that Setup builds from a JSON iaps table. The first test opens the subscription popup from the
 * house and buys behind the parental gate. It then feeds test receipts through SmartIAP and checks
 * the query sent to the server and the VIP state before and after the server answers OK. The other
 * two tests call the popup's purchase methods and FTStore.GetInitData directly against the parsed
 * table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
	[Fact]
	public void TheStorePopupBuysBehindTheGateUnpaidAndATestCompletedPurchaseIsVerifiedByTheServer()
	{
		using (Host host = Play.Start())
		{
			Assert.NotNull(Play.Find("SmartIAPAgent"));
			Assert.NotNull(Play.Find("SmartIAPListener"));
			Assert.False(AppMaster.Config.FreeMode);
			PopupTests.ToTheHouse(host);
			GameObject.Find("SceneLoader").GetComponent<SceneLoader>().ShowSubscriptionPopup();
			host.Run(1);
			SubscriptionPopup popup = GameObject.Find("SubscriptionPopup").GetComponent<SubscriptionPopup>();
			Assert.Equal("Unlock all tales", Text(popup.Title));
			Assert.Equal("Buy all USD 4.99", Text(popup.RemoveAdsButtonText));
			Assert.False(popup.RestorePurchaseButton.activeSelf);

			host.Command("tap PurchaseMonth");
			Assert.Equal(1, host.Asked("step=gate"));
			Assert.Equal("For parents", Text(GameObject.Find("GatePopup").GetComponent<ParentalGate>().Title));
			// TaskOrder reads as comma-separated shape names, and each name is capitalised into
			// its button's name, so a text such as "star, moon" taps "Star" then "Moon".
			foreach (string shape in Text(Play.Find("TaskOrder")).Split(", ")) host.Command("tap " + char.ToUpper(shape[0]) + shape.Substring(1));
			host.Run(1);
			Assert.Null(Play.Find("GatePopup"));
			Assert.True(popup.Cancel.activeInHierarchy);
			Assert.False(AppMaster.PurchaseOngoing);

			// No server answer is set yet, so this first receipt is expected to leave the popup on
			// its error and the user without VIP.
			SmartIAP.CompletePurchaseForTest(new SmartIAPReceipt { sku = "vip.month", orderId = "GPA.1", purchaseTime = 1700000000, data = "{\"token\":\"t\"}" });
			host.Run(1);
			// Single also asserts that exactly one purchase_receipt request went out; the request
			// string is read as a URL query.
			NameValueCollection receipt = HttpUtility.ParseQueryString(host.Server.Requests.Single(r => r.Contains("action=purchase_receipt")));
			// Expected values pair by position with the key list below, so amount and currency are
			// expected to come from the store price and not from the receipt.
			Assert.Equal(new[] { "vip.month", "4.99", "USD", "month", "1700000000", "GPA.1", "{\"token\":\"t\"}" },
				new[] { "sku", "amount", "currency", "simple_sku", "purchase_time", "order_id", "data" }.Select(k => receipt[k]));
			Assert.True(popup.Error.activeInHierarchy);
			Assert.False(AppMaster.Config.IsVip);

			host.Server.SetAnswer("purchase_receipt", "{\"status\":\"OK\",\"simple_sku\":\"month\"}");
			SmartIAP.CompletePurchaseForTest(new SmartIAPReceipt { sku = "vip.month", orderId = "GPA.2", data = "{}" });
			host.Run(1);
			Assert.True(AppMaster.Config.IsVip);
			Assert.Equal("Thank you!", Text(popup.Title));
			Assert.False(popup.Bottom.activeSelf);
			Assert.Equal(1, host.Asked("step=paid"));

			// With a purchase flagged as ongoing, the shield tap and back are expected to leave
			// the popup open, while CloseButton closes it and clears the flag.
			AppMaster.PurchaseOngoing = true;
			host.Command("tap PopupShield");
			host.Command("back");
			Assert.NotNull(Play.Find("SubscriptionPopup"));
			host.Command("tap CloseButton");
			Assert.Null(Play.Find("SubscriptionPopup"));
			Assert.False(AppMaster.PurchaseOngoing);
		}
	}

	[Fact]
	public void PurchasesMapToTheStoreSkuBySimpleSkuAndVipType()
	{
		Config config = Setup("{\"iaps\":{\"s.week\":{\"simple_sku\":\"week\"},\"s.month\":{\"simple_sku\":\"month\"},\"s.all\":{\"simple_sku\":\"alltime\"},"
			+ "\"t.small\":{\"simple_sku\":\"tales_small\"},\"t.big\":{\"simple_sku\":\"tales_big\"},\"t.all\":{\"simple_sku\":\"tales_alltime\"}}}");
		SubscriptionPopup popup = config.gameObject.AddComponent<SubscriptionPopup>();
		List<string> bought = new List<string>();
		Action<string, string> failed = (sku, err) => bought.Add(sku);
		SmartIAPAgent.OnPurchaseFailed += failed;
		// Twelve purchase calls are made but seven failures are expected, in this order, so some
		// type and period pairs are expected to report no failure at all.
		foreach (int type in new[] { 1, 2, 3, 4 })
		{
			config.AppVipType = type;
			popup.PurchaseWeek();
			popup.PurchaseMonth();
			popup.PurchaseAlltime();
		}
		// The event is static, so the handler is removed to keep it out of later tests.
		SmartIAPAgent.OnPurchaseFailed -= failed;
		Assert.Equal(new[] { "s.week", "s.month", "s.all", "t.small", "t.big", "t.all", "s.all" }, bought);
	}

	[Fact]
	public void GetInitDataGroupsTheSkusByType()
	{
		// "e" has a type outside the three groups and is expected in none of them.
		Config config = Setup("{\"iaps\":{\"a\":{\"type\":\"subscription\"},\"b\":{\"type\":\"non-consumable\"},\"c\":{\"type\":\"consumable\"},\"d\":{\"type\":\"subscription\"},\"e\":{\"type\":\"other\"}}}");
		Dictionary<string, string[]> data = config.gameObject.AddComponent<FTStore>().GetInitData();
		Assert.Equal(new[] { "a", "d" }, data["Subscriptions"]);
		Assert.Equal(new[] { "b" }, data["NonConsumables"]);
		Assert.Equal(new[] { "c" }, data["Consumables"]);
		Assert.Empty(data["SamsungMap"]);
	}

	static Config Setup(string iaps)
	{
		// Statics are reset first so that no Config or state from an earlier test leaks in.
		Host.ResetStatics();
		AppMaster.Config = new GameObject("AppMaster").AddComponent<Config>();
		AppMaster.Config.IapsData = JSON.Parse(iaps);
		return AppMaster.Config;
	}

	static string Text(GameObject go)
	{
		// Unity's GetComponent returns null when there is no Text, so an object without one makes
		// this throw.
		return go.GetComponent<Text>().text;
	}
}
