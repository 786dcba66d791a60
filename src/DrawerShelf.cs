using UnityEngine;
using AnimationOrTween;

public class DrawerShelf : MonoBehaviour
{
	public UITweener Tweener;
	/// <summary>
	/// Tween factors are 0 or 1; IsExtended and IsRetracted compare them exactly, so both are false
	/// during a tween.
	/// </summary>
	[Range(0, 1)] public int TweenFactorWhenRetracted;

	[Space(5)]
	public Transform[] Arrows;

	[Range(0, 1)] public int TweenFactorWhenExtended = 1;

	public float ForwardAnimArrowAngle = -90;
	public float BackwardAnimArrowAngle = 90;

	// Indica se la prossima chiamata a OnExtendRetract emette o meno un suono di click
	private static bool allowSoundEffect = true;

	public bool IsExtended { get { return Tweener.tweenFactor == TweenFactorWhenExtended; } }
	public bool IsRetracted { get { return Tweener.tweenFactor == TweenFactorWhenRetracted; } }

	public void Reset(bool retracted)
	{
		Tweener.Reset(!retracted ? TweenFactorWhenExtended : TweenFactorWhenRetracted);

		float zEuler = !retracted ? ForwardAnimArrowAngle : BackwardAnimArrowAngle;
		foreach(var arr in Arrows)
			Useful.ChangeTransformLocalEulers(arr, Useful.ElemName.Z, zEuler);

		// Attivo/disattivo gli oggetti child
		// Mi prendo anche la briga di non occuparmi qui di quelli col componente del bottone e del DrawerShelf: saranno gli altri a regolarne l'attivazione
		foreach(Transform child in Tweener.transform)
			if(!child.GetComponent<UIButton>() && !child.GetComponent<DrawerShelf>())
				child.gameObject.SetActive(!retracted);
	}

	public void Toggle()
	{
		// Attivo tutti gli oggetti
		foreach(Transform child in Tweener.transform)
			child.gameObject.SetActive(true);
		
		Tweener.Toggle();
	}

	public void ExtendRetract(bool extend, bool allowSound = true)
	{
		// Normalmente, OnExtendRetract è chiamato tramite UIButtonMessage, al che non si riesce a disattivare il
		// suono di click del bottone... Pur tuttavia, è possibile chiamare un metodo con un argomento extra prima
		// (exact overload) di chiamare il metodo con argomento singolo: il click viene disattivato a monte, specificando
		// allowSound == false
		if((extend && Tweener.tweenFactor == TweenFactorWhenRetracted) || (!extend && Tweener.tweenFactor == TweenFactorWhenExtended))
		{
			allowSoundEffect = allowSound;
			OnExtendRetract();
			allowSoundEffect = true;
		}
	}

	private void OnTweenComplete()
	{
		// Children are hidden only once retraction ends, so they stay visible while sliding back.
		if(Tweener.tweenFactor == TweenFactorWhenRetracted)
		{
			// Quando si completa la retrazione, i child vengono disattivati
			// Unica eccezione: se il child ha il proprio DrawerShelf
			foreach(Transform child in Tweener.transform)
				if(!child.GetComponent<UIButton>() && !child.GetComponent<DrawerShelf>())
					child.gameObject.SetActive(false);
		}
	}

	public void OnExtendRetract()
	{
		Toggle();

		// The arrow angle follows the new tween direction set by Toggle, so Toggle must run first.
		float zEuler = Tweener.direction == Direction.Forward ? ForwardAnimArrowAngle : BackwardAnimArrowAngle;
		foreach(var arr in Arrows)
			Useful.ChangeTransformLocalEulers(arr, Useful.ElemName.Z, zEuler);

		if(allowSoundEffect)
			Useful.PlayClickButtonSound();
	}
}
