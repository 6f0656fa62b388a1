/*
 * Plane() sets supportGo to true on the assigned AirStrike.
 */
using UnityEngine;

public class airplaneFire : MonoBehaviour {
	public AirStrike Sp;

	public void Plane() {
		Sp.supportGo = true;
	}
}
