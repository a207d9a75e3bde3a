// Stand-in for phone device services: System.Device.Location (position given by the host), XNA MediaLibrary
// (saves into a pictures folder), FlurryWP7SDK (records nothing), Silverlight's IsolatedStorageSettings
// (persisted to the BCL isolated store) and the phone's 2-argument ProtectedData (key kept in the isolated store).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Phone;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }
    public enum GeoPositionPermission { Unknown, Granted, Denied }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN);
        public GeoCoordinate() : this(double.NaN, double.NaN) { }
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        /// <summary>
        /// Latitude and Longitude accept any double here. .NET's GeoCoordinate throws
        /// ArgumentOutOfRangeException for a latitude outside -90..90 or a longitude outside
        /// -180..180.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public double Speed { get; set; }
        public double Course { get; set; }
        public bool IsUnknown => double.IsNaN(Latitude) || double.IsNaN(Longitude);

        /// <summary>
        /// If either coordinate is unknown (NaN), this returns NaN, and a null other fails with
        /// NullReferenceException. .NET's GeoCoordinate throws ArgumentException and
        /// ArgumentNullException for these cases.
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            const double R = 6376500.0;
            double d1 = Latitude * (Math.PI / 180.0), n1 = Longitude * (Math.PI / 180.0);
            double d2 = other.Latitude * (Math.PI / 180.0), n2 = other.Longitude * (Math.PI / 180.0) - n1;
            double d3 = Math.Pow(Math.Sin((d2 - d1) / 2.0), 2.0) + Math.Cos(d1) * Math.Cos(d2) * Math.Pow(Math.Sin(n2 / 2.0), 2.0);
            return R * (2.0 * Math.Atan2(Math.Sqrt(d3), Math.Sqrt(1.0 - d3)));
        }

        public override string ToString() => IsUnknown ? "Unknown" : Latitude.ToString(CultureInfo.InvariantCulture) + ", " + Longitude.ToString(CultureInfo.InvariantCulture);
    }

    public class GeoPosition<T>
    {
        public GeoPosition() { }
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public T Location { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; }
    }

    /// <summary>Reports the position the host gives (PhoneDevice.SetPosition) while started.</summary>
    public class GeoCoordinateWatcher : IDisposable
    {
        internal static readonly List<GeoCoordinateWatcher> started = new List<GeoCoordinateWatcher>();

        public GeoCoordinateWatcher() : this(GeoPositionAccuracy.Default) { }
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { DesiredAccuracy = desiredAccuracy; }

        public GeoPositionAccuracy DesiredAccuracy { get; }
        /// <summary>
        /// MovementThreshold is stored but never read, so every host report raises PositionChanged
        /// however small the move. The platform watcher only reports once the move exceeds the
        /// threshold.
        /// </summary>
        public double MovementThreshold { get; set; }
        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.Disabled;
        /// <summary>
        /// Permission is always Granted here, whatever the device setting would be on a phone.
        /// </summary>
        public GeoPositionPermission Permission => GeoPositionPermission.Granted;
        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start() => Start(false);

        public void Start(bool suppressPermissionPrompt)
        {
            if (!started.Contains(this)) started.Add(this);
            var known = PhoneDevice.Position;
            SetStatus(known == null ? GeoPositionStatus.NoData : GeoPositionStatus.Ready);
            if (known != null) Report(known.Latitude, known.Longitude);
        }

        /// <summary>
        /// TryStart returns true at once and never waits for the timeout. The platform method can
        /// return false when the watcher fails to start in time.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout) { Start(suppressPermissionPrompt); return true; }

        public void Stop()
        {
            started.Remove(this);
            SetStatus(GeoPositionStatus.Disabled);
        }

        public void Dispose() => Stop();

        void SetStatus(GeoPositionStatus s)
        {
            if (Status == s) return;
            Status = s;
            var h = StatusChanged;
            if (h != null) Windows.Deployment.Current.Dispatcher.BeginInvoke(() => h(this, new GeoPositionStatusChangedEventArgs(s)));
        }

        internal void Report(double lat, double lon)
        {
            SetStatus(GeoPositionStatus.Ready);
            var pos = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, new GeoCoordinate(lat, lon));
            Position = pos;
            Windows.Deployment.Current.Dispatcher.BeginInvoke(() => { if (started.Contains(this)) PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(pos)); });
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture : IDisposable
    {
        internal Picture(string path) { FilePath = path; Name = Path.GetFileName(path); Date = File.GetLastWriteTime(path); }
        public string Name { get; }
        public DateTime Date { get; }
        internal string FilePath;
        public Stream GetImage() => File.OpenRead(FilePath);
        /// <summary>
        /// This opens the full image file, the same stream GetImage gives. The phone returns a
        /// smaller thumbnail image here.
        /// </summary>
        public Stream GetThumbnail() => File.OpenRead(FilePath);
        public void Dispose() { }
    }

    /// <summary>Saves pictures into PhoneDevice.PicturesFolder.</summary>
    public sealed class MediaLibrary : IDisposable
    {
        public MediaLibrary() { }

        public Picture SavePicture(string name, byte[] imageBuffer)
        {
            Directory.CreateDirectory(PhoneDevice.PicturesFolder);
            string file = Path.Combine(PhoneDevice.PicturesFolder, Path.GetFileName(name));
            // the library keeps each saved picture, also one saved again under the same name
            for (int n = 2; File.Exists(file); n++) file = Path.Combine(PhoneDevice.PicturesFolder, Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name));
            File.WriteAllBytes(file, imageBuffer);
            return new Picture(file);
        }

        public Picture SavePicture(string name, Stream source)
        {
            var ms = new MemoryStream();
            source.CopyTo(ms);
            return SavePicture(name, ms.ToArray());
        }

        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.Media.PhoneExtensions
{
    /// <summary>Placeholder: the namespace is imported but no member of it is used.</summary>
    public static class MediaLibraryExtensions { }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    /// <summary>Placeholder: the namespace is imported but no member of it is used.</summary>
    public static class TouchPanel { }
}

