/*
 * Runs the on-foot control panel. LinkTo binds the joysticks and buttons to a PersonPhysics
 * object, or unbinds them and hides everything when given anything else. UpdateUI swaps the jump
 * and parachute buttons each frame, and it does nothing until LinkTo has cached a person.
 * SetInteraction lays out a popup of buttons, each with a label and a function, plus an optional
 * slider. One running x offset sizes that popup's background, centres its title and trims its
 * connector line.
 */
using UnityEngine;

public class ModulePersonUI : ModuleGameUI
{
    /// <summary>
    /// Unique id of the item whose interaction popup is open, or -1 once closed. Its default is 0,
    /// so the first close request, made from LinkTo, still runs the closing branch.
    /// </summary>
    public int CrtInteractItemUniqueId { get; private set; }
    public float CrtInteractItemDist { get; private set; }

    [Space(8f)]
    public AxFloatingJoystick MoveJoystick;
    public AxFloatingJoystick RotateJoystick;
    public AxJoystick ZoomJoystick;
    public UIButtonMessage JumpButton;
    public UIButtonMessage ParachuteButton;

    [Space(5f)]
    public Transform InteractBack;
    public UILabel InteractTitle;
    public ButtonGeneric[] InteractButtons;
    public UISlider InteractSlider;
    public UILabel InteractSliderLabel;
    public GameObject InteractLines;
    public Transform InteractMainLine;


    // Non-inspector fields.

    private PersonPhysics person;       // Non-null if we have a current person - to get some data and send control inputs.
    private PersonUserInput userInput;  // Used to tell person we need to PowerJump, and to refresh user input corresponding to chosen ways to steer.

