/*
 * Loads connection-group definitions from .AppG XML files into pList, reading them either from a
 * UNC share or from an HTML directory listing on a web server. The constructor picks the source
 * from the path and loads at once. Each load clears pList and then adds one ConnGroupUNC per file
 * that parses. ReadCGXML fills a group's attributes and its package list from the XML, and
 * rethrows parse errors so only that file is dropped. SetNewUncPath only stores the new path, so a
 * Get method must be called to reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace AppV_SelfServe.Lists
{
    class List_UNC_ConnGroups
    {
        private String _Path;
        public List<ConnGroupUNC> pList = new List<ConnGroupUNC>();

        public List_UNC_ConnGroups(String Path,int DebugLevel)
        {
            _Path = Path;

            // Only a path beginning with two backslashes is read as a share; every other path,
            // including a local drive path, is treated as a URL.
            if (Path.StartsWith(@"\\"))
            {
                GetCollection(DebugLevel);
            }
            else
            {
                GetWebCollection(DebugLevel);
            }

        }
        public void SetNewUncPath(string Path)
        {
            _Path = Path;
        }

        public bool GetWebCollection(int DebugLevel)
        {
            bool bRetVal = true;


            try
            {
                pList.Clear();


                // Matches anchor tags whose HREF ends in any character followed by AppG and
                // captures the link text as name. For example, <A
                // HREF="/cg/Office.AppG">Office.AppG</A> yields Office.AppG, later fetched from
                // the listing URL plus /Office.AppG. Tag and attribute case must match exactly.
                String HtmlWebPage = "<A HREF=\\\"\\S+.AppG\">(?<name>\\S+)</A>";

                // Returns false only when the listing page itself cannot be read; group files that
                // fail are logged and left out.
                bRetVal = ProcessHtmlGroup(_Path, HtmlWebPage);
            }
            catch (Exception exw)
            {
                MainWindow.DumpToEventlog(1, "GetCollection failure on URL site: " + exw.Message);
                bRetVal = false;
            }


            return bRetVal;
        }

        public bool ProcessHtmlGroup(String url, String RegExpAppG)
        {
            bool bRetVal = true;

            try
            {
                using (var response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                using (var stream = new StreamReader(response.GetResponseStream()))
                {
                    String pagetext = stream.ReadToEnd();

                    Regex wordSearch = new System.Text.RegularExpressions.Regex(RegExpAppG);
                    MatchCollection theMatches = wordSearch.Matches(pagetext);

                    if (theMatches.Count > 0)
                    {
                        foreach (Match aMatch in theMatches)
                        {
                            if (aMatch.Success)
                            {
                                String theGroup = (aMatch.Groups["name"]).ToString();
                                ConnGroupUNC NewGroup = new ConnGroupUNC(url, theGroup);

                                String aPath = url + "/" + theGroup;

                                try
                                {
                                    using (WebClient wc = new WebClient())
                                    {

                                        using (Stream webStream = wc.OpenRead(aPath))
                                        using (MemoryStream mStream = new MemoryStream())
                                        {
                                            // The download is copied into memory and rewound to
                                            // position 0 so the XML reader starts at the first
                                            // byte. The group is added only after ReadCGXML
                                            // returns, so a file that fails to download or parse
                                            // stays out of pList.
                                            webStream.CopyTo(mStream);
                                            mStream.Position = 0;
                                            ReadCGXML(NewGroup, mStream);
                                            pList.Add(NewGroup);
                                        }


                                    }
                                }
                                catch (Exception exp)
                                {
                                    MainWindow.DumpToEventlog(1, "Error Processing APPG file " + aPath + " ERR=" + exp.Message);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception exw)
            {
                MainWindow.DumpToEventlog(1, "GetCollection failure on URL " + url + ": " + exw.Message);
                bRetVal = false;
            }
            return bRetVal;
        }

        public bool GetCollection(int DebugLevel)
        {
            bool bRetVal = true;


            try
            {
                pList.Clear();
                var dir = new DirectoryInfo(_Path);

                var count = dir.EnumerateFileSystemInfos("*.AppG", SearchOption.AllDirectories).Count();
                // EnumerateFiles with no arguments lists only the top directory, so subfolders are
                // not read here.
                foreach (FileInfo file in dir.EnumerateFiles())
                {
                    // The extension is compared upper-cased, so .AppG, .appg and .APPG all
                    // qualify.
                    if (file.Extension.ToUpper().EndsWith("APPG"))
                    {
                        // ConnGroupUNC receives the share path and the bare file name; the full
                        // path for opening is built separately.
                        ConnGroupUNC NewGroup = new ConnGroupUNC(_Path, file.Name);

                        String aPath = _Path + "\\" + file.Name;

                        try
                        {
                            using (FileStream fs = new FileStream(aPath, FileMode.Open, FileAccess.Read))
                            {
                                ReadCGXML(NewGroup, fs);
                                pList.Add(NewGroup);
                            }
                        }
                        catch (Exception exp)
                        {
                            // A per-file failure is logged with the share path, and the loop goes
                            // on to the next file.
                            MainWindow.DumpToEventlog(1, "Error Processing APPG file " + _Path + " ERR=" + exp.Message);
                        }
                    }
                }
            }
            catch (Exception exw)
            {
                MainWindow.DumpToEventlog(1, "GetCollection failure on UNC Share: " + exw.Message);
                // A failure to enumerate the share returns false, and pList keeps whatever was
                // added before the error.
                bRetVal = false;
            }


            return bRetVal;
        }

        private void ReadCGXML(ConnGroupUNC TheGroup, Stream filestream)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(filestream))
                {
                    // Walks every node in document order and acts only on start elements. Names
                    // are compared upper-cased, so AppConnectionGroup and Package match in any
                    // case and at any depth.
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name.ToUpper())
                                {
                                    case "APPCONNECTIONGROUP":
                                        try
                                        {
                                            // GetAttribute returns null for a missing attribute,
                                            // so absent group attributes are stored as null rather
                                            // than as empty strings.
                                            TheGroup.AppConnectionGroupId = reader.GetAttribute("AppConnectionGroupId");
                                        }
                                        catch { }
                                        try
                                        {
                                            TheGroup.VersionId = reader.GetAttribute("VersionId");
                                        }
                                        catch { }
                                        try
                                        {
                                            TheGroup.Priority = reader.GetAttribute("Priority");
                                        }
                                        catch { }
                                        try
                                        {
                                            TheGroup.DisplayName = reader.GetAttribute("DisplayName");
                                        }
                                        catch { }
                                        break;
                                    case "PACKAGE":
                                        // Each Package element adds a new CGItem to the group's
                                        // package list, in document order.
                                        CGItem NewPackageItem = new CGItem();
                                        try
                                        {
                                            NewPackageItem.DisplayName = reader.GetAttribute("DisplayName");
                                        }
                                        catch { }
                                        try
                                        {
                                            NewPackageItem.PackageId = reader.GetAttribute("PackageId");
                                        }
                                        catch { }
                                        try
                                        {
                                            NewPackageItem.VersionId = reader.GetAttribute("VersionId");
                                            // A VersionId of * marks the package version as
                                            // optional; a missing VersionId is null, so Equals
                                            // throws and the catch leaves the flag unchanged.
                                            if (NewPackageItem.VersionId.Equals("*"))
                                            {
                                                NewPackageItem.IsOptionalPackageVersion = true;
                                            }
                                        }
                                        catch { }

                                        try
                                        {
                                            // IsOptional is compared case-insensitively with TRUE;
                                            // a missing attribute throws on ToUpper and the flag
                                            // is left unchanged.
                                            if (reader.GetAttribute("IsOptional").ToUpper().Equals("TRUE"))
                                            {
                                                NewPackageItem.IsOptionalPackage = true;
                                            }
                                        }
                                        catch { }
                                        TheGroup.Packages.Add(NewPackageItem);
                                        break;

                                }
                                break;
                            case XmlNodeType.Attribute:
                                break;

                        }
                    }
                }
            }
            catch
            {
                throw;      // malformed XML: the caller logs the file and leaves the group out
            }
 
        }

    }
}
