/*
 * Wires this object's Button so each click pops a layout element from the ScrollSnap found under
 * the enclosing Canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveElement : MonoBehaviour
{
	[SerializeField]
	private LayoutElement layoutElementPrefab;

	public void Awake()
	{
		Button thisButton = GetComponent<Button>();
		thisButton.onClick.AddListener(() => {
			Canvas canvas = GetComponentInParent<Canvas>();
			ScrollSnap scrollSnap = canvas.GetComponentInChildren<ScrollSnap>();
			scrollSnap.PopLayoutElement();
		});
	}
}
