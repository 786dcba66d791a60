/*
 * Lays out one mission reward row under a parent: the conditions text, then, for rewards not yet
 * won, the wing amount and any further rewards. Frame and collider are sized to the resulting
 * height, which is returned.
 */
using UnityEngine;

public class ItemReward : MonoBehaviour
{
	private const float DefaultHeight = 60;
	private const float AddedHeightForOtherRewards = 10;

	private const float ZOffset = -1;
	private const float ColliderBorder = 10;

	public Transform	Frame;
	public UILabel		ConditionsLabel;
	public UILabel		WingsRewardLabel;
	public UILabel		OtherRewardsLabel;
	public GameObject	LineHorizontal;
	public GameObject	Checked;
	public BoxCollider	Box;


	public float Init(Transform parent, Mission.Reward reward, float yPos)
	{
		ConditionsLabel.text = reward.GetConditionsString();

		transform.parent = parent;
		transform.localPosition = new Vector3(0, yPos, ZOffset);
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;

		// Won rewards keep the 60-unit default and skip the reward labels.
		float height = DefaultHeight;
		if (!reward.IsWon)
		{
			Checked.SetActive(false);

			string[] otherRewards = reward.SplitParamsStrings(true);
			int numRewards = otherRewards.Length;
			if (numRewards > 0)
			{
				int wingsAmt = reward.GetNumWings(otherRewards);

				WingsRewardLabel.transform.parent.gameObject.SetActive(true);
				WingsRewardLabel.text = string.Format("+{0}", wingsAmt);

				if (numRewards > 1)
				{
					LineHorizontal.SetActive(true);
					OtherRewardsLabel.gameObject.SetActive(true);
					string rewardLines = string.Empty;
					// Entries after the first become "+text" lines, so three entries give two
					// lines.
					for (int i = 1; i < numRewards; i++)
					{
						string txt = reward.ParseStringParam(true, i, otherRewards);
						rewardLines = string.Format("{0}+{1}\n", rewardLines, txt);
					}
					rewardLines = rewardLines.Remove(rewardLines.Length - 1, 1); //no very last empty line
					OtherRewardsLabel.text = rewardLines.Replace('_', ' ');

					// The height grows by 10 plus the label's rendered height.
					height += AddedHeightForOtherRewards + OtherRewardsLabel.relativeSize.y * OtherRewardsLabel.transform.localScale.y;
				}
			}
		}

		Useful.ChangeTransformLocalScale(Frame, Useful.ElemName.Y, height);
		// The collider spans downward from the origin and is 10 units taller than the frame.
		Box.center = Useful.ChangeVector3(Box.center, Useful.ElemName.Y, -height * 0.5f);
		Box.size = Useful.ChangeVector3(Box.size, Useful.ElemName.Y, height + ColliderBorder);

		return height;
	}
}
