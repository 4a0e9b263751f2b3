// Stand-in for the Unity engine's assets and parts that draw, animate or collide (Material, Shader,
// Texture, Sprite, Renderer, Animator, Collider, Rigidbody, AssetBundle). Not the real engine: nothing is
// drawn; materials keep their values, the animator records what it is told to play.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Shader shader;
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.white;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out Texture t) ? t : null;
        public void SetFloat(string property, float value) => floats[property] = value;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        private bool materialInstanced;

        /// <summary>Reading it gives this renderer its own copy of the shared material, once.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial && !materialInstanced)
                {
                    sharedMaterial = Object.Instantiate(sharedMaterial);
                    materialInstanced = true;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public string[] layers = new string[0];
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public int GetLayerIndex(string layerName) => Array.IndexOf(layers, layerName);
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Update advances the animator's state by
        /// deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        /// <summary>
        /// Only logs the state name and ignores the layer, unlike Unity, which starts that state on
        /// the given layer.
        /// </summary>
        public void Play(string stateName, int layer) => StandIn.EventLog.Write($"animation {gameObject.name}: {stateName}");
        /// <summary>
        /// The start time is ignored, so this logs just as Play does, unlike Unity, which starts
        /// the state at fixedTime seconds into it.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) => Play(stateName, layer);
    }

    /// <summary>
    /// Reads a plain text listing instead of the engine's binary bundle. One asset a line:
    /// <c>Type name</c>, where Type is Texture2D, Sprite, Material or GameObject. A GameObject's line and
    /// the lines of its children (indented two spaces a level beneath it) take the form
    /// <c>name [@x,y,z] [*sx,sy,sz] [!] [: Component[=argument] ...]</c>: local position, local scale,
    /// '!' for inactive, then components by type name (SphereCollider=radius, Animator=layer,layer).
    /// '#' starts a comment line.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var parents = new List<Transform>();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    int depth = (line.Length - line.TrimStart().Length) / 2;
                    string text = line.Trim();
                    if (depth == 0)
                    {
                        int space = text.IndexOf(' ');
                        string type = text.Substring(0, space);
                        text = text.Substring(space + 1).Trim();
                        if (type != "GameObject")
                        {
                            Object asset = type == "Texture2D" ? new Texture2D() : type == "Sprite" ? new Sprite() : (Object)new Material();
                            asset.name = text;
                            bundle.assets.Add(asset);
                            continue;
                        }
                    }
                    GameObject gameObject = ReadGameObject(text, depth > 0 ? parents[depth - 1] : null);
                    if (depth == 0) bundle.assets.Add(gameObject);
                    if (parents.Count > depth) parents.RemoveRange(depth, parents.Count - depth);
                    parents.Add(gameObject.transform);
                }
            }
            return bundle;
        }

        private static GameObject ReadGameObject(string text, Transform parent)
        {
            string[] halves = text.Split(new[] { ':' }, 2);
            string[] head = halves[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            GameObject gameObject = GameObject.CreatePrefab(head[0]);
            if (parent) gameObject.transform.SetParent(parent, false);
            foreach (string part in head.Skip(1))
            {
                if (part == "!") gameObject.SetActive(false);
                else if (part[0] == '@') gameObject.transform.localPosition = ReadVector(part.Substring(1));
                else if (part[0] == '*') gameObject.transform.localScale = ReadVector(part.Substring(1));
            }
            if (halves.Length > 1)
            {
                foreach (string entry in halves[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameAndArgument = entry.Split('=');
                    Type type = typeof(GameObject).Assembly.GetTypes().First(t => t.Name == nameAndArgument[0] && typeof(Component).IsAssignableFrom(t));
                    Component component = gameObject.AddComponent(type);
                    if (nameAndArgument.Length < 2) continue;
                    if (component is SphereCollider collider) collider.radius = float.Parse(nameAndArgument[1], CultureInfo.InvariantCulture);
                    if (component is Animator animator) animator.layers = nameAndArgument[1].Split(',');
                }
            }
            return gameObject;
        }

        private static Vector3 ReadVector(string text)
        {
            float[] v = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        /// <summary>
        /// Gives only lowercased asset names, unlike Unity, which lists the assets' full paths in
        /// lowercase.
        /// </summary>
        public string[] GetAllAssetNames() => assets.Select(a => a.name.ToLowerInvariant()).ToArray();

        /// <summary>
        /// Matches only the exact asset name, so a different case or a path gives null, unlike
        /// Unity, which also finds assets by path.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Nothing here is called; the namespace exists for the mod's using directive.</summary>
    internal static class NamespaceMarker { }
}
