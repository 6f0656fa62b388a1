/*
 * Maps local realtime onto the server clock and tracks a battle start. SynchronizeTime must run
 * before StartBattleTimer, and the battle must have started before battle times can be read or
 * converted.
 */
using UnityEngine;


public class GameTimer
	{
		private static GameTimer _instance;
		

		private double _globalTimeOffset = -1;
		public float _battleStartTime =-1;
		private float _localTimeOffset = -1;

		
	
		
		private GameTimer()
			{
				
			}
			
			
		public static GameTimer instance
		{
			get{
					 if(_instance == null)
					 {
						 _instance = new GameTimer();
					 }
					 
					 return _instance;
				}
		}
			
		public static void Dispose()
            {
                _instance= null;
            }
		
		public void SynchronizeTime(double utcServerTimeMs)
			{
				_globalTimeOffset = utcServerTimeMs;
				// realtimeSinceStartup is in seconds while the server time is in ms, so readings
				// scale the local seconds by 1000.
				_localTimeOffset = Time.realtimeSinceStartup;
			}
		
		public bool IsSynhronized{get{return _globalTimeOffset>=0;}}
		
		
		public double GetGlobalTimeMs()
			{
				// E.g. synced at server 1,000,000 ms with local 10 s, a local reading of 12.5 s
				// gives 1,002,500 ms.
				return _globalTimeOffset + (Time.realtimeSinceStartup - _localTimeOffset) * 1000;
			}
				
		
		
		
		public bool StartBattleTimer(double utcServerStartTimeMs)
			{
				if(IsSynhronized)
					{
						// Converts the server start time to local seconds, e.g. 1,003,000 ms with
						// the sync above gives 13 s. Returns false if never synchronized.
						_battleStartTime = _localTimeOffset + (float)((utcServerStartTimeMs - _globalTimeOffset) / 1000);
						
						return true;
					}
				else return false;	
			}
		
		public void StopBattleTimer()
			{
				_battleStartTime = -1;
			}
		
		/// <summary>
		/// Stays false while the start time still lies in the future.
		/// </summary>
		public bool IsBattleStarted
			{get{return (_battleStartTime>=0) &&  (Time.realtimeSinceStartup - _battleStartTime >= 0);}}
			
		/// <summary>
		/// Seconds since the battle started; -1 when it has not started.
		/// </summary>
		public float GetBattleTime()
			{
				if(IsBattleStarted) 
					{
						return Time.realtimeSinceStartup - _battleStartTime;
					}
				 else return -1;
			}
		
		
		public double GetGlobalTimeMsByLocalGameTime(float anyBattleTime)
		{
			if(IsBattleStarted)
			{
				// With start 13 s, battle time 4 s gives 1,000,000 + (13 - 10 + 4) * 1000 =
				// 1,007,000 ms; the result is -1 before the start.
				return (_globalTimeOffset+(_battleStartTime - _localTimeOffset+anyBattleTime) * 1000);
			}
			else return -1;
		}
	}
