using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A panel shown and hidden with its GameObject; opening scales it in unless noTween is set.
/// </summary>
public class PopupPanel : MonoBehaviour
{
    public UnityEvent onPanelOpened = new UnityEvent();
    public UnityEvent onClosePanel = new UnityEvent();

    public bool isShowing
    {
        get { return gameObject.activeSelf; }
    }

    public void OpenPanel(bool noTween = false)
    {
        gameObject.SetActive(true);
        if (!noTween)
        {
            transform.localScale = Vector3.one * 0.8f;
            LeanTween.scale(gameObject, Vector3.one, 0.2f);
        }
        onPanelOpened.Invoke();
    }

    public void ClosePanel()
    {
        gameObject.SetActive(false);
        onClosePanel.Invoke();
    }
}
