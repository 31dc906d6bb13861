/*
 * Drives one tappable item slot in the character house: while the controller's
 * ParrotIsExplainingStuff flag is set, taps do nothing; otherwise an unlocked slot plays its
 * expand animation and voice lines, and a locked one plays a refusal line. Unlock counts the item
 * globally, records its Id, sends an unlock_item request and plays the appear animation. When
 * talking, Unlock raises that flag and clears it only at the end of its chained sound callbacks,
 * so taps are ignored until the narration ends. Each animation switches the particles on, and
 * StopTheParticles switches them off 1.5 seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Like a spring-loaded box containing an item.
/// If locked == false, it releases its spring and shows you the item inside.
/// Otherwise it bounces you.
/// </summary>
public class CharacterItemBehaviour : MonoBehaviour
{

    public int level;
    /// <summary>
    /// Starts true; only Unlock clears it, and Click branches on it.
    /// </summary>
    public bool locked = true;
    public int Id = 0;
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => Click());
    }

    public void Click()
    {

        if (!GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().ParrotIsExplainingStuff)
        {
            if (!locked)
            {
                // Clearing all three triggers first keeps a trigger still pending from an earlier
                // tap or unlock from firing after Expand.
                GetComponent<Animator>().ResetTrigger("Expand");
                GetComponent<Animator>().ResetTrigger("Appear");
                GetComponent<Animator>().ResetTrigger("SetAppeared");

                GetComponent<Animator>().SetTrigger("Expand");
                SetParticleSystemEmitting(true);
                // Invoke looks the method up by its name string, so renaming StopTheParticles
                // breaks this without a compile error.
                Invoke("StopTheParticles", 1.5f); //stop the particles after the item-appearing animation should be finished

                AppMaster.Parrot.PlaySound("item_tap", null, 0, () =>
                {
                    // Integer Range excludes the upper bound, so this picks 0 or 1 with even odds.
                    bool useUnlockLine = UnityEngine.Random.Range(0, 2) == 1;
                    Debug.Log(useUnlockLine);
                    AppMaster.Parrot.PlayItemSound(name, useUnlockLine, .25f, () =>
                    {
                        // The shared AppMaster flag makes this hint play only after the first tap
                        // on any unlocked item.
                        if (!AppMaster.explainedItemUnlocking)
                        {
                            AppMaster.explainedItemUnlocking = true;
                            AppMaster.Parrot.PlaySound("tapOnItem");
                        }
                    });
                });
            }
            else
            {
                AppMaster.Parrot.PlaySound("tapOnLockedItem");
            }
        }
    }
    public void Unlock(bool talk = true)
    {
        AppMaster.totalItemsUnlocked++;
        locked = false;
        if (talk)
        {
            GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().ParrotIsExplainingStuff = true;
            AppMaster.Parrot.PlaySound("item_unlock", null, 0, () =>
            {
                AppMaster.Parrot.PlayItemSound(gameObject.name.ToString(), true, .25f, () =>
                {
                    // Further narration plays only while locked items remain; with 5 configured
                    // items, the fifth unlock skips it and clears the flag here.
                    if (AppMaster.totalItemsUnlocked < AppMaster.Parrot.Config["items"].Count)
                    {
                        string soundid = AppMaster.Config.MyItems.Count == 1 ? "treasuremap4" : "unlockItem";
                        AppMaster.Parrot.PlaySound(soundid, null, 0,() =>
                        {
                            GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().ParrotIsExplainingStuff = false;
                        });
                    }
                    else
                    {
                        GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().ParrotIsExplainingStuff = false;
                    }
                });
            });
        }

        // Runs whether or not talk is set, so silent unlocks also record the Id and notify the
        // server.
        AppMaster.Config.MyItems.Add(Id);
        System.Collections.Hashtable collection = new System.Collections.Hashtable();
        collection.Add("item_id", Id);
        AppMaster.FTAjax.Get(null, collection, "unlock_item");
        GetComponent<Animator>().ResetTrigger("Expand");
        GetComponent<Animator>().ResetTrigger("Appear");
        GetComponent<Animator>().ResetTrigger("SetAppeared");
        GetComponent<Animator>().SetTrigger("Appear");
        SetParticleSystemEmitting(true);
        Invoke("StopTheParticles", 1.5f); //stop the particles after the item-appearing animation is finished
        var eventParams = new Dictionary<string, string>   // variable to store all the parameter of the event
        {
            {"ItemId", name}
        };
        FTUtilites.LogAnalyticsEvent("UnlockItem", eventParams);// log the event to analytics methode

    }

    public void SetParticleSystemEmitting(bool Emit)
    {

        GetComponentInChildren<ParticleSystem>().enableEmission = Emit;
    }

    void StopTheParticles()
    {
        SetParticleSystemEmitting(false);
    }
}
