using UnityEngine;

/// <summary>
/// This delegate allows any script that is inside a prefab to subscribe to these events.
/// A prefab may reference its own enclosing instance but not outside children,
/// hence we handle subscribing in Awake() or Start() and call OnReceiveCheckpoint()
/// </summary>
public delegate void CheckpointEventHandler(Checkpoint checkpoint);
