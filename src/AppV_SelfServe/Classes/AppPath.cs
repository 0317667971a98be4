/*
 * Helper class to hold an Application Path item read from a collection source
 */


using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AppV_SelfServe.Classes
{
    public class AppPathList
    {
        /// <summary>
        /// This list is public, so entries added straight to it do not pass through the duplicate
        /// check in AddNew.
        /// </summary>
        public List<AppPath> _AppPathList = new List<AppPath>();

        public AppPathList()
        {
            _AppPathList = new List<AppPath>();
        }
    
        /// <summary>
        /// Keeps names unique: if an entry with the same Name already exists, the new one is
        /// dropped silently and the first one stays. For example, adding "a.exe" twice keeps one
        /// entry, while "a.exe" and "A.exe" are both kept, since the match is case-sensitive.
        /// </summary>
        public void AddNew(AppPath ap)
        {
            if (FindByName(ap.Name) == null)
            {
                _AppPathList.Add(ap);
            }
        }
        /// <summary>
        /// A linear scan that returns the first entry whose Name equals the argument, or null when
        /// none does; the call is made on the argument, so a null name throws rather than matching.
        /// </summary>
        public AppPath FindByName(string name)
        {
            foreach (AppPath ap in _AppPathList)
            {
                if (name.Equals(ap.Name))
                {
                    return ap;
                }
            }
            return null;
        }
    }

    public class AppPath
    {
        private AppPathSource _AppPathSource;
        private RegistryDest _RegistryDest;
        private string _Default;
        private string _Paths;
        private string _ApplicationID;
        private string _CanAcceptURL;
        private string _SaveURL;

        private string _Name = "";
        /// <summary>
        /// Only Source, Name and Default are required; the other values default to null, and Dest
        /// defaults to UNKNOWN. Source has no setter, so it keeps the value given here.
        /// </summary>
        public AppPath(AppPathSource Source, string Name, string Default,
                                           string Paths = null,
                                           string AppId = null,
                                           string CanAcceptURL = null,
                                           string SaveURL = null,
                                           RegistryDest Dest = RegistryDest.UNKNOWN
        )
        {
            _AppPathSource = Source;
            _Name = Name;
            _Default = Default;
            _Paths = Paths;
            _RegistryDest = Dest;
            _ApplicationID = AppId;
            _CanAcceptURL = CanAcceptURL;
            _SaveURL = SaveURL;
        }
        
        /// <summary>
        /// A Name changed after the entry is in an AppPathList is not checked again, so two entries
        /// can end up sharing a name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value;}
        }
        
        public string Default
        {
            get { return _Default; }
            set { _Default = value;}
        }

        public string Paths
        {
            get { return _Paths; }
            set { _Paths = value; }
        }

        public AppPathSource Source
        {
            get { return _AppPathSource; }
        }

        public RegistryDest Dest
        { get { return _RegistryDest; }
            set { _RegistryDest = value; }
        }

        public string AppId
        { get { return _ApplicationID; }
            set { _ApplicationID = value; }
        }

        public string CanAcceptURL
        { get { return _CanAcceptURL; }
            set { _CanAcceptURL = value; }
        }

        public string SaveURL
        {
            get { return _SaveURL; }
            set { _SaveURL = value;  }
        }
    }
}
