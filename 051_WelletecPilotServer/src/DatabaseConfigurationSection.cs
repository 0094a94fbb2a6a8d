/*
 * Reads the server's database list and default storage folder from an application configuration
 * section. The section holds a keyed collection of database entries, each with a name, full path,
 * archive, state, version and identifier. The collection accepts add, remove and clear child
 * elements and keys every entry by its name. Callers read entries by position or by name and
 * change the list through thin wrappers over the base collection methods.
 */
using System.Configuration;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{


    class DatabaseConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("databases", IsDefaultCollection = false, IsRequired = false)]
        public DatabasesConfigurationCollection Databases
        {
            get { return (DatabasesConfigurationCollection)this["databases"]; }
        }

        [ConfigurationProperty("defaultPath", IsRequired = false)]
        public string DefaultPath
        {
            get
            {
                // An absent or empty attribute falls back to the server databases directory.
                // Because the setter stores its value unchanged, assigning an empty string still
                // reads back that directory.
                var path = (string)this["defaultPath"];
                if (string.IsNullOrEmpty(path))
                    path = SpecialDirectoryProvider.ServerDatabasesDirectory;
                return path;
            }
            set { this["defaultPath"] = value; }
        }
    }

    [ConfigurationCollection(typeof(DatabaseConfigurationElement))]
    class DatabasesConfigurationCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // AddRemoveClearMap lets the configuration file use add, remove and clear child
                // elements, where clear drops the entries gathered before it.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }


        protected override ConfigurationElement CreateNewElement()
        {
            return new DatabaseConfigurationElement();
        }

        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            return new DatabaseConfigurationElement(elementName);
        }

        /// <summary>
        /// Entries are keyed by Name. The string indexer, Remove(string) and duplicate detection
        /// all rely on this key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DatabaseConfigurationElement)element).Name;
        }

        public string AddElementName
        {
            get
            {
                return base.AddElementName;
            }

            set
            {
                base.AddElementName = value;
            }
        }

        public string ClearElementName
        {
            get
            {
                return base.ClearElementName;
            }

            set
            {
                base.ClearElementName = value;
            }
        }

        public string RemoveElementName
        {
            get
            {
                return base.RemoveElementName;
            }
        }

        public int Count
        {
            get
            {
                return base.Count;
            }
        }

        public DatabaseConfigurationElement this[int index]
        {
            get
            {
                return (DatabaseConfigurationElement)BaseGet(index);
            }
            // Replacing by position removes any current entry first and then inserts the new one
            // at the same index. When an entry was already there, the list length stays the same.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                this.BaseAdd(index, value);
            }
        }

        new public DatabaseConfigurationElement this[string name]
        {
            get
            {
                return (DatabaseConfigurationElement)BaseGet(name);
            }
        }

        public int IndexOf(DatabaseConfigurationElement url)
        {
            return BaseIndexOf(url);
        }

        public void Add(DatabaseConfigurationElement url)
        {
            BaseAdd(url);
        }
        /// <summary>
        /// Passing false means that adding an entry whose name already exists does not throw. The
        /// public Add goes through this override as well.
        /// </summary>
        protected override void BaseAdd(ConfigurationElement element)
        {
            BaseAdd(element, false);
        }

        public void Remove(DatabaseConfigurationElement url)
        {
            // An entry is removed only when it is already in the collection, and the removal then
            // goes by its Name.
            if (BaseIndexOf(url) >= 0)
            {
                BaseRemove(url.Name);
            }
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        public void Clear()
        {
            BaseClear();
        }
    }

    /// <summary>
    /// One database entry. The name, fullPath and fileArchive attributes must be present, while
    /// State, Version and Id fall back to their declared defaults.
    /// </summary>
    class DatabaseConfigurationElement : ConfigurationElement
    {
        public DatabaseConfigurationElement()
        {
        }

        public DatabaseConfigurationElement(string name)
        {
            this.Name = name;
        }

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("fullPath", IsRequired = true)]
        public string FullPath
        {
            get { return (string)this["fullPath"]; }

            set { this["fullPath"] = value; }
        }

        [ConfigurationProperty("fileArchive", IsRequired = true)]
        public string FileArchive
        {
            get { return (string)this["fileArchive"]; }
            set { this["fileArchive"] = value; }
        }

        [ConfigurationProperty("State", IsRequired = false, DefaultValue = DatabaseState.Sync)]
        public DatabaseState State
        {
            get { return (DatabaseState)this["State"]; }
            set { this["State"] = value; }
        }

        [ConfigurationProperty("Version", IsRequired = false, DefaultValue = 0L)]
        public long Version
        {
            // Convert.ToInt64 accepts whatever numeric type the stored value holds, where a direct
            // cast to long would fail on a boxed int.
            get { return System.Convert.ToInt64(this["Version"]); }
            set { this["Version"] = value; }
        }

        [ConfigurationProperty("Id", IsRequired = false, DefaultValue = "00000000-0000-0000-0000-000000000000")]
        public System.Guid Id
        {
            // Id is kept as text. Reading parses it, so a stored value that is not valid GUID text
            // throws FormatException on read, and writing stores the hyphenated ToString form.
            get { return System.Guid.Parse(this["Id"].ToString()); }
            set { this["Id"] = value.ToString(); }
        }
    }
}
