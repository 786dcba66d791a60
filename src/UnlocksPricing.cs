/*
 * Orders missions into a progression and assigns their unlock prices and wing rewards.
 * BuildLevelsProgression starts from the first batch's prefix mission and repeatedly takes the
 * front of a list that Mission.GetNextMissions fills. SetPricing lets each batch rewrite costs and
 * rewards. CalculateBalance recomputes running wing balances for three reward tiers.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlocksPricing : MonoBehaviour
{
	[Space(5f)]
	public MissionsManager MissionsMng;
	
	[Space(5f)]
	public LevelsBatch[] Batches;
	
	[Space(5f)]
	public List<LevelInProgression> Progression;
	
	[Space(5f)]
	public Vector3 PosGraph;
	public Vector3 PosGraph2;
	
	[Range(0f, 3f), Space(5f)]
	public int ShowBalance;
	
	public float BarHeightPerUnit = 0.001f, BarsSpacing = 0.001f;
	
	
	public void BuildLevelsProgression()
	{
		Progression.Clear();
		
		LinkedList<Mission> nextMissions = new LinkedList<Mission>();
		Mission mission = MissionsMng.FindMission(Batches[0].Prefix, false);
		nextMissions.AddFirst(mission);
		while(nextMissions.Count > 0)
		{
			mission = nextMissions.First.Value;
			
			Progression.Add(new LevelInProgression(mission, MissionsMng));
			nextMissions.RemoveFirst();
			
			mission.GetNextMissions(nextMissions, MissionsMng);
		}
		
		CalculateBalance();
	}
	
	public void SetPricing()
	{
		foreach(LevelsBatch batch in Batches)
			batch.SetPrices(Progression);
		
		CalculateBalance();
	}
	
	/// <summary>
	/// Balance[k] is the running total after paying a level's cost but before its rewards.
	/// wings_gained accumulates across tiers, so tier k gains the wings of tiers 0..k. For example,
	/// starting from 0 with cost 100 and wings {50,30,20}, every balance is -100 and the next level
	/// starts from -50, -20 and 0.
	/// </summary>
	public void CalculateBalance()
	{
		int[] balance_wings = new int[3];
		
		foreach(LevelInProgression level in Progression)
		{
			int price = level.Unlock.Cost;
			int wings_gained = 0;
			
			for(int k = 0; k < 3; k++)
			{
				int bal = balance_wings[k];
				bal -= price;
				level.Balance[k] = bal;
				wings_gained += level.NumWings[k];
				balance_wings[k] = bal + wings_gained;
			}
		}
	}
	
	public void OnDrawGizmos()
	{
	}
	
	
	[System.Serializable]
	public sealed class LevelsBatch
	{
		public string Prefix;
		
		[Space(4f)]
		public int BeginUnlockPrice;
		public int FinalUnlockPrice;
		public float ExponentPrice;
		
		[Space(4f)]
		public int[] BeginReward;
		public int[] FinalReward;
		public float[] ExponentReward;
		
		[Space(4f)]
		public bool Enabled;
		
		
		/// <summary>
		/// Selects the levels whose mission code contains Prefix and spreads values along
		/// pct^exponent. Each value is truncated to a multiple of 10, so Begin 100, Final 1000,
		/// exponent 1 over 3 levels gives 100, 550 and 1000. Fewer than two matches change nothing,
		/// and a disabled batch sets everything to 0.
		/// </summary>
		public void SetPrices(List<LevelInProgression> progression)
		{
			List<LevelInProgression> all_this_batch = progression.FindAll((LevelInProgression lvl) => { return lvl.Mission.MissionCode.Contains(Prefix); });
			int numLevelsMinusOne = all_this_batch.Count - 1;
			if(numLevelsMinusOne <= 0) return;
			
			for(int k = 0; k <= numLevelsMinusOne; k++)
			{
				float pct = (float)k / numLevelsMinusOne;
				LevelInProgression level = all_this_batch[k];
				
				float price = Enabled ? Mathf.Lerp(BeginUnlockPrice, FinalUnlockPrice, Mathf.Pow(pct, ExponentPrice)) * 0.1f : 0;
				level.Unlock.Cost = (int)price * 10;
				
				for(int w = 0; w < 3; w++)
				{
					float rew = Enabled ? Mathf.Lerp(BeginReward[w], FinalReward[w], Mathf.Pow(pct, ExponentReward[w])) * 0.1f : 0;
					level.SetNumWings(w, (int)rew * 10);
				}
			}
		}
	}
	
	[System.Serializable]
	public sealed class LevelInProgression
	{
		public Mission Mission;
		public UnlockAcquisition Unlock;
		public int[] NumWings;
		
		[Space(4f)]
		public int[] Balance;
		
		
		/// <summary>
		/// The unlock comes from the mission's first unlock id, and tiers without a reward keep 0
		/// wings.
		/// </summary>
		public LevelInProgression(Mission mission, MissionsManager missionsMng)
		{
			this.Mission = mission;
			Unlock = missionsMng.FindUnlock(mission.UnlocksIds[0]);
			NumWings = new int[3];
			for(int r = 0; r < mission.Rewards.Length; r++)
				NumWings[r] = mission.Rewards[r].GetNumWings(null);
			Balance = new int[3];
		}
		
		/// <summary>
		/// Updates both the mission reward and the cached count; reward indices the mission lacks
		/// are ignored.
		/// </summary>
		public void SetNumWings(int rewardIdx, int numWings)
		{
			if(rewardIdx < Mission.Rewards.Length)
			{
				Mission.Rewards[rewardIdx].EditorSetNumWings(numWings);
				NumWings[rewardIdx] = numWings;
			}
		}
	}
}
