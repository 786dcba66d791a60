// The aircraft's retractable gear, as the trainer's, the hopper's and the tilt-wing's prefabs hold it.
using UnityEngine;

public static partial class Prefabs
{
    /// <summary>
    /// The gear clip (the default one): it plays forwards to retract, backwards to extend; its events
    /// tell the physics when the wheels are down (Gear 1), up (Gear 0) and stowed.
    /// </summary>
    public static Animation AddGearAnimation(GameObject go)
    {
        Animation anim = go.AddComponent<Animation>();
        AnimationClip gear = new AnimationClip("GearRetract", 2f);
        gear.AddEvent(new AnimationEvent { time = 0.05f, functionName = "Gear", floatParameter = 1f });
        gear.AddEvent(new AnimationEvent { time = 0.3f, functionName = "Gear", floatParameter = 0f });
        gear.AddEvent(new AnimationEvent { time = 2f, functionName = "GearRetractionComplete" });
        anim.AddClip(gear, "GearRetract");
        anim.clip = gear;
        go.GetComponent<AircraftPhysics>().GearAnimClipName = "GearRetract";
        return anim;
    }
}
