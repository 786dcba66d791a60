using UnityEngine;

public class ButtonLevel : MonoBehaviour
{
	private const float EnabledAlpha = 1;
	private const float EnabledArrowAlpha = 0.999f;
	private const float DisabledAlpha = .39215687f;

	public Mission Mission;

	[Space(5)]
	public UILabel TitleLabel;

	[Space(5)]
	public UILabel RewardLabel;
	public UISprite WingsRewardBack;
	public UISprite WingsRewardFront;

	[Space(5)]
	public GameObject Lock;
	public UISprite WingsUnlock;
	public UILabel CostUnlockLabel;

	[Space(5)]
	public UISprite[] Arrows;

	private UIButton bttn;

	/// <summary>
	/// Title and UIButton are set up on the first call only.
	/// </summary>
	public void RefreshStatus(MenuBaseMissions menu, bool resetArrows = false)
	{
		if(bttn == null)
		{
			bttn = GetComponent<UIButton>();
			TitleLabel.text = Mission.MissionTitle;
		}

		int lockVal = -1;
		var ls = Mission.LockStatus;
		// The default LockState means the mission cannot be reached: the button is disabled and,
		// when there is a Lock, it shows with no cost.
		if(ls == default(LockState))
		{
			bttn.isEnabled = false;
			TitleLabel.alpha = DisabledAlpha;
			if(Lock != null)
				lockVal = 0;
		}
		else
		{
			bttn.isEnabled = true;
			TitleLabel.alpha = EnabledAlpha;
			if(Lock != null)
			{
				if(ls == LockState.Locked)
					lockVal = 1;
				else
					Lock.SetActive(false);
			}
		}

		if(lockVal >= 0)
		{
			RewardLabel.enabled = false;
			WingsRewardFront.enabled = false;
			WingsRewardBack.enabled = false;

			Lock.SetActive(true);
			// The cost shows only for the Locked state and only when positive.
			int cost = lockVal == 1 ? Mission.UnlockCost : 0;
			if(cost > 0)
			{
				WingsUnlock.enabled = true;
				CostUnlockLabel.enabled = true;
				CostUnlockLabel.text = string.Format("-{0}", cost);
			}
			else
			{
				WingsUnlock.enabled = false;
				CostUnlockLabel.enabled = false;
			}
		}
		else
		{
			RewardLabel.enabled = true;
			WingsRewardFront.enabled = true;
			WingsRewardBack.enabled = true;

			bool wonAll = true;
			int totalWings = 0;
			int splitWings = 0;
			for(int i = 0; i < Mission.Rewards.Length; ++i)
			{
				var r = Mission.Rewards[i];
				int n = r.GetNumWings();
				// Rewards with a negative wing count are left out of every total.
				if(n >= 0)
				{
					totalWings += n;
					if(r.IsWon)
						splitWings += n;
					else
						wonAll = false;
				}
			}

			if(wonAll)
			{
				// Totale eventualmente vinto
				RewardLabel.text = totalWings > splitWings ? string.Format("+{0}", totalWings - splitWings) : "FULL";
				RewardLabel.color = menu.RewardWonColor;
				WingsRewardFront.fillAmount = 1;
			}
			else
			{
				// Parzialmente vinto
				RewardLabel.text = string.Format("+{0}", totalWings - splitWings);
				RewardLabel.color = menu.RewardPendingColor;
				// E.g. 3 of 10 wings won fills 0.3. With no counted wings wonAll stays true, so
				// this division is never reached by zero.
				WingsRewardFront.fillAmount = (float)splitWings / totalWings;
			}
		}

		// Completed and next areas alternate between 0.999 and 1, so the alpha always changes and
		// gets redrawn.
		var arrAlpha = ls == LockState.CanGoNext ? EnabledArrowAlpha : DisabledAlpha;
        foreach(var s in Arrows)
        {
			// Un bug mai chiarito in NGUI: se il valore di alpha rimane invariato fra un batch di refreh e the
			// successivo, l'alpha non viene aggiornata sulla GPU. A malincuore quindi le aree fisse COMPLETED e NEXT
			// sono state rese con alpha che varia fra due valori molto simili: per il codice corrente ï¿½ come se
			// non fossero mai cambiate.
			if(resetArrows || s.alpha != EnabledArrowAlpha)
				s.alpha = arrAlpha;
        }
	}
}
