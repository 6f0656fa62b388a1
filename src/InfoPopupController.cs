/*
 * Scene-level holder for popup panels. Static methods forward to the instance, found lazily or set
 * in Awake, and do nothing if there is none; unassigned panels are skipped. On Start, after a lost
 * game it opens the upgrade popup once and shows one of its two buttons.
 */
using UnityEngine;

public class InfoPopupController : MonoBehaviour {
	[Header("Errors")]
	public PopupPanel connectionErrorPopup;
	public PopupPanel unknownErrorPopup;
	[Header("Info")]
	public PopupPanel journalPopup;
	public PopupPanel tutorialPopup;
	public PopupPanel upgradeLoserPopup;
	[Header("Requests")]
	public PopupPanel setNotificationsPopup;
	public PopupPanel purchaseProgressPopup;

	public LoadingAtMainScript mainPageLoader;

	private static InfoPopupController _instance;

	public int countSliderFill;

	public static InfoPopupController instance
	{
		get
		{
			if (_instance == null) {
				_instance = FindObjectOfType<InfoPopupController>();
			}

			return _instance;
		}
	}

	public void ShowJournalPopup(bool noTween = false)
	{
		if (journalPopup != null) {
			journalPopup.OpenPanel(noTween);
		}
	}

	public void ShowTutorialPopup(bool noTween = false)
	{
		if (tutorialPopup != null) {
			tutorialPopup.OpenPanel(noTween);
		}
	}

	public void ShowNotificationsPopup(bool noTween = false)
	{
		if (setNotificationsPopup != null) {
			setNotificationsPopup.OpenPanel(noTween);
		}
	}
	
	/// <summary>
	/// Static wrappers let callers without a reference raise or clear errors.
	/// </summary>
	public static void ThrowConnectionError(bool noTween = false)
	{
		if (instance != null) {
			instance._ThrowConnectionError(noTween);
		}
	}
	
	public static void HideErrors()
	{
		if (instance != null) {
			instance._HideErrors();
		}
	}
	
	public static void ThrowUnknownError(bool noTween = false)
	{
		if (instance != null) {
			instance._ThrowUnknownError(noTween);
		}
	}
	
	void _ThrowConnectionError(bool noTween = false)
	{
		if (connectionErrorPopup != null) {
			connectionErrorPopup.OpenPanel(noTween);
		}
	}
	
	void _ThrowUnknownError(bool noTween = false)
	{
		if (unknownErrorPopup != null) {
			unknownErrorPopup.OpenPanel(noTween);
		}
	}
	
	/// <summary>
	/// Closes only the error popups that are currently showing.
	/// </summary>
	void _HideErrors()
	{
		if (connectionErrorPopup != null && connectionErrorPopup.isShowing) {
			connectionErrorPopup.ClosePanel();
		}
		if (unknownErrorPopup != null && unknownErrorPopup.isShowing) {
			unknownErrorPopup.ClosePanel();
		}
	}

	public GameObject[] buttonUpgradeLoserPopup;

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		// Both flags are cleared here, so the popup appears only once per loss.
		if (BaseProfile.instance.loseGame) {
			BaseProfile.instance.loseGame = false;
			upgradeLoserPopup.OpenPanel(false);
			// Needs at least two entries: entry 0 is shown when GarageOrShop is true, and entry 1
			// otherwise.
			buttonUpgradeLoserPopup [0].SetActive (BaseProfile.instance.GarageOrShop);
			buttonUpgradeLoserPopup [1].SetActive (!BaseProfile.instance.GarageOrShop);
			BaseProfile.instance.GarageOrShop = false;
		}
	}
}
