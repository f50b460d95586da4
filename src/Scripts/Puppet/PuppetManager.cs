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

    public void ActivateIK(string a1, string a2, string a3) {
        skelAnim.state.ClearTracks();

        skelAnim.state.SetAnimation(0, "stop-glow", false);

        if (a1 != string.Empty) {
            skelAnim.state.SetAnimation(1, "pantomime-"+a1, false);
        }
        if (a2 != string.Empty) {
            skelAnim.state.SetAnimation(2, "pantomime-"+a2, false);
        }
        if (a3 != string.Empty) {
            skelAnim.state.SetAnimation(3, "pantomime-"+a3, false);
        }
    } 

    public void ActivateSyringe(string a) {
        skelAnim.state.ClearTracks();

        skelAnim.state.SetAnimation(0, "stop-glow", false);
        skelAnim.state.SetAnimation(1, "syringe-"+a, false);
    }
}
