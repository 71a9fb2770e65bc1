// Stand-in of the CYVIVEX platform (a host program that no registry serves): objects, their
// properties and classes, kept in the environment's in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVIVEX.Kernel
{
    public class BaseClass
    {
        private readonly Dictionary<string, BaseProperty> properties = new Dictionary<string, BaseProperty>();
        private bool saved;

        public BaseClass(CYVIVEXEnvironment environment, MetaClass metaClass)
        {
            Environment = environment;
            MetaClass = metaClass;
        }

        public string ID { get; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string Description { get; set; }
        public CYVIVEXEnvironment Environment { get; }
        public MetaClass MetaClass { get; protected set; }
        public DateTime CreationTimeStamp { get; } = DateTime.Now;
        public DateTime UpdateTimeStamp { get; private set; }
        public Session CreateSession { get; private set; }
        public Session UpdateSession { get; private set; }

        public bool TryGetProperty(string name, out BaseProperty property)
        {
            return properties.TryGetValue(name, out property);
        }

        public bool TryGetValue(string name, out string value)
        {
            value = GetValue(name)?.ToString();
            return value != null;
        }

        public bool TrySetValue(string name, object value)
        {
            SetValue(name, -1, value, DateTime.Now);
            return true;
        }

        /// <summary>
        /// The relation's link properties are held by the related object itself.
        /// </summary>
        public BaseProperty GetRelationalProperty(string relation, BaseClass related, string name, bool load)
        {
            return related != null && related.TryGetProperty(name, out BaseProperty property) ? property : null;
        }

        public virtual void Save()
        {
            if (!Environment.Store.Contains(this))
            {
                Environment.Store.Add(this);
                CreateSession = Environment.Session;
            }
            UpdateSession = Environment.Session;
            UpdateTimeStamp = DateTime.Now;
            saved = true;
        }

        public bool IsSaved()
        {
            return saved;
        }

        internal object GetValue(string name, int index = -1)
        {
            return TryGetProperty(name, out BaseProperty property) ? property.GetValue(index) : null;
        }

        internal void SetValue(string name, int index, object value, DateTime time)
        {
            if (!TryGetProperty(name, out BaseProperty property))
            {
                property = new BaseProperty(this, name);
                properties.Add(name, property);
            }
            if (!property.HasValue(index) || !Equals(property.GetValue(index), value))
            {
                saved = false;
            }
            property.SetValue(index, value, time);
        }

        /// <summary>
        /// A value that is not a T reads as false; a null value reads as true with default(T).
        /// </summary>
        internal bool TryGetValue<T>(string name, int index, out T value, out DateTime? time)
        {
            value = default(T);
            time = null;
            if (!TryGetProperty(name, out BaseProperty property) || !property.HasValue(index))
            {
                return false;
            }
            time = property.GetTime(index);
            object stored = property.GetValue(index);
            if (stored is T typed)
            {
                value = typed;
            }
            return stored == null || stored is T;
        }
    }

    public class BaseProperty
    {
        private readonly BaseClass owner;
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly Dictionary<int, DateTime> times = new Dictionary<int, DateTime>();

        internal BaseProperty(BaseClass owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; }
        public DateTime? ValidationTimeStamp { get; private set; }
        public Login ValidationLogin { get; private set; }

        /// <summary>
        /// The object that the value refers to, if the value is one.
        /// </summary>
        public BaseClass LinkedObject
        {
            get { return GetValue() as BaseClass; }
        }

        public object GetValue(int index = -1)
        {
            return values.TryGetValue(index, out object value) ? value : null;
        }

        public bool IsNull()
        {
            return values.Values.All(v => v == null);
        }

        /// <summary>
        /// The environment's login confirms the current value.
        /// </summary>
        public void Validate()
        {
            ValidationTimeStamp = DateTime.Now;
            ValidationLogin = owner.Environment.Session.Login;
        }

        /// <summary>
        /// ATTR_CREATE_DATETIME is the time at which the plain value was set.
        /// </summary>
        public bool TryGetAttributeValue(SystemStrings attribute, ref DateTime? value)
        {
            if (attribute == SystemStrings.ATTR_CREATE_DATETIME && HasValue(-1))
            {
                value = GetTime(-1);
                return true;
            }
            return false;
        }

        internal IEnumerable<int> Indexes
        {
            get { return values.Keys; }
        }

        internal bool HasValue(int index)
        {
            return values.ContainsKey(index);
        }

        internal DateTime GetTime(int index)
        {
            return times[index];
        }

        internal void SetValue(int index, object value, DateTime time)
        {
            values[index] = value;
            times[index] = time;
        }
    }

    /// <summary>
    /// A class of objects; the objects of a class are the stored objects whose MetaClass it is.
    /// </summary>
    public class MetaClass : BaseClass
    {
        public MetaClass(CYVIVEXEnvironment environment, string name)
            : base(environment, null)
        {
            Name = name;
        }
    }
}
