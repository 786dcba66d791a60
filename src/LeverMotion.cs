// How a cockpit lever moves between its positions: turning about its X axis or sliding along its Z axis.
public enum LeverMotion
{
    Rotation = 0,
    Translation = 1
}
