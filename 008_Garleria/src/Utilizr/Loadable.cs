using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Utilizr.Logging;

namespace Utilizr
{
    public abstract class Loadable<T> where T : Loadable<T>, new()
    {
        private static readonly object INSTANCE_LOCK = new object();
        private static T _instance;
        private readonly object _saveLock = new object();

        public event EventHandler Saved;

        public static T Instance
        {
            get
            {
                lock (INSTANCE_LOCK)
                {
                    if (_instance == null)
                    {
                        var instance = new T();
                        _instance = Load(instance, out _, instance.getLoadPath());
                    }
                    return _instance;
                }
            }
        }

        [JsonIgnore]
        public virtual string EmbeddedResourceName => null;

        [JsonIgnore]
        public virtual bool ReadOnly => false;

        protected abstract string CustomDeserializeStep(string source);

        protected abstract string CustomSerializeStep(string source);

        protected abstract string getLoadPath();

        public static T Load(T instance, out bool loadFailed, string path)
        {
            loadFailed = false;
            try
            {
                string source = null;
                if (path != null && File.Exists(path))
                    source = File.ReadAllText(path);
                else if (instance.EmbeddedResourceName != null)
                    source = ReadEmbeddedResource(instance.EmbeddedResourceName);

                if (source != null)
                    JsonConvert.PopulateObject(instance.CustomDeserializeStep(source), instance, SerializerSettings);
            }
            catch (Exception ex)
            {
                loadFailed = true;
                Log.Exception(typeof(T).Name, ex, "Failed to load {0}", path);
            }
            return instance;
        }

        public static void ReloadInstance()
        {
            lock (INSTANCE_LOCK)
            {
                var instance = new T();
                var reloaded = Load(instance, out _, instance.getLoadPath());
                if (_instance == null)
                {
                    _instance = reloaded;
                    return;
                }
                // The shared object stays the same, so subscribers to Saved keep their handlers.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(reloaded, SerializerSettings), _instance, SerializerSettings);
            }
        }

        public static void SaveInstance()
        {
            Instance.Save();
        }

        public static Task SaveInstanceAsync()
        {
            return Task.Run(() => SaveInstance());
        }

        public void Save(string reason = null)
        {
            if (ReadOnly)
                return;

            string path = getLoadPath();
            lock (_saveLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string source = CustomSerializeStep(JsonConvert.SerializeObject(this, Formatting.Indented, SerializerSettings));
                string temp = path + ".tmp";
                File.WriteAllText(temp, source);
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temp, path);
            }
            if (reason != null)
                Log.Info(typeof(T).Name, "Saved ({0})", reason);
            Saved?.Invoke(this, EventArgs.Empty);
        }

        public Task SaveAsync(string reason = null)
        {
            return Task.Run(() => Save(reason));
        }

        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        private static string ReadEmbeddedResource(string name)
        {
            foreach (var assembly in new[] { typeof(T).Assembly, Assembly.GetEntryAssembly() })
            {
                using (var stream = assembly?.GetManifestResourceStream(name))
                {
                    if (stream == null)
                        continue;
                    using (var reader = new StreamReader(stream))
                        return reader.ReadToEnd();
                }
            }
            return null;
        }
    }
}
