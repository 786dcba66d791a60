/*
 * Poses a VTOL model from three relative values between 0 and 1: wing tilt, blade extension and
 * blade pitch, each mapped linearly onto a local X angle or position. Awake reads the starting
 * values back from the first transform of each array. Each setter clamps its value and applies the
 * result to every transform in its array.
 */
using UnityEngine;

public class VTOLDemo : MonoBehaviour
{
    [Space(5)]
    public Transform[] WingAxles;
    public float WingsMaxAngle = -90f;              // local X degrees at relative 1

    [Space(5)]
    public Transform[] BladesPositiveExt;
    public Transform[] BladesNegativeExt;
    public float BladesMinExtension = 0f;           // local X at relative 0
    public float BladesMaxExtension = 1.68f;        // local X at relative 1

    [Space(5)]
    public Transform[] Blades;
    public float BladesMinAngle = 0f;               // local X degrees at relative 0
    public float BladesMaxAngle = 80f;              // local X degrees at relative 1

    float crtWingsAng, crtBladesExt, crtBladesAng;

    /// <summary>
    /// Starts the relative values from the pose the model has.
    /// </summary>
    void Awake()
    {
        // Only the first transform of each array is read, so the others should start in the same
        // pose. InverseLerp clamps, so a pose outside the range reads as 0 or 1.
        if (WingAxles.Length > 0)
            crtWingsAng = Mathf.InverseLerp(0f, WingsMaxAngle, Useful.ClampAngle180(WingAxles[0].localEulerAngles.x));
        if (BladesPositiveExt.Length > 0)
            crtBladesExt = Mathf.InverseLerp(BladesMinExtension, BladesMaxExtension, BladesPositiveExt[0].localPosition.x);
        if (Blades.Length > 0)
            crtBladesAng = Mathf.InverseLerp(BladesMinAngle, BladesMaxAngle, Useful.ClampAngle180(Blades[0].localEulerAngles.x));
    }

    public float CrtWingsAngRelative
    {
        get { return crtWingsAng; }
        set
        {
            crtWingsAng = Mathf.Clamp01(value);
            // The wing range has no minimum and always starts at 0 degrees. With WingsMaxAngle
            // -90, a relative 0.5 gives -45.
            float ang = crtWingsAng * WingsMaxAngle;
            foreach (Transform axle in WingAxles)
                Useful.ChangeTransformLocalEulers(axle, Useful.ElemName.X, ang);
        }
    }

    public float CrtBladesExtRelative
    {
        get { return crtBladesExt; }
        set
        {
            crtBladesExt = Mathf.Clamp01(value);
            // With the defaults, a relative 0.5 extends the blades to 0.84.
            float ext = Mathf.Lerp(BladesMinExtension, BladesMaxExtension, crtBladesExt);
            // Negative-side blades mirror the positive ones, index for index.
            for (int i = BladesPositiveExt.Length - 1; i >= 0; i--)
            {
                Useful.ChangeTransformLocalPos(BladesPositiveExt[i], Useful.ElemName.X, ext);
                // BladesNegativeExt needs at least as many entries as BladesPositiveExt.
                Useful.ChangeTransformLocalPos(BladesNegativeExt[i], Useful.ElemName.X, -ext);
            }
        }
    }

    public float CrtBladesAngRelative
    {
        get { return crtBladesAng; }
        set
        {
            crtBladesAng = Mathf.Clamp01(value);
            // With the defaults, a relative 0.25 sets 20 degrees.
            float ang = Mathf.Lerp(BladesMinAngle, BladesMaxAngle, crtBladesAng);
            foreach (Transform blade in Blades)
                Useful.ChangeTransformLocalEulers(blade, Useful.ElemName.X, ang);
        }
    }
}
