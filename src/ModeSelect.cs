/*
 * Declares an empty subclass of Main with no added behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ModeSelect : Main
{
}
