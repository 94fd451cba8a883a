// Stand-in for Easy Save 3 (ES3, ES3File): one JSON file per save file under Application.persistentDataPath,
// written through Newtonsoft.Json; values keep their fields (public or [SerializeField]), not their properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public static class ES3
{
    internal const string DefaultFile = "SaveFile.es3";

    public static void Save<T>(string key, T value) => ES3File.Open(DefaultFile).Save(key, value);

    public static T Load<T>(string key) => ES3File.Open(DefaultFile).Load<T>(key);

    public static bool KeyExists(string key) => ES3File.Open(DefaultFile).KeyExists(key);

    public static void DeleteKey(string key) => ES3File.Open(DefaultFile).DeleteKey(key);

    public static string[] GetKeys() => ES3File.Open(DefaultFile).GetKeys();

    public static bool FileExists(string filePath) => File.Exists(ES3File.FullPath(filePath));
}

public class ES3File
{
    static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new FieldsOnly(),
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        NullValueHandling = NullValueHandling.Include,
    });

    readonly string path;
    JObject data;

    public ES3File(string filePath) { path = FullPath(filePath); }

    internal static string FullPath(string filePath) => Path.Combine(Application.persistentDataPath, filePath ?? ES3.DefaultFile);

    internal static ES3File Open(string filePath) => new ES3File(filePath);

    // Read from disk on every use, so the file on disk is the truth (another ES3File or an earlier run wrote it).
    JObject Data()
    {
        data = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        return data;
    }

    void Write()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, data.ToString(Formatting.Indented));
    }

    public void Save<T>(string key, T value)
    {
        Data()[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
        Write();
    }

    public T Load<T>(string key)
    {
        if (!Data().TryGetValue(key, out JToken token)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + path + "\".");
        return token.Type == JTokenType.Null ? default : token.ToObject<T>(serializer);
    }

    public bool KeyExists(string key) => Data().ContainsKey(key);

    public void DeleteKey(string key)
    {
        if (Data().Remove(key)) Write();
    }

    public string[] GetKeys() => Data().Properties().Select(p => p.Name).ToArray();

    public void Clear()
    {
        data = new JObject();
        if (File.Exists(path)) Write();
    }

    // Serializes the fields a saved scene would keep (public, or [SerializeField]; not static, not [NonSerialized]),
    // whether or not the type is [Serializable]; properties are left out, so computed ones (Vector3.normalized) never loop.
    sealed class FieldsOnly : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var chain = new List<Type>();
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var fields = new List<MemberInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.Name.Contains("k__BackingField")) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) fields.Add(f);
                }
            }
            return fields;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }
}
