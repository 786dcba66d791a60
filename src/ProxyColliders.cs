/*
 * Keeps a separate collider proxy in step with a source object. Init finds the main and linked
 * transforms by name under the source, aligns the proxy, caches both rigidbodies and registers for
 * world-reposition events. Refresh(dt) is called from outside each step. It moves the proxy's
 * kinematic rigidbody to the main transform, pushed ahead by the linked body's velocity, then
 * updates each link. A proxy parented to another proxy drops its own rigidbody and just follows
 * its parent. Damage deactivates the proxy, and nothing here turns it back on.
 */
using UnityEngine;

public class ProxyColliders : MonoBehaviour
{
	public string NameMainLinkedTrans;
	[HideInInspector]
	public Transform MainLinkedTrans;

	[Space(5)]
	public ProxyLink[] ProxyLinks;

	[Space(5)]
	public ExtraPivot[] ExtraPivots;

	[Space(5)]
	public BoxCollider[] Occluders;

	private Useful.EventReceivers evReceiver;

	private Vector3 latestOffset;

	public static readonly string FuncNameOnOutOfProxyParent = "OnOutOfProxyParent";

	public Rigidbody OwnRigid { get; private set; }
	public Rigidbody LinkedRigid { get; private set; }

	/// <summary>
	/// Looked up on every access; null when the linked body has no CargoBay.
	/// </summary>
	public CargoBay LinkedCargoBay { get { return LinkedRigid.GetComponent<CargoBay>(); } }

	public bool IsDisabledByDamage { get; private set; }

	/// <summary>
	/// A missing rigidbody is what marks the parented state, so OwnRigid must only be removed
	/// through ParentUnparentToAnotherProxy.
	/// </summary>
	private bool IsParentedToAnotherProxy { get { return OwnRigid == null; } }

	public enum TypeProxyLink
	{
		LocalRotation,
		WorldRotation,
		LocalPosition,
		WorldPosition,
		LocalRotPos,
		WorldRotPos,
		DisableOnly
	}

	[System.Serializable]
	public sealed class ProxyLink
	{
		public string NameLinked;
		public Transform CollTrans;
		public TypeProxyLink TypeLink;
		
		[HideInInspector]
		public Transform LinkedTrans;
		public void Init(Transform source)
		{
			// Semicolon-separated names are tried in order and the first match wins. With no
			// match, the collider is disabled.
			string[] arrayNames = NameLinked.Split(Useful.SeparatorSemicolon, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(string name in arrayNames)
			{
				LinkedTrans = source.Find(name);
				if(LinkedTrans != null)
					break;
			}

			if(LinkedTrans != null)
				Refresh();
			else
				Disable();
		}
		public void Refresh()
		{
			// An inactive collider is skipped, so once a DisableOnly link turns it off, Refresh
			// never turns it back on.
			if(!CollTrans.gameObject.activeSelf)
				return;

			switch(TypeLink)
			{
				case TypeProxyLink.LocalRotation:
					CollTrans.localRotation = LinkedTrans.localRotation;
					break;

				case TypeProxyLink.WorldRotation:
					CollTrans.rotation = LinkedTrans.rotation;
					break;

				case TypeProxyLink.LocalPosition:
					CollTrans.localPosition = LinkedTrans.localPosition;
					break;

				case TypeProxyLink.WorldPosition:
					CollTrans.position = LinkedTrans.position;
					break;

				case TypeProxyLink.LocalRotPos:
					CollTrans.localRotation = LinkedTrans.localRotation;
					CollTrans.localPosition = LinkedTrans.localPosition;
					break;

				case TypeProxyLink.WorldRotPos:
					CollTrans.rotation = LinkedTrans.rotation;
					CollTrans.position = LinkedTrans.position;
					break;

				case TypeProxyLink.DisableOnly:
					if(!LinkedTrans.gameObject.activeSelf)
						CollTrans.gameObject.SetActive(false);
					break;
			}
		}
		public void Disable(bool whenLinkedIsWrecked = false)
		{
			if(whenLinkedIsWrecked)
			{
				// Wreck mode turns off only active colliders whose link is missing or has moved to
				// the wrecks layer.
				if(CollTrans.gameObject.activeSelf && (LinkedTrans == null || LinkedTrans.gameObject.layer == Useful.WrecksLayer))
					CollTrans.gameObject.SetActive(false);
			}
			else
				CollTrans.gameObject.SetActive(false);
		}
	}