namespace FlurryWP7SDK
{
    /// <summary>Flurry analytics: records nothing.</summary>
    public static class Api
    {
        public static void StartSession(string apiKey) { }
        public static void EndSession() { }
        public static void LogError(string message, Exception exception) { }
        public static void LogEvent(string eventName) { }
        public static void SetUserId(string userId) { }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>Silverlight's settings dictionary, saved as JSON in the BCL user isolated store ("__ApplicationSettings")
    /// and loaded on first use; values keep their type (strings, numbers, bools, DateTime, simple classes).</summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>, IDictionary
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings appSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        IsolatedStorageSettings() { }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (appSettings == null) { var s = new IsolatedStorageSettings(); s.Load(); appSettings = s; }
                return appSettings;
            }
        }

        /// <summary>Host API: forget the in-memory copy so the next use reloads from the store (a "restart").</summary>
        public static void ResetForRestart() => appSettings = null;

        /// <summary>
        /// SiteSettings is the same object as ApplicationSettings here. In Silverlight,
        /// SiteSettings is a separate dictionary shared by the applications of one site.
        /// </summary>
        public static IsolatedStorageSettings SiteSettings => ApplicationSettings;

        /// <summary>The phone saves the settings itself when the app is deactivated or closes.</summary>
        internal static void SaveIfLoaded() => appSettings?.Save();

        public object this[string key]
        {
            get => values.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException(key);
            set => values[key] = value;
        }

        public void Add(string key, object value) => values.Add(key, value);
        public bool Contains(string key) => values.ContainsKey(key);
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public int Count => values.Count;
        public ICollection<string> Keys => values.Keys;
        public ICollection<object> Values => values.Values;
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        public bool TryGetValue<T>(string key, out T value)
        {
            if (values.TryGetValue(key, out var v) && v is T t) { value = t; return true; }
            value = default; return false;
        }

        public void Save()
        {
            var root = new JsonObject();
            foreach (var kv in values)
            {
                if (kv.Value == null) { root[kv.Key] = null; continue; }
                var t = kv.Value.GetType();
                root[kv.Key] = new JsonObject
                {
                    ["type"] = t.AssemblyQualifiedName,
                    ["value"] = JsonSerializer.SerializeToNode(kv.Value, t, Options)
                };
            }
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var s = new IsolatedStorageFileStream(FileName, FileMode.Create, store);
            var bytes = Encoding.UTF8.GetBytes(root.ToJsonString());
            s.Write(bytes, 0, bytes.Length);
        }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        void Load()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return;
            string text;
            using (var s = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
            using (var r = new StreamReader(s)) text = r.ReadToEnd();
            if (!(JsonNode.Parse(text) is JsonObject root)) return;
            foreach (var kv in root)
            {
                if (kv.Value == null) { values[kv.Key] = null; continue; }
                var type = Type.GetType((string)kv.Value["type"]);
                if (type == null) continue;
                values[kv.Key] = kv.Value["value"]?.Deserialize(type, Options);
            }
        }

        // IDictionary plumbing
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<string, object> item) => values.Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<string, object> item) => values.ContainsKey(item.Key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => values.Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
        object IDictionary.this[object key] { get => this[(string)key]; set => this[(string)key] = value; }
        void IDictionary.Add(object key, object value) => Add((string)key, value);
        bool IDictionary.Contains(object key) => key is string k && Contains(k);
        void IDictionary.Remove(object key) => Remove((string)key);
        IDictionaryEnumerator IDictionary.GetEnumerator() => values.GetEnumerator();
        bool IDictionary.IsFixedSize => false;
        ICollection IDictionary.Keys => values.Keys;
        ICollection IDictionary.Values => values.Values;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => values;
        void ICollection.CopyTo(Array array, int index) => ((ICollection)values).CopyTo(array, index);
    }
}

