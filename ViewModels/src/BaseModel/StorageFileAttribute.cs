/*
 * Names the database file for a model type; ModelKeyUtil.GetDatabaseFileName reads it back.
 */
using System;

namespace ViewModels.BaseModel
{
    public sealed class StorageFileAttribute : Attribute
    {
        public StorageFileAttribute(string dbFile)
        {
            DatabaseFile = dbFile;
        }

        public string DatabaseFile { get; private set; }
    }
}
