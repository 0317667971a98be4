/*
 * Keeps connection group families ordered by name and looks them up by id or by name.
 */
using System.Collections.Generic;

namespace AppV_SelfServe.Classes
{
	public class SortedConnectionGroupFamilies
	{
		public List<ConnectionGroupFamily> Families = new List<ConnectionGroupFamily>();

		public void Add(ConnectionGroupFamily addfamily)
		{
			int index = 0;
			foreach (ConnectionGroupFamily family in Families)
			{
				// Inserts before the first family whose name compares greater, so equal names keep
				// their insertion order; e.g. adding "B" to [A, C] gives [A, B, C]. CompareTo here
				// is culture-sensitive.
				if (family.ConnectionGroupName.CompareTo(addfamily.ConnectionGroupName) > 0)
				{
					Families.Insert(index, addfamily);
					return;
				}
				index++;
			}
			Families.Add(addfamily);
		}

		public ConnectionGroupFamily FindFamilyById(string GroupId)
		{
			try
			{
				foreach (ConnectionGroupFamily family in Families)
				{
					// Id lookup ignores case, while the name lookup below is exact; a null
					// argument or stored value throws inside the try and yields null.
					if (GroupId.ToUpper().Equals(family.ConnectionGroupId.ToUpper()))
					{
						return family;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		public ConnectionGroupFamily FindFamilyByName(string Name)
		{
			try
			{
				foreach (ConnectionGroupFamily family in Families)
				{
					if (Name.Equals(family.ConnectionGroupName))
					{
						return family;
					}
				}
			}
			catch
			{
			}
			return null;
		}
	}
}
