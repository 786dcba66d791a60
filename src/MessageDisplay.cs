/*
 * Shows a title and message panel that hides itself after a timer and fades out over the last
 * TimeFadeOutMessage seconds. A time of PersistentMessageTime or more freezes the timer, keeping
 * the message up and blocking new ones until it is hidden or cleared.
 */
using UnityEngine;

// display messages from water contact, documents, etc.
public class MessageDisplay : MonoBehaviour {
	
	private const float PersistentMessageTime = 10000f;

	[Space(5)]
	public GameObject Container;
	public UILabel Title;
	public UILabel Msg;
	public UISprite Back;
	public UISprite Frame;
	public UISprite Shadow;

	public float TimeDisplayMessage = 3f;
	public float TimeFadeOutMessage = 1.0f;
	
	private float defaultBackAlpha;

	private float messageTimer;

	public void OneTimeInit() {
		defaultBackAlpha = Back.alpha;
	}
	
	public void Clear() {
		messageTimer = 0f;
		Container.SetActive(false);
	}

	public void ShowMessage(string title, string msg, float time = 0f) {
		// A persistent message cannot be replaced by ShowMessage; HideMessage or Clear must end it
		// first.
		if(messageTimer >= PersistentMessageTime) { return; }
		if(title == null) {
			if(msg == null) { return; }
			Title.text = string.Empty;
		} else {
			Title.text = title;
		}
		Msg.text = (msg != null) ? msg : string.Empty;
		// A time of 0 or below uses TimeDisplayMessage. For example, 3 with a 1-second fade shows
		// the message fully for 2 seconds and fades it over the last one.
		messageTimer = (time > 0f) ? time : TimeDisplayMessage;
		Container.SetActive(true);
	}

	public void HideMessage(bool fadeOut = false) {
		if(!fadeOut) {
			Title.text = string.Empty;
			Msg.text = string.Empty;
			messageTimer = 0f;
			Container.SetActive(false);
		} else {
			// The fade starts from full alpha. This also ends a persistent message, because the
			// timer drops below the freeze threshold.
			messageTimer = TimeFadeOutMessage;
		}
	}

	void Update() {
		// A negative timer means nothing is showing. The frame that reaches 0 or below sets alpha
		// to 0 and hides the container, and later frames skip this block.
		if (messageTimer >= 0f) {
			if (messageTimer < PersistentMessageTime) { messageTimer -= Time.deltaTime; }

			// Alpha stays at 1 while the timer is above the fade time and falls linearly to 0 as
			// it counts down.
			float lerpVal = Mathf.InverseLerp(0f, TimeFadeOutMessage, messageTimer);
			Title.alpha = lerpVal;
			Msg.alpha = lerpVal;
			Back.alpha = Mathf.Lerp(0f, defaultBackAlpha, lerpVal);
			Frame.alpha = lerpVal;
			Shadow.alpha = lerpVal;

			if (messageTimer <= 0f) {
				Container.SetActive(false);
			}
		}
	}
}
