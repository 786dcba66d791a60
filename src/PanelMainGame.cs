/*
 * Extends the game panel with a modes drawer and a controls drawer. Up to three mode buttons each
 * represent one mission controllable. Hovering or pressing a mode button fills the sub-mode
 * buttons with the gunship or autopilot mechanisms that controllable offers, and releasing it
 * links the controllable. A sub-mode release links the parent controllable through its mechanism,
 * which puts it under external input. Opening a controls group closes any other open group whose
 * nine-cell mask overlaps it.
 */
using UnityEngine;
using System;

public class PanelMainGame : PanelGame
{
	[Serializable]
	public class ModeButton
	{
		public UICheckbox Checkbox;
		public UILabel Label;
		
		public virtual void SetActive(bool active, string text = "")
		{
			Checkbox.gameObject.SetActive(active);
			Label.text = text;
		}
	}
	
	/// <summary>
	/// IdxParentModeButton becomes -1 when the button is hidden, so it matches no mode button in
	/// OnModeButton's hide loop.
	/// </summary>
	[Serializable]
	public sealed class SubModeButton : ModeButton
	{
		[HideInInspector]
		public int IdxParentModeButton;
		
		[HideInInspector]
		public Type MechanismType;
	
		public override void SetActive(bool active, string text = "")
		{
			base.SetActive(active, text);
			
			if (!active)
				IdxParentModeButton = -1;
		}
		
		public void SetData(int idxParentModeButton, Type mechanismType)
		{
			IdxParentModeButton = idxParentModeButton;
			MechanismType = mechanismType;
		}
	}
	
	[Serializable]
	public sealed class CtrlsGroup
	{
		public UICheckbox Checkbox;
		public GameObject Container;
		/// <summary>
		/// Read as at least nine characters, where '1' marks an occupied cell.
		/// </summary>
		public string MaskLocation;
	}
	
	[Space(20)]
	public TweenPosition ModesDrawer;
	public Transform[] ModesArrows;
	public ModeButton[] ModeButtons;
	public SubModeButton[] SubModeButtons;
	
	[Space(5)]
	public TweenPosition CtrlsDrawer;
	public Transform[] CtrlsArrows;
	public CtrlsGroup[] CtrlsGroups;
	
	/// <summary>
	/// Picks the group whose checkbox is UICheckbox.current, which is the checkbox that raised the
	/// event.
	/// </summary>
	static private bool __FindExpandedGroup
						(CtrlsGroup cg) { return cg.Checkbox == UICheckbox.current; }
	
	
	public override void OneTimeInit()
	{
		base.OneTimeInit();
		
		foreach (ModeButton btn in ModeButtons)
			btn.Checkbox.ForceAwakeAndStart();
	}
	
	/// <summary>
	/// The first min(count, 3) controllables get a labelled button and have their warnings linked,
	/// and the remaining buttons are hidden. At least three ModeButtons and one controllable are
	/// required, because index 0 is checked and expanded at the end.
	/// </summary>
	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();
		
		foreach (SubModeButton btn in SubModeButtons)
			btn.SetActive(false);
		
