/*
 * Groups the units produced by one card play into a move record. It fixes the player, card, drop
 * position and a shared birth time on the global clock, and stamps that time onto every unit.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardMove 
{
	private int _playerIndex;
	private CardInfo _card;
	private List <UnitInfo> _units;
	private Vector2 _position;
	private float _bornLocalTime;
	private double _bornGlobalTimeMs;
	
	/// <summary>
	/// Player, card and position all come from units[0], so the list must hold at least one unit.
	/// The birth time is -1 when the battle timer has not started.
	/// </summary>
	public CardMove(List <UnitInfo>units, float moveTime)
		{
			_units = units;
			_playerIndex = units[0].playerIndex;
			_card = units[0].cardInfo;
			_position = units[0].position;
			
			// Units appear exit_time after the move, e.g. a move at 3 s with exit_time 1 is born at
			// battle time 4 s.
			_bornLocalTime = moveTime + card.exit_time;
			_bornGlobalTimeMs = GameTimer.instance.GetGlobalTimeMsByLocalGameTime(_bornLocalTime);
			
				
			for(int i=0;i<_units.Count;++i)
				{
					_units[i].bornGlobalTimeMs = _bornGlobalTimeMs;
				}
					
		}
		
		
	public int playerIndex{get{return _playerIndex;}}	
	public CardInfo card{get{ return _card;}}
	public List <UnitInfo> units{get{ return _units;}}
	public Vector2 position{get{ return _position;}}
	
	public double bornGlobalTimeMs { get { return _bornGlobalTimeMs; } }

	
	public void show()
		{
			Debug.Log("Player "+_playerIndex+" move: "+card.id+"("+card.name+") cost="+card.cost+" to ("+_position.x+","+_position.y+") at "+(int)_bornLocalTime);
		}
}
