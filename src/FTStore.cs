/*
 * Sets up Google Play in-app purchases from the configured IAP list and reports purchases and
 * restores to the backend through FTAjax. InitAgent sorts product keys by type using GetInitData
 * and passes the lists to SmartIAP, with an empty Samsung map. OnReceiptReceived posts the receipt
 * as the "purchase_receipt" action. ReceiptReceivedCallback then either logs success and a "paid"
 * funnel step or shows the popup error. RestorePurchase asks the backend to restore a matching
 * SKU, and ItemRestored marks the user VIP and refreshes the tale buttons. The SubscriptionPopup
 * is found by name each time, so popup updates are skipped when it is not open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class FTStore : MonoBehaviour {
	
	public void InitAgent()
    {
        Dictionary<string, string[]> iapData = GetInitData();

        SmartIAP.Instance().Initialize(
        SmartIAPStoreSelection.GooglePlay,
                    AppMaster.Config.GooglePlayPublicKey,
                    "",
                    false,
                    true,
                    iapData["Consumables"],
                    iapData["NonConsumables"],
                    iapData["Subscriptions"],
                    iapData["SamsungMap"],
                    false,
                    true,
                    string.Empty);


    }
    /// <summary>
    /// Product types are compared as exact strings, so a key whose type is none of the three is
    /// dropped. For example, {a: subscription, b: consumable, c: gift} gives Subscriptions [a],
    /// Consumables [b], NonConsumables [], and c appears nowhere.
    /// </summary>
    public Dictionary<string, string[]> GetInitData()
    {
        List<string> subscriptions = new List<string>();
        List<string> nonconsumables = new List<string>();
        List<string> consumables = new List<string>();
        
        foreach (string key in AppMaster.Config.IapsData["iaps"].Keys)
        {
            string type = AppMaster.Config.IapsData["iaps"][key]["type"].Value;

            if (type == "subscription")
            {
                subscriptions.Add(key);
            }

            if (type == "non-consumable")
            {
                nonconsumables.Add(key);
            }

            if (type == "consumable")
            {
                consumables.Add(key);
            }
        }

        Dictionary<string, string[]> Data = new Dictionary<string, string[]>()
        {
            {"Subscriptions", subscriptions.ToArray()},
            {"Consumables", consumables.ToArray()},
            {"NonConsumables", nonconsumables.ToArray()},
            {"SamsungMap", new string[]{ } },
        };
			
		return Data;
    }

    /// <summary>
    /// Turns on FreeMode, then makes every tagged tale button recheck its payment status so the
    /// buttons reflect the change.
    /// </summary>
    public void OnItemDataFailedActions()
    {
		AppMaster.Config.FreeMode = true;

		GameObject[] Buttons = GameObject.FindGameObjectsWithTag("TaleButton");

		for (int i = 0; i < Buttons.Length; i++)
		{
			Buttons[i].GetComponent<TaleButtonBehaviour>().CheckForPaymentStatus();
		}
		
    }

    /// <summary>
    /// Price and currency come from AppMaster.IAPItems and simple_sku from the IAP config, all
    /// looked up by receipt.sku.
    /// </summary>
    public void OnReceiptReceived(SmartIAPReceipt receipt)
    {
		//VERIFY RECEIPT ACTION TO API		
		Hashtable Options = new Hashtable()
		{
			{"sku", receipt.sku},
			{"amount", AppMaster.IAPItems[receipt.sku].price.ToString()},
			{"currency", AppMaster.IAPItems[receipt.sku].currency},
			{"simple_sku", AppMaster.Config.IapsData["iaps"][receipt.sku]["simple_sku"].Value},
			{"purchase_time", receipt.purchaseTime.ToString()},
			{"order_id", receipt.orderId},
			{"data", receipt.data},
		};
				
		Debug.Log("=====Receipt===");
		Debug.Log(receipt.data);

		GameObject SubPopup = GameObject.Find("SubscriptionPopup");

		//FOR LOADING 
		if (SubPopup != null)
		{
			// The loading shield stays up until the success callback or the error lambda below
			// hides it.
			SubPopup.GetComponent<SubscriptionPopup>().InnerShield.SetActive(true);
		}

		// ShowError is false, so no general error popup appears; this lambda runs when the request
		// fails or its response does not parse.
		AppMaster.FTAjax.Get(ReceiptReceivedCallback, Options, "purchase_receipt", false, () => {
		
		//FOR ACTIVATING SUBSCRIPTION ERROR MESSAGE
		if (SubPopup != null)
		{
			SubPopup.GetComponent<SubscriptionPopup>().SetErrorActive(true);
			SubPopup.GetComponent<SubscriptionPopup>().InnerShield.SetActive(false);
		}
		});
		
    }

	private void ReceiptReceivedCallback(JSONNode data)
	{
		GameObject SubPopup = GameObject.Find("SubscriptionPopup");

		if (SubPopup != null)
		{
			SubPopup.GetComponent<SubscriptionPopup>().InnerShield.SetActive(false);
		}

		// Only a status of exactly "OK" counts as success; anything else shows the popup error.
		if (data["status"] != null && data["status"].Value == "OK")
		{
			if (SubPopup != null)
			{
				SubPopup.GetComponent<SubscriptionPopup>().OnSuccess(data["simple_sku"].Value);
			}

			Dictionary<string, string> Params = new Dictionary<string, string>()
			{
				{"Sku", data["simple_sku"].Value},
			};
			FTUtilites.LogAnalyticsEvent("PurchaseSuccessfull", Params);

		    Hashtable Options = new Hashtable()
			{
				{"step", "paid"},
			};
			// The "paid" funnel step is sent with no callbacks, so its result is ignored.
			AppMaster.FTAjax.Get(null, Options, "funnel");
		}
		else
		{
			if (SubPopup != null)
			{
				SubPopup.GetComponent<SubscriptionPopup>().SetErrorActive(true);
			}
		}
	}

	//Restore Purchases
	public void RestorePurchase(string sku)
    {	
		// Only a config key equal to sku sends a request, so an unknown sku sends nothing and
		// shows no error.
		foreach (string key in AppMaster.Config.IapsData["iaps"].Keys) 
		{
			if (key == sku)
			{
				Debug.Log("RestorePurchase found compatible sku: " + key);
				
				string simple_sku = AppMaster.Config.IapsData["iaps"][key]["simple_sku"].Value;
				
				//SEND RESTORE REQUEST TO API
				Hashtable Options = new Hashtable()
				{
					{"simple_sku", simple_sku},
				};				
				
				AppMaster.FTAjax.Get((JSONNode data) => {
					
					if (data != null && data["status"] != null && data["status"].Value == "OK")
					{
						ItemRestored(simple_sku);
					}
					else
					{
						GameObject SubPopup = GameObject.Find("SubscriptionPopup");

						if (SubPopup != null)
						{
							SubPopup.GetComponent<SubscriptionPopup>().SetErrorActive(true);
						}
					}
					
				}, Options, "restore_purchase", false, () => {

					GameObject SubPopup = GameObject.Find("SubscriptionPopup");

					if (SubPopup != null)
					{
						SubPopup.GetComponent<SubscriptionPopup>().SetErrorActive(true);
					}
					
				});
			}
		}		
	}
    
	private void ItemRestored(string simple_sku)
	{
		// Runs only when the user is not already VIP, so a repeated restore changes nothing.
		if (AppMaster.Config.IsVip==false)
		{
			Debug.Log("ItemRestored called with sku: " + simple_sku);
					
			//Mark the user as VIP
			AppMaster.Config.IsVip = true;
			
			// Hidden tales are revealed before the buttons recheck their payment status.
			AppMaster.Config.ShowNonVipHiddenTales();
			
			//RESTORE BUTTON STATUSES OF LESSON LIST IN ACCORDANCE WITH PAYMENT STATUS, SHOW HIDDEN LESSONS
			GameObject[] Buttons = GameObject.FindGameObjectsWithTag("TaleButton");
			
			for (int i = 0; i < Buttons.Length; i++)
			{
				Buttons[i].GetComponent<TaleButtonBehaviour>().CheckForPaymentStatus();
			}

			//NOTIFY THE SUBSCRIPTION POPUP IF IT IS OPEN
			GameObject SubPopup = GameObject.Find("SubscriptionPopup");

			if (SubPopup != null)
			{
				SubPopup.GetComponent<SubscriptionPopup>().OnSuccess(simple_sku);
			
				Debug.Log("ItemRestored Restored item with sku: " + simple_sku);
			}
		}
	}
}
