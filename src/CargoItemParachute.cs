/*
 * Extends the drop-out by deploying the parachute when the item is marked dropped out, and steps
 * the parachute on every physics tick.
 */
using UnityEngine;

public class CargoItemParachute : CargoItem
{
    [Space(5)]
    public Parachute Parachute;

    protected override bool DroppedOut
    {
        set
        {
            droppedOut = value;
            if (value)
            {
                Parachute.Deploy();
            }
        }
    }

    protected void FixedUpdate()
    {
        Parachute.UpdateState(Time.fixedDeltaTime, 0f, 0f, 0f);
    }
}
