/*
 * Loads card definitions from JSON into CardInfo records held by the CardsFactory singleton, and
 * derives level-scaled copies and battle units from them. Every init overload ends in ParseCards,
 * which builds one CardInfo per element of the items field. Lookups by id or name return the first
 * stored match, either as the shared base record or as a new copy rescaled to a requested level.
 * GetUnitInfo turns a card into UnitInfo objects with generated ids and offset drop positions.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Card description whose values are set only in its two constructors and exposed only through
/// getters.
/// </summary>
public class CardInfo
	{
		/// <summary>
		/// Holds the source JSON only while the parsing constructor runs; it is cleared at the end.
		/// </summary>
		private AMUtils.AMJSONObject data;
		
		private int _id;		
		private string _name =string.Empty;
		private string _cclass= string.Empty;
		private string _arena= string.Empty;
		private int _cost;
		private string _country= string.Empty;
		private string _rarity= string.Empty;
		/// <summary>
		/// Defaults used when the JSON omits a field: count and level start at 1, other numbers at
		/// 0 and strings empty.
		/// </summary>
		private int _count=1;
		private float _area_radius;
		private int _damage;
		private int _crown_damage;
		private string _type=string.Empty;
		private string _target=string.Empty;
		private int _hp;
		private float _speed;
		private float _hit_speed;
		private float _range;
		private string _spawn_unit=string.Empty;
		private int _spawn_level;
		private int _spawn_time;
		private int _spawn_count;
		private int _lifetime;
		private int _level=1;
		/// <summary>
		/// -1 marks an unset exit time; the JSON constructor replaces it with 1 when the field is
		/// absent.
		/// </summary>
		private float _exit_time = -1;
		
		
		
		/// <summary>
		/// Builds a copy of a base card at another level. A negative exit_time keeps the base
		/// card's exit time, otherwise the given value overrides it.
		/// </summary>
		public CardInfo(CardInfo card, int level, float exit_time = -1)
			{
				
				
				_id = card.id;
				_name = card.name;		
				_cclass= card.cclass;
				_arena= card._arena;
				_cost = card.cost;
				_country = card.country;
				_rarity = card.rarity;
				_count = card.count;
				
				
				_type = card.type;
				_target = card.target;
				
				_speed = card.speed;
				_hit_speed = card.hit_speed;
				_area_radius = card.area_radius;
				_damage = card.damage;
				_crown_damage = card.crown_damage;
				_hp = card.hp;
				_range = card.range;
				_spawn_unit = card.spawn_unit;
				_spawn_level = card.spawn_level;
				_spawn_time = card.spawn_time;
				_spawn_count = card.spawn_count;
				
				_lifetime = card.lifetime;
				if(exit_time < 0) _exit_time = card.exit_time;
				else _exit_time = exit_time;
						
				
				// A copy at the same level keeps the values unchanged. Any other level scales
				// stats by 1.1 to the power of the level difference, up or down.
				if(card._level == level)
					{
						 _level = level;
							
					}
				else
					{
						int deltaLevel = level - card.level;
						// For example, damage 95 one level above the base gives 95 * 1.1 = 104.5,
						// rounded up to 105. One level below gives 86.36..., rounded up to 87.
						float mul = Mathf.Pow(1.1f, deltaLevel);
						
						_level = level;
						
						// Only power_up cards also scale area, range and speeds, and these become
						// whole numbers, e.g. range 5.5 one level up gives 6.05 and then 7.
						if(cclass == "power_up")
							{
								_area_radius = Mathf.CeilToInt( _area_radius * mul );
								_range = Mathf.CeilToInt ( _range * mul );	
								_speed = Mathf.CeilToInt ( _speed * mul );
								_hit_speed = Mathf.CeilToInt ( _hit_speed * mul );		
							}
						
						_damage = Mathf.CeilToInt (_damage * mul );
						_crown_damage = Mathf.CeilToInt (_crown_damage * mul );
						_hp = Mathf.CeilToInt ( _hp  * mul );	
						
						
							
						 // The spawned unit's level moves by the same number of levels as the
						 // card, without any multiplier.
						 _spawn_level += deltaLevel;
					}

					
			}
			
		/// <summary>
		/// Reads each known field from a card JSON object; a missing or wrongly typed field keeps
		/// its default. Id, name and class are logged when missing or mistyped. Arena, cost,
		/// country, rarity and count are logged only when mistyped, and the remaining fields are
		/// skipped silently. The level is never read, so parsed cards stay at level 1.
		/// </summary>
		public CardInfo(AMUtils.AMJSONObject json)
			{				
				data = json;
					
				AMUtils.AMJSONObject element;
				
				if(data.HasField("id"))
				{
					element = data.GetField("id");
					if(element.IsNumber)
					{
						// Numeric fields stored as int are cast, which truncates toward zero, e.g.
						// 2.9 becomes 2.
						_id = (int)element.n;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"id\" is not a number!");
					}
				}
				else
				Debug.Log("ERROR! CardInfo() Not set field \"id\"");
				
				
				if(data.HasField("name"))
				{
					element = data.GetField("name");
					if(element.IsString)
					{
						_name = element.str;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"name\" is not string!");
					}
				}
				else
				Debug.Log("ERROR! CardInfo() Not set field \"name\"");
								
				if(data.HasField("class"))
				{
					element = data.GetField("class");
					if(element.IsString)
					{
						_cclass = element.str;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"class\" is not string!");
					}
				}
				else
				Debug.Log("ERROR! CardInfo() Not set field \"class\"");
				
				
				
				if(data.HasField("arena"))
				{
					element = data.GetField("arena");
					if(element.IsString)
					{
						_arena = element.str;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"arena\" is not string!");
					}
				}
				
				if(data.HasField("cost"))
				{
					element = data.GetField("cost");
					if(element.IsNumber)
					{
						_cost = (int)element.n;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"cost\" is not a number!");
					}
				}
				
				if(data.HasField("country"))
				{
					element = data.GetField("country");
					if(element.IsString)
					{
						_country = element.str;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"country\" is not string!");
					}
				}
								
				if(data.HasField("rarity"))
				{
					element = data.GetField("rarity");
					if(element.IsString)
					{
						_rarity = element.str;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"rarity\" is not string!");
					}
				}
				
								
				if(data.HasField("count"))
				{
					element = data.GetField("count");
					if(element.IsNumber)
					{
						_count = (int)element.n;
					}
					else
					{
						Debug.Log("ERROR! CardInfo() Field \"count\" is not a number!");
					}
				}
				
				
				if(data.HasField("area_radius"))
				{
					element = data.GetField("area_radius");
					if(element.IsNumber)
					{
						_area_radius = element.n;
					}
				}
				
				if(data.HasField("damage"))
				{
					element = data.GetField("damage");
					if(element.IsNumber)
					{
						_damage = (int)element.n;
					}
				}	
				
				if(data.HasField("crown_damage"))
				{
					element = data.GetField("crown_damage");
					if(element.IsNumber)
					{
						_crown_damage = (int)element.n;
					}
				}
				
				if(data.HasField("type"))
				{
					element = data.GetField("type");
					if(element.IsString)
					{
						_type = element.str;
					}
				}		
				
				if(data.HasField("target"))
				{
					element = data.GetField("target");
					if(element.IsString)
					{
						_target = element.str;
					}
				}		
				
				if(data.HasField("hp"))
				{
					element = data.GetField("hp");
					if(element.IsNumber)
					{
						_hp = (int)element.n;
					}
				}
				
				if(data.HasField("speed"))
				{
					element = data.GetField("speed");
					if(element.IsNumber)
					{
						_speed = element.n;
					}
				}
				
				if(data.HasField("hit_speed"))
				{
					element = data.GetField("hit_speed");
					if(element.IsNumber)
					{
						_hit_speed = element.n;
					}
				}
				
				if(data.HasField("range"))
				{
					element = data.GetField("range");
					if(element.IsNumber)
					{
						_range = element.n;
					}
				}
				
				if(data.HasField("spawn_unit"))
				{
					element = data.GetField("spawn_unit");
					if(element.IsString)
					{
						_spawn_unit = element.str;
					}
				}
				
				
				if(data.HasField("spawn_level"))
				{
					element = data.GetField("spawn_level");
					if(element.IsNumber)
					{
						_spawn_level = (int)element.n;
					}
				}
				
				
				if(data.HasField("spawn_time"))
				{
					element = data.GetField("spawn_time");
					if(element.IsNumber)
					{
						_spawn_time = (int)element.n;
					}
				}
				
				if(data.HasField("spawn_count"))
				{
					element = data.GetField("spawn_count");
					if(element.IsNumber)
					{
						_spawn_count = (int)element.n;
					}
				}
				
				if(data.HasField("lifetime"))
				{
					element = data.GetField("lifetime");
					if(element.IsNumber)
					{
						_lifetime = (int)element.n;
					}
				}
                
                
                // An exit_time that is present but not a number leaves the value at -1, unlike an
                // absent field, which gets 1.
                if(data.HasField("exit_time"))
				{
					element = data.GetField("exit_time");
					if(element.IsNumber)
					{
						_exit_time = element.n;
					}
				}
                else
                {
                    _exit_time = 1;
                }
                
                // Drops the reference to the source JSON once every field has been copied.
                data = null;
				
					
            }
            
        public int level {get{return _level;}}
        public int id {get{return _id;}}
        public string name {get{return _name;}}
        public string cclass {get{return _cclass;}}
        public string arena {get{return _arena;}}
        public string country {get{return _country;}}
        public int cost {get{return _cost;}}
        public string rarity {get{return _rarity;}}
        public int count {get{return _count;}}
        public float area_radius {get{return _area_radius;}}
        public int damage {get{return _damage;} }
        public int crown_damage {get {return _crown_damage; } }
        public string type {get{return _type;}}
        public string target {get{return _target;}}
        public int hp {get{return _hp;}}
        public float speed {get{return _speed;}}
        public float hit_speed {get{return _hit_speed;}}
        public float range {get{return _range;}}
        public string spawn_unit {get{return _spawn_unit;}}
        public int spawn_level {get{return _spawn_level;}}
        public int spawn_time {get{return _spawn_time;}}
        public int spawn_count {get{return _spawn_count;}}
        public int lifetime {get{return _lifetime;}}
        public float exit_time {get{return _exit_time;}}
			
		/// <summary>
		/// Always prints id, name, class, arena, cost, country, rarity, count and level. The
		/// remaining stats appear only when positive or non-empty.
		/// </summary>
		public override string ToString()
			{
				string str =  "Card id:"+_id 
					+" "+ _name
					+" "+_cclass
					+" "+_arena			
					+" cost:"+_cost
					+" "+_country
					+" "+_rarity
					+" count:"+_count
					+" level:"+_level
					
					;
					
				if(_area_radius>0) str +=" area_radius:"+_area_radius;
				if(_damage>0) str +=" damage:"+_damage;
                if(_crown_damage>0) str +=" crown_damage:"+_crown_damage;
				if(_type!=string.Empty) str +=" type:"+_type;
				if(_target!=string.Empty) str +=" target:"+_target;
				if(_hp>0) str +=" hp:"+_hp;
				if(_speed>0) str +=" speed:"+_speed;
				if(_hit_speed>0) str +=" hit_speed:"+_hit_speed;
				if(_range>0) str +=" range:"+_range;
				
				if(_spawn_unit!=string.Empty) str +=" spawn_unit:"+_spawn_unit;
				if(_spawn_level>0) str +=" spwan_level:"+_spawn_level;
				if(_spawn_time>0) str +=" spwan_time:"+_spawn_time;
				if(_spawn_count>0) str +=" spawn_count:"+_spawn_count;
				if(_lifetime>0) str +=" lifetime:"+_lifetime;
				
				return str;
			}
    }



/// <summary>
/// Lazily created singleton that owns the parsed card list; lookups find nothing until an init call
/// has added cards.
/// </summary>
public class CardsFactory
	{
		private static CardsFactory _instance;
		
		private AMUtils.AMJSONObject data;
		private List<CardInfo> _cards;
		/// <summary>
		/// Cache for allCardIDList, filled on its first read.
		/// </summary>
		private List <int> _cardsID;
		
		
		private CardsFactory()
			{
				_cards = new List<CardInfo>();
			}
		
		public static CardsFactory instance
			{
				get {
						if(_instance==null)
							{
								_instance = new CardsFactory();
							}		
						return _instance;
					}
			}
			
		
		/// <summary>
		/// Empties and drops both lists and the instance. The next access to instance builds a
		/// fresh, empty factory that needs init again.
		/// </summary>
		public static void Dispose()
            {
                if(_instance!=null)
                {
                    if(_instance._cards!=null)
                    {
                        _instance._cards.Clear();
                        _instance._cards = null;
                    }
                    
                    if(_instance._cardsID!=null)
                    {
                        _instance._cardsID.Clear();
                        _instance._cardsID = null;
                    }
                }
                _instance = null;
            }
            
		/// <summary>
		/// Each init overload appends to the existing card list, so calling init twice stores
		/// duplicates and lookups return the first match.
		/// </summary>
		public bool init(AMUtils.AMJSONObject  cardsJson)
			{
				return ParseCards(cardsJson);
			}
			
		
		public bool init(string cardsJson)
			{
				return ParseCards(cardsJson);
			}
		
		/// <summary>
		/// Loads the Resources text asset named cards.
		/// </summary>
		public bool init()
			{
				return LoadCards("cards");
			}
		
		/// <summary>
		/// Uses the card's own count but at least one unit, so a count of 0 still yields one.
		/// </summary>
		public List <UnitInfo> GetUnitInfo(int playerIndex, CardInfo card, Vector2 position)
			{
				return GetUnitInfo(playerIndex, card, position, Mathf.Max(card.count, 1));
					
			}
		
		/// <summary>
		/// Creates count units for one player. Each id is built from the card id, player index and
		/// loop index i, and each position is offset from the drop point. For positive ids before
		/// the battle starts, the time term is -1.
		/// </summary>
		public List <UnitInfo> GetUnitInfo(int playerIndex, CardInfo card, Vector2 position, int count)
			{
				
				List<UnitInfo> list = new List<UnitInfo>();
				
				for(int i=0;i<count;++i)
					{
                        int unitId;

                        // Negative card ids give an id without time, e.g. card -3, player 1, index
                        // 2 gives ((1003*10+1)*10)+2 = 100312.
                        if (card.id < 0)
                        {
                            unitId = ((1000 + Mathf.Abs(card.id)) * 10 + playerIndex) * 10 + i;
                        }
                        else
                        {
                            // Positive ids mix in the battle time in whole seconds modulo 1000, e.g.
                            // card 7, player 1, time 125 s, index 0 gives ((71*1000+125)*10) = 711250;
                            // two casts of one card within the same second get equal ids.
                            unitId = ((card.id * 10 + playerIndex) * 1000 + Mathf.RoundToInt(GameTimer.instance.GetBattleTime()) % 1000) * 10 + i;
                        }

						list.Add(new UnitInfo (playerIndex, unitId, card, GetMultiplePosition(position, card.count, i)));
					}
														
				return list;
			}
			/// <summary>
			/// Fixed offsets in field units for indexes 0 to 12 spread a group around the drop
			/// point; e.g. index 1 sits 0.75 left of it and 0.25 below. Any other index lands on
			/// the point itself.
			/// </summary>
			Vector2 GetMultiplePosition(Vector2 pos, int count, int index)
			{
				switch(index)
					{
						case 0:
								return new Vector2(pos.x +  0.25f, pos.y -  0.25f);
						case 1:
								return new Vector2(pos.x -  0.75f, pos.y -  0.25f);
						case 2:
								return new Vector2(pos.x -  0.25f, pos.y +  0.25f);
						case 3:
								return new Vector2(pos.x -  0.25f, pos.y -  0.75f);
						case 4:
								return new Vector2(pos.x +  0.75f, pos.y +  0.25f);
						case 5:
								return new Vector2(pos.x +  0.75f, pos.y -  0.75f);
						case 6:
								return new Vector2(pos.x +  1.25f, pos.y -  0.25f);
						case 7:
								return new Vector2(pos.x +  0.25f, pos.y +  0.75f);
						case 8:
								return new Vector2(pos.x +  0.25f, pos.y -  1.25f);
						case 9:
								return new Vector2(pos.x +  0.25f, pos.y +  0.25f);
						case 10:
								return new Vector2(pos.x -  0.25f, pos.y -  0.25f);
						case 11:
								return new Vector2(pos.x +  0.25f, pos.y -  0.25f);
						case 12:
								return new Vector2(pos.x +  0.75f, pos.y -  0.75f);
												
					}
				return pos;
			}
		
		/// <summary>
		/// Returns the shared base record, not a copy, or null when no card has this id.
		/// </summary>
		public CardInfo GetCardInfo(int id)
			{
				for(int i=0;i<_cards.Count;++i)
					{
						if(_cards[i].id == id)
							{
								return _cards[i];
							}
					}	
									
				return null;
			}
			

		/// <summary>
		/// Returns a new level-scaled copy of the first card with this id, keeping its exit time;
		/// null when none matches.
		/// </summary>
		public CardInfo GetCardInfo(int id, int level)
		{
			for(int i=0;i<_cards.Count;++i)
			{
				if(_cards[i].id == id)
				{
					return new CardInfo (_cards[i], level);
				}
			}
			
			return null;
		}

		/// <summary>
		/// Same lookup, but a non-negative exit_time replaces the card's own.
		/// </summary>
		public CardInfo GetCardInfo(int id, int level, float exit_time)
		{
			for(int i=0;i<_cards.Count;++i)
			{
				if(_cards[i].id == id)
				{
					return new CardInfo (_cards[i], level, exit_time);
				}
			}
			
			return null;
		}

	


	
		/// <summary>
		/// Matches the name exactly and returns the shared base record or null.
		/// </summary>
		public CardInfo GetCardInfo(string name)
			{
				for(int i=0;i<_cards.Count;++i)
						{
							if(_cards[i].name == name)
								{
									return _cards[i];
								}
						}	
						
				return null;
			}
			
			
			/// <summary>
			/// Name lookup that returns a new copy at the given level and exit time.
			/// </summary>
			public CardInfo GetCardInfo(string name, int level, float exit_time)
			{
                for(int i=0;i<_cards.Count;++i)
                        {
                            if(_cards[i].name == name)
                                {
                                    return new CardInfo(_cards[i], level, exit_time);
                                }
                        }	
                                
                return null;
            }
            
        
            
            
		    /// <summary>
		    /// Expects an object with an items field and adds one CardInfo per element of its list.
		    /// An empty list still returns true. Only a non-object input or a missing items field
		    /// returns false, after logging.
		    /// </summary>
		    private bool ParseCards(AMUtils.AMJSONObject json)
				{
					
                    if(json.IsObject)
                    {
                        if(json.HasField("items"))
                        {
                                                    
                            json = json.GetField("items");
                            List<AMUtils.AMJSONObject> items =  json.list;
                        
                            
                            if(items.Count > 0)
                            {
                                for(int i=0;i<items.Count;++i)
                                {
                                    _cards.Add (new CardInfo(items[i]));                                    
                                }
                            }
                            return true;
                        }
                        else
                        {
                            Debug.Log("CardsFactory. JSON ERROR ");
                            return false;
                        }
                    }
                    else
                    {
                        Debug.Log("CardsFactory. JSON Parse ERROR! ");
                        return false;
                    }
				}
				
		
			
			/// <summary>
			/// Same steps for raw JSON text. The text is parsed into the data field, which
			/// afterwards holds the items node.
			/// </summary>
			private bool ParseCards(string json)
				{
					
					
					
					data = new AMUtils.AMJSONObject(json, false);
					if(data.IsObject)
						{
							if(data.HasField("items"))
								{
									data = data.GetField("items");
									List<AMUtils.AMJSONObject> items =  data.list;
								
									
									if(items.Count > 0)
										{
											for(int i=0;i<items.Count;++i)
												{
													_cards.Add (new CardInfo(items[i]));
													
												}
										}
									return true;
								}
							else
								{
									Debug.Log("CardsFactory. JSON ERROR ");
									return false;
								}
						}
					else
						{
							Debug.Log("CardsFactory. JSON Parse ERROR! ");
							return false;
						}
				}
			
			/// <summary>
			/// Logs and returns false when Resources has no text asset under this name; otherwise
			/// returns the result of parsing its text.
			/// </summary>
			private bool LoadCards(string assetName)
			{
				TextAsset asset;
				asset = (TextAsset) Resources.Load (assetName, typeof(TextAsset));
				if (asset != null)
					{
						return ParseCards(asset.text);
					}
				else
					{					
						Debug.Log("CardsFactory. Load Asset Error! Asset "+assetName+" not found!");
						return false;
					}
																	
			}
			

	
			
			
		/// <summary>
		/// Distinct non-negative card ids in list order. The list is built once on first read and
		/// then cached, so cards added by a later init do not appear until Dispose clears it.
		/// </summary>
		public List<int> allCardIDList
			{
				get{
						if(_cardsID == null)
							{
								_cardsID = new List<int>();
					
								int totalCards = _cards.Count;						
								for(int i=0;i<totalCards;++i)
								{
									// Negative ids are excluded, and duplicates are skipped with a
									// linear Contains check.
									if(_cards[i].id >= 0)
									{
										if(!_cardsID.Contains(_cards[i].id)) _cardsID.Add(_cards[i].id);
									}
								}
							}
					
						return _cardsID;
						}
			}
}
