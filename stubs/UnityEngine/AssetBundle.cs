// Stand-in for UnityEngine.AssetBundle, AssetBundleManifest, and TextAsset. A bundle is a folder (the shipped
// ones under StreamingAssets/AssetBundles) or a zip file of such a folder (a downloaded one). Text assets are read
// from its files; the manifest answers GetAllDependencies from AssetBundleManifest.json; art is a blank placeholder
// when its assets.txt lists it, else (a name the bundle does not hold) null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
    }

    public class AssetBundleManifest : Object
    {
        internal Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            void Visit(string n)
            {
                if (!m_Dependencies.TryGetValue(n, out var deps)) return;
                foreach (var d in deps)
                    if (d != assetBundleName && !result.Contains(d)) { result.Add(d); Visit(d); }
            }
            Visit(assetBundleName);
            return result.ToArray();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; Complete(); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        internal AssetBundleRequest(Object a) { asset = a; Complete(); }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly Dictionary<string, byte[]> m_Files;
        readonly string m_Path;

        AssetBundle(string path, Dictionary<string, byte[]> files) { m_Path = path; m_Files = files; name = Path.GetFileName(path); }

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0);
        /// <summary>
        /// The crc argument is ignored here, unlike Unity, which checks a nonzero CRC against the
        /// bundle's data and fails the load when they differ.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc)
        {
            path = path.StartsWith("file://") ? path.Substring(7) : path;
            var full = Path.GetFullPath(path);
            if (s_Loaded.Any(b => b.m_Path == full && !IsNull(b)))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            if (Directory.Exists(full))
            {
                foreach (var f in Directory.GetFiles(full, "*", SearchOption.AllDirectories))
                    files[Path.GetRelativePath(full, f).Replace('\\', '/')] = File.ReadAllBytes(f);
            }
            else if (File.Exists(full))
            {
                try
                {
                    using var zip = ZipFile.OpenRead(full);
                    foreach (var e in zip.Entries.Where(e => e.Name.Length > 0))
                    {
                        using var s = e.Open(); using var ms = new MemoryStream();
                        s.CopyTo(ms);
                        files[e.FullName] = ms.ToArray();
                    }
                }
                catch (InvalidDataException)
                {
                    Debug.LogError("Failed to decompress data for the AssetBundle '" + path + "'.");
                    return null;
                }
            }
            else
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle(full, files);
            s_Loaded.Add(bundle);
            return bundle;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => LoadFromFileAsync(path, 0);
        /// <summary>
        /// Loads at once and returns a request that is already done, unlike Unity, which loads the
        /// bundle in the background so the request is not yet done when returned.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => new AssetBundleCreateRequest(LoadFromFile(path, crc));

        byte[] FindFile(string assetName)
        {
            foreach (var n in new[] { assetName, Path.GetFileName(assetName) })
            {
                if (m_Files.TryGetValue(n, out var b)) return b;
                foreach (var ext in new[] { ".json", ".txt", ".bytes" })
                    if (m_Files.TryGetValue(n + ext, out b)) return b;
                var stem = Path.ChangeExtension(n, null);
                foreach (var kv in m_Files)
                    if (string.Equals(Path.ChangeExtension(kv.Key, null), stem, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Path.GetFileNameWithoutExtension(kv.Key), Path.GetFileName(stem), StringComparison.OrdinalIgnoreCase)) return kv.Value;
            }
            return null;
        }

        public T LoadAsset<T>(string assetName) where T : Object => (T)LoadAsset(assetName, typeof(T));
        public Object LoadAsset(string assetName) => LoadAsset(assetName, typeof(Object));
        public Object LoadAsset(string assetName, Type type)
        {
            if (IsNull(this)) return null;
            if (type == typeof(TextAsset))
            {
                var bytes = FindFile(assetName);
                return bytes == null ? null : new TextAsset(assetName, bytes);
            }
            if (type == typeof(AssetBundleManifest))
            {
                var bytes = FindFile(assetName);
                if (bytes == null) return null;
                var m = new AssetBundleManifest { name = assetName };
                m.m_Dependencies = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(Encoding.UTF8.GetString(bytes));
                return m;
            }
            // Art (prefabs, sprites, clips, textures...) is not shipped: a blank placeholder of the asked type when
            // assets.txt lists it by path or by name; a name it does not list loads null, as in Unity.
            string n = Path.GetFileNameWithoutExtension(assetName);
            var listed = m_Files.TryGetValue("assets.txt", out var list) ? Encoding.UTF8.GetString(list).Split('\n', StringSplitOptions.TrimEntries) : new string[0];
            if (!listed.Any(l => string.Equals(l, assetName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(l), assetName, StringComparison.OrdinalIgnoreCase))) return null;
            if (type == typeof(GameObject) || type == typeof(Object)) return Placeholders.Asset(n);
            if (typeof(Component).IsAssignableFrom(type)) return Placeholders.Asset(n).GetComponent(type);
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = n;
            return o;
        }
        /// <summary>
        /// Also loads at once, so the request is done as soon as it is returned; in Unity the asset
        /// load runs asynchronously.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object => new AssetBundleRequest(LoadAsset<T>(assetName));
        public bool Contains(string assetName) => FindFile(assetName) != null;

        /// <summary>
        /// unloadAllLoadedObjects is ignored here, so assets already loaded from the bundle stay
        /// alive, whereas Unity destroys them when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects);
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_Loaded.Where(b => !IsNull(b)).ToArray();
    }
}
