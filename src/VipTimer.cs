/*
 * Shows a radial countdown for the non-VIP waiting time by draining InnerCircle's fill from full
 * to empty, and hides itself when the time runs out or the user becomes VIP.
 */
using UnityEngine;

public class VipTimer : MonoBehaviour
{
    public GameObject InnerCircle;
    int TimeToWait = 600;
    int EndTime;
    int StartTime;
    float Step;
    float CurVal = 0;
    bool IsHidden = false;

    bool TimerStarted = false;
    double LastTimeLoaderUpdated = 0;

    /// <summary>
    /// Example: the last tale finished at 1000, the wait is 600 and now is 1150. EndTime is 1600,
    /// TimeToWait 600, elapsed 150, so CurVal is 0.25 and the fill 0.75. Total is 450, giving a
    /// Step of 0.75 / 450 = 1/600 per second.
    /// </summary>
    public void StartTimer()
    {
        int CurrentTime = FTUtilites.unixTimestamp();
        StartTime = Mathf.Min(AppMaster.Config.LastTaleFinishedAt, CurrentTime);
        EndTime = AppMaster.Config.LastTaleFinishedAt + AppMaster.Config.NonVipWaitingTime;
        
        TimeToWait = EndTime - StartTime;
        
        float elapsed = CurrentTime - StartTime;
        float Total = TimeToWait - elapsed;
        
        CurVal = elapsed / TimeToWait;
        
        Step = (1 - CurVal) / Total;
        
        InnerCircle.GetComponent<UnityEngine.UI.Image>().fillAmount = 1 - CurVal;

        TimerStarted = true;

        // Wall-clock seconds with a millisecond fraction, so the progress follows real time rather
        // than frame time.
        LastTimeLoaderUpdated = (double)(FTUtilites.GetCurrentSecondMilliseconds() / 1000f) + (double)FTUtilites.unixTimestamp();
    }

    // Update is called once per frame
    void Update()
    {        
        if(!TimerStarted)
            return;

        if(AppMaster.Config.IsVip)
        {
            TimerStarted = false;
            IsHidden = true;
            gameObject.SetActive(false);
        }

        if(CurVal < 1)
        {
            double LoaderCurrentTime = (double)(FTUtilites.GetCurrentSecondMilliseconds() / 1000f) + (double)FTUtilites.unixTimestamp();
            float DeltaTime = (float)(LoaderCurrentTime - LastTimeLoaderUpdated);
            LastTimeLoaderUpdated = LoaderCurrentTime;
            
            // Adds the real seconds since the last frame times Step, capped at 1, when the circle
            // empties.
            CurVal += DeltaTime * Step;
            
            CurVal = Mathf.Min(CurVal, 1);
            
            InnerCircle.GetComponent<UnityEngine.UI.Image>().fillAmount = 1 - CurVal;
        }
        else if(!IsHidden)
        {
            IsHidden = true;
            gameObject.SetActive(false);
        }
    }
}
