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
				string regExExpDir = "&lt;dir&gt; <A HREF=\\\"\\S+\">(?<name>\\S+)</A>";
				string regExpAppV = "<A HREF=\\\"\\S+.appv\">(?<name>\\S+)</A>";
				string regExpXml = "<A HREF=\\\"\\S+.xml\">(?<name>\\S+)</A>";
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
					PkgItemUNC pkgItemUNC = new PkgItemUNC(url);
					Regex regex = new Regex(RegExpAppV);
					MatchCollection matchCollection = regex.Matches(input);
					if (matchCollection.Count > 0)
					{
						foreach (Match item in matchCollection)
						{
							if (item.Success)
							{
								string appvName = item.Groups["name"].ToString();
								pkgItemUNC.AddAppVName(appvName);
								Console.WriteLine(item.Groups["name"]);
							}
						}
					}
					Regex regex2 = new Regex(RegExpXml);
					MatchCollection matchCollection2 = regex2.Matches(input);
					if (matchCollection2.Count > 0)
					{
						foreach (Match item2 in matchCollection2)
						{
							if (item2.Success)
							{
								string xmlName = item2.Groups["name"].ToString();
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
					if (pkgItemUNC.AppV_Filename != null)
					{
						string appvPath = pkgItemUNC.UNC_Folder + "/" + pkgItemUNC.AppV_Filename;
						try
						{
							using (WebClient webClient = new WebClient())
							{
								Stream stream = webClient.OpenRead(appvPath);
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
												if (ProcessAnAppVFile(pkgItemUNC, inputStream, appvPath))
												{
													if (pkgItemUNC.Icons.Count > 0)
													{
														try
														{
															MainWindow.DumpToEventlog(7, "Try to find icon " + pkgItemUNC.Icons[0]);
															ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = null;
															zipEntry = zipFile.GetEntry(pkgItemUNC.Icons[0]);
															if (zipEntry == null)
															{
																foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry item3 in zipFile)
																{
																	MainWindow.DumpToEventlog(7, "filename=" + item3.Name);
																	if (item3.Name.Equals(pkgItemUNC.Icons[0]))
																	{
																		zipEntry = item3;
																		MainWindow.DumpToEventlog(7, "icon match");
																		break;
																	}
																}
															}
															MainWindow.DumpToEventlog(7, "post match check");
															if (zipEntry.IsCompressionMethodSupported())
															{
																MainWindow.DumpToEventlog(7, "Try to stream icon");
																using (Stream stream2 = zipFile.GetInputStream(zipEntry))
																{
																	MainWindow.DumpToEventlog(7, "Try to create memory icon");
																	IconBitmapDecoder iconBitmapDecoder = new IconBitmapDecoder(stream2, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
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
						catch (Exception ex2)
						{
							MainWindow.DumpToEventlog(1, "Error Processing APPV file " + appvPath + " ERR=" + ex2.Message);
						}
					}
					Regex regex3 = new Regex(RegExExpDir);
					MatchCollection matchCollection3 = regex3.Matches(input);
					if (matchCollection3.Count > 0)
					{
						foreach (Match item4 in matchCollection3)
						{
							if (item4.Success)
							{
								Group group = item4.Groups["name"];
								string url2 = url + "/" + group.ToString();
								if (!ProcessHtmlGroup(url2, RegExExpDir, RegExpAppV, RegExpXml))
								{
									result = false;
								}
							}
						}
					}
				}
			}
			catch (Exception ex3)
			{
				MainWindow.DumpToEventlog(1, "GetCollection failure on URL " + url + ": " + ex3.Message);
				result = false;
			}
			return result;
		}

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
										if (pkgItemUNC.Icons.Count > 0)
										{
											try
											{
												MainWindow.DumpToEventlog(7, "Try to find icon " + pkgItemUNC.Icons[0]);
												ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = null;
												zipEntry = zipFile.GetEntry(pkgItemUNC.Icons[0]);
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
					catch (Exception ex2)
					{
						MainWindow.DumpToEventlog(1, "Error Processing APPV file " + appvPath + " ERR=" + ex2.Message);
					}
				}
				foreach (DirectoryInfo folder2 in folder.EnumerateDirectories())
				{
					ProcessDI(folder2);
				}
			}
			catch (Exception ex3)
			{
				MainWindow.DumpToEventlog(1, "ProcessDI failure: " + ex3.Message);
			}
		}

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
										catch (Exception ex2)
										{
											MainWindow.DumpToEventlog(10, "AppXManifest:Identity.PackageId ERR=" + ex2.Message);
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
										catch (Exception ex3)
										{
											MainWindow.DumpToEventlog(10, "AppXManifest:Identiry.VersionId ERR=" + ex3.Message);
										}
									}
								}
								break;
							case "DISPLAYNAME":
								try
								{
									item.PkgInternal_Name = xmlReader.ReadInnerXml();
								}
								catch (Exception ex4)
								{
									MainWindow.DumpToEventlog(10, "AppXManifest:Identity.Name ERR=" + ex4.Message);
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
			catch (Exception ex5)
			{
				MainWindow.DumpToEventlog(1, "Unexpected error reading manifest: " + ex5.Message);
				result = false;
			}
			return result;
		}
	}
}
