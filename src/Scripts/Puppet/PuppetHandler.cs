/*
 * Lets the player drag a Spine skeleton-utility bone with the mouse while keeping it tethered to
 * an anchor bone, then glides the bone onto a target once told the target is reached. The
 * targetStatus string drives the flow: ActivateHandler sets "activated" so a click on the handler
 * starts a drag, TargetReached switches to "approaching" so Update eases the bone onto the target
 * collider, and the status becomes "finished" when that ends. ResetHandler clears the status and
 * the glide progress. IKManager's shared puppetHandlerIsGrabbed flag blocks a new grab while it is
 * set. Start must run first, because it looks up the bone, the anchor's FSM and the IKManager.
 */
using System;
using HutongGames.PlayMaker;
using Spine.Unity;
using UnityEngine;

public class PuppetHandler : MonoBehaviour {
    SkeletonUtilityBone skeletonUtilityBone;
    public bool mouseOver;

    bool isMovingBone;
    /// <summary>
    /// Radius around the anchor bone that the dragged bone is held within.
    /// </summary>
    float maxDistance = 3.5f;
    /// <summary>
    /// While dragging, this is the clamped mouse point; after TargetReached it holds the start
    /// point of the glide.
    /// </summary>
    Vector3 targetPos;

    /// <summary>
    /// Takes the values "activated", "approaching" and "finished", or empty when idle.
    /// </summary>
    public string targetStatus = string.Empty;
    
    /// <summary>
    /// When true and no drag is active, Update fades the override alpha to zero and returns the
    /// bone to Follow mode.
    /// </summary>
    public bool autoReset = true;

    public GameObject anchorBone;

    public float clampY;
    public float clampXmin;
    public float clampXmax;

    public Collider2D grabCollider;
    public Collider2D anchorCollider;
    public Collider2D targetCollider;
    
    public SkeletonAnimation ikRopeSkel;

    /// <summary>
    /// Glide progress from 0 to 1, advanced by 3.5 per second, so a glide takes about 0.29 seconds.
    /// </summary>
    float lerpTime = 0f;
    PlayMakerFSM anchorFSM;
    IKManager ikManager;
    /// <summary>
    /// The status becomes "finished" only once both this and overrideReached are true.
    /// </summary>
    bool positionReached;
    bool overrideReached;

    public Vector3 targetOffsetVector;

// INIT    

    void Start() {
        skeletonUtilityBone = GetComponent<SkeletonUtilityBone>();
        anchorFSM = anchorBone.GetComponent<PlayMakerFSM>();
        ikManager = GameObject.Find("system").GetComponent<IKManager>();
    }

    public void ActivateHandler() {
        autoReset = true;
        grabCollider.enabled = true;
        targetStatus = "activated";
    }

    /// <summary>
    /// Ends the drag and disables all three colliders so the bone can't be grabbed again. Clearing
    /// autoReset stops Update from fading the bone back to its animation.
    /// </summary>
    public void TargetReached() {
        mouseOver = false;
        isMovingBone = false;
        ikManager.puppetHandlerIsGrabbed = false;

        autoReset = false;

        targetCollider.enabled = false;
        anchorCollider.enabled = false;
        grabCollider.enabled = false;
        targetStatus = "approaching";

        anchorFSM.SendEvent("return");

        targetPos = transform.position;
        ikRopeSkel.state.SetAnimation(0, "down", false);
    }

    public void ResetHandler() {
        // The rope plays "up" only if TargetReached had already played "down".
        if (targetStatus == "approaching" || targetStatus == "finished") {
            autoReset = true;
            ikRopeSkel.state.SetAnimation(0, "up", false);
        }
        targetStatus = string.Empty;
        mouseOver = false;

        lerpTime = 0f;
        positionReached = false;
        overrideReached = false;
    }

