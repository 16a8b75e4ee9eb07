// Stand-in for BepInEx.Configuration: settings bound in memory (the real loader also keeps them in
// a .cfg file), each with its value, the values it accepts and a change event.
using System;
using System.Globalization;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Ignores section and key and makes a new entry on every call; BepInEx returns the
            // entry already bound to that key and loads its value from the config file.
            return new ConfigEntry<T>(defaultValue, configDescription);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            // The text is dropped; BepInEx keeps it as Description.
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>The value itself when it is accepted, else the nearest accepted one.</summary>
        public abstract object Clamp(object value);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues)
        {
            _values = acceptableValues;
        }

        public override object Clamp(object value)
        {
            return value is T && _values.Contains((T)value) ? value : _values[0];
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(Type settingType, ConfigDescription description)
        {
            SettingType = settingType;
            Description = description;
        }

        public Type SettingType { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public void SetSerializedValue(string value)
        {
            BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(T defaultValue, ConfigDescription description) : base(typeof(T), description)
        {
            _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                AcceptableValueBase accepted = Description == null ? null : Description.AcceptableValues;
                T clamped = accepted == null ? value : (T)accepted.Clamp(value);
                if (Equals(_value, clamped)) return;
                _value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }
}
