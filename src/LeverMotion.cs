/// <summary>
/// Two ways a lever moves, rotation or translation, with fixed values 0 and 1.
/// </summary>
public enum LeverMotion
{
    Rotation = 0,
    Translation = 1
}
