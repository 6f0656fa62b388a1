/*
 * Creates unit GameObjects from UnitInfo lists. CreateUnits caps the count at the list size and
 * then takes one of two paths. Troops are moved to the nearest empty field position and play a
 * random click sound unless the battle is finished. Power-ups play a country sound and are placed
 * with their sprite hidden. Both paths look up the prefab by card name in UnitPrefabManager and
 * link UnitInfo and Unit to each other.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerUpColor{
	public int pwrUp_1;
	public int pwrUp_2;
	public int pwrUp_3;
	
	public PowerUpColor(){
		pwrUp_1 = 0;
		pwrUp_2 = 0;
		pwrUp_3 = 0;
	}
	public PowerUpColor (int up1, int up2, int up3){
		pwrUp_1 = up1;
		pwrUp_2 = up2;
		pwrUp_3 = up3;
	}
	public PowerUpColor Clone(){
		return new PowerUpColor(pwrUp_1,pwrUp_2,pwrUp_3);
	}
	public static bool operator == (PowerUpColor cl1, PowerUpColor cl2){
		// Equality is by value across the three power-up fields, not by reference.
		if (cl1.pwrUp_1 == cl2.pwrUp_1 && cl1.pwrUp_2 == cl2.pwrUp_2 && cl1.pwrUp_3 == cl2.pwrUp_3){
			return true;
		}
		else {return false;}
	}
	public static bool operator != (PowerUpColor cl1, PowerUpColor cl2){
			return !(cl1==cl2);
	}
}
public class UnitFactory {

	private static UnitFactory _instance = null;
	public static UnitFactory instance {
		get {
			if (_instance == null)
				_instance = new UnitFactory ();
			
			return _instance;
		}
	}
	
	public static void Dispose() {
		_instance = null;
	}

	public void CreateUnits(List<UnitInfo> units) {
		CreateUnits(units, units.Count);
	}

	private int countALL;
	private GameObject heroALL;

	private Vector2 spawnPosition;
	public void CreateUnits(List<UnitInfo> units, int count) {
		// For example, 5 units with count 3 creates the first 3, and count 8 creates all 5.
		count = Mathf.Min(units.Count, count);
		// The class is read from the first unit only, so the list must be non-empty and must not
		// mix power-ups with troops.
		if (units[0].cardInfo.cclass != "power_up") {
			CreateTroop(units, count);
			if (!BattleManager.instance.isBattleFinished) {
				// The integer Random.Range excludes its upper bound, so the sound is one of
				// ClickCard1 to ClickCard4.
				NTSound.GetSound ("ClickCard" + Random.Range (1, 5)).Play ();
			}
		}
		else{
			NTSound.GetSound (units [0].cardInfo.country + "PowerUp").Play ();
			CreatePowerUp (units, count);
		}
	}
		
	void CreateTroop(List<UnitInfo> units, int count){
		for (int i = 0; i < count; ++i) {
			GameObject copy = GameObject.Instantiate(UnitPrefabManager.instance.GetPrefab(units[i].cardInfo.name));
			copy.name = units[i].cardInfo.name;

			// The position is replaced first, so the scene position and the stored UnitInfo
			// position agree.
			units[i].position = BattleManager.instance.GetNearestEmptyPosition (units [i].position);
			copy.transform.position = MyGame.instance.FieldToScenePosition(units [i].position);

			
			Unit unit = copy.GetComponent<Unit> ();
			unit.unitInfo = units[i];
			units[i].SetUnit(unit);
		}
	}
    
		Vector2 newUnitPosition(Vector2 position){
		int rows = (int)position.y;
		for (int i = rows; i < 29; ++i) {
			if(MyGame.instance.battlefield[i,(int)position.x] != 1){
				spawnPosition = new Vector2(i,(int)position.x);
				return spawnPosition; 
			}
		}
		return position;
	}

	void CreatePowerUp(List<UnitInfo> units, int count){
		for (int i = 0; i < count; ++i) {
			GameObject copy = GameObject.Instantiate(UnitPrefabManager.instance.GetPrefab(units[i].cardInfo.name));
			copy.name = units[i].cardInfo.name;
			
			copy.transform.position = MyGame.instance.FieldToScenePosition(units[i].position);
			copy.GetComponent<SpriteRenderer>().enabled = false;

			Unit unit = copy.GetComponent<Unit> ();
			unit.unitInfo = units[i];
			units[i].SetUnit(unit);
		}
	}

}
