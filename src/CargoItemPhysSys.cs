/*
 * The item's destroyed state comes from its attached PhysSystem.
 */
using UnityEngine;

public class CargoItemPhysSys : CargoItem
{
    [Space(5)]
    public PhysSystem PhysSystem;

    public override bool IsFullyDestroyed
    {
        get { return PhysSystem.IsFullyDestroyed; }
    }
}