	[System.Serializable]
	public sealed class ExtraPivot
	{
		public ExtraPivotType PivotType;
		public Transform Pivot;
	}
	public enum ExtraPivotType
	{
		CargoBay
	}

	public void Init(Transform source, string name)
	{
		base.name = name;
		MainLinkedTrans = source.Find(NameMainLinkedTrans);
		// NameMainLinkedTrans must resolve under source, because its position and rotation are
		// read right away.
		transform.position = MainLinkedTrans.position;
		transform.rotation = MainLinkedTrans.rotation;

		OwnRigid = GetComponent<Rigidbody>();

		LinkedRigid = source.GetComponent<Rigidbody>();

		foreach(ProxyLink pl in ProxyLinks)
			pl.Init(source);

		// The returned receiver is kept so OnDestroy can unregister it.
		evReceiver = Useful.UseFollowCams.AddEventReceiver(Useful.EventReceiverMessage.WOR, gameObject, "OnWorldRepositioned");
	}
	void OnDestroy()
	{
		Useful.UseFollowCams.RemoveEventReceiver(Useful.EventReceiverMessage.WOR, evReceiver);
	}

	public void ParentUnparentToAnotherProxy(ProxyColliders otherProxy)
	{
		if(otherProxy != null)
		{
			if(!IsParentedToAnotherProxy)
			{
				// Non ï¿½ parentato ad altro proxy, non ha piu' bisogno del suo Rigidbody
				Destroy(OwnRigid);
				OwnRigid = null;
			}
			transform.parent = otherProxy.transform;
		}
		else
		{
			transform.parent = null;
			if(IsParentedToAnotherProxy)
			{
				// The rebuilt rigidbody is kinematic, gravity-free and interpolated, so
				// MovePosition and MoveRotation can drive it.
				OwnRigid = gameObject.AddComponent<Rigidbody>();
				OwnRigid.isKinematic = true;
				OwnRigid.useGravity = false;
				OwnRigid.interpolation = RigidbodyInterpolation.Interpolate;
				OwnRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
			}
		}
	}

	public void Refresh(float dt)
	{
		if(!this.gameObject.activeSelf)
			return;

		if(!IsParentedToAnotherProxy)
		{
			// Example: velocity (0,0,20) and dt 0.02 place the proxy 0.4 units ahead of the main
			// transform. The offset is stored for OnWorldRepositioned.
			latestOffset = LinkedRigid.velocity * dt;
			OwnRigid.MovePosition(MainLinkedTrans.position + latestOffset);
			OwnRigid.MoveRotation(MainLinkedTrans.rotation);
		}

		foreach(ProxyLink pl in ProxyLinks)
			pl.Refresh();
	}

	private void OnWorldRepositioned(Vector3 deltaVector)	// Per FollowCamsRecenters
	{
		if(!IsParentedToAnotherProxy)
		{
			// Subtracting the delta teleports the body with the shifted world, then the move
			// target is reissued using the last offset.
			OwnRigid.position -= deltaVector;
			OwnRigid.MovePosition(MainLinkedTrans.position + latestOffset);
		}
	}

	public ProxyLink FindProxyLink(Transform linkedTrans, bool disable = false)
	{
		// Returns the first link bound to that transform, or null, and disables it only when
		// asked.
		ProxyLink pl = System.Array.Find(ProxyLinks, (ProxyLink i) => { return i.LinkedTrans == linkedTrans; });
		if(disable && pl != null)
			pl.Disable();
		return pl;
	}

	public Transform FindExtraPivot(ExtraPivotType pivotType)
	{
		ExtraPivot ep = System.Array.Find(ExtraPivots, (ExtraPivot i) => { return i.PivotType == pivotType; });
		return ep == null ? null : ep.Pivot;
	}

	public void DisableWreckedComponents()
	{
		// Once disabled by damage, wreck handling is skipped.
		if(IsDisabledByDamage)
			return;

		foreach(ProxyLink pl in ProxyLinks)
			pl.Disable(true);
	}

	public void DisableWhenDamaged()
	{
		if(!IsDisabledByDamage)
		{
			IsDisabledByDamage = true;
			// Deactivating the object makes later Refresh calls return at once.
			gameObject.SetActive(false);
		}
	}
}
