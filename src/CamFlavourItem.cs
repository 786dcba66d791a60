/*
 * Displays a camera flavour name and colors its label and arrows. Invalid shows a disabled text in
 * the warning color, and a disabled flavour uses the warning color. A newly moved flavour flashes
 * the important color, and Update fades it to white over 1/AnimSpeed seconds of Useful.RealDT.
 */
using UnityEngine;

public class CamFlavourItem : MonoBehaviour
{
	private const float AnimSpeed = 1f;
	private float anim;

	public CamPivot.Flavour Flavour;

	[Space(5)]
	public UILabel FlavourLabel;
	public UISprite UpBttnArrow;
	public UISprite DownBttnArrow;

	public void SetFlavour(UIManager manager, CamPivot.Flavour flavour, bool disabled, bool movedNow)
	{
		Flavour = flavour;

		this.anim = 0;

		if(flavour != CamPivot.Flavour.Invalid)
		{
			// Underscores in the enum name become spaces for display.
			FlavourLabel.text = flavour.ToString().Replace('_', ' ');
			if(!disabled)
			{
				SetNewColor(!movedNow ? Color.white : manager.ImportantColor);
				// anim starts at 1 only when the flavour was just moved, which starts the fade in
				// Update.
				if(movedNow)
					this.anim = 1;
			}
			else
				SetNewColor(manager.WarningColor);
		}
		else
		{
			FlavourLabel.text = "- DISABLED -";
			SetNewColor(manager.WarningColor);
		}
	}

	void Update()
	{
		if(anim > 0)
		{
			anim -= Useful.RealDT * AnimSpeed;
			// Lerp clamps its factor, so the final frame, where anim drops below zero, lands
			// exactly on white.
			SetNewColor(Color.Lerp(Color.white, Useful.UseUIManager.ImportantColor, anim));
		}
	}

	private void SetNewColor(Color color)
	{
		// Stranamente il setter di .color degli UIForwardText mi riporta entrambi gli alpha a 1: commit in mezzo per preservarli
		float alpha1 = this.UpBttnArrow.alpha;
		float alpha2 = this.DownBttnArrow.alpha;
		this.UpBttnArrow.color = this.DownBttnArrow.color = FlavourLabel.color = color;
		this.UpBttnArrow.alpha = alpha1;
		this.DownBttnArrow.alpha = alpha2;
	}
}
