/*
 * Runs the in-app purchase popup. On start it fills its texts from config keys with a VIP-type
 * suffix, prices the buy-all button, and logs analytics and a funnel step. Each purchase button
 * maps the VIP type to a simple sku. PurchaseItem may send the user through the parental gate,
 * which returns through GateSuccess with the gate skipped, then looks up the store key in IapsData
 * and starts the SmartIAP purchase. OnSuccess, SetErrorActive and SetCancelActive report outcomes
 * and clear AppMaster.PurchaseOngoing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

public class SubscriptionPopup : MonoBehaviour
{

    public GameObject Title;
    public GameObject Description;
    public GameObject RemoveAdsButtonText;
    public GameObject Error;
    public GameObject Cancel;
    public GameObject Top;
    public GameObject Bottom;
    public GameObject RestorePurchaseButton;
    public GameObject SuccessContinueButton;
    /// <summary>
    /// Stored by PurchaseItem so that GateSuccess can resume the same purchase after the gate.
    /// </summary>
    private string PurchasedItemSimpleSku;
    public GameObject InnerShield;

    public string GetPurchasedItemSimpleSku()
    {
        return PurchasedItemSimpleSku;
    }

    void Start()
    {
        AppMaster.Parrot.PlaySound("tapLockedTale");
        // VIP type 1 uses the bare keys, and any other type appends its number; for example, type
        // 2 reads subscription_popup_title2.
        string suf = AppMaster.Config.AppVipType == 1 ? string.Empty : AppMaster.Config.AppVipType.ToString();

        Title.GetComponent<Text>().text = AppMaster.Config.Text("subscription_popup_title" + suf);
        Description.GetComponent<Text>().text = AppMaster.Config.Text("subscription_popup_text" + suf);
        Error.GetComponent<Text>().text = AppMaster.Config.Text("subscription_popup_error" + suf);
        Cancel.GetComponent<Text>().text = AppMaster.Config.Text("subscription_popup_cancel" + suf);

        SetErrorActive(false);
        SetCancelActive(false);

        // The restore label is replaced only when the config has text for it, and the button is
        // hidden on every platform except ios.
        if (AppMaster.Config.Text("subscription_restore_button" + suf) != string.Empty)
        {
            RestorePurchaseButton.GetComponent<Text>().text = AppMaster.Config.Text("subscription_restore_button" + suf);
        }
        if (AppMaster.Config.platform != "ios")
        {
            RestorePurchaseButton.SetActive(false);
        }
        SuccessContinueButton.GetComponent<Text>().text = AppMaster.Config.Text("subscription_success_continue" + suf);

        string CurrencySign = "(";
        string CustomBuyAllText = string.Empty;
        // The buy-all label comes from the IapsData entry whose simple_sku is alltime, using that
        // key's store currency and price; with several matches the last one wins, and with none
        // the label stays empty.
        foreach (string key in AppMaster.Config.IapsData["iaps"].Keys)
        {
            string SimpleSkuKey = AppMaster.Config.IapsData["iaps"][key]["simple_sku"].Value;
            if (SimpleSkuKey == "alltime")
            {
                string Currency = AppMaster.IAPItems[key].currency.ToString();
                string Price = AppMaster.IAPItems[key].price.ToString();
                CustomBuyAllText = AppMaster.Config.Text("purchase_type_4") + " " + Currency + " " + Price;
            }
        }
        // On windows and wp8 the button keeps the label it already has.
        if (AppMaster.Config.platform != "windows" && AppMaster.Config.platform != "wp8")
        { RemoveAdsButtonText.GetComponent<Text>().text = CustomBuyAllText; }

        // Location is MainMenu when opened from mainMenu and CharacterHouse otherwise.
        Dictionary<string, string> paramsDictionarySubscriptionPopup = new Dictionary<string, string> { { "Location",
                                                                                                            AppMaster.CurrentLevel == "mainMenu" ? "MainMenu" : "CharacterHouse" } };
        FTUtilites.LogAnalyticsEvent("SubscriptionPopup", paramsDictionarySubscriptionPopup);
        Hashtable FTParams = new Hashtable();
        // Funnel steps are logged as popup here and as gate in ShowGate.
        FTParams["step"] = "popup";
        AppMaster.FTAjax.Get(null, FTParams, "funnel");
    }

    /// <summary>
    /// Marks the user as VIP, reveals hidden tales and removes locks from every TaleButton-tagged
    /// object, then turns the popup into a success view with only the continue button.
    /// </summary>
    public void OnSuccess(string SimpleSku)
    {
        SetErrorActive(false);
        SetCancelActive(false);

        AppMaster.Config.IsVip = true;
        AppMaster.Config.ShowNonVipHiddenTales();

        GameObject[] TaleButtonArray = GameObject.FindGameObjectsWithTag("TaleButton");
        foreach (GameObject TaleButton in TaleButtonArray)
        {
            TaleButton.GetComponent<TaleButtonBehaviour>().RemoveLocks();
        }

        string suf = AppMaster.Config.AppVipType == 1 ? string.Empty : AppMaster.Config.AppVipType.ToString();

        Title.GetComponent<Text>().text = AppMaster.Config.Text("subscription_popup_success_title" + suf);
        Description.GetComponent<Text>().text = AppMaster.Config.Text("subscription_popup_success_text");

        this.SuccessContinueButton.transform.parent.gameObject.GetComponent<LayoutElement>().preferredHeight = 200;
        this.SuccessContinueButton.GetComponent<Text>().fontSize = 65;
        Title.GetComponent<Text>().fontSize = 90;
        Description.GetComponent<Text>().fontSize = 55;
        Description.GetComponent<LayoutElement>().flexibleHeight = 1000;
        this.Top.GetComponent<VerticalLayoutGroup>().spacing = 65;
        this.Top.AddComponent<LayoutElement>();
        this.Top.GetComponent<LayoutElement>().preferredHeight = 1000;
        this.SetContinueButtonActive(true);
        this.Bottom.SetActive(false);

        AppMaster.PurchaseOngoing = false;
    }

    public void SetContinueButtonActive(bool Active)
    {
        this.SuccessContinueButton.transform.parent.gameObject.SetActive(Active);
    }

    /// <summary>
    /// Error and cancel rows exclude each other: either call hides the other row, re-enables
    /// restore and clears PurchaseOngoing, even when passed false, as Start does.
    /// </summary>
    public void SetErrorActive(bool Active)
    {
        this.Error.transform.parent.gameObject.SetActive(Active);
        this.Cancel.transform.parent.gameObject.SetActive(false);
        this.EnableRestoreButton(true);
        AppMaster.PurchaseOngoing = false;
    }

    public void SetCancelActive(bool Active)
    {
        this.Cancel.transform.parent.gameObject.SetActive(Active);
        this.Error.transform.parent.gameObject.SetActive(false);
        this.EnableRestoreButton(true);
        AppMaster.PurchaseOngoing = false;
    }

    /// <summary>
    /// VIP type 1 buys week and type 2 buys tales_small; any other type leaves the sku empty.
    /// </summary>
    public void PurchaseWeek()
    {
        string SimpleSku = string.Empty;
        if (AppMaster.Config.AppVipType == 1)
        {
            SimpleSku = "week";
        }
        else if (AppMaster.Config.AppVipType == 2)
        {
            SimpleSku = "tales_small";
        }
        this.PurchaseItem(SimpleSku);
    }

    /// <summary>
    /// VIP type 1 buys month and type 2 buys tales_big; any other type leaves the sku empty.
    /// </summary>
    public void PurchaseMonth()
    {
        string SimpleSku = string.Empty;
        if (AppMaster.Config.AppVipType == 1)
        {
            SimpleSku = "month";
        }
        else if (AppMaster.Config.AppVipType == 2)
        {
            SimpleSku = "tales_big";
        }
        this.PurchaseItem(SimpleSku);
    }

    /// <summary>
    /// Types 1 and 4 buy alltime, and type 2 buys tales_alltime.
    /// </summary>
    public void PurchaseAlltime()
    {
        string SimpleSku = string.Empty;
        if (AppMaster.Config.AppVipType == 1 || AppMaster.Config.AppVipType == 4)
        {
            SimpleSku = "alltime";
        }
        else if (AppMaster.Config.AppVipType == 2)
        {
            SimpleSku = "tales_alltime";
        }
        this.PurchaseItem(SimpleSku);
    }

    /// <summary>
    /// With the gate on and not yet passed, this only stores the sku and shows the gate;
    /// GateSuccess calls back with SkipGate true, so each attempt shows the gate once.
    /// </summary>
    void PurchaseItem(string SimpleSku, bool SkipGate = false)
    {
        PurchasedItemSimpleSku = SimpleSku;
        if (AppMaster.Config.SubscriptionGateIsOn == true && SkipGate == false)
        {
            this.ShowGate();
        }
        else
        {
            Dictionary<string, string> paramsDictionary = new Dictionary<string, string> { { "Sku", SimpleSku } };
            FTUtilites.LogAnalyticsEvent("PurchaseItemClicked", paramsDictionary);

            string ItemSku = string.Empty;
            // Finds the store key whose simple_sku matches, with the last match winning; if none
            // matches, no purchase starts.
            foreach (string key in AppMaster.Config.IapsData["iaps"].Keys)
            {
                string SimpleSkuKey = AppMaster.Config.IapsData["iaps"][key]["simple_sku"].Value;
                if (SimpleSkuKey == SimpleSku)
                {
                    ItemSku = key;
                }
            }
            if (!string.IsNullOrEmpty(ItemSku))
            {
                EnableRestoreButton(false);
                AppMaster.PurchaseOngoing = true;
                SmartIAP.Instance().Purchase(ItemSku);
            }
        }
    }

    public void RestorePurchases()
    {
        Debug.Log("=== Sart restoring ===");
        EnableRestoreButton(false);
        SmartIAP.Instance().RestoreCompletedTransactions();
    }

    /// <summary>
    /// Only ios has a restore button, so on other platforms this does nothing.
    /// </summary>
    public void EnableRestoreButton(bool Enable)
    {
        if (AppMaster.Config.platform == "ios")
        {
            this.RestorePurchaseButton.GetComponent<Button>().interactable = Enable;
        }
    }

    /// <summary>
    /// Closing goes through SceneLoader so that it can resume a paused tale player first.
    /// </summary>
    public void ClosePopup()
    {
        AppMaster.PurchaseOngoing = false;

        GameObject.Find("SceneLoader").GetComponent<SceneLoader>().ClosePopup();
    }

    public void ShowGate()
    {
        Hashtable FTParams = new Hashtable();
        FTParams["step"] = "gate";
        AppMaster.FTAjax.Get(null, FTParams, "funnel");

        // The true argument marks this as a payment gate, and passing the gate runs GateSuccess.
        AppMaster.Instance.ShowGate(this.GateSuccess, true);
    }

    public void GateSuccess()
    {
        this.PurchaseItem(this.PurchasedItemSimpleSku, true);
    }
}
