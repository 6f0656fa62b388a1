/*
 * Runs a tab bar in which toggles[i] opens panels[i] and mainScreenToggle stands for the main
 * screen. lastToggle holds the active toggle: turning another one on switches the previous one
 * off, and the previous one's listener then closes its panel. The active toggle is made
 * non-interactable so it cannot be tapped off. Focus handling reloads the active scene after more
 * than 120 s away unless ignoreFocusLoss is set, and otherwise adds the time away to the trophy
 * clock.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NavigationButtonsLogic : MonoBehaviour
{
    private static NavigationButtonsLogic _instance = null;
	public static NavigationButtonsLogic instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType <NavigationButtonsLogic>();
            }
            return _instance;
        }
    }

    public Toggle mainScreenToggle;
    public List <Toggle> toggles;
    public List <PopupPanel> panels;

    [Header ("Global links")]
    public Toggle shopToggle;
    public Toggle garageToggle;
    public Toggle clansToggle;
    public Toggle acheivmentsToggle;

    Toggle lastToggle;

    /// <summary>
    /// Panel paired with the active toggle by index; null when lastToggle is unset, not in toggles,
    /// or past the end of panels.
    /// </summary>
    PopupPanel lastPanel
    {
        get
        {
            if (lastToggle == null) return null;

            int index = toggles.IndexOf(lastToggle);
            if (index >= 0 && index < panels.Count)
                return panels[index];

            return null;
        }
    }

    void Start()
    {
        _instance = this;
        // Only the first min(toggles, panels) pairs get listeners; ind is copied so each closure
        // keeps its own index.
        for (int i = 0; i < Mathf.Min(toggles.Count, panels.Count); i++)
        {
            int ind = i;
            toggles[ind].onValueChanged.AddListener(delegate(bool isOn) {
                if (isOn)
                {
                    // The sound plays only while the toggle is still interactable, so turning on
                    // an already active toggle is silent.
                    if (toggles[ind].interactable)
                        NTSound.PlayOneShot("scene");

                    toggles[ind].interactable = false;
                    mainScreenToggle.isOn = false;
                    // Switching the previous toggle off runs its own listener, which closes its
                    // panel and makes it interactable again.
                    if (lastToggle != null) lastToggle.isOn = false;
                    // lastToggle moves here only when the panel was not already open.
                    if (!panels[ind].isShowing)
                    {
                        panels[ind].OpenPanel();
                        lastToggle = toggles[ind];
                    }
                }
                else
                {
                    toggles[ind].interactable = true;
                    panels[ind].ClosePanel();
                }
            });
        }
        mainScreenToggle.onValueChanged.AddListener(delegate(bool isOn) {
            if (isOn)
            {
                if (mainScreenToggle.interactable)
                        NTSound.PlayOneShot("scene");
                mainScreenToggle.interactable = false;
                if (lastToggle != mainScreenToggle)
                {
                    if (lastToggle != null) 
                        lastToggle.isOn = false;
                    lastToggle = mainScreenToggle;
                }
            }
            else
            {
                mainScreenToggle.interactable = true;
            }
        });

        if (shopToggle != null)
        {
            shopToggle.onValueChanged.AddListener(delegate(bool isOn) {
                if (isOn)
                {
                    AnalytiAll.EventManager.InappShopButtonClick();
                }
            });
        }

        // Turning the main toggle on at start runs its listener, which makes it non-interactable;
        // lastToggle is then set explicitly.
        mainScreenToggle.isOn = true;
        lastToggle = mainScreenToggle;
    }

    static bool _ignoreFocusLoss;
    public static bool ignoreFocusLoss
    {
        get { return _ignoreFocusLoss; }
        // Clearing the flag restarts the away timer at the current time, so the time while it was
        // set is not counted.
        set { Debug.Log("set ignoreFocusLoss to " + value); _ignoreFocusLoss = value; if (!value) outOfFocus = Time.realtimeSinceStartup; }
    }

    static float outOfFocus = 0;

    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            outOfFocus = Time.realtimeSinceStartup;
        }
        else
        {
            float timeAway = Time.realtimeSinceStartup - outOfFocus;
            // E.g. 150 s away reloads the scene, while 30.7 s away adds 30 to localTime, as the
            // cast truncates.
            if (timeAway > 120f && !ignoreFocusLoss) // выход из игры после потерятия фокуса на 2 и больше минуты
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
            else
            {
                TrophyManager.instance.localTime += (long) timeAway;
            }
            outOfFocus = 0;
        }
    }
}
