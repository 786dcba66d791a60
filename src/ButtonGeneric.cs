/*
 * Configures a generic NGUI button: it wires the click message target, shows or hides front
 * sprites, orders sprite depths and stretches the button vertically. Sprites is split in two
 * groups. The back group runs from index 0 up to IdxFirstFrontSprite, and the front group runs
 * from there to the end. With -1 every sprite is in the back group. Depth, resize and
 * front-visibility logic all rely on this split. Sprites[0] is the size reference, so the collider
 * and BttnSize follow its scale.
 */
using UnityEngine;

public class ButtonGeneric : MonoBehaviour
{
	public UILabel Label;
	public UIWidget[] Sprites;
	public UIButtonMessage BttnMessage;
	public BoxCollider BttnCollider;

	// IdxFirstFrontSprite == -1 se tutti i Sprites sono indifferenziati
	// Qualora ci siano degli sprites "frontali" (tali, cioe', da preservare eventualmente quando si renderizza il bottone in trasparenza per far vedere un tooltip sotto le relative aree)
	// e' il Sender che pone IdxFirstFrontSprite a un valore compreso in [1, Sprites.Length)
	public int IdxFirstFrontSprite = -1;

	/// <summary>
	/// Size is the local scale of the first sprite, so Sprites needs at least one element.
	/// </summary>
	public Vector3 BttnSize { get { return Sprites[0].transform.localScale; } }

	public void EnableDisableButton(bool enable) { GetComponent<UIButton>().isEnabled = enable; }

	public void EnableDisableFrontSprites(bool enable)
	{
		// With -1 there is no front group and nothing is touched.
		if(IdxFirstFrontSprite >= 0)
			for(int i = IdxFirstFrontSprite; i < Sprites.Length; i++)
				Sprites[i].enabled = enable;
	}
	/// <summary>
	/// Reports only the state of the first front sprite. It returns false when there is no front
	/// group or the index is past the end.
	/// </summary>
	public bool AreFrontSpritesEnabled() { return IdxFirstFrontSprite >= 0 && IdxFirstFrontSprite < Sprites.Length && Sprites[IdxFirstFrontSprite].enabled; }

	public void SetFrontTextValue(string text)
	{
		if(IdxFirstFrontSprite >= 0)
		{
			// Text is written only when the first front sprite is a UILabel; otherwise the call
			// does nothing.
			UILabel lbl = Sprites[IdxFirstFrontSprite] as UILabel;
			if(lbl != null)
				lbl.text = text;
		}
	}

	/// <summary>
	/// A null target clears the message target and hides the button. A non-null one activates it,
	/// and empty strings keep the current function name and label text.
	/// </summary>
	public void SetInteraction(GameObject target, string funcMame = "", string title = "")
	{
		if(target != null)
		{
			gameObject.SetActive(true);
			BttnMessage.target = target;
			if(!string.IsNullOrEmpty(funcMame))
				BttnMessage.functionName = funcMame;
			if(!string.IsNullOrEmpty(title))
				Label.text = title;
		}
		else
		{
			BttnMessage.target = null;
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Example: backDepth 10, four sprites, IdxFirstFrontSprite 2 gives Sprites[0]=10,
	/// Sprites[1]=11, Label=12, and Sprites[2] and Sprites[3]=12. The label and all front sprites
	/// share one depth above the last back sprite.
	/// </summary>
	public void SetDepths(int backDepth)
	{
		Sprites[0].depth = backDepth;
		int idx = backDepth + 1;
		int start = IdxFirstFrontSprite < 0 ? Sprites.Length : IdxFirstFrontSprite;
		for(int i = 1; i < start; i++)
			Sprites[i].depth = idx++;
		Label.depth = idx;
		for(int i = start; i < Sprites.Length; i++)
			Sprites[i].depth = idx;
	}

	public void SetNewPosAndHeight(float xPos, float yPos, float height = -1f)
	{
		Useful.ChangeTransformLocalPos(transform, Useful.ElemName.XY, xPos, yPos);

		// A height of zero or less, the default -1 included, only moves the button.
		if(height > 0)
		{
			float oldHeight = BttnSize.y;

			// Incremento Title
			Transform obj = Label.transform;
			float oldY = obj.localPosition.y;
			// The label moves outward by 20% of the height change, in the direction given by the
			// sign of its current y. Example: old height 40, new 50, label at y 8 moves to y 10.
			Useful.ChangeTransformLocalPos(obj, Useful.ElemName.Y, oldY + Mathf.Sign(oldY) * (height - oldHeight) * 0.2f);

			int start = IdxFirstFrontSprite < 0 ? Sprites.Length : IdxFirstFrontSprite;

			// Incremento Backside
			for(int i = 0; i < start; i++)
			{
				obj = Sprites[i].transform;
				// Back sprites grow by the full height difference in scale.
				Useful.ChangeTransformLocalScale(obj, Useful.ElemName.Y, obj.localScale.y + (height - oldHeight));
			}

			// Incremento Frontside
			for(int i = start; i < Sprites.Length; i++)
			{
				obj = Sprites[i].transform;
				oldY = obj.localPosition.y;
				// Front sprites move outward by half the difference, so they track the grown
				// edges.
				Useful.ChangeTransformLocalPos(obj, Useful.ElemName.Y, oldY + Mathf.Sign(oldY) * (height - oldHeight) * 0.5f);
			}

			// Aggiornamento Collider
			BttnCollider.size = BttnSize;
		}
	}
}
