/*
 * When the scene starts, this initializes the ad manager if it isn't yet, creates a top-centered
 * banner and shows it, then starts a coroutine that waits two seconds and loads the Level1 scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class ChangeLevel : MonoBehaviour {
	// Use this for initialization
	void Start () {
		/* Admob code */
		int bannerID = 0;

		if (!SA_Singleton<UM_AdManager>.instance.IsInited) {
			UM_AdManager.instance.Init ();
		}

		if (bannerID <= 0) {
			bannerID = UM_AdManager.instance.CreateAdBanner (TextAnchor.UpperCenter);
			UM_AdManager.instance.ShowBanner (bannerID);
		}

		/* End of Admob code */
		StartCoroutine ("GoHome");
	}

	IEnumerator GoHome() 
	{
		yield return new WaitForSeconds(2);
		SceneManager.LoadScene("Level1");
	}
}
