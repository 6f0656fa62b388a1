/*
 * Shows a count badge that fades in over 0.5 s and fades out before deactivating. A count below 1,
 * or a missing CanvasGroup or Text, just hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotifySpotScript : MonoBehaviour
{
	public CanvasGroup thisCanvasGroup;
	public Text text;

	public bool isShowing = false;

	public bool valid { get { 
			if (thisCanvasGroup != null && text != null)
				return true;

			return false;
		} }

	public void Appear(int count)
	{
		if (count < 1 || !valid)
		{
			gameObject.SetActive(false);
			return;
		}

		isShowing = true;
		thisCanvasGroup.alpha = 0.0f; 
		gameObject.SetActive(true);
		text.text = count.ToString();

		// Cancelling tweens on this object stops a running fade-out, whose completion would
		// otherwise deactivate the badge just shown.
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, (float value) =>
		{
			thisCanvasGroup.alpha = value;
		}, 0.0f, 1.0f, 0.5f);
	}

	public void Disappear(bool withoutTween = false)
	{
		isShowing = false;
		if (!valid)
		{
			gameObject.SetActive(false);
			return;
		}
		
		if (withoutTween)
		{
			thisCanvasGroup.alpha = 0.0f;
			gameObject.SetActive(false);
		}
		else
		{
			
			LeanTween.value(gameObject, (float value) =>
			{
				thisCanvasGroup.alpha = value;
			}, 1.0f, 0.0f, 0.5f).setOnComplete(delegate { 
					
				gameObject.SetActive(false); 
			});
		}
	}
}
