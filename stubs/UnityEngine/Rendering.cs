// Stand-in for Unity's rendering, audio and plain assets (UnityEngine): Camera, renderers, particles, audio, sprites, materials, text assets.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (var c in PlayerLoop.cameras) if (c.enabled && PlayerLoop.Live(c)) return c;
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = transform.position;
            // Always an orthographic mapping, unlike Unity, where perspective cameras project
            // differently.
            float h = orthographicSize, w = h * Screen.width / Screen.height;
            return new Vector3((position.x - c.x) / (2 * w) + 0.5f, (position.y - c.y) / (2 * h) + 0.5f, position.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            float h = orthographicSize, w = h * Screen.width / Screen.height;
            return new Vector3(c.x + (position.x - 0.5f) * 2 * w, c.y + (position.y - 0.5f) * 2 * h, c.z + position.z);
        }
    }

    public class Renderer : Component
    {
        Material mat;
        public Material material { get => mat ??= new Material(); set => mat = value; }
        internal override void Cloned() { if (mat is not null) mat = new Material { color = mat.color }; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public float emissionRate = 10f;
        /// <summary>
        /// Play and Stop do nothing in this stub, unlike Unity, where they start and stop emission.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public sealed class Material : Object
    {
        public Color color = Color.white;
    }

    public sealed class Sprite : Object { }

    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public sealed class AudioClip : Object
    {
        public float length = 0.5f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute;
        public float volume = 1f, pitch = 1f;
        bool on;
        double end;

        public bool isPlaying => on && (loop || PlayerLoop.time < end - 1e-6);
        public void Play()
        {
            on = clip is not null;
            if (on) end = PlayerLoop.time + clip.length;
        }
        public void Stop() => on = false;
    }
}
