/*
 * Switches renderer groups to show one level of detail at a time, with a single-level mode that
 * shows group 0 once after each Hide.
 */
using System;
using UnityEngine;




public class ObjectDetail : MonoBehaviour
{
	public LevelLOD[] LevelsLOD;
	/// <summary>
	/// 0 gives normal switching; -1 makes the next UseLOD show group 0 and set the value to 1; 1
	/// makes UseLOD do nothing until Hide resets it to -1.
	/// </summary>
	[Space(5f)]  public int UniqueLODForAll = 0;




	[Serializable]
	public sealed class LevelLOD
	{
		public Renderer[] Renderers;




		public void ShowHide(bool show)
		{
			Renderer rnd;
			int nRnd = Renderers.Length;
			for (int i = 0; i < nRnd; i++)
			{
				rnd = Renderers[i];
				rnd.enabled = show;
			}
		}
	}




	public void UseLOD(int levelLOD)
	{
		if (UniqueLODForAll == 0)
		{
			// A level outside the array hides every group.
			for (int i = LevelsLOD.Length - 1; i >= 0; i--)
			{
				LevelsLOD[i].ShowHide(i == levelLOD);
			}
		}
		else if (UniqueLODForAll == -1)
		{
			LevelsLOD[0].ShowHide(true);
			UniqueLODForAll = 1;
		}
	}




	public void Hide()
	{
		for (int i = LevelsLOD.Length - 1; i >= 0; i--)
		{
			LevelsLOD[i].ShowHide(false);
		}

		if (UniqueLODForAll == 1)
		{
			UniqueLODForAll = -1;
		}
	}
}
