/*
 * Base for components initialised explicitly in a set order: ComparisonFunc sorts by ascending
 * InitializationOrder, and subclasses use initialized so that ExplicitInit runs once.
 */
using UnityEngine;

public abstract class ExplicitInitBehaviour : MonoBehaviour
{
    public int InitializationOrder = 100;

    protected bool initialized;

    public static int ComparisonFunc(ExplicitInitBehaviour left, ExplicitInitBehaviour right)
    {
        if (left.InitializationOrder < right.InitializationOrder)
        {
            return -1;
        }
        if (left.InitializationOrder > right.InitializationOrder)
        {
            return 1;
        }
        return 0;
    }

    public abstract void ExplicitInit();
}
