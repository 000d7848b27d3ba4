/*
 * Exposes cxAppUpdates to scenes as UnityEvents and limits how often real checks happen.
 * CheckForUpdates always raises OnCheck. It then starts a new online check once the interval has
 * expired, and otherwise replays the cached status. The time of the last success is static, so all
 * instances share one interval.
 */
using UnityEngine;
using UnityEngine.Events;
using LORDAVIO.AppUpdates.API;

namespace LORDAVIO.AppUpdates.Behaviours
{
    public class AppUpdateChecker : MonoBehaviour
    {
        [Header("Events")]
        public UnityEvent OnCheck;
        public UnityEvent OnUpToDate;
        public UnityEvent OnUpdateAvailable;
        public UnityEvent OnUpdateRequired;
        public UnityEvent OnCompleted;
        public UnityEvent OnFailed;

        public bool checkOnStart = true;

        /// <summary>
        /// The interval is in seconds, compared against Time.realtimeSinceStartup.
        /// </summary>
        public float checkInterval = 720;

        static float _lastCheck = 0;

        void Start()
        {
            if (checkOnStart)
            {
                CheckForUpdates();
            }
        }

        public void OpenStorePage()
        {
            cxAppUpdates.OpenStorePage();
        }

        public void CheckForUpdates(bool ignoreInterval = false)
        {
            this.TriggerCheck();
            if (IsIntervalExpired() || ignoreInterval)
            {
                cxAppUpdates.CheckForUpdates(check =>
                {
                    _lastCheck = Time.realtimeSinceStartup;
                    TriggerCompleted(check);
                }, fail =>
                {
                    // Resetting to zero makes the next call check again instead of waiting out the
                    // interval.
                    _lastCheck = 0;
                    TriggerFailed(fail);
                });
            }
            else
            {
                TriggerCompleted(cxAppUpdates.latestUpdateStatus);
            }
        }

        bool IsIntervalExpired()
        {
            // Zero means no successful check yet, so the first call always goes online.
            if (_lastCheck <= 0) return true;
            return Time.realtimeSinceStartup > (_lastCheck + checkInterval);
        }

        void TriggerCheck()
        {
            OnCheck.Invoke();
        }

        void TriggerFailed(string err)
        {
            // The error text is not passed on; listeners only learn that the check failed.
            OnFailed.Invoke();
        }
        void TriggerUpToDate()
        {
            OnUpToDate.Invoke();
        }
        void TriggerUpdateAvailable()
        {
            OnUpdateAvailable.Invoke();
        }
        void TriggerUpdateRequired()
        {
            OnUpdateRequired.Invoke();
        }
        void TriggerCompleted(UpdateStatus status)
        {
            // OnCompleted fires before the status event. An Unknown status raises only
            // OnCompleted.
            OnCompleted.Invoke();
            if (status == UpdateStatus.UpdateAvailable)
            {
                TriggerUpdateAvailable();
            }
            else if (status == UpdateStatus.UpdateRequired)
            {
                TriggerUpdateRequired();
            }
            else if (status == UpdateStatus.LatestVersion)
            {
                TriggerUpToDate();
            }
        }
    }
}
