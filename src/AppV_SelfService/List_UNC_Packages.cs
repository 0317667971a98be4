using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

//  We can use multiple methods to find each file.  The goal here is to collect all of the unique directories that appear to have some type of AppV component.
//
//  1) Just simply run a file system directory search to find everything with a *.AppV extention
//  2) Run file system search to extract the folders from step 1 that contain *.XML files (MIGHT BE DeploymentConfig.xml)
//
//  The reason we do 1/2 or the iteration approach is because a *.AppV is really what tells you you are a valid AppV item.
//  The iteration approach is more costly on processing.  It would mean we would have to iterate each and every folder in a complete file system scan
//  to only find the desired extention card.
//
//  Note:
//  After we have our folder list, we can turn around and trivially crack the *.AppV package internally to find out all of the information about it.
//
namespace AppV_SelfService
{
    /// <summary>
    /// Finds App-V packages under a share tree or a web directory listing. Each folder holding an
    /// .appv file yields at most one PkgItemUNC, filled from the AppXManifest.xml inside that file.
    /// </summary>
    public class List_UNC_Packages
    {
        private string _Path;
        public List<PkgItemUNC> pList = new List<PkgItemUNC>();

        //
        //  Constructor to get the list.
        //
        // First section is debug, the rest are temporary values being passed in to set up the
        // system to do the work.
        public List_UNC_Packages(int SessionId,
                                  string Path,
                                  int DebugLevel)
        {
            // ok getting the name back should be our UNC path, then we just to a read
            // to get the APPV file names.
            _Path = Path;
            //  Note -- which way you want to do this may not matter to speed since we are going to crack open every one later very shortly to get
            //          key details in the AppXmanifest.xml file.  The XML file does NOT have the icon ref in it so...
            if (Path.StartsWith(@"\\"))
            {
                GetCollection(SessionId, DebugLevel);
            }
            else
            {
                // its not a UNC path we hope, its a web server going HTTP Get.  In HTML get we don't know where the XML is so we have to do the funky parse thing.
                GetWebCollection(SessionId, DebugLevel);
            }

        }

        //
        // a slight optimization, we don't need to re-read all of the parameters again and waste processing cycles after the first read
        //
        public void SetNewUncPath(string Path)
        {
            _Path = Path;
        }
        public bool GetWebCollection(int SessionId, int DebugLevel)
        {
            bool bRetVal = true;

            try
            {
                pList.Clear();

                // this is the regular expression we apply on the HTML pages looking for folders.   when single quotes it comes up backwards for some reason
                string RegExExpDir = @"&lt;dir&gt; <A HREF=\""\S+\"">(?<name>\S+)</A>";
                string RegExpAppV = @"<A HREF=\""\S+.appv\"">(?<name>\S+)</A>";
                string RegExpXml = @"<A HREF=\""\S+.xml\"">(?<name>\S+)</A>";

                // Directory links are recognised by an HTML-escaped "<dir>" marker before the
                // anchor, and files by their .appv or .xml suffix. All three patterns are
                // case-sensitive and capture the link text as name.
                bRetVal = ProcessHtmlGroup(SessionId, _Path, RegExExpDir, RegExpAppV, RegExpXml);

            }
            catch (Exception e)
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " GetCollection failure on URL site: " + e.Message);
                bRetVal = false;
            }

