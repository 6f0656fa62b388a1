/*
 * Holds references to a button and its price and description labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAButton : MonoBehaviour {

	public Button button;

	public Text price;

	public Text description;

}
