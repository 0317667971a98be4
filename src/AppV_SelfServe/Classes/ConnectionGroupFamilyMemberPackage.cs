/*
 * Data holder for one package within a connection group version, with its ids and flags for
 * whether the package and this version are known, assigned, present at the client and published,
 * plus its bucket.
 */
namespace AppV_SelfServe.Classes
{
	public class ConnectionGroupFamilyMemberPackage
	{
		public string DisplayName;

		public string PackageId;

		public string VersionId;

		public bool IsPackageKnown;

		public bool IsOptionalPackage;

		public bool IsOptionalPackageVersion;

		public bool IsPackageVersionKnown;

		public bool IsPackageAssignedToUser;

		public bool IsPackageAssignedToMachine;

		public bool IsPackageAssignedAnyway;

		public bool IsPackageAtClient;

		public bool IsPackageVersionAtClient;

		public bool IsPackageVersionPublishedGloballyOrToThisUser;

		public bool IsPackageVersionPublishedToMachine;

		public bool IsPackageVersionPublishedToUser;

		public FamilyBuckets PackageBucket;
	}
}