            return bRetVal;
        }
        public bool ProcessHtmlGroup(int SessionId, string url, string RegExExpDir, string RegExpAppV, string RegExpXml)
        {
            bool bRetVal = true;

            try
            {
                HttpWebRequest rCloudRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                using (HttpWebResponse rCloudResponse = (HttpWebResponse)rCloudRequest.GetResponse())
                {
                    using (StreamReader oReader = new StreamReader(rCloudResponse.GetResponseStream()))
                    {
                        string webrc = oReader.ReadToEnd();

                        // One item per listing page, with the page URL as its folder.
                        PkgItemUNC theItem = new PkgItemUNC(url);

                        System.Text.RegularExpressions.Regex rex3 = new System.Text.RegularExpressions.Regex(RegExpAppV);
                        System.Text.RegularExpressions.MatchCollection mc3 = rex3.Matches(webrc);
                        if (mc3.Count > 0)
                        {
                            foreach (System.Text.RegularExpressions.Match m2 in mc3)
                            {
                                if (m2.Success)
                                {
                                    string name = m2.Groups["name"].ToString();
                                    // AddAppVName overwrites, so with several .appv links the last
                                    // match wins.
                                    theItem.AddAppVName(name);
                                }
                            }
                        }

                        System.Text.RegularExpressions.Regex rex4 = new System.Text.RegularExpressions.Regex(RegExpXml);
                        mc3 = rex4.Matches(webrc);
                        if (mc3.Count > 0)
                        {
                            foreach (System.Text.RegularExpressions.Match m2 in mc3)
                            {
                                if (m2.Success)
                                {
                                    string name = m2.Groups["name"].ToString();
                                    // The name test is case-sensitive here, unlike the file system
                                    // scan, which upper-cases.
                                    if (name.Contains("DeploymentConfig"))
                                    {
                                        theItem.AddDepCfgName(name);
                                    }
                                    else if (name.Contains("UserConfig"))
                                    {
                                        theItem.AddUserCfgName(name);
                                    }
                                }
                            }
                        }

                        // A listing with no .appv link gives no item, but its directory links are
                        // still followed below.
                        if (theItem.AppV_Filename != null)
                        {
                            string theFile = theItem.UNC_Folder + "/" + theItem.AppV_Filename;

                            try
                            {
                                using (WebClient client = new WebClient())
                                {
                                    using Stream strm = client.OpenRead(theFile);

                                    //  Note:  As of today, doing this by TCP through TLS will NOT work (used to work, not sure when it broke) as the SharpZip.Lib routines
                                    //         NEED to see the stream seek and inflate and an incoming web item does not allow this.  So what we have to do is
                                    //         take the input and copy it to a memory stream, then work it.
                                    using (MemoryStream outstrm = new MemoryStream())
                                    {
                                        byte[] tempBuffer = new byte[4096];
                                        StreamUtils.Copy(strm, outstrm, tempBuffer);

                                        using (ZipFile zf = new ZipFile(outstrm))
                                        {                               // Note:  ZipFile REQUIRES seek to do quick validity checks
                                            // GetEntry returns null when the entry is absent. The
                                            // call on z then throws, and the catch below logs the
                                            // file and skips it.
                                            ZipEntry z = zf.GetEntry("AppXManifest.xml");

                                            if (z.IsCompressionMethodSupported())
                                            {
                                                using (Stream zipstream = zf.GetInputStream(z))
                                                {
                                                    // The item is added only when the manifest was read
                                                    // without an exception.
                                                    if (ProcessAnAppVFile(SessionId, theItem, zipstream, theFile))
                                                    {
                                                        pList.Add(theItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " Error Processing APPV file " + theFile + " ERR=" + e.Message);
                            }
                        }

                        // so far we have no recursize processing test.  I simply may not have deep recursive Html for this depth.
                        System.Text.RegularExpressions.Regex rex2 = new System.Text.RegularExpressions.Regex(RegExExpDir);
                        System.Text.RegularExpressions.MatchCollection mc2 = rex2.Matches(webrc);
                        if (mc2.Count > 0)
                        {
                            foreach (System.Text.RegularExpressions.Match m1 in mc2)
                            {
                                if (m1.Success)
                                {
                                    System.Text.RegularExpressions.Group g1 = m1.Groups["name"];
                                    // The subfolder URL is built from the link text. "X" plus
                                    // "sub" gives "X/sub".
                                    string newurl = url + "/" + g1.ToString();
                                    // A failed subfolder turns the overall result false, but the
                                    // remaining links are still processed.
                                    if (!ProcessHtmlGroup(SessionId, newurl, RegExExpDir, RegExpAppV, RegExpXml))
                                    {
                                        bRetVal = false;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " GetCollection failure on URL " + url + ": " + e.Message);
                bRetVal = false;
            }

            return bRetVal;
        }

        // flat file system read, simple approach.  
        public bool GetCollection(int SessionId, int DebugLevel)
        {
            bool bRetVal = true;

            try
            {
                pList.Clear();
                // ProcessDI catches and logs its own errors, so this still returns true when
                // folders failed. Only errors before the walk starts reach this catch.
                ProcessDI(SessionId, new System.IO.DirectoryInfo(_Path));
            }
            catch (Exception e)
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " GetCollection failure on UNC Share: " + e.Message);
                bRetVal = false;
            }

            return bRetVal;
        }
        //
        //  Note - on network, recursive descent processing for a depth of 10 typically takes about 600 - 690 milliseconds!  wow is that efficient
        //
        //  This optimization works by iterating down a directory structure, looking for our items.  When it finds ONE of our items, there is no need to continue.
        //  it is a true perfect hash match.
        public void ProcessDI(int SessionId, DirectoryInfo folder)
        {
            int cnt;

            try
            {
                // this gets of all present AppV items in the directory and all subordinate directories.  we just need one of these that is an
                // appv file, thats how we know things are good.  So we don't need to ignore the count It will iterate.
                cnt = folder.EnumerateFileSystemInfos("*.AppV", System.IO.SearchOption.AllDirectories).Count();

                // important optimization:    We only ever need ONE AppV exe that would be readable, and we may need an XML config file.
                PkgItemUNC item = new PkgItemUNC(folder.FullName);

                // look at does tis diretcory have a .AppV file?  can be one or many.  if its not a file pkg we dont care.
                foreach (FileInfo file in folder.EnumerateFiles())
                {
                    // Extensions are compared upper-cased. With several .appv files, the last one
                    // enumerated is the one opened.
                    if (file.Extension.ToUpper().EndsWith("APPV"))
                    {
                        item.AddAppVName(file.Name);
                    }
                    // additionally we need to check ff the config file is present.  
                    if (file.Extension.ToUpper().EndsWith("XML"))
                    {
                        // A name containing both markers sets both fields. A later match in
                        // enumeration order replaces an earlier one.
                        if (file.Name.ToUpper().Contains("DEPLOYMENTCONFIG"))
                        {
                            item.AddDepCfgName(file.Name);
                        }
                        if (file.Name.ToUpper().Contains("USERCONFIG"))
                        {
                            item.AddUserCfgName(file.Name);
                        }
                    }
                }

                // Next we can pick apart the larger AppV file to get more details.
                if (item.AppV_Filename != null)
                {
                    string theFile = item.UNC_Folder + "\\" + item.AppV_Filename;

                    try
                    {
                        // new zip stream with multiple streams added, as well as officially seeping at 64k level 9 compression.
                        // This is NOT a true zip file, it is an .AppV file.  A true zip file would have extention .ZIP, and would NOT have that encrypted redundant map keys, it would use the standard strings
                        // by default.
                        using (ZipFile zf = new ZipFile(theFile))
                        {
                            try
                            {
                                ZipEntry z;

                                z = zf.GetEntry("AppXManifest.xml");
                                
                                // A missing manifest makes z null, so this call throws. The catch
                                // below logs it at Debugging level, which the default threshold of
                                // 1 does not write.
                                if (z.IsCompressionMethodSupported())
                                {
                                    using (Stream zipstream = zf.GetInputStream(z))
                                    {
                                        try
                                        {
                                            // ProcessAnAppVFile catches its own read errors and
                                            // returns false, so the package is simply left out.
                                            if (ProcessAnAppVFile(SessionId, item, zipstream, theFile))
                                            {
                                                pList.Add(item);
                                            }
                                        }
                                        catch (Exception theError)
                                        {
                                            AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " Unexpected error reading manifest: " + theError.Message);
                                        }

                                    }
                                }
                            }
                            catch (Exception theError)
                            {
                                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.Debugging, AppVSelfService.PrintSessionId(SessionId) + " Bad Package " + item.UNC_Folder + "\\" + item.AppV_Filename + " ERR=" + theError.Message);
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " Error Processing APPV file " + item.UNC_Folder + "\\" + item.AppV_Filename + " ERR=" + e.Message);
                    }
                }

                // next iterate each directory under this.
                foreach (System.IO.DirectoryInfo di in folder.EnumerateDirectories())
                {
                    // Subfolders are handled after this folder's own package. An error inside one
                    // is caught in that call and does not stop its siblings.
                    ProcessDI(SessionId, di);
                }
            }
            catch (Exception e)
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " ProcessDI failure: " + e.Message);
            }
        }

        // it doesn't matter if its a file stream or HTTP stream, makes no difference.  Its transparent to us.
        // note, the stream is presumed to be seekable.  
        private bool ProcessAnAppVFile(int SessionId, PkgItemUNC item, Stream zipstream, string URI)
        {
            // Returns false only when reading the XML throws. Missing attributes just leave fields
            // null. Elements are matched by their upper-cased name including any prefix, so
            // "appv:TargetOSes" matches while Identity must appear unprefixed.
            bool bRetVal = true;

            try
            {
                using (XmlReader reader = XmlReader.Create(zipstream))
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                { 
                                    string TheElement = reader.Name.ToUpper();

                                    switch (TheElement)
                                    {
                                        case "PACKAGE":
                                            // no data needed here, it just starts the list of document objects.
                                            break;
                                        case "IDENTITY":
                                            // we have the data we need here to do the trick...
                                            // the identiy contains the ImageBinding (name) and Version, and the UUID.  This is not a GUID, its not in the Windows list.
                                            // these are REGULAR strings we can display on any report.

                                            // top level values we may or may not need
                                            if (reader.HasAttributes)
                                            {
                                                try
                                                {
                                                    item.PkgInternal_Version = reader.GetAttribute("Version");
                                                }
                                                catch(Exception e)
                                                {
                                                    AppVSelfService.DumpToEventLog(10, AppVSelfService.PrintSessionId(SessionId) + " AppXManifest:Identity.Version ERR=" + e.Message);
                                                }

                                                // by design, InternalVersionId is always identical across systems.  It is determined by GUID, just updated.
                                                // our updated compare routine will try to find both the human name, the Guid,  and the GuidVersion (slightly different)
                                                // we already have the id or are about to get it.
                                                try
                                                {
                                                    // The qualified name is matched as written in the
                                                    // file, so the appv prefix is tried first and
                                                    // auto-ns1 second.
                                                    item.PkgInternal_IDGuid = reader.GetAttribute("appv:PackageId");
                                                }
                                                catch { }
                                                // An empty value is treated the same as a missing
                                                // one, so the second prefix is tried.
                                                if (item.PkgInternal_IDGuid == null || item.PkgInternal_IDGuid.Length == 0)
                                                {
                                                    try
                                                    {
                                                        item.PkgInternal_IDGuid = reader.GetAttribute("auto-ns1:PackageId");
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        AppVSelfService.DumpToEventLog(10, AppVSelfService.PrintSessionId(SessionId) + " AppXManifest:Identity.PackageId ERR=" + e.Message);
                                                    }
                                                }
                                                
                                                // ALL of these are required to be a match to be be in use correctly per AppV engine.  I don't have ALL of these in a given system though.
                                                //  one of our test VM's is missing the VersionId prefix from the AppXManifest 
                                                try
                                                {
                                                    item.PkgInternal_VersionIDGuid = reader.GetAttribute("appv:VersionId");
                                                }
                                                catch {}

                                                if (item.PkgInternal_VersionIDGuid == null || item.PkgInternal_VersionIDGuid.Length == 0)
                                                {
                                                    try
                                                    {
                                                        item.PkgInternal_VersionIDGuid = reader.GetAttribute("auto-ns1:VersionId");
                                                    }
                                                    catch (Exception e) 
                                                    { 
                                                        AppVSelfService.DumpToEventLog(10, AppVSelfService.PrintSessionId(SessionId) + " AppXManifest:Identiry.VersionId ERR=" + e.Message); 
                                                    }
                                                }
                                            }

                                            break;
                                        case "DISPLAYNAME":
                                            // gets the human name, which has no version number normally (part of the Identity section)
                                            try
                                            {
                                                // ReadInnerXml returns the markup inside the element
                                                // unescaped as written, and moves the reader past
                                                // the DisplayName end tag.
                                                string s = reader.ReadInnerXml();
                                                item.PkgInternal_Name = s;
                                            }
                                            catch (Exception e)
                                            {
                                                AppVSelfService.DumpToEventLog(10, AppVSelfService.PrintSessionId(SessionId) + " AppXManifest:Identity.Name ERR=" + e.Message);
                                            }
                                            break;
                                        case "TARGETOSES":
                                        case "APPV:TARGETOSES":
                                            // per http://msdn.microsoft.com/en-us/library/jj847661.aspx target OS can have a sequencing station flag too
                                            try
                                            {
                                                if (reader.HasAttributes)
                                                {
                                                    string x = reader.GetAttribute("SequencingStationProcessorArchitecture");
                                                    // Only the exact, case-sensitive "x64" sets the
                                                    // flag. Any other value leaves it false.
                                                    if (x != null && x.Equals("x64"))
                                                    {
                                                        item.prerequisites_SequencedOnX64 = true;
                                                    }
                                                }
                                            }
                                            catch { }
                                            break;
                                    }

                                    break;
                                }
                            case XmlNodeType.Attribute:
                                {
                                    break;
                                }
                        }
                    }

                    reader.Close();
                }
            }
            catch(Exception e)
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " Unexpected error reading manifest: " + e.Message);
                bRetVal = false;
            }

            return bRetVal;
        }
    }
    /// <summary>
    /// One package folder: its folder path or URL, the last file names set, and values from the
    /// manifest. A null field means it was not found.
    /// </summary>
    public class PkgItemUNC
    {
        public string UNC_Folder;
        public string AppV_Filename;
        public string DepCfg_Filename;
        public string UserCfg_Filename;
        // contents of the AppV manifest
        public string PkgInternal_Name;
        public string PkgInternal_Version;
        public string PkgInternal_IDGuid;                // PackageID= in manifest aka UUID
        public string PkgInternal_VersionIDGuid;         // VersionID= in manifest aka UUID
        public bool prerequisites_SequencedOnX64;

        // collected
        public List<string> Icons = new List<string>();

        public PkgItemUNC(string folder)
        {
            UNC_Folder = folder;
        }

        public void AddAppVName(string appvfilename)
        {
            // Replaces any earlier name, so the last call wins.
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
