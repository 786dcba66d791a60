// The trainer's ways to break: the whole airframe, and the wings its damage panel and hits on the wing apply.
using UnityEngine;

public static partial class MainScene
{
    // A way to break: its damage, the impact speed that causes it on the colliders named, the part it names.
    private static Damageable.WreckDetails Wreck(Damageable.DamageType type, float damage, float impactMinSpeed, Collider[] colliders, Damageable.DamageMsgParam part)
    {
        return new Damageable.WreckDetails
        {
            DamageType = type,
            Damage = damage,
            ImpactMinSpeed = impactMinSpeed,
            ImpactColliders = colliders,
            PartMsgParam = part,
            PartsChild = new Transform[0],
            PartsTear = new Transform[0],
            PartsHide = new Transform[0],
            PartsShow = new Transform[0],
            CollidersDisable = new Collider[0],
            ScriptsDisable = new MonoBehaviour[0],
            MassTotal = 1000f,
            DoorsRemovedIndices = "",
            CrashSFXParams = "",
        };
    }
}
