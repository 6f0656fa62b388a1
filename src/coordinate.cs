/*
 * Holds an integer x and y pair as Inspector-editable fields.
 */
using UnityEngine;

public class coordinate : MonoBehaviour {

    public int x, y;
}
