/*
 * Builds pList, a list of package items, by walking either a file share through ProcessDI or a web
 * directory listing through ProcessHtmlGroup, chosen by the path given to the constructor. Each
 * folder becomes one PkgItemUNC holding the .appv, DeploymentConfig and UserConfig file names
 * found there, and only folders whose item ends with AppV_Filename set are opened as packages. The
 * package's AppXManifest.xml is read from the .appv zip by ProcessAnAppVFile, then the first icon
 * it names is decoded from the same zip. Both walks recurse into every subfolder and log errors
 * instead of rethrowing them.
 */
using AppV_SelfServe.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Xml;

namespace AppV_SelfServe.Lists
{
	public class List_UNC_Packages
	{
		private string _Path;

		public List<PkgItemUNC> pList = new List<PkgItemUNC>();

		/// <summary>
		/// A path starting with two backslashes is walked as a UNC share; anything else is fetched
		/// as a web URL. Either way pList is filled during construction.
		/// </summary>
		public List_UNC_Packages(string Path, int DebugLevel)
		{
			_Path = Path;
			if (Path.StartsWith("\\\\"))
			{
				GetCollection(DebugLevel);
			}
			else
			{
				GetWebCollection(DebugLevel);
			}
		}

		/// <summary>
		/// Only replaces the stored path; pList keeps its old items until GetCollection or
		/// GetWebCollection is called, and each of those clears it first.
		/// </summary>
		public void SetNewUncPath(string Path)
		{
			_Path = Path;
		}

		public bool GetWebCollection(int DebugLevel)
		{
			bool result = true;
			try
			{
				pList.Clear();
				// These patterns read an HTML directory listing: subfolders are links preceded by
				// an escaped <dir> marker, and the name group captures each link's text.
				string regExExpDir = "&lt;dir&gt; <A HREF=\\\"\\S+\">(?<name>\\S+)</A>";
				string regExpAppV = "<A HREF=\\\"\\S+.appv\">(?<name>\\S+)</A>";
				string regExpXml = "<A HREF=\\\"\\S+.xml\">(?<name>\\S+)</A>";
				// The returned flag is false if this listing or any nested one failed; items
				// already found stay in pList.
				result = ProcessHtmlGroup(_Path, regExExpDir, regExpAppV, regExpXml);
			}
			catch (Exception ex)
			{
				MainWindow.DumpToEventlog(1, "GetCollection failure on URL site: " + ex.Message);
				result = false;
			}
			return result;
		}

