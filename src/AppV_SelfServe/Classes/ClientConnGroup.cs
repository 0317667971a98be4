/*
 * Plain data holder for one connection group as seen on the client: its display name, ids, version
 * and priority strings, and four flags that the constructor starts at false.
 */
namespace AppV_SelfServe.Classes
{
	public class ClientConnGroup
	{
		public string DisplayName
		{
			get;
			set;
		}

		public string AppConnectionGroupId
		{
			get;
			set;
		}

		public string VersionId
		{
			get;
			set;
		}

		public string Priority
		{
			get;
			set;
		}

		public bool IsEnabledToUser
		{
			get;
			set;
		}

		public bool IsEnabledGlobally
		{
			get;
			set;
		}

		public bool InUse
		{
			get;
			set;
		}

        public bool InUseByCurrentUser
		{
			get;
			set;
		}

		public ClientConnGroup()
		{
			IsEnabledToUser = false;
			IsEnabledGlobally = false;
			InUse = false;
            InUseByCurrentUser = false;
		}
	}
}