    /// <summary>
    /// Popup layout values: the fixed content width used for a lone button with no slider, the
    /// extra width past the last element, and the gap between elements.
    /// </summary>
    public float InteractBackMinSize = 125f;
    public float InteractBackBorder = 14f;
    public float InteractSpacing = 10f;



    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);
    }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        // This stays null unless a person is linked, so every joystick and button target below is
        // cleared when unlinking.
        GameObject eventReceiver = null;

        person = !mechanism ? null : mechanism as PersonPhysics;  // We're only interested in PersonPhysics.

        SetInteraction(null, -1f);

        // eventReceiver is still null here, so every container is switched off first; the person
        // branch below turns them back on.
        foreach (GameObject gob in UIContainers)
        {
            gob.SetActive(eventReceiver != null);
        }

        if (person != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.PersonControl, refreshIfSame: false);
            eventReceiver = person.gameObject;  // We're about to send joystick events to this gameobject.

            // Here we assume the UI user of this module has chosen consistent UI components.
            foreach (GameObject gob in UIContainers)
            {
                gob.SetActive(true);
            }

            userInput = person.GetComponent<PersonUserInput>();

            userInput.LinkAuxCommandToButton(
                "Jump",
                JumpButton.gameObject,
                "OnClick");

            // Puts the zoom thumb at the camera's current relative person FOV, so the control
            // starts where the view already is.
            ZoomJoystick.CalculateAndSetThumbPos(0f, gamePanel.Cams.CrtRelativeFOVPerson, false);
        }
        else
        {
            // When we're not controlling a person, hide everything.
            foreach (GameObject gob in UIContainers)
            {
                gob.SetActive(false);
            }

            userInput = null;
        }

        // Without touch controls the move joystick gets no receiver and both joystick sprites are
        // hidden; the rotate joystick and the jump and parachute buttons are bound either way.
        if (Useful.UseTouchControls)
        {
            MoveJoystick.eventReceiver = eventReceiver;  // If eventReceiver is null, joystick will be reset.
        }
        else
        {
            MoveJoystick.ShowHideSprites(false);
            RotateJoystick.ShowHideSprites(false);
        }
        RotateJoystick.eventReceiver = eventReceiver;
        JumpButton.target = eventReceiver;
        ParachuteButton.target = eventReceiver;

        EnableDisableParachuteMode(false);
    }

    // Pass null as interaction in order to close currently open interaction window.
    public void SetInteraction(PersonInteraction interaction, float sliderVal, params string[] labelsAndFunctions)
    {
        // labelsAndFunctions holds pairs, label first and function name second. When sliderVal is
        // not negative, the last pair belongs to the slider and the rest to buttons.
        if (interaction != null)
        {
            CrtInteractItemUniqueId = interaction.SelectedItemUniqueId;
            CrtInteractItemDist = interaction.DistSelectedItem;

            interaction.Buttons.Clear();
            float localX = InteractSpacing;
            float buttonSizeX = InteractButtons[0].BttnSize.x;
            // Example: six strings with sliderVal 0.5 give 6/2 - 1 = 2 buttons, using entries 0 to
            // 3, and entries 4 and 5 go to the slider. With sliderVal -1, all three pairs become
            // buttons.
            int nButtons = labelsAndFunctions.Length / 2 - (sliderVal < 0f ? 0 : 1);
            int i;
            for (i = 0; i < nButtons; i++)
            {
                int j = i * 2;
                ButtonGeneric button = InteractButtons[i];
                interaction.Buttons.Add(button);
                button.SetInteraction(interaction.gameObject, labelsAndFunctions[j + 1], labelsAndFunctions[j]);
                // Every button uses the first button's width and is centred half of it past the
                // running offset. With spacing 10 and width 80, button 0 sits at 50 and leaves
                // localX at 100; button 1 sits at 140 and leaves it at 190.
                Useful.ChangeTransformLocalPos(button.transform, Useful.ElemName.X, localX + buttonSizeX * 0.5f);
                localX += InteractSpacing + buttonSizeX;
            }
            for (; i < InteractButtons.Length; i++)
            {
                ButtonGeneric button = InteractButtons[i];
                button.SetInteraction(null, string.Empty, string.Empty);
            }

            if (sliderVal > -0.01f)
            {
                int j = labelsAndFunctions.Length;
                interaction.Slider = InteractSlider;
                // The receiver is cleared before the slider is enabled and its value set, and
                // attached only afterwards, so a change raised during setup reaches nobody.
                InteractSlider.eventReceiver = null;
                InteractSlider.gameObject.SetActive(true);
                InteractSlider.enabled = true;  // We must enable the component but don't want to call OnEnabled (which would broadcast a slider value change).
                InteractSlider.sliderValue = sliderVal;
                InteractSlider.eventReceiver = interaction.gameObject;
                InteractSlider.functionName = labelsAndFunctions[j - 1];
                InteractSliderLabel.text = labelsAndFunctions[j - 2];
                // The slider gets one gap on its left and two past its full width. After the 190
                // above it starts at 200, and localX ends 20 past its right edge.
                localX += InteractSpacing;
                Useful.ChangeTransformLocalPos(InteractSlider.transform, Useful.ElemName.X, localX);
                localX += InteractSlider.fullSize.x + InteractSpacing * 2f;
            }
            else
            {
                InteractSlider.eventReceiver = null;
                InteractSlider.gameObject.SetActive(false);
                // A lone button without a slider is centred in a fixed width: 125 puts it at x
                // 62.5 and makes the background 125 + 14 = 139.
                if (nButtons == 1)
                {
                    localX = InteractBackMinSize;
                    Useful.ChangeTransformLocalPos(InteractButtons[0].transform, Useful.ElemName.X, localX * 0.5f);
                }
            }

            float backSizeX = localX + InteractBackBorder;

            InteractBack.gameObject.SetActive(true);
            Useful.ChangeTransformLocalScale(InteractBack, Useful.ElemName.X, backSizeX);
            InteractTitle.gameObject.SetActive(true);
            InteractTitle.text = interaction.SelectedItemTitle;
            // The title is centred over the laid-out content, not over the border-widened
            // background.
            Useful.ChangeTransformLocalPos(InteractTitle.transform, Useful.ElemName.X, localX * 0.5f);

            // The main line is scaled to reach from its own x to the background's position in the
            // lines' space, less the background width, plus a fixed overlap of 6.
            Vector3 interactBackPosInLinesSpace = InteractLines.transform.InverseTransformPoint(InteractBack.position);
            localX = interactBackPosInLinesSpace.x;
            Useful.ChangeTransformLocalScale(InteractMainLine, Useful.ElemName.X,
                Mathf.Abs(InteractMainLine.localPosition.x - localX) - backSizeX + 6f);
            interaction.Lines = InteractLines;
            InteractLines.SetActive(true);
        }
        else if (CrtInteractItemUniqueId >= 0)  // Closing logic.
        {
            CrtInteractItemUniqueId = -1;
            CrtInteractItemDist = -1f;
            InteractBack.gameObject.SetActive(false);
            InteractTitle.gameObject.SetActive(false);
            foreach (ButtonGeneric button in InteractButtons)
            {
                button.SetInteraction(null, string.Empty, string.Empty);
            }
            InteractSlider.eventReceiver = null;
            InteractSlider.gameObject.SetActive(false);
            InteractLines.SetActive(false);
        }
    }


    public override void UpdateUI()
    {
        if (person == null) return;

        if (!userInput.InParachuteMode)
        {
            // Very simple detection based on fall speed.
            bool doShow = person.IsOnProxyCollider == null && -person.Velocity.y >= userInput.Parachute.MinFallSpeedForDeploy;
            EnableDisableParachuteMode(doShow);
        }
        else
        {
            // While the parachute is deployed its button stays hidden; the jump button keeps
            // whatever state it had.
            ParachuteButton.gameObject.SetActive(false);
        }
    }

    private void ReceiveZoomInput(Vector2 input)
    {
        // Only the vertical component of the zoom input drives the person camera's FOV.
        gamePanel.Cams.FOVSliderPersonZoom(input.y);
    }

    private void EnableDisableParachuteMode(bool parachute)
    {
        JumpButton.gameObject.SetActive(!parachute);
        ParachuteButton.gameObject.SetActive(parachute);
    }
}
