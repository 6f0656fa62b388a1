using UnityEngine;

/// <summary>
/// One named prefab entry of the unit prefab list; the prefab is set in the inspector.
/// </summary>
[System.Serializable]
public class PrefabDictionary
{
    public string First;
    public GameObject Second;

    public PrefabDictionary(string name)
    {
        First = name;
    }
}
