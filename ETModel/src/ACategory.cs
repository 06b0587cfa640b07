using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace ETModel
{
    /// <summary>
    /// A config table: BeginInit reads its file into rows, EndInit builds what it derives from them.
    /// </summary>
    public abstract class ACategory
    {
        public abstract Type ConfigType { get; }
        public abstract string ConfigFile { get; }

        public virtual void BeginInit()
        {
            this.BeginInit(this.ConfigFile);
        }

        /// <summary>
        /// Reads the rows from the given file instead (a theme's own tables).
        /// </summary>
        public abstract void BeginInit(string file);

        public virtual void EndInit()
        {
        }

        public abstract IEnumerable<IConfig> GetAll();
    }

    public abstract class ACategory<T> : ACategory where T : IConfig, new()
    {
        protected Dictionary<int, T> dict = new Dictionary<int, T>();

        public int MaxId { get; private set; }

        public Dictionary<int, T>.ValueCollection Values => this.dict.Values;

        public override Type ConfigType => typeof(T);

        public T Get(int id)
        {
            return this.dict.TryGetValue(id, out T config) ? config : null;
        }

        public override IEnumerable<IConfig> GetAll()
        {
            return this.dict.Values;
        }

        /// <summary>
        /// Reads Config/&lt;ConfigFile&gt;.txt: a JSON array of rows, or one JSON row a line. A column
        /// that names a settable property of the row also sets it (numbers, strings, enums, Fix64,
        /// arrays, DData).
        /// </summary>
        public override void BeginInit(string file)
        {
            this.dict = new Dictionary<int, T>();
            this.MaxId = 0;
            foreach (DData row in ConfigHelper.ReadRows(file))
            {
                T config = this.NewRow(row);
                config.Load(row);
                foreach (KeyValuePair<string, object> column in row)
                {
                    PropertyInfo property = config.GetType().GetProperty(column.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null && property.SetMethod != null && column.Value != null && column.Key != "Id")
                    {
                        property.SetValue(config, ToValue(column.Value, property.PropertyType));
                    }
                }
                this.dict.Add(config.Id, config);
                this.MaxId = Math.Max(this.MaxId, config.Id);
            }
        }

        /// <summary>
        /// The row object for a row of the file: a T, or a subclass that the table picks.
        /// </summary>
        protected virtual T NewRow(DData row)
        {
            return new T();
        }

        private static object ToValue(object value, Type type)
        {
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(Fix64))
            {
                return IConfig.ToFix64(value);
            }
            if (type.IsArray && value is IList list)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    array.SetValue(ToValue(list[i], type.GetElementType()), i);
                }
                return array;
            }
            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override void EndInit()
        {
            this.OnInitialized();
        }

        protected virtual void OnInitialized()
        {
        }
    }
}
