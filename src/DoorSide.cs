/// <summary>
/// Values of Interior.ChangeInnerObjectsVisibility's cam1Doors2Person3 argument used by the walk-around
/// interactions: Normal is a person inside (3), kept apart from the camera (1) and doors (2) sources.
/// </summary>
public enum DoorSide
{
    Normal = 3
}
