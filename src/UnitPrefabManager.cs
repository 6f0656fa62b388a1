/*
 * Scene component that maps card names to unit prefabs. Awake registers the component as the
 * shared instance and copies the serialized name and prefab pairs into a dictionary. GetPrefab
 * looks names up in that dictionary and returns null for unknown names.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitPrefabManager : MonoBehaviour {

	private static UnitPrefabManager _instance = null;
	public static UnitPrefabManager instance {
		get {
			if (_instance == null)
				_instance = new UnitPrefabManager ();
			
			return _instance;
		}
	}
	
	public static void Dispose() {
		_instance = null;
	}

	/// <summary>
	/// Each entry's First is the card name used as the lookup key and Second is the prefab, both
	/// read in Awake. A repeated name makes Dictionary.Add throw.
	/// </summary>
	[SerializeField] PrefabDictionary[] UnitPrefabs = new PrefabDictionary[] {
		new PrefabDictionary ("soldiers"),
		new PrefabDictionary ("air_strike"),
		new PrefabDictionary ("baraks"),
		new PrefabDictionary ("air_troops"),
		new PrefabDictionary ("moto_troops"),
		new PrefabDictionary ("jeep"),
		new PrefabDictionary ("t34"),
		new PrefabDictionary ("elefant"),
		new PrefabDictionary ("m4sherman"),
		new PrefabDictionary ("d44"),
		new PrefabDictionary ("tiger"),
		new PrefabDictionary ("miner"),
		new PrefabDictionary ("il2"),
		new PrefabDictionary ("ju87"),
		new PrefabDictionary ("b17"),
		new PrefabDictionary ("hooray"),
		new PrefabDictionary ("blitzkreig"),
		new PrefabDictionary ("power"),
		new PrefabDictionary ("hook_tank"),
		new PrefabDictionary ("panzergraben"),
		new PrefabDictionary ("stealth_tank")
	};
	
	private Dictionary<string, GameObject> PrefabDict = new Dictionary<string, GameObject>();
    
    // Use this for initialization
	void Awake () {
		_instance = this;
		// Lookups only find names added here, so GetPrefab returns nothing useful before Awake has
		// run.
		for (int i=0; i<UnitPrefabs.Length; i++){
			PrefabDict.Add(UnitPrefabs[i].First, UnitPrefabs[i].Second);
		}
	}
	
	void Start () {

	}
	
	
	// Update is called once per frame
	void Update () {

	}

	public GameObject GetPrefab(string key) {
		GameObject prefab;
		if (PrefabDict.TryGetValue (key, out prefab))
			return prefab;
		
		return null;
	}
}
