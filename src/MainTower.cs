/*
 * Aims the tower at the other player's units: index 0 gets player 1's, index 1 gets player 0's.
 */
using UnityEngine;

public class MainTower : BaseTower 
{
	protected override void GetUnits ()
	{
		this._units = BattleManager.instance.GetPlayerUnits(1 - unitInfo.playerIndex);
	}
}