		{
			int idxButton     = 0;
			int crtNumButtons = this.mission.Controllables.Count;
			const int maxButtons = 3;
			
			for (; idxButton < maxButtons; idxButton++)
			{
				ModeButton btn = ModeButtons[idxButton];
				
				if (idxButton < crtNumButtons)
				{
					Controllable c = this.mission.Controllables[idxButton];
					
					this.WarnDisplay.LinkToWarningsSource(c.WarningEventReceivers);
					btn.SetActive(true, c.name);
				}
				else
					btn.SetActive(false);
			}
			
			ModeButtons[0].Checkbox.isChecked = true;
			OnModeButton(0, 1);
		}
		
	}

	/// <summary>
	/// The mechanism type is ignored. The switch is made by clicking and checking that
	/// controllable's mode button.
	/// </summary>
	protected override void ExecuteChangeModeByPhysSystem(int controllableIdx, Type mechanismType)
	{
		UICheckbox btn = ModeButtons[controllableIdx].Checkbox;
		btn.isClicked = true;
		btn.isChecked = true;
	}
	
	private void OnExtendRetractModes()
	{
		ToggleDrawer(this.ModesDrawer);
		
		// The arrows are rotated to match the drawer's tween direction.
		float zRot = (this.ModesDrawer.direction == AnimationOrTween.Direction.Forward) ? -90 : 90;
		
		foreach (Transform arrow in this.ModesArrows)
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, zRot);
		
		Useful.PlayClickButtonSound();
	}
	
	private void OnModeButtonOne(int state) { OnModeButton(0, state); }
	private void OnModeButtonTwo(int state) { OnModeButton(1, state); }
	private void OnModeButtonThree(int state) { OnModeButton(2, state); }
	/// <summary>
	/// A state of 2 also passes the first branch. For example, if controllable 1 has both gunship
	/// and autopilot with three sub-mode slots, slot 1 shows GUNSHIP and slot 2 shows AUTOPILOT.
	/// The slot index wraps with a modulo, and sub-buttons whose parent differs are hidden.
	/// </summary>
	private void OnModeButton(int buttonIdx, int state)
	{		
		if (state > 0) // OnHover or OnPress
		{
			Controllable c = this.mission.Controllables[buttonIdx];
			
			if (c != null)
			{
				int idxNextButton = buttonIdx;
				GunshipFireCtrl gunship = c.GetComponent<GunshipFireCtrl>();
				
				if (gunship != null) // Aircraft has gunship controls
				{
					SubModeButtons[idxNextButton].SetActive(true, "GUNSHIP");
					SubModeButtons[idxNextButton].SetData(buttonIdx, typeof(GunshipFireCtrl));
					idxNextButton = (++idxNextButton) % SubModeButtons.Length;
				}
				
				if (c.GetComponent<AircraftAIInput>() != null) // Aircraft has an autopilot
				{
					SubModeButtons[idxNextButton].SetActive(true, "AUTOPILOT");
					SubModeButtons[idxNextButton].SetData(buttonIdx, typeof(AircraftAIInput));
				}
			}
			
			foreach (SubModeButton btn in SubModeButtons) // Hide other buttons
				if (btn.IdxParentModeButton != buttonIdx)
					btn.SetActive(false);
		}
		
		if (state == 2) // OnRelease
		{
	        LinkToControllable(buttonIdx);
        	Useful.PlayClickButtonSound();
		}
	}
	private void OnSubModeButtonOne(int state) { OnSubModeButton(0, state); }
	private void OnSubModeButtonTwo(int state) { OnSubModeButton(1, state); }
	private void OnSubModeButtonThree(int state) { OnSubModeButton(2, state); }
	private void OnSubModeButton(int buttonIdx, int state)
	{
		if (state == 2) // OnRelease
		{
			SubModeButton btn = SubModeButtons[buttonIdx];
	        // Links the parent controllable with the mechanism type, so LinkToControllable sets it
	        // to ExternalInput.
	        LinkToControllable(btn.IdxParentModeButton, btn.MechanismType);
        	Useful.PlayClickButtonSound();
		}
	}
	
	private void OnExtendRetractCtrls()
	{
		ToggleDrawer(CtrlsDrawer);
        		
		float zRot = (CtrlsDrawer.direction == AnimationOrTween.Direction.Forward) ? 90 : -90;
		
		foreach (Transform arrow in CtrlsArrows)
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, zRot);
		
		Useful.PlayClickButtonSound();
	}

	/// <summary>
	/// The sign of the state gives open or closed, and |state| == 2 means a click. For example,
	/// masks 110110000 and 011000000 overlap at cell 1, so opening the first closes the second.
	/// Only the first nine characters are compared.
	/// </summary>
	private void OnCtrlsGroup(int state)
	{
		bool on = (state > 0);
		
		if (Mathf.Abs(state) == 2) // On click
			Useful.PlayClickButtonSound();
		
		CtrlsGroup crtGroup = Array.Find(CtrlsGroups, __FindExpandedGroup);
		crtGroup.Container.SetActive(on);
		
		string maskCrtGroup = crtGroup.MaskLocation;
		
		if (on) // Check if mask collides with any other expanded group and close it.
		{
			int maskLen = 9;
			
			foreach (CtrlsGroup grp in CtrlsGroups)
			{
				if (!grp.Container.activeSelf || (grp == crtGroup))
					continue;
					
				string maskOther = grp.MaskLocation;
				
				for (int i = 0; i < maskLen; i++)
				{
					if ((maskCrtGroup[i] == '1') && (maskOther[i] == '1')) // They overlap at cell 'i'
					{
						grp.Container.SetActive(false);
						
						break;
					}
				}
			}
		}
	}
}
