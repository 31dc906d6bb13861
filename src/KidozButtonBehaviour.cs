/*
 * Opens the Kidoz feed view when clicked. Once the app config is initialized, it counts itself one
 * time as a loaded tale and adds its share to the loading bar.
 */
using KidozSDK;
using UnityEngine;

public class KidozButtonBehaviour : MonoBehaviour
{
    public GameObject MyText;
    private bool IsInitted;

    public void ClickMe() {
        Kidoz.showFeedView();
    }
    void Update() {
        if (!AppMaster.Config.GetHasBeenInitialized ()) {
            Debug.Log ("Bug is here!");
            return;
        }
        // IsInitted makes the counting below run once per instance. Update keeps returning early
        // until the config reports it is initialized.
        if (!IsInitted) {
            IsInitted = true;
            AppMaster.talesLoaded++;
            // Only buttons counted within the first tales_per_page add to the bar, and only while
            // a loader exists. The counter itself grows either way.
            if (AppMaster.talesLoaded <= AppMaster.Config.tales_per_page && AppMaster.Config.loader != null) {
                int TalesCountToPreload = AppMaster.Config.preload_single_tale_page ? AppMaster.Config.active_page_tales_count : AppMaster.Config.tales_data.Count;
                // Each button adds an equal slice of TalesLoadedTotalPercent. For example, 12
                // tales to preload and a total of 60 give (1/12) * 60 = 5.
                float newPercent = (1f / TalesCountToPreload) * AppMaster.Config.TalesLoadedTotalPercent;
                Debug.Log ("Kidoz Here ");

                Debug.Log (TalesCountToPreload);
                Debug.Log (AppMaster.Config.preload_single_tale_page);
                Debug.Log (AppMaster.Config.active_page_tales_count);
                Debug.Log (newPercent);

                AppMaster.Config.loader.addPercentToLoadingBar (newPercent);
            }
        }
    }
}
