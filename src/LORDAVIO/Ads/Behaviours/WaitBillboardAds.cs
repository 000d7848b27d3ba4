/*
 * Holds back an OnReady event until every listed billboard has reported success or failure, or
 * until a timeout runs out. Awake subscribes to each billboard's OnAdReady and OnAdFailed, and
 * both increase the same counter. Start fires OnStart, then waits frame by frame.
 */
using LORDAVIO.Ads.API;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace LORDAVIO.Ads.Behaviours
{
    public class WaitBillboardAds : MonoBehaviour
    {
        public BillboardAd[] billboards;
        public float timeOut = 8;
        [Header("Events")]
        public UnityEvent OnStart;
        public UnityEvent OnReady;

        private int readyCount;

        void Awake()
        {
            // With no billboards set in the inspector, every active BillboardAd in the scene is
            // watched.
            if (billboards.Length == 0)
            {
                billboards = FindObjectsOfType<BillboardAd>();
            }
            foreach (var b in billboards)
            {
                b.OnAdFailed.AddListener(OnCompleted);
                b.OnAdReady.AddListener(OnCompleted);
            }
        }

        IEnumerator Start()
        {
            float tm = 0;
            OnStart.Invoke();
            if (billboards.Length > 0)
            {
                while (readyCount < billboards.Length)
                {
                    yield return new WaitForEndOfFrame();
                    // The timeout adds up scaled Time.deltaTime, so it follows Time.timeScale; the
                    // default of 8 is in seconds.
                    tm = tm + Time.deltaTime;
                    if (tm >= timeOut)
                    {
                        break;
                    }
                }
            }
            // Runs after the timeout too, and right away when there are no billboards.
            TriggerReady();
        }
        void TriggerReady()
        {
            OnReady.Invoke();
        }
        void OnCompleted()
        {
            readyCount++;
        }
    }
}
