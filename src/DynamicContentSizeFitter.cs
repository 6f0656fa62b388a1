/*
 * Resizes its own RectTransform to the sum of its children's sizeDelta along each enabled axis,
 * plus a fixed extra space, recomputed on every OnGUI call; an axis that is switched off keeps its
 * current size.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicContentSizeFitter : MonoBehaviour {

	public bool fitHorizontal;												//Adapt horizontaly
	public bool fitVertical;												//Adapt verticaly
	public bool includeDisabledObjects = true;								//Include disabled elements in computing
	public float addSpaceHorizontal;										//Additional offset to incrise space						
	public float addSpaceVertical;											//Additional offset to incrise space					

	private RectTransform rt;
	private float heigth;
	private float width;

	void Start() {
		rt = (RectTransform)this.transform;
	}

	void OnGUI () {

		if (fitHorizontal || fitVertical) {
			heigth = addSpaceVertical;
			width = addSpaceHorizontal;

			//Count heigth
			for (int i=0; i<rt.childCount; i++) {
				
				if (fitVertical) {
					if (includeDisabledObjects || rt.GetChild(i).gameObject.activeSelf) {
						// Each child must be a RectTransform or the cast throws; inactive children
						// still count unless includeDisabledObjects is false.
						heigth = heigth + (((RectTransform)rt.GetChild(i)).sizeDelta.y);
					}
				}
				if (fitHorizontal) {
					if (includeDisabledObjects || rt.GetChild(i).gameObject.activeSelf) {
						width = width + (((RectTransform)rt.GetChild(i)).sizeDelta.x);
					}
				}
		
			}

			// Example: child heights 100 and 50 with addSpaceVertical 20 give a height of 170.
			rt.sizeDelta = new Vector2(fitHorizontal ? width : rt.sizeDelta.x, fitVertical ? heigth : rt.sizeDelta.y);
		}
	}

	void Update () {
	}
}
