/*
 * Marks properties as index keys and gathers them per type. ModelKeyAttribute carries a unique
 * flag and a ModelKeyType. GetCustomKeys reflects over a type's public properties and turns each
 * attribute into a ModelKeyInfo. It caches the list in a static dictionary keyed by the type's
 * short name, so later calls return a copy of the cached list. GetDatabaseFileName reads a type's
 * StorageFile attribute.
 */
using System;
using System.Reflection;

namespace ViewModels.ModelKey
{
    /// <summary>
    /// AllowMultiple lets one property carry several key attributes, and each becomes its own
    /// ModelKeyInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class ModelKeyAttribute : Attribute
    {
        // boolean identifying if a property is unqiue key
        private readonly bool unqiue;
        /// <summary>
        /// This default applies when the one-argument constructor is used.
        /// </summary>
        private ModelKeyType keyType = ModelKeyType.LKEY_INDEX;

        public ModelKeyAttribute(bool isUnqiue)
        {
            unqiue = isUnqiue;
        }

        public ModelKeyAttribute(bool isUnqiue, ModelKeyType keyType)
        {
            unqiue = isUnqiue;
            this.keyType = keyType;
        }
        // Get the unique value.
        public bool IsUnqiue
        {
            get { return unqiue; }
        }

        // Get the keyType value.
        public ModelKeyType KeyType
        {
            get { return keyType; }
        }
    }

    /// <summary>
    /// Mutable description of one key. GetCustomKeys fills every property except KeyName.
    /// </summary>
    public class ModelKeyInfo
    {
        public ModelKeyInfo()
        {
            this.KeyType = ModelKeyType.LKEY_INDEX;
            this.IsUnqiue = false;
        }

        public ModelKeyInfo(bool isUnqiue)
        {
            this.KeyType = ModelKeyType.LKEY_INDEX;
            this.IsUnqiue = isUnqiue;
        }
        public ModelKeyInfo(bool isUnqiue, ModelKeyType keyType)
        {
            this.KeyType = keyType;
            this.IsUnqiue = isUnqiue;
        }
        // Get the unique value.
        public bool IsUnqiue { set; get; }

        public string KeyName { get; set; }
        public ModelKeyType KeyType { set; get; }
        public System.Reflection.PropertyInfo Porperty { get; set; }
        public string PropertyName { set; get; }
        public Type PropertyType { set; get; }
    }


    public static class ModelKeyUtil
    {
        /// <summary>
        /// Maps a type's short name to its key list. Every call shares it, and nothing here removes
        /// entries.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ModelKeyInfo>> customAttrKeysDict = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ModelKeyInfo>>();

        /// <summary>
        /// Adds only when the key is absent and stores the caller's own list, not a copy. If the
        /// key is present, it returns false and the existing entry stays.
        /// </summary>
        public static bool PutCustomKeyList(string key, System.Collections.Generic.List<ModelKeyInfo> listKeys)
        {
            if (!customAttrKeysDict.ContainsKey(key))
            {
                customAttrKeysDict.Add(key, listKeys);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces any existing entry with a shallow copy of the list; a null or empty key stores
        /// nothing.
        /// </summary>
        public static bool SetCustomKeyList(string key, System.Collections.Generic.List<ModelKeyInfo> listKeys)
        {
            if (!string.IsNullOrEmpty(key))
            {
                var listCopies = new System.Collections.Generic.List<ModelKeyInfo>(listKeys);
                customAttrKeysDict[key] = listCopies;
            }
            return false;
        }

        public static bool ContainsListKey(string key)
        {
            return customAttrKeysDict.ContainsKey(key);
        }

        /// <summary>
        /// Each call returns a new list, so callers cannot change which entries are cached, though
        /// the ModelKeyInfo objects are shared. An unknown key gives null.
        /// </summary>
        public static System.Collections.Generic.List<ModelKeyInfo> GetCustomKeyList(string key)
        {
            System.Collections.Generic.List<ModelKeyInfo> listResult = null;
            if (ContainsListKey(key))
            {
                listResult = new System.Collections.Generic.List<ModelKeyInfo>(customAttrKeysDict[key]);
            }
            return listResult;
        }


        /// <summary>
        /// 获取使用Index注释的属性
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>

        public static System.Collections.Generic.List<ModelKeyInfo> GetCustomKeys(System.Type type)
        {
            // The short name has no namespace, so two types named LoginInfo in different
            // namespaces would share one cache entry.
            string typeKey = type.Name;
            if (ContainsListKey(typeKey))
            {
                return GetCustomKeyList(typeKey);
            }

            System.Collections.Generic.List<ModelKeyInfo> listKeys = new System.Collections.Generic.List<ModelKeyInfo>();
            // GetProperties() includes inherited public properties, so keys declared on a base
            // class also appear.
            var pInfoList = type.GetProperties();
            System.Collections.Generic.IEnumerable<ModelKeyAttribute> keyAttrList;
            ModelKeyInfo keyInfo;
            foreach (var pInfo in pInfoList)
            {
                keyAttrList = pInfo.GetCustomAttributes<ModelKeyAttribute>();
                // Only get the property with Key 
                if (keyAttrList != null)
                {
                    foreach (var keyAttr in keyAttrList)
                    {
                        // For example, Attachment.MD5Code yields one entry with IsUnqiue true,
                        // KeyType LKEY_INDEX and PropertyType string.
                        keyInfo = new ModelKeyInfo(keyAttr.IsUnqiue);
                        keyInfo.Porperty = pInfo;
                        keyInfo.PropertyName = pInfo.Name;
                        keyInfo.PropertyType = pInfo.PropertyType;
                        keyInfo.KeyType = keyAttr.KeyType;
                        listKeys.Add(keyInfo);
                    }
                }

            }
            // The cache stores a copy, so the list returned here is not the cached instance. An
            // empty list is also cached, so the type is not scanned again.
            SetCustomKeyList(typeKey, listKeys);
            return listKeys;
        }

        public static string GetDatabaseFileName(System.Type type)
        {
            string databaseFile = null;
            // This overload searches base classes, so a BaseStorModel subclass without its own
            // attribute resolves to "config.dat". A type with no attribute at all gives null.
            BaseModel.StorageFileAttribute storeFileAttr = type.GetCustomAttribute<BaseModel.StorageFileAttribute>();
            if (storeFileAttr != null)
            {
                databaseFile = storeFileAttr.DatabaseFile;
            }
            return databaseFile;
        }
    }


}
