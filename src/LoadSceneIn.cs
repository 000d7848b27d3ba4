/*
 * After loadInTime seconds of real time, unaffected by timeScale, calls cxAds.ShowSceneAd with
 * levelName and false.
 */
using CoreX;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneIn : MonoBehaviour
{

    public string levelName;

    public float loadInTime = 1;

    private IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(loadInTime);
        LORDAVIO.Ads.API.cxAds.ShowSceneAd(levelName, false);
    }
}
