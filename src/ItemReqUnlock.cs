/*
 * Lays out one unlock requirement row under a parent and tints frame, label and line by lock
 * state. Unlocked rows show the check mark and locked rows show the wing cost. It returns the
 * frame's vertical scale as the row height.
 */
using UnityEngine;

public class ItemReqUnlock : MonoBehaviour
{
	private const float ZOffset = -1;

	public UISprite		Frame;
	public UILabel		ReqLabel;
	public UISprite		LineVertical;
	public UILabel		WingsCostLabel;
	public GameObject	Checked;


	private static readonly Color LockedColor = Useful.ColorFromInt(255, 197, 0);
	private static readonly Color UnlockedColor = Useful.ColorFromInt(0, 255, 0);


	public float Init(Transform parent, UnlockAcquisition unlock, int costUnlock, float yPos)
	{
		transform.parent = parent;
		transform.localPosition = new Vector3(0, yPos, ZOffset);
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;

		Color color;
		bool isUnlocked;
		if (unlock.LockStatus == LockState.Unlocked)
		{
			isUnlocked = true;
			color = UnlockedColor;
			ReqLabel.text = string.Format("{0} Unlocked", unlock.UniqueId);
		}
		else
		{
			isUnlocked = false;
			color = LockedColor;
			ReqLabel.text = string.Format("{0} Unlock Cost", unlock.UniqueId);
			WingsCostLabel.text = string.Format("-{0}", costUnlock);
		}

		Checked.SetActive(isUnlocked);
		// The cost text is set only when locked; unlocked rows hide its parent instead.
		WingsCostLabel.transform.parent.gameObject.SetActive(!isUnlocked);

		Frame.color = color;
		ReqLabel.color = color;
		LineVertical.color = color;

		return Frame.transform.localScale.y;
	}
}