		public bool ProcessHtmlGroup(string url, string RegExExpDir, string RegExpAppV, string RegExpXml)
		{
			bool result = true;
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
				{
					string input = streamReader.ReadToEnd();
					// One item stands for the whole folder at this URL, and every matched file
					// name is added to it.
					PkgItemUNC pkgItemUNC = new PkgItemUNC(url);
					Regex appvRegex = new Regex(RegExpAppV);
					MatchCollection appvMatches = appvRegex.Matches(input);
					if (appvMatches.Count > 0)
					{
						foreach (Match appvMatch in appvMatches)
						{
							if (appvMatch.Success)
							{
								string appvName = appvMatch.Groups["name"].ToString();
								pkgItemUNC.AddAppVName(appvName);
								Console.WriteLine(appvMatch.Groups["name"]);
							}
						}
					}
					Regex xmlRegex = new Regex(RegExpXml);
					MatchCollection xmlMatches = xmlRegex.Matches(input);
					if (xmlMatches.Count > 0)
					{
						foreach (Match xmlMatch in xmlMatches)
						{
							if (xmlMatch.Success)
							{
								string xmlName = xmlMatch.Groups["name"].ToString();
								// XML names are sorted case-sensitively here: DeploymentConfig is
								// checked before UserConfig, and other XML files are ignored.
								if (xmlName.Contains("DeploymentConfig"))
								{
									pkgItemUNC.AddDepCfgName(xmlName);
								}
								else if (xmlName.Contains("UserConfig"))
								{
									pkgItemUNC.AddUserCfgName(xmlName);
								}
							}
						}
					}
					// Only a folder that yielded an .appv name is opened; the package is fetched
					// from the folder URL joined with a forward slash.
					if (pkgItemUNC.AppV_Filename != null)
					{
						string appvPath = pkgItemUNC.UNC_Folder + "/" + pkgItemUNC.AppV_Filename;
						try
						{
							using (WebClient webClient = new WebClient())
							{
								using Stream stream = webClient.OpenRead(appvPath);
								// The download is copied into memory because ZipFile needs a
								// seekable stream to read the archive directory.
								using (MemoryStream memoryStream = new MemoryStream())
								{
									ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(stream, memoryStream, new byte[4096]);
									using (ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(memoryStream))
									{
										ICSharpCode.SharpZipLib.Zip.ZipEntry entry = zipFile.GetEntry("AppXManifest.xml");
										if (entry.IsCompressionMethodSupported())
										{
											using (Stream inputStream = zipFile.GetInputStream(entry))
											{
												// The item is kept only if the manifest parse
												// succeeds; icon errors are logged without dropping
												// it.
												if (ProcessAnAppVFile(pkgItemUNC, inputStream, appvPath))
												{
													if (pkgItemUNC.Icons.Count > 0)
													{
														try
														{
															MainWindow.DumpToEventlog(7, "Try to find icon " + pkgItemUNC.Icons[0]);
															// Looks up the first icon path by name; if the
															// direct lookup fails, every entry is scanned for an
															// exact name match.
															ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = zipFile.GetEntry(pkgItemUNC.Icons[0]);
															if (zipEntry == null)
															{
																foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipItem in zipFile)
																{
																	MainWindow.DumpToEventlog(7, "filename=" + zipItem.Name);
																	if (zipItem.Name.Equals(pkgItemUNC.Icons[0]))
																	{
																		zipEntry = zipItem;
																		MainWindow.DumpToEventlog(7, "icon match");
																		break;
																	}
																}
															}
															MainWindow.DumpToEventlog(7, "post match check");
															if (zipEntry.IsCompressionMethodSupported())
															{
																MainWindow.DumpToEventlog(7, "Try to stream icon");
																using (Stream iconStream = zipFile.GetInputStream(zipEntry))
																{
																	MainWindow.DumpToEventlog(7, "Try to create memory icon");
																	IconBitmapDecoder iconBitmapDecoder = new IconBitmapDecoder(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
																	// Picks the tallest frame no higher than 48, e.g.
																	// heights 16, 32, 48, 256 select 48; if none
																	// qualifies, frame 0 is used.
																	int bestFrame = 0;
																	double bestHeight = 0.0;
																	for (int i = 0; i < iconBitmapDecoder.Frames.Count; i++)
																	{
																		double height = iconBitmapDecoder.Frames[i].Height;
																		if (height > bestHeight && height <= 48.0)
																		{
																			bestHeight = height;
																			bestFrame = i;
																		}
																	}
																	BitmapSource iconImageSource = iconBitmapDecoder.Frames[bestFrame];
																	pkgItemUNC.IconImageSource = iconImageSource;
																}
															}
														}
														catch (Exception ex)
														{
															MainWindow.DumpToEventlog(5, "ERROR reading icon.  Name=" + pkgItemUNC.Icons[0] + " ERR=" + ex.Message);
														}
													}
													pList.Add(pkgItemUNC);
												}
											}
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							MainWindow.DumpToEventlog(1, "Error Processing APPV file " + appvPath + " ERR=" + ex.Message);
						}
					}
					// Subfolders are handled after this folder's package, each by a recursive call
					// on url/name; one failing subfolder sets the result false but the others
					// still run.
					Regex dirRegex = new Regex(RegExExpDir);
					MatchCollection dirMatches = dirRegex.Matches(input);
					if (dirMatches.Count > 0)
					{
						foreach (Match dirMatch in dirMatches)
						{
							if (dirMatch.Success)
							{
								Group group = dirMatch.Groups["name"];
								string subUrl = url + "/" + group.ToString();
								if (!ProcessHtmlGroup(subUrl, RegExExpDir, RegExpAppV, RegExpXml))
								{
									result = false;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failed request or read here skips this folder and every folder below it.
				MainWindow.DumpToEventlog(1, "GetCollection failure on URL " + url + ": " + ex.Message);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Clears pList and walks the share from _Path; only a failure before the walk starts, such
		/// as building the DirectoryInfo, returns false, since ProcessDI logs its own errors.
		/// </summary>
		public bool GetCollection(int DebugLevel)
		{
			bool result = true;
			try
			{
				pList.Clear();
				DirectoryInfo folder = new DirectoryInfo(_Path);
				ProcessDI(folder);
			}
			catch (Exception ex)
			{
				MainWindow.DumpToEventlog(1, "GetCollection failure on UNC Share: " + ex.Message);
				result = false;
			}
			return result;
		}

		public void ProcessDI(DirectoryInfo folder)
		{
			try
			{
				folder.EnumerateFileSystemInfos("*.AppV", SearchOption.AllDirectories).Count();
				PkgItemUNC pkgItemUNC = new PkgItemUNC(folder.FullName);
				// Extensions are matched case-insensitively, and a config XML is sorted by whether
				// its upper-cased name contains DEPLOYMENTCONFIG or USERCONFIG.
				foreach (FileInfo fileInfo in folder.EnumerateFiles())
				{
					if (fileInfo.Extension.ToUpper().EndsWith("APPV"))
					{
						pkgItemUNC.AddAppVName(fileInfo.Name);
					}
					if (fileInfo.Extension.ToUpper().EndsWith("XML"))
					{
						if (fileInfo.Name.ToUpper().Contains("DEPLOYMENTCONFIG"))
						{
							pkgItemUNC.AddDepCfgName(fileInfo.Name);
						}
						if (fileInfo.Name.ToUpper().Contains("USERCONFIG"))
						{
							pkgItemUNC.AddUserCfgName(fileInfo.Name);
						}
					}
				}
				if (pkgItemUNC.AppV_Filename != null)
				{
					// The .appv is opened straight from the share, joined with a backslash, unlike
					// the web walk, which downloads it first.
					string appvPath = pkgItemUNC.UNC_Folder + "\\" + pkgItemUNC.AppV_Filename;
					try
					{
						using (ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(appvPath))
						{
							ICSharpCode.SharpZipLib.Zip.ZipEntry entry = zipFile.GetEntry("AppXManifest.xml");
							if (entry.IsCompressionMethodSupported())
							{
								using (Stream inputStream = zipFile.GetInputStream(entry))
								{
									if (ProcessAnAppVFile(pkgItemUNC, inputStream, appvPath))
									{
										// Icon lookup and frame choice work as in the web walk:
										// the first icon, at most 48 high.
										if (pkgItemUNC.Icons.Count > 0)
										{
											try
											{
												MainWindow.DumpToEventlog(7, "Try to find icon " + pkgItemUNC.Icons[0]);
												ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = zipFile.GetEntry(pkgItemUNC.Icons[0]);
												if (zipEntry == null)
												{
													foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry item in zipFile)
													{
														MainWindow.DumpToEventlog(7, "filename=" + item.Name);
														if (item.Name.Equals(pkgItemUNC.Icons[0]))
														{
															zipEntry = item;
															MainWindow.DumpToEventlog(7, "icon match");
															break;
														}
													}
												}
												MainWindow.DumpToEventlog(7, "post match check");
												if (zipEntry.IsCompressionMethodSupported())
												{
													MainWindow.DumpToEventlog(7, "Try to stream icon");
													using (Stream stream = zipFile.GetInputStream(zipEntry))
													{
														MainWindow.DumpToEventlog(7, "Try to create memory icon");
														IconBitmapDecoder iconBitmapDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
														int bestFrame = 0;
														double bestHeight = 0.0;
														for (int i = 0; i < iconBitmapDecoder.Frames.Count; i++)
														{
															double height = iconBitmapDecoder.Frames[i].Height;
															if (height > bestHeight && height <= 48.0)
															{
																bestHeight = height;
																bestFrame = i;
															}
														}
														BitmapSource iconImageSource = iconBitmapDecoder.Frames[bestFrame];
														pkgItemUNC.IconImageSource = iconImageSource;
													}
												}
											}
											catch (Exception ex)
											{
												MainWindow.DumpToEventlog(5, "ERROR reading icon.  Name=" + pkgItemUNC.Icons[0] + " ERR=" + ex.Message);
											}
										}
										pList.Add(pkgItemUNC);
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						MainWindow.DumpToEventlog(1, "Error Processing APPV file " + appvPath + " ERR=" + ex.Message);
					}
				}
				// Recursion runs after this folder is done; an error in one folder is logged and
				// its subfolders are not reached, but sibling folders continue.
				foreach (DirectoryInfo subFolder in folder.EnumerateDirectories())
				{
					ProcessDI(subFolder);
				}
			}
			catch (Exception ex)
			{
				MainWindow.DumpToEventlog(1, "ProcessDI failure: " + ex.Message);
			}
		}

		/// <summary>
		/// Streams the manifest and fills the item's icons, x64 flag, version, ids and display
		/// name. Element names are upper-cased, so prefixed and unprefixed forms of Icon and
		/// TargetOSes both match. Errors for each field are caught on their own; it returns false
		/// only when the reader itself fails, such as on malformed XML.
		/// </summary>
		private bool ProcessAnAppVFile(PkgItemUNC item, Stream s, string URI)
		{
			bool result = true;
			try
			{
				using (XmlReader xmlReader = XmlReader.Create(s))
				{
					while (xmlReader.Read())
					{
						switch (xmlReader.NodeType)
						{
						case XmlNodeType.Element:
							switch (xmlReader.Name.ToUpper())
							{
							case "PACKAGE":
								break;
							case "APPV:ICON":
							case "ICON":
								try
								{
									string iconPath = xmlReader.ReadInnerXml();
									// Worked example: "[{AppVPackageRoot}]\a.ico" drops its
									// 19-character token to give "Root\a.ico", later "Root/a.ico".
									// Any other token moves under Root/VFS: "[{Token}]\a b.ico"
									// loses "[{", then the first "}" and "]", giving
									// "Root/VFS/Token\a b.ico", which the steps below turn into
									// "Root/VFS/Token/a%20b.ico".
									if (iconPath.StartsWith("[{AppVPackageRoot}]"))
									{
										iconPath = "Root" + iconPath.Substring(19);
									}
									else
									{
										iconPath = "Root/VFS/" + iconPath.Substring(2);
										int closeBrace = iconPath.IndexOf("}");
										iconPath = iconPath.Substring(0, closeBrace) + iconPath.Substring(closeBrace + 1);
										int closeBracket = iconPath.IndexOf("]");
										iconPath = iconPath.Substring(0, closeBracket) + iconPath.Substring(closeBracket + 1);
									}
									// Backslashes become slashes, and braces and spaces are
									// percent-encoded, which puts the path in the form compared
									// against zip entry names.
									iconPath = iconPath.Replace('\\', '/');
									iconPath = iconPath.Replace("{", "%7B");
									iconPath = iconPath.Replace("}", "%7D");
									iconPath = iconPath.Replace(" ", "%20");
									item.Icons.Add(iconPath);
								}
								catch
								{
								}
								break;
							case "APPV:TARGETOSES":
							case "TARGETOSES":
								try
								{
									if (xmlReader.HasAttributes)
									{
										// Only the exact value "x64" sets the flag; other or
										// missing values leave it as it was.
										string architecture = xmlReader.GetAttribute("SequencingStationProcessorArchitecture");
										if (architecture != null && architecture.Equals("x64"))
										{
											item.prerequisites_SequencedOnX64 = true;
										}
									}
								}
								catch
								{
								}
								break;
							case "IDENTITY":
								if (xmlReader.HasAttributes)
								{
									try
									{
										item.PkgInternal_Version = xmlReader.GetAttribute("Version");
									}
									catch (Exception ex)
									{
										MainWindow.DumpToEventlog(10, "AppXManifest:Identity.Version ERR=" + ex.Message);
									}
									try
									{
										// The package id and version id are read with the appv
										// prefix first and, when that gives null or empty, with
										// the auto-ns1 prefix.
										item.PkgInternal_IDGuid = xmlReader.GetAttribute("appv:PackageId");
									}
									catch
									{
									}
									if (item.PkgInternal_IDGuid == null || item.PkgInternal_IDGuid.Length == 0)
									{
										try
										{
											item.PkgInternal_IDGuid = xmlReader.GetAttribute("auto-ns1:PackageId");
										}
										catch (Exception ex)
										{
											MainWindow.DumpToEventlog(10, "AppXManifest:Identity.PackageId ERR=" + ex.Message);
										}
									}
									try
									{
										item.PkgInternal_VersionIDGuid = xmlReader.GetAttribute("appv:VersionId");
									}
									catch
									{
									}
									if (item.PkgInternal_VersionIDGuid == null || item.PkgInternal_VersionIDGuid.Length == 0)
									{
										try
										{
											item.PkgInternal_VersionIDGuid = xmlReader.GetAttribute("auto-ns1:VersionId");
										}
										catch (Exception ex)
										{
											MainWindow.DumpToEventlog(10, "AppXManifest:Identiry.VersionId ERR=" + ex.Message);
										}
									}
								}
								break;
							case "DISPLAYNAME":
								try
								{
									// ReadInnerXml moves the reader past this element, so the loop
									// resumes after it.
									item.PkgInternal_Name = xmlReader.ReadInnerXml();
								}
								catch (Exception ex)
								{
									MainWindow.DumpToEventlog(10, "AppXManifest:Identity.Name ERR=" + ex.Message);
								}
								break;
							}
							break;
						case XmlNodeType.Attribute:
							break;
						}
					}
					xmlReader.Close();
				}
			}
			catch (Exception ex)
			{
				MainWindow.DumpToEventlog(1, "Unexpected error reading manifest: " + ex.Message);
				result = false;
			}
			return result;
		}
	}
}