    void Update() {
        // A grab needs an activated handler, no other grab, the cursor over it, and a left-click
        // on this frame.
        if (targetStatus == "activated" && !ikManager.puppetHandlerIsGrabbed && !isMovingBone && mouseOver && Input.GetMouseButtonDown(0)) {
            ikManager.puppetHandlerIsGrabbed = true;
            isMovingBone = true;

            skeletonUtilityBone.mode = SkeletonUtilityBone.Mode.Override;

            grabCollider.enabled = false;
            anchorCollider.enabled = true;
            targetCollider.enabled = true;

            DarkTonic.MasterAudio.MasterAudio.PlaySound("ik-patient-grab");
        }

        if (targetStatus == "approaching") {
            // At 60 fps each frame adds about 0.058 to both the glide and the alpha.
            float deltaTimeFloat = Time.deltaTime*3.5f;

            Vector3 newPos;

            if (PatientManager.instance.currentRace == "coal") {
                newPos = targetCollider.transform.position + targetOffsetVector;
            } else {
                newPos = targetCollider.transform.position;
            }
            
            if (!positionReached) {
                lerpTime += deltaTimeFloat;
                if (lerpTime >= 1f) {
                    lerpTime = 1f;
                    positionReached = true;
                    transform.position = newPos;
                } else {
                    // For example, with lerpTime 0.5 the bone sits halfway between where it was
                    // dropped and the target.
                    transform.position = Vector3.Lerp(targetPos, newPos, lerpTime);
                }
            }

            if (!overrideReached) {
                skeletonUtilityBone.overrideAlpha += deltaTimeFloat;

                if (skeletonUtilityBone.overrideAlpha >= 1f) {
                    skeletonUtilityBone.overrideAlpha = 1f;
                    overrideReached = true;
                }
            }

            if (positionReached && overrideReached) {
                targetStatus = "finished";
            }
        }

        if (isMovingBone) {
            targetPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            targetPos = new Vector3(targetPos.x, targetPos.y, 0f);

            // A zero clampXmin turns off both X clamps, so clampXmax is ignored unless clampXmin
            // is set. A zero clampY likewise turns off the lower Y limit.
            if (Math.Abs(clampXmin) > float.Epsilon) {
                if (targetPos.x < clampXmin) {
                    targetPos = new Vector3(clampXmin, targetPos.y, 0f);
                } else if (targetPos.x > clampXmax) {
                    targetPos = new Vector3(clampXmax, targetPos.y, 0f);
                }
            }

            if (Math.Abs(clampY) > float.Epsilon) {
                if (targetPos.y < clampY) {
                    targetPos = new Vector3(targetPos.x, clampY, 0f);
                }
            }

            float distance = Vector3.Distance(anchorBone.transform.position, targetPos);

            // For example, with the anchor at (0,0) and the mouse at (6,8), the distance is 10, so
            // the bone is placed at (0.6,0.8)*3.5 = (2.1,2.8).
            if (distance >= maxDistance) {
                transform.position = (targetPos - anchorBone.transform.position).normalized * maxDistance + anchorBone.transform.position;
            } else {
                transform.position = targetPos;
            }

            // Alpha rises by 4 per second, reaching full override in about 0.25 seconds.
            if (Math.Abs(skeletonUtilityBone.overrideAlpha - 1f) > float.Epsilon) {
                skeletonUtilityBone.overrideAlpha += Time.deltaTime*4f;

                if (skeletonUtilityBone.overrideAlpha >= 1f) {
                    skeletonUtilityBone.overrideAlpha = 1f;
                }
            }

            // Drop the bone
            if (Input.GetMouseButtonUp(0)) {
                ikManager.puppetHandlerIsGrabbed = false;
                isMovingBone = false;

                targetCollider.enabled = false;
                anchorCollider.enabled = false;

                // Re-enabling the grab collider allows another grab, while autoReset fades the
                // bone back.
                grabCollider.enabled = true;
            }
        } else if (autoReset && Math.Abs(skeletonUtilityBone.overrideAlpha) > float.Epsilon) {
            // Fades over about one second, then Follow mode hands the bone back to the animation.
            skeletonUtilityBone.overrideAlpha -= Time.deltaTime*1f;

            if (skeletonUtilityBone.overrideAlpha <= 0f) {
                skeletonUtilityBone.overrideAlpha = 0f;
                skeletonUtilityBone.mode = SkeletonUtilityBone.Mode.Follow;
            }
        }
    }
}
