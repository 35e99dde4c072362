/*
 * Derives the storage file name for a binary-backed type. Any string assigned to DBPath, whether
 * set directly, through the string constructor or through UpdateDBTypeInfo, goes through
 * GetDBPathByTypeName, and only the derived name ending in ".bin" is stored.
 */
using System;

using System.Xml.Serialization;

using Pelredex.DBService.DBAttributes;
using Pelredex.DBService.TypeInfo;

namespace Pelredex.DBService.BinaryDB
{
    [DBContractAttribute]
    internal class BinaryDBTypeInfo : DBTypeInfo
    {
        public BinaryDBTypeInfo()
            : base() { }

        internal override void UpdateDBTypeInfo(Object info)
        {
            // info must be a String, because the cast throws for any other type; the value then
            // passes through the DBPath setter, so dbPath receives the derived name.
            this.DBPath = (String)info;
        }

        internal override string DBPath
        {
            get
            {
                return this.dbPath;
            }
            set
            {
                // What is stored is the derived path, so reading DBPath never returns exactly the
                // value that was assigned.
                this.dbPath = GetDBPathByTypeName(value);
            }
        }

        internal BinaryDBTypeInfo(String typeName)
        {
            this.DBPath = typeName;
        }

        internal String GetDBPathByTypeName(String typeName)
        {
            String extension = ".bin";

            String resPath = null;

            String dirName;
            try
            {
                dirName = System.IO.Path.GetDirectoryName(typeName);
            }
            catch (System.Security.SecurityException e)
            {
                dirName = null;
            }
            String fileName = System.IO.Path.GetFileName(typeName);

            // A name with no directory part gives "" here, so "Notes_Foo" becomes "Notes_Foo.bin".
            // A null directory, including the caught SecurityException case, goes to the next
            // branch, and a name with any directory component throws.
            if (dirName == "")
            {
                resPath = fileName + extension;
            }
            else if (String.IsNullOrEmpty(dirName))
            {
                resPath = "" + typeName + extension;
            }
            else
            {
                throw new Exception("Path is incorrect!");
            }
            return resPath;
        }
    }
}
