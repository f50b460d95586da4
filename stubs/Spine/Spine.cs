// Stand-in for the Spine runtime 3.5-3.8 (namespace Spine): skeleton data, skeleton slots and skins, and the AnimationState's tracks with their events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class ExposedList<T> : List<T> { }

    public class Attachment
    {
        public string Name { get; }
        internal Attachment(string name) { Name = name; }
        public override string ToString() { return Name; }
    }

    public class Event
    {
        internal readonly float time;
        readonly string name;
        public string String { get; }
        internal Event(float time, string name, string value) { this.time = time; this.name = name; String = value; }
        public override string ToString() { return name; }
    }

    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }
        internal readonly List<Event> events = new List<Event>();
        internal Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class Skin
    {
        internal readonly string name;
        internal readonly List<(int slot, Attachment attachment)> attachments = new List<(int, Attachment)>();
        internal Skin(string name) { this.name = name; }
        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
        {
            foreach (var e in this.attachments) if (e.slot == slotIndex) attachments.Add(e.attachment);
        }
        // The slot's attachment by that name, or its first one when name is null.
        internal Attachment Get(int slot, string name)
        {
            foreach (var e in attachments) if (e.slot == slot && (name == null || e.attachment.Name == name)) return e.attachment;
            return null;
        }
    }

    public class SkeletonData
    {
        internal readonly List<(string name, string setup)> slots = new List<(string, string)>();
        internal readonly List<Skin> skins = new List<Skin>();
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public Skin DefaultSkin { get; } = new Skin("default");
        internal SkeletonData() { skins.Add(DefaultSkin); }
        public int FindSlotIndex(string slotName) { return slots.FindIndex(s => s.name == slotName); }
    }

    public class Slot
    {
        internal readonly string name;
        public Attachment Attachment;
        public float R, G, B, A;
        internal Slot(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public class Skeleton
    {
        readonly Component owner;
        Skin skin;
        public SkeletonData Data { get; }
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();

        internal Skeleton(SkeletonData data, Component owner)
        {
            Data = data;
            this.owner = owner;
            foreach (var s in data.slots) Slots.Add(new Slot(s.name));
            SetSlotsToSetupPose();
        }

        public Slot FindSlot(string slotName) { return Slots.Find(s => s.name == slotName); }

        Attachment GetAttachment(int slot, string name) { return (skin == null ? null : skin.Get(slot, name)) ?? Data.DefaultSkin.Get(slot, name); }

        public void SetAttachment(string slotName, string attachmentName)
        {
            int i = Data.FindSlotIndex(slotName);
            // A slot name the data lacks is only logged here, and an attachment name the skins
            // lack gets a new Attachment; the Spine runtime throws an exception in both cases.
            if (i < 0) { Engine.Trace("[spine] " + owner.name + ": no slot " + slotName); return; }
            Slots[i].Attachment = attachmentName == null ? null : GetAttachment(i, attachmentName) ?? new Attachment(attachmentName);
        }

        public void SetSkin(string skinName)
        {
            Skin s = Data.skins.Find(k => k.name == skinName);
            // An unknown skin name is logged and ignored here; the Spine runtime throws an
            // ArgumentException for it.
            if (s == null) { Engine.Trace("[spine] " + owner.name + ": no skin " + skinName); return; }
            skin = s;
            foreach (var e in s.attachments) Slots[e.slot].Attachment = e.attachment;
        }

        public void SetToSetupPose() { SetBonesToSetupPose(); SetSlotsToSetupPose(); }
        /// <summary>
        /// Empty because this skeleton has no bones, whereas the Spine runtime resets every bone to
        /// its setup transform.
        /// </summary>
        public void SetBonesToSetupPose() { }

        // Each slot back to white and its setup attachment (or, if it has one, the skin's attachment for it).
        public void SetSlotsToSetupPose()
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                string setup = Data.slots[i].setup;
                Slots[i].Attachment = setup == null ? null : (skin == null ? null : skin.Get(i, null)) ?? GetAttachment(i, setup);
                // Colour always goes back to white here; the Spine runtime restores each slot's
                // colour from its slot data.
                Slots[i].R = Slots[i].G = Slots[i].B = Slots[i].A = 1f;
            }
        }
    }

    public class TrackEntry
    {
        public readonly Animation Animation;
        public readonly int TrackIndex;
        public readonly bool Loop;
        public float TimeScale = 1f;
        // time: since the start (negative while a delayed start waits); loops: completions so far; startAt: the previous entry's time that starts this queued one.
        internal float time, startAt;
        internal int loops;
        internal TrackEntry next;
        internal TrackEntry(int track, Animation animation, bool loop) { TrackIndex = track; Animation = animation; Loop = loop; }
        public bool IsComplete { get { return time >= Animation.Duration; } }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;
        public float TimeScale = 1f;
        readonly SkeletonData data;
        readonly Component owner;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        internal AnimationState(SkeletonData data, Component owner) { this.data = data; this.owner = owner; }

        internal TrackEntry Current(int track) { return track < tracks.Count ? tracks[track] : null; }
        bool IsCurrent(TrackEntry e) { return Current(e.TrackIndex) == e; }

        // An animation missing from the data plays for 1 s with no events.
        TrackEntry NewEntry(int track, string name, bool loop) { return new TrackEntry(track, data.Animations.Find(a => a.Name == name) ?? new Animation(name, 1f), loop); }

        TrackEntry Start(TrackEntry e)
        {
            while (tracks.Count <= e.TrackIndex) tracks.Add(null);
            TrackEntry replaced = tracks[e.TrackIndex];
            tracks[e.TrackIndex] = e;
            if (replaced == null || replaced.Animation.Name != e.Animation.Name || replaced.Loop != e.Loop) Engine.Trace("[anim] " + owner.name + " " + e.TrackIndex + " " + e.Animation.Name + (e.Loop ? " loop" : ""));
            return e;
        }

        /// <summary>
        /// A name the data lacks plays as a one-second animation with no events here; the Spine
        /// runtime throws an ArgumentException for it.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) { return Start(NewEntry(trackIndex, animationName, loop)); }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry e = NewEntry(trackIndex, animationName, loop), last = Current(trackIndex);
            if (last == null) { e.time = -Math.Max(delay, 0f); return Start(e); }
            while (last.next != null) last = last.next;
            e.startAt = delay > 0f ? delay : (last.Loop ? last.loops + 1 : 1) * last.Animation.Duration + delay;
            last.next = e;
            return e;
        }

        public void ClearTrack(int trackIndex) { if (trackIndex < tracks.Count) tracks[trackIndex] = null; }
        public void ClearTracks() { tracks.Clear(); }

        // Entries set or started during this step (by listeners or the queue) first advance on the next one.
        public void Update(float delta)
        {
            // Events and completions fire during Update here; the Spine runtime queues them in
            // Apply, which this class does not have.
            foreach (TrackEntry entry in tracks.ToArray())
            {
                TrackEntry e = entry;
                if (e == null || !IsCurrent(e)) continue;
                float t0 = e.time;
                e.time += delta * TimeScale * e.TimeScale;
                if (!Fire(e, t0)) continue;
                while (e.next != null && e.time >= e.next.startAt) Start(e = e.next);
            }
        }

        // Events passed from t0 to the entry's time, and a completion at each end of the animation; false once a listener replaced the entry.
        bool Fire(TrackEntry e, float t0)
        {
            float d = e.Animation.Duration;
            while (e.Loop || e.loops == 0)
            {
                float c = e.loops * d, a = Math.Max(t0 - c, 0f), b = e.time - c;
                bool end = b >= d;
                foreach (var ev in e.Animation.events)
                    if (ev.time >= a && (ev.time < b || end && ev.time <= d)) { Event?.Invoke(e, ev); if (!IsCurrent(e)) return false; }
                if (!end) break;
                e.loops++;
                Complete?.Invoke(e);
                if (!IsCurrent(e)) return false;
                if (d <= 0f) break;
            }
            return true;
        }
    }
}
