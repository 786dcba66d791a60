// The trainer's wing wrecks, which its damage panel and hits on the wing apply.
using UnityEngine;

public static partial class MainScene
{
    /// <summary>
    /// A wing torn off (half the airframe's health): only a direct hit on the wing or the damage
    /// panel breaks it, never a ground impact (that is the whole airframe's).
    /// </summary>
    private static Damageable.WreckDetails WingWreck(Damageable.DamageType type, Damageable damageable)
    {
        return new Damageable.WreckDetails
        {
            DamageType = type,
            Damage = 50f,
            ImpactMinSpeed = 1000f,
            ImpactColliders = new[] { damageable.ParentColliders.Find("Wing").GetComponent<Collider>() },
            PartMsgParam = Damageable.DamageMsgParam.a_wing,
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
