/*
 * Holds the members of one connection group, identified by name and id, and finds a member by
 * version id. FindMemberByVersionId logs each comparison and returns the first member whose
 * GroupVersionId matches ignoring case, or null.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace AppV_SelfServe.Classes
{
	public class ConnectionGroupFamily
	{
		public string ConnectionGroupName;

		public string ConnectionGroupId;

		public List<ConnectionGroupFamilyMember> Members = new List<ConnectionGroupFamilyMember>();

		public ConnectionGroupFamily(string Connectiongroupname, string Connectiongroupid)
		{
			ConnectionGroupName = Connectiongroupname;
			ConnectionGroupId = Connectiongroupid;
		}

		public ConnectionGroupFamilyMember FindMemberByVersionId(string versionid)
		{
			int logLevel = 10;
			try
			{
				MainWindow.DumpToEventlog(logLevel, "FindMemberByVersionId(" + versionid + ")");
				foreach (ConnectionGroupFamilyMember member in Members)
				{
					MainWindow.DumpToEventlog(logLevel + 1, "Test against " + member.GroupVersionId);
					// A null id on either side throws here, and the empty catch turns that into
					// the same null result as no match.
					if (member.GroupVersionId.ToUpper().Equals(versionid.ToUpper()))
					{
						MainWindow.DumpToEventlog(logLevel + 2, "Match");
						return member;
					}
				}
			}
			catch
			{
			}
			MainWindow.DumpToEventlog(logLevel, "NO MATCH");
			return null;
		}
	}
}
