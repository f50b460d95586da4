/*
 * Runs attachment-area detection on a separate collider for the PickableObject p and writes
 * p.attachmentArea, following PickableObject's own rules. It reads p.objectManagerFSM without a
 * null check. Its occupancy tests look for this proxy's game object in occupiedBy. Its not-picked
 * oven branch does not require the oven to be ready.
 */
using System;
using UnityEngine;

public class ProxyAttacher : MonoBehaviour
{
	public PickableObject p;

	private void OnTriggerEnter2D(Collider2D coll)
	{
		if (this.p.isAttachable && this.p.attachmentArea == null && this.p.objectManagerFSM.ActiveStateName == "picked")
		{
			this.SetAttachmentArea(coll);
		}
	}

	private void OnTriggerStay2D(Collider2D coll)
	{
		if (this.p.isAttachable && this.p.attachmentArea == null && this.p.objectManagerFSM.ActiveStateName == "picked")
		{
			this.SetAttachmentArea(coll);
		}
	}

	private void OnTriggerExit2D(Collider2D coll)
	{
		// Clears the area only when the proxy leaves the same area that was recorded.
		if (this.p.isAttachable && coll.tag == "attachmentArea" && this.p.attachmentArea == coll.gameObject)
		{
			this.p.attachmentArea = null;
		}
	}

	private void SetAttachmentArea(Collider2D coll)
	{
		if (this.p.isPickable && !this.p.isAttached && this.p.isPicked && coll.tag == "attachmentArea" && this.p.attachmentArea == null)
		{
			AttachmentArea area = coll.GetComponent<AttachmentArea>();
			if (!area.isOven && area.isReady && !area.occupiedBy.Contains(base.gameObject) && area.occupiedBy.Count < area.maxOccupation)
			{
				this.p.attachmentArea = coll.gameObject;
			}
			else if (area.isOven)
			{
				if (this.p.attachmentAreas.Find((PickableObject.WantedAttachmentArea ar) => ar.areaName == "oven") != null && !area.occupiedBy.Contains(base.gameObject))
				{
					this.p.attachmentArea = coll.gameObject;
				}
			}
		}
		else if (this.p.isPickable && !this.p.isAttached && !this.p.isPicked && coll.tag == "attachmentArea" && this.p.attachmentArea == null)
		{
			AttachmentArea area = coll.GetComponent<AttachmentArea>();
			// If a wanted, unoccupied oven is found while p is not picked, it is recorded and p is
			// pinned there straight away.
			if (area.isOven && this.p.attachmentAreas.Find((PickableObject.WantedAttachmentArea ar) => ar.areaName == "oven") != null && !area.occupiedBy.Contains(base.gameObject))
			{
				this.p.attachmentArea = coll.gameObject;
				WunderTool.instance.PinObject(this.p.attachmentArea, this.p.gameObject);
			}
		}
	}
}
