// Stand-in for Unity's 2D physics (UnityEngine): Rigidbody2D falling and pushed out of BoxCollider2D boxes, collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public class Collision2D
    {
        public Transform transform;
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        public float gravityScale = 1f;
        List<BoxCollider2D> touching = new List<BoxCollider2D>(), inside = new List<BoxCollider2D>();
        static readonly List<BoxCollider2D> near = new List<BoxCollider2D>();

        internal override void Cloned() { touching = new List<BoxCollider2D>(); inside = new List<BoxCollider2D>(); }

        internal static void Step()
        {
            foreach (var b in PlayerLoop.bodies.ToArray()) if (PlayerLoop.Live(b)) b.Move();
        }

        void Move()
        {
            float dt = Time.deltaTime;
            var t = transform;
            var box = go.GetComponent<BoxCollider2D>();
            bool dynamic = !isKinematic;
            if (dynamic)
            {
                // Gravity is a fixed 9.81 downward times gravityScale, unlike Unity, which uses
                // the settable Physics2D.gravity.
                velocity.y -= 9.81f * gravityScale * dt;
                t.position += (Vector3)(velocity * dt);
            }
            var now = new List<BoxCollider2D>();
            var ins = new List<BoxCollider2D>();
            if (box is not null && box.enabled)
            {
                Vector2 h = box.size / 2, p = box.transform.position;
                near.Clear();
                Transform last = null;
                Vector3 o = default;
                foreach (var c in PlayerLoop.colliders)
                {
                    if (ReferenceEquals(c.go, go) || c.destroyed || !c.enabled) continue;
                    var ct = c.go.tr;
                    if (!ReferenceEquals(ct.par, last)) o = (last = ct.par) is null ? default : last.position;
                    // Colliders more than 50 units beyond the summed half sizes are skipped here;
                    // Unity has no such cutoff.
                    if (Math.Abs(p.x - o.x - ct.lp.x) > h.x + c.size.x / 2 + 50 || Math.Abs(p.y - o.y - ct.lp.y) > h.y + c.size.y / 2 + 50) continue;
                    if (!c.go.asset && c.go.activeInHierarchy) near.Add(c);
                }
                if (dynamic)
                    foreach (var c in near)
                    {
                        if (c.isTrigger) continue;
                        Vector2 d = box.transform.position - c.transform.position;
                        // Box sizes here ignore transform scale and rotation, unlike Unity.
                        float ox = h.x + c.size.x / 2 - Math.Abs(d.x), oy = h.y + c.size.y / 2 - Math.Abs(d.y);
                        if (ox <= 0 || oy <= 0) continue;
                        if (ox < oy)
                        {
                            float s = d.x < 0 ? -1 : 1;
                            t.position += new Vector3(s * ox, 0);
                            if (velocity.x * s < 0) velocity.x = 0;
                        }
                        else
                        {
                            float s = d.y < 0 ? -1 : 1;
                            t.position += new Vector3(0, s * oy);
                            if (velocity.y * s < 0) velocity.y = 0;
                        }
                    }
                p = box.transform.position;
                foreach (var c in near)
                {
                    Vector2 d = p - (Vector2)c.transform.position;
                    float ox = h.x + c.size.x / 2 - Math.Abs(d.x), oy = h.y + c.size.y / 2 - Math.Abs(d.y);
                    if (c.isTrigger) { if (ox > 0 && oy > 0) ins.Add(c); }
                    else if (dynamic && ox > -0.01f && oy > -0.01f) now.Add(c);
                }
            }
            var old = touching;
            touching = now;
            var was = inside;
            inside = ins;
            foreach (var c in old) if (!now.Contains(c)) Hit("OnCollisionExit2D", c);
            foreach (var c in now) Hit(old.Contains(c) ? "OnCollisionStay2D" : "OnCollisionEnter2D", c);
            foreach (var c in was) if (!ins.Contains(c)) PlayerLoop.SendAll(go, "OnTriggerExit2D", c);
            // OnTriggerEnter2D is never sent in this stub, unlike Unity; only Stay and Exit reach
            // the body's own GameObject.
            foreach (var c in ins) PlayerLoop.SendAll(go, "OnTriggerStay2D", c);
        }

        void Hit(string message, BoxCollider2D c) => PlayerLoop.SendAll(go, message, new Collision2D { transform = c.transform });
    }
}
