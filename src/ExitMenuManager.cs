/*
 * Escape acts like the Cancel button and returns to the MainMenu scene, while Exit quits through
 * CxApi.QuitApp.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CoreX;
public class ExitMenuManager : MonoBehaviour {


	void Update () {

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			ClickCancel();
		}
	}

	public void ClickExit()
	{
		CxApi.QuitApp();
	}

	public void ClickCancel()
	{
		SceneManager.LoadScene("MainMenu");
	}
}
