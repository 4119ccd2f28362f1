// Stand-in for the Spine runtime (namespace Spine: SkeletonData, Skeleton, Bone, Slot, Skin, Animation, Event...):
// holds the skeleton's named parts; reads animation names, lengths and keyed events from the skeleton JSON when it has any;
// draws nothing.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Spine
{
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; set; }
        public float duration { get { return Duration; } set { Duration = value; } }
        public string name { get { return Name; } }
        /// <summary>The events keyed in the animation (their Time within it), raised as a track's time passes them.</summary>
        public readonly List<Event> Events = new List<Event>();
        public Animation(string name, float duration) { Name = name; Duration = duration; }
        public override string ToString() => Name;
    }

    public class EventData
    {
        public string Name { get; }
        public int Int; public float Float; public string String;
        public EventData(string name) { Name = name; }
        public override string ToString() => Name;
    }

    public class Event
    {
        public EventData Data { get; }
        public float Time;
        public int Int; public float Float; public string String;
        public Event(float time, EventData data) { Time = time; Data = data; Int = data.Int; Float = data.Float; String = data.String; }
        public override string ToString() => Data.Name;
    }

    public class BoneData
    {
        public string Name { get; }
        public BoneData Parent { get; }
        public float X, Y, Rotation, ScaleX = 1, ScaleY = 1, Length;
        public BoneData(string name, BoneData parent) { Name = name; Parent = parent; }
        public override string ToString() => Name;
    }

    public class SlotData
    {
        public string Name { get; }
        public BoneData BoneData { get; }
        public string AttachmentName;
        public float R = 1, G = 1, B = 1, A = 1;
        public SlotData(string name, BoneData bone) { Name = name; BoneData = bone; }
        public override string ToString() => Name;
    }

    public class Attachment
    {
        public string Name { get; }
        public Attachment(string name) { Name = name; }
        public override string ToString() => Name;
    }

    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
        public override string ToString() => Name;
    }

    /// <summary>Names of the skeleton's parts. Unknown animations are made on request with a default length of 1 s.</summary>
    public class SkeletonData
    {
        public const float DefaultDuration = 1f;
        public List<BoneData> Bones = new List<BoneData>();
        public List<SlotData> Slots = new List<SlotData>();
        public List<Skin> Skins = new List<Skin>();
        public Skin DefaultSkin;
        public List<EventData> Events = new List<EventData>();
        public List<Animation> Animations = new List<Animation>();

        public Animation FindAnimation(string name)
        {
            if (name == null) return null;
            var a = Animations.Find(x => x.Name == name);
            // An unknown name gets a new 1 s animation, which is kept in Animations. The Spine
            // runtime returns null instead.
            if (a == null) { a = new Animation(name, DefaultDuration); Animations.Add(a); }
            return a;
        }
        public BoneData FindBone(string name) => Bones.Find(b => b.Name == name);
        public Skin FindSkin(string name)
        {
            if (name == null) return null;
            var s = Skins.Find(x => x.Name == name);
            // An unknown name gets a new empty skin, which is kept in Skins, where the Spine
            // runtime returns null.
            if (s == null) { s = new Skin(name); Skins.Add(s); }
            return s;
        }
        public EventData FindEvent(string name) => Events.Find(e => e.Name == name);

        /// <summary>Reads bones, slots, skins, events and animations (length = last key time; their event keys) from Spine JSON; a blank or unreadable text gives a skeleton with a root bone.</summary>
        public static SkeletonData FromJson(string json, float scale = 1)
        {
            var d = new SkeletonData();
            JObject o = null;
            if (!string.IsNullOrWhiteSpace(json)) { try { o = JObject.Parse(json); } catch (Exception) { } }
            if (o != null)
            {
                if (o["bones"] is JArray bones)
                    foreach (var b in bones)
                    {
                        var parent = b["parent"] != null ? d.FindBone((string)b["parent"]) : null;
                        d.Bones.Add(new BoneData((string)b["name"], parent)
                        { X = ((float?)b["x"] ?? 0) * scale, Y = ((float?)b["y"] ?? 0) * scale, Rotation = (float?)b["rotation"] ?? 0, Length = ((float?)b["length"] ?? 0) * scale });
                    }
                if (o["slots"] is JArray slots)
                    foreach (var s in slots)
                        d.Slots.Add(new SlotData((string)s["name"], d.FindBone((string)s["bone"])) { AttachmentName = (string)s["attachment"] });
                if (o["skins"] is JObject skins) foreach (var p in skins.Properties()) d.Skins.Add(new Skin(p.Name));
                else if (o["skins"] is JArray skinArr) foreach (var s in skinArr) d.Skins.Add(new Skin((string)s["name"]));
                if (o["events"] is JObject events)
                    foreach (var p in events.Properties())
                        d.Events.Add(new EventData(p.Name) { Int = (int?)p.Value["int"] ?? 0, Float = (float?)p.Value["float"] ?? 0, String = (string)p.Value["string"] });
                if (o["animations"] is JObject anims)
                    foreach (var p in anims.Properties())
                    {
                        var a = new Animation(p.Name, LastTime(p.Value));
                        if (p.Value["events"] is JArray keys)
                            foreach (var k in keys) a.Events.Add(new Event((float?)k["time"] ?? 0, d.FindEvent((string)k["name"]) ?? new EventData((string)k["name"])));
                        d.Animations.Add(a);
                    }
            }
            if (d.Bones.Count == 0) d.Bones.Add(new BoneData("root", null));
            d.DefaultSkin = d.Skins.Find(s => s.Name == "default");
            if (d.DefaultSkin == null) { d.DefaultSkin = new Skin("default"); d.Skins.Insert(0, d.DefaultSkin); }
            return d;
        }

        static float LastTime(JToken t)
        {
            float max = 0;
            if (t is JObject ob)
                foreach (var p in ob.Properties())
                {
                    if (p.Name == "time" && p.Value.Type != JTokenType.Object && p.Value.Type != JTokenType.Array) max = Math.Max(max, (float)p.Value);
                    else max = Math.Max(max, LastTime(p.Value));
                }
            else if (t is JArray a) foreach (var x in a) max = Math.Max(max, LastTime(x));
            return max;
        }
    }

    public class Bone
    {
        public BoneData Data { get; }
        public Skeleton Skeleton { get; }
        public Bone Parent { get; }
        public float X, Y, Rotation, ScaleX = 1, ScaleY = 1;
        public float WorldX, WorldY, WorldRotation, WorldScaleX = 1, WorldScaleY = 1;
        public Bone(BoneData data, Skeleton skeleton, Bone parent) { Data = data; Skeleton = skeleton; Parent = parent; SetToSetupPose(); }
        public void SetToSetupPose() { X = Data.X; Y = Data.Y; Rotation = Data.Rotation; ScaleX = Data.ScaleX; ScaleY = Data.ScaleY; }
        public void UpdateWorldTransform()
        {
            // Positions and rotations are summed and scales multiplied, so a parent's rotation and
            // scale never move a child's offset. Spine composes a full affine matrix from the
            // parent's.
            WorldX = X + (Parent?.WorldX ?? 0); WorldY = Y + (Parent?.WorldY ?? 0);
            WorldRotation = Rotation + (Parent?.WorldRotation ?? 0);
            WorldScaleX = ScaleX * (Parent?.WorldScaleX ?? 1); WorldScaleY = ScaleY * (Parent?.WorldScaleY ?? 1);
        }
        public override string ToString() => Data.Name;
    }

    public class Slot
    {
        public SlotData Data { get; }
        public Bone Bone { get; }
        public Attachment Attachment;
        public float R = 1, G = 1, B = 1, A = 1;
        public Slot(SlotData data, Bone bone) { Data = data; Bone = bone; SetToSetupPose(); }
        public void SetToSetupPose()
        {
            R = Data.R; G = Data.G; B = Data.B; A = Data.A;
            Attachment = Data.AttachmentName != null ? new Attachment(Data.AttachmentName) : null;
        }
        public override string ToString() => Data.Name;
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public List<Bone> Bones { get; } = new List<Bone>();
        public List<Slot> Slots { get; } = new List<Slot>();
        public List<Slot> DrawOrder { get; } = new List<Slot>();
        public Skin Skin { get; set; }
        public float R = 1, G = 1, B = 1, A = 1;
        public float Time;
        public Bone RootBone => Bones.Count > 0 ? Bones[0] : null;

        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            foreach (var bd in data.Bones) Bones.Add(new Bone(bd, this, bd.Parent == null ? null : FindBone(bd.Parent.Name)));
            foreach (var sd in data.Slots) Slots.Add(new Slot(sd, FindBone(sd.BoneData?.Name) ?? RootBone));
            DrawOrder.AddRange(Slots);
        }

        /// <summary>The bone so named; a bone missing from the data is added under the root.</summary>
        public Bone FindBone(string name)
        {
            if (name == null) return null;
            var b = Bones.Find(x => x.Data.Name == name);
            // A missing bone is made under the root and kept in Bones, where the Spine runtime
            // returns null.
            if (b == null) { var bd = new BoneData(name, RootBone?.Data); b = new Bone(bd, this, RootBone); Bones.Add(b); }
            return b;
        }

        /// <summary>The slot so named; a slot missing from the data is added on the root bone.</summary>
        public Slot FindSlot(string name)
        {
            if (name == null) return null;
            var s = Slots.Find(x => x.Data.Name == name);
            // A missing slot is made on the root bone and added to both Slots and DrawOrder, where
            // the Spine runtime returns null.
            if (s == null) { s = new Slot(new SlotData(name, RootBone?.Data), RootBone); Slots.Add(s); DrawOrder.Add(s); }
            return s;
        }

        /// <summary>
        /// An unknown name makes a new skin through FindSkin, and no attachments are set. Spine's
        /// SetSkin(string) throws for a skin it lacks.
        /// </summary>
        public void SetSkin(string skinName) => Skin = Data.FindSkin(skinName);
        /// <summary>
        /// A missing slot is made through FindSlot, and the attachment is a new object holding only
        /// a name. Spine throws for an unknown slot or attachment.
        /// </summary>
        public void SetAttachment(string slotName, string attachmentName) => FindSlot(slotName).Attachment = attachmentName == null ? null : new Attachment(attachmentName);
        public void SetSlotsToSetupPose()
        {
            DrawOrder.Clear(); DrawOrder.AddRange(Slots);
            foreach (var s in Slots) s.SetToSetupPose();
        }
        public void UpdateWorldTransform() { foreach (var b in Bones) b.UpdateWorldTransform(); }
        public void Update(float delta) { Time += delta; }
    }
}
