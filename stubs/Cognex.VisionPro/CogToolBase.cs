// Plain stand-in for the vision host's tool base class and the types around it (results, terminal
// attributes, change events, records). The host program itself is not rebuilt: this holds only
// what part 002 uses, so that the tool can be built, run, copied, saved and loaded here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cognex.VisionPro
{
    public enum CogToolResultConstants { Accept, Warning, Reject, Error }

    public enum CogRecordUsageConstants { Result, RunTimeUse }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CogDefaultToolInputTerminalAttribute : Attribute
    {
        public CogDefaultToolInputTerminalAttribute(int index, string name, string path)
        {
            Index = index; Name = name; Path = path;
        }
        public int Index { get; }
        public string Name { get; }
        public string Path { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CogDefaultToolOutputTerminalAttribute : Attribute
    {
        public CogDefaultToolOutputTerminalAttribute(int index, string name, string path)
        {
            Index = index; Name = name; Path = path;
        }
        public int Index { get; }
        public string Name { get; }
        public string Path { get; }
    }

    public class CogChangedEventArgs : EventArgs
    {
        public CogChangedEventArgs(long stateFlags) { StateFlags = stateFlags; }
        public long StateFlags { get; }
    }

    public delegate void CogChangedEventHandler(object sender, CogChangedEventArgs e);

    /// <summary>Result of the last Run: result, message, the exception that ended it (if any) and
    /// its time in milliseconds.</summary>
    public class CogRunStatus
    {
        public CogRunStatus(CogToolResultConstants result, string message, Exception exception, double processingTime)
        {
            Result = result; Message = message; Exception = exception; ProcessingTime = processingTime;
        }
        public CogToolResultConstants Result { get; }
        public string Message { get; }
        public Exception Exception { get; }
        public double ProcessingTime { get; }
    }

    public interface ICogRecord
    {
        string RecordKey { get; }
        Type ContentType { get; }
        CogRecordUsageConstants RecordUsage { get; }
        bool Editable { get; }
        object Content { get; }
        string Annotation { get; }
        List<ICogRecord> SubRecords { get; }
    }

    public class CogRecord : ICogRecord
    {
        public CogRecord(string recordKey, Type contentType, CogRecordUsageConstants recordUsage,
                         bool editable, object content, string annotation)
        {
            RecordKey = recordKey; ContentType = contentType; RecordUsage = recordUsage;
            Editable = editable; Content = content; Annotation = annotation;
        }
        public string RecordKey { get; }
        public Type ContentType { get; }
        public CogRecordUsageConstants RecordUsage { get; }
        public bool Editable { get; }
        public object Content { get; }
        public string Annotation { get; }
        public List<ICogRecord> SubRecords { get; } = new List<ICogRecord>();
    }

}

namespace Cognex.VisionPro.Implementation
{
    /// <summary>
    /// Base of a tool. Run calls InternalRun and keeps its result in RunStatus. OnChanged builds the
    /// current or last-run record when asked to by its flags, then raises Changed. Serialization
    /// saves the serializable fields of the derived classes and restores them before the derived
    /// deserialization constructor's body runs.
    /// </summary>
    [Serializable]
    public abstract class CogToolBase : ICloneable, IDisposable, ISerializable
    {
        /// <summary>State flag: build CurrentRecord through InternalCreateCurrentRecord.</summary>
        public const long SfCreateCurrentRecord = 1L << 0;
        /// <summary>State flag: build LastRunRecord through InternalCreateLastRunRecord.</summary>
        public const long SfCreateLastRunRecord = 1L << 1;

        [field: NonSerialized]
        public event CogChangedEventHandler Changed;
        /// <summary>Raised by Run before InternalRun, on the thread that runs the tool.</summary>
        [field: NonSerialized]
        public event EventHandler Running;
        /// <summary>Raised by Run after InternalRun, once RunStatus is set.</summary>
        [field: NonSerialized]
        public event EventHandler Ran;

        [NonSerialized] private CogRunStatus _runStatus;
        [NonSerialized] private ICogRecord _currentRecord;
        [NonSerialized] private ICogRecord _lastRunRecord;

        protected CogToolBase() { }

        protected CogToolBase(CogToolBase otherTool)
        {
            if (otherTool == null) throw new ArgumentNullException(nameof(otherTool));
        }

        /// <summary>
        /// Sets every field of the derived classes that GetObjectData saved. The C# compiler runs a
        /// derived class's field initializers before this call, so the fields left unsaved keep
        /// their initial values, and the derived constructor body sees the saved ones.
        /// </summary>
        protected CogToolBase(SerializationInfo info, StreamingContext context)
        {
            var saved = new HashSet<string>();
            foreach (SerializationEntry entry in info) saved.Add(entry.Name);
            foreach (FieldInfo f in SavedFields())
            {
                string key = KeyOf(f);
                if (saved.Contains(key)) f.SetValue(this, info.GetValue(key, f.FieldType));
            }
        }

        /// <summary>
        /// Saves the instance fields declared below this class whose values can be serialized.
        /// Fields marked [NonSerialized], null fields, delegates, plain objects (locks) and values
        /// of types not marked serializable (a camera object, a manager) are left out.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (FieldInfo f in SavedFields())
            {
                object value = f.GetValue(this);
                if (value != null && value.GetType().IsSerializable && value.GetType() != typeof(object) && !(value is Delegate))
                    info.AddValue(KeyOf(f), value, f.FieldType);
            }
        }

        private IEnumerable<FieldInfo> SavedFields()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != typeof(CogToolBase); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                    if (!f.IsNotSerialized) yield return f;
        }

        private static string KeyOf(FieldInfo f)
        {
            return f.DeclaringType.Name + "." + f.Name;
        }

        public CogRunStatus RunStatus { get { return _runStatus; } }
        public ICogRecord CurrentRecord { get { return _currentRecord; } }
        public ICogRecord LastRunRecord { get { return _lastRunRecord; } }

        /// <summary>Runs the tool: an exception from InternalRun gives Error with its message.</summary>
        public void Run()
        {
            Running?.Invoke(this, EventArgs.Empty);
            var watch = Stopwatch.StartNew();
            string message = "";
            CogToolResultConstants result;
            Exception error = null;
            try
            {
                result = InternalRun(ref message);
            }
            catch (Exception ex)
            {
                result = CogToolResultConstants.Error;
                message = ex.Message;
                error = ex;
            }
            _runStatus = new CogRunStatus(result, message ?? "", error, watch.Elapsed.TotalMilliseconds);
            Ran?.Invoke(this, EventArgs.Empty);
        }

        public ICogRecord CreateCurrentRecord()
        {
            var record = new CogRecord("", typeof(object), CogRecordUsageConstants.Result, false, null, "CurrentRecord");
            InternalCreateCurrentRecord(record, -1);
            return record;
        }

        public ICogRecord CreateLastRunRecord()
        {
            var record = new CogRecord("", typeof(object), CogRecordUsageConstants.Result, false, null, "LastRunRecord");
            InternalCreateLastRunRecord(record, -1, -1);
            return record;
        }

        /// <summary>Raises Changed on the calling thread, after building the records that the
        /// flags ask for.</summary>
        protected virtual void OnChanged(long stateFlags)
        {
            if ((stateFlags & SfCreateCurrentRecord) != 0) _currentRecord = CreateCurrentRecord();
            if ((stateFlags & SfCreateLastRunRecord) != 0) _lastRunRecord = CreateLastRunRecord();
            Changed?.Invoke(this, new CogChangedEventArgs(stateFlags));
        }

        protected abstract CogToolResultConstants InternalRun(ref string message);
        protected abstract void InternalCreateCurrentRecord(ICogRecord newRecord, int currentRecordEnable);
        protected abstract void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable);
        protected abstract object Clone();

        /// <summary>
        /// The host copies a tool through its copy constructor, then runs its deserialization
        /// constructor on the copy with the fields saved from this tool. The saved values go
        /// through a serialization round trip first, so the copy gets values of its own.
        /// </summary>
        object ICloneable.Clone()
        {
            object copy = Clone();
            var info = new SerializationInfo(GetType(), new FormatterConverter());
            var context = new StreamingContext(StreamingContextStates.Clone);
            GetObjectData(info, context);
            var entries = new List<SerializationEntry>();
            foreach (SerializationEntry entry in info) entries.Add(entry);
            var formatter = new BinaryFormatter(null, context);
            object[] values;
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, entries.ConvertAll(e => e.Value).ToArray());
                stream.Position = 0;
                values = (object[])formatter.Deserialize(stream);
            }
            var own = new SerializationInfo(GetType(), new FormatterConverter());
            for (int i = 0; i < entries.Count; i++) own.AddValue(entries[i].Name, values[i], entries[i].ObjectType);
            GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)?.Invoke(copy, new object[] { own, context });
            return copy;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
