/*
 * Refreshes a mission button from its Mission data. The first call, detected by bttn being null,
 * caches the UIButton and does one-time layout. That layout sets the code and title, narrows the
 * title by word lengths, and sets up the aircraft label and icon at a fixed width. Every call then
 * sets enabled or dimmed styling from LockStatus and shows the lock with any unlock cost. It also
 * totals the wing rewards into the reward label, the icon fill and the arrow alpha.
 */
using UnityEngine;

public class ButtonMission : MonoBehaviour
{
	private const float EnabledAlpha = 1;
	private const float DisabledAlpha = 0.28235295f;

	private const float DimXTextNormal = 19;
	private const float DimXTextShrink = 16;

	private const float WidthIconAircraft = 60;

	public global::Mission Mission;

	[Space(5)]
	public UILabel CodeLabel;
	public UILabel TitleLabel;

	[Space(5)]
	public UILabel AircraftLabel;
	public UISprite AircraftIcon;

	[Space(5)]
	public UILabel RewardLabel;
	public UISprite WingsRewardIcon;

	[Space(5)]
	public GameObject Lock;
	public UISprite WingUnlock;
	public UILabel CostUnlockLabel;

	[Space(5)]
	public UISprite[] Arrows;

	private UIButton bttn;

	static Color EnabledColor = Useful.ColorFromInt(252, 198, 64);
	static Color DisabledColor = Useful.ColorFromInt(59, 59, 59);
	static Color IncompleteColor = Useful.ColorFromInt(133, 103, 0);

	public void RefreshStatus()
	{
		// Text and layout are set only on this first pass, so later changes to the mission's title
		// or aircraft are not shown.
		if(bttn == null)
		{
			bttn = GetComponent<UIButton>();

			CodeLabel.text = Mission.MissionCode;

			string title = Mission.MissionTitle;
			string[] words = title.Split(Useful.SeparatorSpace, System.StringSplitOptions.RemoveEmptyEntries);
			int totLength = 0, maxLength = 0, max2Length = 0;
			for(int i = 0, count = words.Length; i < count; ++i)
			{
				int wordLength = words[i].Length;
				totLength += wordLength + 1;
				if(maxLength < wordLength)
					maxLength = wordLength;
				// max2Length tracks the longest pair of adjacent words combined, and only for
				// titles of three or more words.
				if(i > 0 && count > 2)
				{
					wordLength += words[i - 1].Length;
					if(max2Length < wordLength)
						max2Length = wordLength;
				}
			}

			// Example: "Alpha Bravo Charlie" gives totLength 20, maxLength 7 and max2Length 12
			// (5+7), so the title uses the narrower scale.
			float dimXTitle = totLength > 24 || maxLength > 10 || max2Length >= 12 ? DimXTextShrink : DimXTextNormal;
			Useful.ChangeTransformLocalScale(TitleLabel.transform, Useful.ElemName.X, dimXTitle);
			TitleLabel.text = title;

			var pd = Mission.UserAircraftPrefab();
			if(!pd.IsEmpty)
			{
				AircraftLabel.text = pd.Name;
				AircraftLabel.color = pd.DescriptionColor;

				AircraftIcon.spriteName = "Icon" + pd.Name;

				var rc = AircraftIcon.GetAtlasSprite().inner;
				// Icon width is fixed at 60 and height keeps the atlas sprite's inner aspect
				// ratio; a 120x60 inner rect becomes 60x30.
				Useful.ChangeTransformLocalScale(AircraftIcon.transform, Useful.ElemName.XY, WidthIconAircraft, WidthIconAircraft * rc.height / rc.width);
			}
		}

		int lockVal = -1;
		bool earnWings = false;
		var ls = Mission.LockStatus;
		// The enum's zero value means unavailable: the button is disabled and dimmed, and the lock
		// is shown with no cost.
		if(ls == default(LockState))
		{
			bttn.isEnabled = false;
			CodeLabel.color = DisabledColor;
			TitleLabel.alpha = DisabledAlpha;
			AircraftLabel.alpha = DisabledAlpha;
			AircraftIcon.alpha = DisabledAlpha;
			if(Lock != null)
				lockVal = 0;
		}
		else
		{
			bttn.isEnabled = true;
			CodeLabel.color = EnabledColor;
			TitleLabel.alpha = EnabledAlpha;
			AircraftLabel.alpha = EnabledAlpha;
			AircraftIcon.alpha = EnabledAlpha;
			if(Lock != null)
			{
				// Every enabled state other than Unlocked shows the lock together with the unlock
				// cost.
				if(ls == LockState.Unlocked)
					Lock.SetActive(false);
				else
					lockVal = 1;
			}
		}

		if(lockVal >= 0)
		{
			Lock.SetActive(true);
			// A cost of zero or less hides both the wing icon and the cost label.
			int cost = lockVal == 1 ? Mission.UnlockCost : 0;
			if(cost > 0)
			{
				WingUnlock.enabled = true;
				CostUnlockLabel.enabled = true;
				CostUnlockLabel.text = string.Format("-{0}", cost);
			}
			else
			{
				WingUnlock.enabled = false;
				CostUnlockLabel.enabled = false;
			}
		}

		int muchWings = 0;
		int earnedWings = 0;
		for(int i = 0; i < Mission.Rewards.Length; ++i)
		{
			var r = Mission.Rewards[i];
			int n = r.GetNumWings();
			// Rewards reporting a negative wing count are left out of both totals.
			if(n >= 0)
			{
				muchWings += n;
				if(r.IsWon)
				{
					earnedWings += n;
					earnWings = true;
				}
			}
		}

		// Example: rewards of 3 and 2 wings with the 3 won gives "+2" and fill 0.6, while all won
		// gives "FULL". With nothing won, the label shows the whole total and the fill is 0.
		if(earnWings)
		{
			RewardLabel.color = EnabledColor;
			RewardLabel.text = muchWings > earnedWings ? string.Format("+{0}", muchWings - earnedWings) : "FULL";
			WingsRewardIcon.fillAmount = (float)earnedWings / muchWings;
		}
		else
		{
			RewardLabel.color = IncompleteColor;
			RewardLabel.text = string.Format("+{0}", muchWings);
			WingsRewardIcon.fillAmount = 0;
		}

		// Arrows stay dimmed until at least one reward has been won.
		var arrAlpha = !earnWings ? DisabledAlpha : EnabledAlpha;
		foreach(var s in Arrows)
			s.alpha = arrAlpha;
	}
}
