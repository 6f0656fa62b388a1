/*
 * Counts how often a card at a given level has been used, and serialises that tally as a JSON
 * object with the keys card_id, lvl and hz.
 */
using UnityEngine;

public class CardStat
	{
		private int p_id;
		private int p_level;
		private int p_usageCount;
		
		public CardStat(int _id, int _level)
			{
				p_id = _id;
				p_level = _level;
				p_usageCount = 0;
			}
			
		public CardStat(int _id, int _level, int _usageCount)
			{
				p_id = _id;
				p_level = _level;
				p_usageCount = _usageCount;
			}
			
		public int id {get{return p_id;}}
		public int level {get{return p_level;}}
		public int usageCount {get{return p_usageCount;}}
		
		/// <summary>
		/// The count is only ever raised here and nothing resets it.
		/// </summary>
		public void IncUsageCount()
		{
			p_usageCount++;
		}
		
		public AMUtils.AMJSONObject ToJsonObject()
		{
			AMUtils.AMJSONObject stat = new AMUtils.AMJSONObject();
			stat.AddField("card_id", p_id);
			stat.AddField("lvl", p_level);
			stat.AddField("hz", p_usageCount);
			return stat;
		}
	}
