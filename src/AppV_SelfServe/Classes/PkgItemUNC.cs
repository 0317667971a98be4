using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// Hold list of files needed for each UNC that is scanned
    /// </summary>
    public class PkgItemUNC
    {
        public string UNC_Folder;
        public string AppV_Filename;  // String, no path, no extension
        public string DepCfg_Filename; // String, no path, no extension
        public string UserCfg_Filename; // String, no path, no extension
        public string PkgInternal_Name; // FROM INSIDE APPV_MANIFEST because name of file on disk isn't reliable enough
        public string PkgInternal_Version; // ditto
        public string PkgInternal_IDGuid;
        public string PkgInternal_VersionIDGuid;
        public List<string> Icons = new List<string>(); // String list, no path, no extension... added by detecting ...reg file info in appv_manifest
        /// <summary>
        /// IconImage and IconImageSource stay null until assigned.
        /// </summary>
        public Image IconImage;
        public ImageSource IconImageSource;
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool prerequisites_SequencedOnX64;

        /// <summary>
        /// Only the folder is set here; the file names and internal package values stay null until
        /// assigned.
        /// </summary>
        public PkgItemUNC(string folder)
        {
            UNC_Folder = folder;
        }
        public void AddAppVName(string appvfilename)
        {
            AppV_Filename = appvfilename;
        }
        public void AddDepCfgName(string xmlfilename)
        {
            DepCfg_Filename = xmlfilename;
        }
        public void AddUserCfgName(string xmlfilename)
        {
            UserCfg_Filename = xmlfilename;
        }
    }

}
