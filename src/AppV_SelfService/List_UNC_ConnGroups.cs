/*
 * Builds a list of App-V connection group definitions (.AppG XML files) from either a UNC share
 * folder or an HTTP directory listing page. The constructor chooses the source from the path: a
 * leading double backslash means a file share read by GetCollection, and anything else is fetched
 * as a web page through GetWebCollection and ProcessHtmlGroup. Both routes pass each file's stream
 * to ReadCGXML, which fills a ConnGroupUNC with the group's attributes and its package entries. A
 * group is added to pList only if parsing finishes without an exception. GetCollection and
 * GetWebCollection clear pList before refilling it, and they report failures through the event log
 * and a false return rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using AppV_SelfServe;

//  Lets us read connection groups in a UNC.  A lot easier than packages
//
namespace AppV_SelfService
{
    public class List_UNC_ConnGroups
    {
        /// <summary>
        /// Source location used by the collection methods; it is either a UNC folder or a base URL.
        /// </summary>
        private string _Path;
        /// <summary>
        /// Results of the most recent collection pass, holding one entry per .AppG file that
        /// parsed.
        /// </summary>
        public List<ConnGroupUNC> pList = new List<ConnGroupUNC>();

        //
        //  Constructor to get the list.
        //
        // First section is debug, the rest are temporary values being passed in to set up the
        // system to do the work.
        public List_UNC_ConnGroups(int SessionId,
                                  string Path,
                                  int DebugLevel)
        {
            // ok getting the name back should be our UNC path, then we just to a read 
            // to get the APPG file names.
            _Path = Path;
            // Only the prefix decides the route, so a local path such as C:\groups would be
            // requested over HTTP. The bool results of both calls are discarded, so a failed read
            // just leaves pList empty or partial.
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
            // Only stores the path and does not re-read anything; GetCollection or
            // GetWebCollection must be called afterwards to refresh pList.
            _Path = Path;
        }
        public bool GetWebCollection(int SessionId, int DebugLevel)
        {
            bool bRetVal = true;

            try
            {
                // Clearing here, and not in ProcessHtmlGroup, means a direct call to
                // ProcessHtmlGroup appends to whatever is already in the list.
                pList.Clear();

                // this is the regular expression we apply on the HTML pages looking for folders.   when single quotes it comes up backwards for some reason
                string RegExpAppG = @"<A HREF=\""\S+.AppG\"">(?<name>\S+)</A>";

                // The pattern captures the link text as the named group "name". For example, <A
                // HREF="/cg/Office.AppG">Office.AppG</A> yields "Office.AppG".
                bRetVal = ProcessHtmlGroup(SessionId, _Path, RegExpAppG);

            }
            catch (Exception e)
            {
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " GetCollection failure on URL site: " + e.Message);
                bRetVal = false;
            }

            return bRetVal;
        }
        /// <summary>
        /// Single-level scan of the page, with no descent into sub-folders. The result is false
        /// only when the page itself cannot be fetched or read; a bad individual .AppG file is
        /// logged and skipped.
        /// </summary>
        public bool ProcessHtmlGroup(int SessionId, string url, string RegExpAppG)
        {
            bool bRetVal = true;

            try
            {
                HttpWebRequest rCloudRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                using (HttpWebResponse rCloudResponse = (HttpWebResponse)rCloudRequest.GetResponse())
                {
                    using (StreamReader oReader = new StreamReader(rCloudResponse.GetResponseStream()))
                    {
                        // The whole listing is read into memory so that the regex can run over the
                        // complete HTML.
                        string webrc = oReader.ReadToEnd();

                        System.Text.RegularExpressions.Regex rex1 = new System.Text.RegularExpressions.Regex(RegExpAppG);
                        System.Text.RegularExpressions.MatchCollection mc1 = rex1.Matches(webrc);
                        if (mc1.Count > 0)
                        {
                            foreach (System.Text.RegularExpressions.Match m2 in mc1)
                            {
                                if (m2.Success)
                                {
                                    // its an APPG!  process it.
                                    string group = m2.Groups["name"].ToString();
                                    ConnGroupUNC item = new ConnGroupUNC(url, group);
                                    string newurl = url + "/" + group;

                                    try
                                    {

                                        using (WebClient client = new WebClient())
                                        {
                                            using Stream strm = client.OpenRead(newurl);
                                            using (MemoryStream outstrm = new MemoryStream())
                                            { 
                                                strm.CopyTo(outstrm);
                                                // After the copy, the memory stream sits at its end,
                                                // so it must be rewound or the XML reader would see
                                                // no content.
                                                outstrm.Position = 0;
                                                ReadCGXML(item, outstrm);
                                                // This line is reached only if ReadCGXML did not
                                                // throw, so a malformed file never enters the list.
                                                pList.Add(item);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Per-file failure: the loop goes on with the next link
                                        // and the method's result stays true.
                                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " Error Processing APPG file " + newurl + " ERR=" + e.Message);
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
                // Starts a fresh list, so calling this again after SetNewUncPath replaces the
                // earlier results.
                pList.Clear();

                DirectoryInfo di = new System.IO.DirectoryInfo(_Path);
                AppVSelfService.DumpToEventLog(5, AppVSelfService.PrintSessionId(SessionId) + " Generate Connection Group File List on " + _Path);
                di.EnumerateFileSystemInfos("*.AppG", System.IO.SearchOption.AllDirectories).Count();
                // Only files directly in _Path are examined here; .AppG files in sub-folders are
                // not read.
                foreach (System.IO.FileInfo file in di.EnumerateFiles())
                {
                    // The uppercase comparison makes the match case-insensitive. For example,
                    // "Sales.appg" has Extension ".appg", which becomes ".APPG" and matches.
                    if (file.Extension.ToUpper().EndsWith("APPG"))
                    {
                        AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.comparelogic, AppVSelfService.PrintSessionId(SessionId) + " Found file " + _Path + "\\" + file.Name);
                        ConnGroupUNC item = new ConnGroupUNC(_Path, file.Name);

                        string theFile = _Path + "\\" + file.Name;

                        try
                        {
                            // The file is opened read-only, and the using block closes it even
                            // when parsing throws.
                            using (FileStream fs = new FileStream(theFile, FileMode.Open, FileAccess.Read))
                            {
                                ReadCGXML(item, fs);         // just one parse hits everything.
                                pList.Add(item);


                                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.comparelogic, AppVSelfService.PrintSessionId(SessionId) + " AppG file read, DisplayName=" + item.DisplayName);
                            }
                        }
                        catch (Exception e)
                        {
                            // One unreadable or malformed file is logged and skipped, and the scan
                            // continues.
                            AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " Error Processing APPG file " + _Path + "\\" + file.Name + " ERR=" + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the directory itself cannot be opened or enumerated; pList may then
                // hold whatever was added before the failure.
                AppVSelfService.DumpToEventLog((int)AppVSelfService.LogLevels.StateDumps, AppVSelfService.PrintSessionId(SessionId) + " GetCollection failure on UNC Share: " + e.Message);
                bRetVal = false;
            }

            return bRetVal;
        }

        // it doesn't matter if its a file stream or HTTP stream, makes no difference.  Its transparent to us.
        private void ReadCGXML(ConnGroupUNC TheGroup, Stream filestream)
        {
            try
            {
                // XmlReader walks the document forward once, so each attribute is read while the
                // reader is positioned on its element.
                using (XmlReader reader = XmlReader.Create(filestream))
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                {
                                    // Uppercasing makes element matching case-insensitive.
                                    // Elements are matched wherever they are nested, so every
                                    // Package element in the file is collected.
                                    string TheElement = reader.Name.ToUpper();
                                    switch (TheElement)
                                    {
                                        // GetAttribute returns null for an absent attribute, so a
                                        // missing attribute leaves the matching group field null
                                        // and does not throw.
                                        case "APPCONNECTIONGROUP":
                                            // we have the connection group version info that we will need to break tags on during our sorce process by packages.
                                            try
                                            {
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
                                            // A new CGItem is created for every Package element,
                                            // so duplicate entries in the file become duplicate
                                            // list entries.
                                            CGItem nextname = new CGItem();
                                            try
                                            {
                                                nextname.DisplayName = reader.GetAttribute("DisplayName");
                                            }
                                            catch {}
                                            try
                                            {
                                                nextname.PackageId = reader.GetAttribute("PackageId");
                                            }
                                            catch { }
                                            try
                                            {
                                                nextname.VersionId = reader.GetAttribute("VersionId");
                                                // "*" marks a package version as optional. If
                                                // VersionId is absent, the null value throws here,
                                                // the empty catch swallows it, and the flag stays
                                                // false.
                                                if (nextname.VersionId.Equals("*"))
                                                {
                                                    nextname.IsOptionalPackageVersion = true;
                                                }
                                            }
                                            catch { }
                                            try
                                            {
                                                // The comparison ignores case, so "true" and "TRUE"
                                                // both count. A missing IsOptional attribute throws
                                                // on ToUpper, is swallowed, and leaves the package
                                                // non-optional.
                                                if (reader.GetAttribute("IsOptional").ToUpper().Equals("TRUE"))
                                                {
                                                    nextname.IsOptionalPackage = true;
                                                }
                                            }
                                            catch { }
                                            // The package is added even when some of its
                                            // attributes failed to read, so its fields may be
                                            // null.
                                            TheGroup.Packages.Add(nextname);

                                            break;
                                        default:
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
                }
            }
            catch
            {
                throw;      // malformed XML: the caller logs the file and leaves the group out
            }
        }
    }
    //namespace END
}
