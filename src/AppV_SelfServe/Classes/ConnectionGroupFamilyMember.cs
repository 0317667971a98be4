/*
 * Data holder for one version of a connection group: its ids and priority, whether it was found in
 * the share or at the client, its enablement flags, bucket, packages and share path.
 */
using System.Collections.Generic;

namespace AppV_SelfServe.Classes
{
	public class ConnectionGroupFamilyMember
	{
		public string ConnectionGroupName;

		public string ConnectionGroupId;

		public string GroupVersionId;

		public string GroupPriority;

		public bool GroupIsInShare;

		public bool GroupIsAtClient;

		public bool GroupIsEnabledToUser;

		public bool GroupIsEnabledGlobally;

		public ConnGroupBuckets GroupMemberBucket;

		public List<ConnectionGroupFamilyMemberPackage> Packages = new List<ConnectionGroupFamilyMemberPackage>();

		public string SharePath = "";
	}
}
