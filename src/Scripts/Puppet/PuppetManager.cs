/*
 * Singleton that plays animations on the puppet skeleton. skelAnim is not set here, so it must be
 * assigned before any method runs.
 */
using Spine.Unity;
using UnityEngine;

public class PuppetManager : MonoBehaviour {
    [HideInInspector]
    public SkeletonAnimation skelAnim;

    [HideInInspector]
    public static PuppetManager instance;

    void Awake() {
        instance = this;
    }

    public void ResetPuppet() {
        skelAnim.state.SetAnimation(0, "init", false);
    }

    /// <summary>
    /// Each limb has its own track: left arm on 1, right arm on 2, head on 3. After ClearTracks, an
    /// empty name leaves that limb without an animation.
    /// </summary>
    public void ActivateIK(string armLeftAnim, string armRightAnim, string headAnim) {
        skelAnim.state.ClearTracks();

        skelAnim.state.SetAnimation(0, "stop-glow", false);

        if (armLeftAnim != string.Empty) {
            skelAnim.state.SetAnimation(1, "pantomime-"+armLeftAnim, false);
        }
        if (armRightAnim != string.Empty) {
            skelAnim.state.SetAnimation(2, "pantomime-"+armRightAnim, false);
        }
        if (headAnim != string.Empty) {
            skelAnim.state.SetAnimation(3, "pantomime-"+headAnim, false);
        }
    } 

    /// <summary>
    /// Clears every track, then plays a single syringe animation on track 1.
    /// </summary>
    public void ActivateSyringe(string anim) {
        skelAnim.state.ClearTracks();

        skelAnim.state.SetAnimation(0, "stop-glow", false);
        skelAnim.state.SetAnimation(1, "syringe-"+anim, false);
    }
}
