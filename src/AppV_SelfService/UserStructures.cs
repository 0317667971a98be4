using AppV_SelfServe.Classes;
using AppV_SelfServe.Lists;

namespace AppV_SelfService {
    /// <summary>
    /// Only the two sorted family collections are created here. The five list fields stay null
    /// until assigned, so code reading them before they are filled must allow for null.
    /// </summary>
    public class UserStructures {
        //This structure will keep track of a list of AD_OU_AppItems
        public List_AD_Ou_AppItems AD_Ou_AppItems;

        //This structure will keep track of UNC packages
        public List_UNC_Packages UNC_Packages;

        //This structure will keep track of UNC Connection Groups
        public List_UNC_ConnGroups UNC_ConnGroups;

        //This structure will keep track of what packages are published on the client
        public List_Client_Pkgs Client_Packages;

        //This structure will keep track of what connection groups are published on the client
        public List_ClientConnGroups Client_ConnGroups;
        
        

        /// <summary>
        /// This variable keeps track AppV packages, sorted by name. Packages are put in family containers.
        /// </summary>
        public SortedPkgFamilies PkgsSortedByName = new SortedPkgFamilies();

        /// <summary>
        /// This variable keeps track of connection groups, sorted by name. CnGrps are put in family containers
        /// </summary>
        public SortedConnectionGroupFamilies ConnectionGroupsSortedByName = new SortedConnectionGroupFamilies();
    }
}
