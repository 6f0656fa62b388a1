/*
 * Wires this object's Button so each click instantiates the layout element prefab and pushes it
 * onto the ScrollSnap found under the enclosing Canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddElement : MonoBehaviour
{
	[SerializeField]
	private LayoutElement layoutElementPrefab;

	public void Awake()
	{
		Button thisButton = GetComponent<Button>();
		thisButton.onClick.AddListener(() =>
		{
			Canvas canvas = GetComponentInParent<Canvas>();
			ScrollSnap scrollSnap = canvas.GetComponentInChildren<ScrollSnap>();
			scrollSnap.PushLayoutElement(Instantiate(layoutElementPrefab));
		});
	}
}
