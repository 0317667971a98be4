using System.Collections.Generic;

namespace AppV_SelfServe
{
    /// <summary>
    /// A connection group (.AppG file) found in the package store
    /// </summary>
    public class ConnGroupUNC
    {
        /// <summary>
        /// Only the folder and file name are set by the constructor. The other fields stay null,
        /// and Packages empty, until filled in.
        /// </summary>
        public string FolderName;
        public string Filename;
        // contents of the AppConnectionGroup element
        public string AppConnectionGroupId;
        public string VersionId;
        public string Priority;
        public string DisplayName;
        public List<CGItem> Packages = new List<CGItem>();

        public ConnGroupUNC(string folder, string filename)
        {
            FolderName = folder;
            Filename = filename;
        }
    }

    /// <summary>
    /// A package element of a connection group
    /// </summary>
    public class CGItem
    {
        public string DisplayName;
        public string PackageId;
        public string VersionId;
        public bool IsOptionalPackage;
        public bool IsOptionalPackageVersion;
    }
}
