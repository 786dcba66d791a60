using UnityEngine;

/// <summary>
/// How much of the item is unlocked
/// </summary>
public enum LockState {
    LockedAway,
    Locked,
    Unlocked,
    CanGoNext
}

public enum ActionUnlock {
    /// <summary>
    /// The only negative value, so it ranks below LockedFromAway; Unlocked and UnlockedForCost
    /// follow as 2 and 3.
    /// </summary>
    LockedCantAfford = -1,
    LockedFromAway = 0,
    Locked = 1,
    Unlocked,
    UnlockedForCost
}
