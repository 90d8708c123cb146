// Stand-in for Unity's physics (UnityEngine.Collider, BoxCollider, Rigidbody, Collision, Physics):
// triggers only. Each frame the enabled box colliders of active objects are tested for overlap,
// and OnTriggerEnter / OnTriggerExit go to the scripts of both objects when a pair with a trigger
// starts or stops touching.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component { }

    public class Collision
    {
        public Transform transform;
    }

    public static class Physics
    {
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        internal static void Step()
        {
            var live = Engine.objects.Where(g => g.activeInHierarchy && !g.isPrefab)
                .SelectMany(g => g.components.OfType<BoxCollider>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                    if ((live[i].isTrigger || live[j].isTrigger) && Overlap(live[i], live[j])) now.Add((live[i], live[j]));
            var ended = touching.Where(p => !now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)).ToList();
            var began = now.Where(p => !touching.Contains(p)).ToList();
            touching = now;
            foreach (var (a, b) in began) Tell("OnTriggerEnter", a, b);
            foreach (var (a, b) in ended) Tell("OnTriggerExit", a, b);
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 pa = a.transform.position, pb = b.transform.position;
            Vector3 sa = a.transform.localScale, sb = b.transform.localScale;
            return Math.Abs(pa.x - pb.x) * 2 < Math.Abs(a.size.x * sa.x) + Math.Abs(b.size.x * sb.x)
                && Math.Abs(pa.y - pb.y) * 2 < Math.Abs(a.size.y * sa.y) + Math.Abs(b.size.y * sb.y)
                && Math.Abs(pa.z - pb.z) * 2 < Math.Abs(a.size.z * sa.z) + Math.Abs(b.size.z * sb.z);
        }

        // As in Unity, the message also reaches disabled scripts.
        static void Tell(string message, BoxCollider a, BoxCollider b)
        {
            foreach (var s in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(s, message, b);
            foreach (var s in b.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(s, message, a);
        }
    }
}
