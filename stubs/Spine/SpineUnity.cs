// Stand-in for spine-unity 3.5-3.8 (namespace Spine.Unity): the skeleton data asset (built in code by the host), SkeletonRenderer/SkeletonAnimation, SkeletonUtilityBone.
using UnityEngine;

namespace Spine.Unity
{
    // Host builder, chainable: AddSlot("head", "head-1", "head-2"), AddSkin("gold", ("body", "body-gold")),
    // AddAnimation("enter", 2f, (1.5f, "patient-has-entered"), (0.5f, "damageswitch=damage")) (events at times; "name=value" sets Event.String).
    public class SkeletonDataAsset : ScriptableObject
    {
        readonly SkeletonData data = new SkeletonData();

        public SkeletonData GetSkeletonData(bool quiet) { return data; }

        public SkeletonDataAsset AddAnimation(string name, float duration, params (float time, string name)[] events)
        {
            var animation = new Animation(name, duration);
            foreach (var (time, text) in events)
            {
                int k = text.IndexOf('=');
                animation.events.Add(new Event(time, k < 0 ? text : text.Substring(0, k), k < 0 ? string.Empty : text.Substring(k + 1)));
            }
            animation.events.Sort((x, y) => x.time.CompareTo(y.time));
            data.Animations.Add(animation);
            return this;
        }

        // A slot with its setup attachment (null: empty) and its other attachments, all in the default skin.
        public SkeletonDataAsset AddSlot(string name, string setupAttachment, params string[] attachments)
        {
            int slot = data.slots.Count;
            data.slots.Add((name, setupAttachment));
            if (setupAttachment != null) data.DefaultSkin.attachments.Add((slot, new Attachment(setupAttachment)));
            foreach (string a in attachments) if (a != setupAttachment) data.DefaultSkin.attachments.Add((slot, new Attachment(a)));
            return this;
        }

        // A skin of (slot, attachment) pairs: SetSkin shows them, and the setup pose shows them in place of the slots' setup attachments.
        public SkeletonDataAsset AddSkin(string name, params (string slot, string attachment)[] attachments)
        {
            Skin skin = data.skins.Find(s => s.name == name);
            if (skin == null) data.skins.Add(skin = new Skin(name));
            foreach (var (slot, a) in attachments) skin.attachments.Add((data.FindSlotIndex(slot), new Attachment(a)));
            return this;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Skeleton skeleton;

        // Without a data asset the skeleton is empty: no slots, and every animation plays for the default time.
        public virtual void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData(), this);
        }

        void Awake() { Initialize(false); }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;
        public float timeScale = 1f;
        public bool loop;
        [SerializeField] protected string _animationName;

        public string AnimationName
        {
            get { if (state == null) return _animationName; TrackEntry e = state.Current(0); return e == null ? null : e.Animation.Name; }
            set { _animationName = value; if (state != null) state.SetAnimation(0, value, loop); }
        }

        public override void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            base.Initialize(overwrite);
            state = new AnimationState(skeleton.Data, this);
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        void Update() { state.Update(Time.deltaTime * timeScale); }
    }

    public class SkeletonUtilityBone : MonoBehaviour
    {
        public enum Mode { Follow, Override }
        public Mode mode;
        public bool rotation = true;
        public float overrideAlpha = 1f;
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Slot slot, Color color) { slot.R = color.r; slot.G = color.g; slot.B = color.b; slot.A = color.a; }
    }
}
