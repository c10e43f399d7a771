// Stands in for the Unity engine (4.x API), which is not rebuilt here: asset bundles in a plain
// file format of the stand-in's own (JSON text: the main asset's type, name and public fields, or
// a scene bundle's level names), written by UnityEditor.BuildPipeline; and WWW for local files.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> open = new List<AssetBundle>();
        static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

        string path;
        internal string[] levels;
        public Object mainAsset { get; private set; }

        /// <summary>
        /// Null, with an error logged, for a missing file, no bundle, or a file already open: the
        /// engine refuses a second copy of a bundle.
        /// </summary>
        public static AssetBundle CreateFromFile(string path)
        {
            string full = path == null ? null : Path.GetFullPath(path);
            if (full == null || !File.Exists(full))
            {
                Debug.LogError("AssetBundle file not found: " + path);
                return null;
            }
            if (open.Any(b => b.path == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because it is already open.");
                return null;
            }
            AssetBundle bundle;
            try
            {
                bundle = Read(full);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                bundle = null;
            }
            if (bundle == null)
            {
                Debug.LogError("'" + path + "' is not an AssetBundle.");
                return null;
            }
            open.Add(bundle);
            return bundle;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            open.Remove(this);
            if (unloadAllLoadedObjects && mainAsset != null) mainAsset.Destroy();
            Destroy();
        }

        static AssetBundle Read(string full)
        {
            JsonObject root = JsonNode.Parse(File.ReadAllText(full)) as JsonObject;
            if (root == null || root["levels"] == null) return null;
            AssetBundle bundle = new AssetBundle { path = full, levels = root["levels"].Deserialize<string[]>() };
            if (root["type"] != null)
            {
                Object asset = (Object)Activator.CreateInstance(Type.GetType((string)root["type"], true));
                asset.name = (string)root["name"];
                foreach (KeyValuePair<string, JsonNode> field in root["fields"].AsObject())
                {
                    FieldInfo f = asset.GetType().GetField(field.Key);
                    f.SetValue(asset, JsonSerializer.Deserialize(field.Value, f.FieldType, fields));
                }
                bundle.mainAsset = asset;
            }
            return bundle;
        }

        internal static void Write(string path, Object mainAsset, Object[] assets, string[] levels)
        {
            JsonObject root = new JsonObject { ["levels"] = JsonSerializer.SerializeToNode(levels) };
            if (mainAsset != null)
            {
                JsonObject values = new JsonObject();
                foreach (FieldInfo f in mainAsset.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    values[f.Name] = JsonSerializer.SerializeToNode(f.GetValue(mainAsset), f.FieldType, fields);
                root["type"] = mainAsset.GetType().AssemblyQualifiedName;
                root["name"] = mainAsset.name;
                root["fields"] = values;
                root["assets"] = JsonSerializer.SerializeToNode(assets.Select(a => a.name).ToArray());
            }
            File.WriteAllText(path, root.ToJsonString());
        }
    }

    /// <summary>Requests for local files, done at once.</summary>
    public class WWW : IDisposable
    {
        readonly string url;
        AssetBundle bundle;
        bool opened;

        /// <summary>The engine refuses a null url.</summary>
        public WWW(string url)
        {
            if (url == null) throw new ArgumentNullException("url");
            this.url = url;
        }

        public bool isDone { get { return true; } }

        /// <summary>Opened on the first read, the same bundle on every read after.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!opened && url.StartsWith("file://")) bundle = AssetBundle.CreateFromFile(url.Substring("file://".Length));
                opened = true;
                return bundle;
            }
        }

        public void Dispose() { bundle = null; }
    }
}
