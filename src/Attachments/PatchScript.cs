/*
 * Checks whether a patch dropped on a wound sits straight enough. If it does, both the wound's and
 * the patch's FSMs get success; otherwise the patch is released to fall away.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PatchScript : MonoBehaviour 
{
	public PlayMakerFSM objectManager;
	private PlayMakerFSM woundObjectManager;
	public PickableObject pickableObject; 
	public Rigidbody2D rbody;
	public Collider2D coll;

	public void CheckPatch()
	{
		float angle = transform.localEulerAngles.z;
		woundObjectManager = transform.parent.GetComponent<AttachmentArea> ().parentObjectFSM;

		// localEulerAngles.z runs from 0 to 360, so this branch accepts angles within 25 degrees
		// of upright, such as 340. The next branch accepts within 25 degrees of upside down, such
		// as 190, and an angle like 100 fails.
		if (angle < 25 || angle > 335)
		{
			woundObjectManager.SendEvent ("success");
			objectManager.SendEvent ("success");
			MasterAudio.PlaySound ("attached-default");
		} 
		else if (angle > 155 && angle < 205)
		{ 
			woundObjectManager.SendEvent ("success");
			objectManager.SendEvent ("success");
			MasterAudio.PlaySound ("attached-default");
		}
		else
		{
			// The area is read through the parent before the patch is unparented below, so this
			// must come first.
			transform.parent.GetComponent<AttachmentArea> ().occupiedBy.Clear ();

			woundObjectManager.SendEvent ("failure");
			objectManager.SendEvent ("failure");

			// Making the patch unpickable, dynamic, unconstrained and solid lets it drop off under
			// physics instead of staying grabbable.
			pickableObject.SetPickable (false);
			rbody.isKinematic = false;
			rbody.constraints = RigidbodyConstraints2D.None;
			transform.parent = null;
			coll.isTrigger = false;
			MasterAudio.PlaySound ("slap-failed");
			pickableObject.BringToFront ();
		}	
	}
}
