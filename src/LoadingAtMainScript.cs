/*
 * Loading overlay for the main scene. Awake saves and mutes the sound volume, stops music and
 * subscribes to login and profile progress. On LoadingDone it opens and closes each panel in turn
 * and then destroys itself. OnDestroy restores the sound and unsubscribes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingAtMainScript : MonoBehaviour {
	public Slider progressUpdateSlider;
	public PopupPanel[] panelsToPreload;
	private float currentVolume;

	/// <summary>
	/// Static, so the analytics event is logged only once per run, across scene reloads.
	/// </summary>
	private static bool launchReported = false;

	void Awake()
	{
		#region Analytics Start Event
		if(!launchReported)
		{
			launchReported = true;
			
			AnalytiAll.EventManager.LogEvent("Asset Bundles Loading - Scene Opened Successfully");
			
		}
		#endregion
		
		currentVolume = NTSound.volume;
		NTSound.volume = 0;
		NTMusic.instance.Stop();

		LoginManager.instance.OnLoginProgress += UpdateSliderOnLogin;
		ProfileManager.instance.OnProfileLoading += UpdateSliderOnProfileLoad;
		ProfileManager.instance.LoadingDone += RunOnProfileLoad;
	}

	public void UpdateSliderOnLogin(float value)
	{
		if (progressUpdateSlider == null) 
			return;
		// Login fills 0.8 to 0.85; example: 0.5 gives 0.825.
		progressUpdateSlider.value = 0.8f + 0.05f * value;
	}

	public void UpdateSliderOnProfileLoad(float value)
	{
		if (progressUpdateSlider == null)
			return;
		// Profile loading fills the rest, from 0.85 to 1.0.
		progressUpdateSlider.value = 0.85f + 0.15f * value;
	}

	public void RunOnProfileLoad()
	{
		StartCoroutine(PreloadPanels());
		// Reloads the main page after 15 seconds; destroying this object stops the coroutine, so
		// it fires only if preloading has not finished.
		StartCoroutine(ResetLoaderIfStucked());
	}
	
	IEnumerator ResetLoaderIfStucked()
	{
		yield return new WaitForSeconds(15);
		LoadingPageScript.LoadMainPageScene();
	}
	
	IEnumerator PreloadPanels()
	{
		int panelCount = panelsToPreload.Length;
		
		yield return new WaitForFixedUpdate();
		
		for (int i=0; i<panelCount; i++) {
			if (panelsToPreload[i] == null) {
				continue;
			}
			// Each panel stays open for one fixed step, and one panel is handled per frame.
			panelsToPreload[i].OpenPanel(false);
			yield return new WaitForFixedUpdate();
			panelsToPreload[i].ClosePanel();
			yield return null;
		}
		yield return null;
		Destroy (gameObject);
	}
	
	void OnDestroy()
	{
		StopCoroutine(ResetLoaderIfStucked());
		NTSound.volume = currentVolume;
		NTMusic.instance.Play();
		if (LoginManager.instance != null) {
			LoginManager.instance.OnLoginProgress -= UpdateSliderOnLogin;
		}
		if (ProfileManager.instance != null) {
			ProfileManager.instance.OnProfileLoading -= UpdateSliderOnProfileLoad;
			ProfileManager.instance.LoadingDone -= RunOnProfileLoad;
		}
	}
}