namespace System.Security.Cryptography
{
    /// <summary>The phone's data protection: AES with a random key kept in the user isolated store ("__ProtectedDataKey").</summary>
    public static class ProtectedData
    {
        const string KeyFile = "__ProtectedDataKey";

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            if (userData == null) throw new ArgumentNullException(nameof(userData));
            using var aes = Aes.Create();
            aes.Key = Key(optionalEntropy);
            aes.GenerateIV();
            var body = aes.EncryptCbc(userData, aes.IV);
            var result = new byte[16 + body.Length];
            aes.IV.CopyTo(result, 0);
            body.CopyTo(result, 16);
            return result;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            if (encryptedData == null) throw new ArgumentNullException(nameof(encryptedData));
            if (encryptedData.Length < 16) throw new CryptographicException("The data is not protected data.");
            using var aes = Aes.Create();
            aes.Key = Key(optionalEntropy);
            var iv = new byte[16];
            Array.Copy(encryptedData, iv, 16);
            return aes.DecryptCbc(new ReadOnlySpan<byte>(encryptedData, 16, encryptedData.Length - 16), iv);
        }

        static byte[] Key(byte[] entropy)
        {
            byte[] key;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(KeyFile))
                {
                    using var s = new IsolatedStorageFileStream(KeyFile, FileMode.Open, store);
                    key = new byte[32];
                    int n = 0; while (n < 32) { int r = s.Read(key, n, 32 - n); if (r <= 0) break; n += r; }
                }
                else
                {
                    key = RandomNumberGenerator.GetBytes(32);
                    using var s = new IsolatedStorageFileStream(KeyFile, FileMode.Create, store);
                    s.Write(key, 0, key.Length);
                }
            }
            if (entropy == null || entropy.Length == 0) return key;
            var mixed = new byte[key.Length + entropy.Length];
            key.CopyTo(mixed, 0); entropy.CopyTo(mixed, key.Length);
            return SHA256.HashData(mixed);
        }
    }
}
