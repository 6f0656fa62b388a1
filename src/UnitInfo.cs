/*
 * Runtime state for one spawned unit: its id, owning player, source card, mutable position and hp,
 * and an attached Unit once one is set.
 */
using UnityEngine;

public class UnitInfo
	{
		private int _cardId;
		private int _level;
		private CardInfo _cardInfo;
		

		
		public Vector2 position;
		public Vector2 deltaPos;
		public Vector2 nextPosition;
		public int hp;
				
		private Unit _unit;
			
		private int _playerIndex = -1;
		private int _unitId  = -1;
		/// <summary>
		/// Stays -1 until CardMove stamps the move's birth time onto the unit.
		/// </summary>
		private double _bornGlobalTimeMs = -1;
		
		public UnitInfo(int playerIndex, int unitId,  CardInfo info, Vector2 position)
			{
				_playerIndex = playerIndex;
				_unitId = unitId;
				_cardId = info.id;
				_level = info.level;
				_cardInfo = info;
				// hp starts at the card's value but is a separate field, so changes to it leave
				// the card untouched.
				hp = _cardInfo.hp;
				
				this.position = position;
				// Random jitter of up to 0.1 on each axis.
				deltaPos = new Vector2( Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f));
				nextPosition = new Vector2(position.x, position.y);
			}
		
		public int playerIndex{get{return _playerIndex;}}
		public int unitId{get{return _unitId;}}
		 
		public int cardId{get{return _cardId;}}
		public int level{get{return _level;}}
		public double bornGlobalTimeMs{get { return _bornGlobalTimeMs; } set { _bornGlobalTimeMs = value; } }

		public CardInfo cardInfo{get{return _cardInfo;}}
		 
		public Unit unit { get { return _unit; } }

		public void SetUnit(Unit u)
		{
			_unit = u;
		}
		
		public bool IsTower {		
		get{
			return (_cardInfo.cclass == "tower");
			}
		}

        
		
	}
