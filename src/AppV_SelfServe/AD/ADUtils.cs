/*
 * Locates the application groups in the directory and decides, by walking group membership,
 * whether the current user or machine belongs to a given group. When configuration enables
 * directory use, the constructor runs a chain of steps. It finds the domain name from the default
 * server, binds to the domain, finds the single matching application OU, then searches that OU for
 * all group objects, storing each result in a public field. Each step runs only if the one before
 * produced a value, so a failure leaves the later fields null and is logged. The two walk methods
 * recurse through each group's member attribute, comparing SIDs built by AsSidString and looking
 * up members by escaped distinguished name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Security.Principal;
using System.Text;

namespace AppV_SelfServe.AD
{
    public class ADUtils
    {
        public String _LastError;
        /// <summary>
        /// These are the results of the constructor chain; each one stays null when its own stage
        /// or an earlier one fails.
        /// </summary>
        public DirectoryEntry MyAdEntryObject;
        public DirectoryEntry MyAppOuObject;
        public SearchResultCollection MyAppObjects;
               
        public String CurrentDomainName = "";

        public ADUtils(String MyAppOUString,int DebugLevel)
        {            

            _LastError = "";
            CurrentDomainName = "";
            MyAdEntryObject = null;
            MyAppOuObject = null;
            MyAppObjects = null; 

            // When directory use is off, every field keeps its empty or null value and no
            // directory call is made.
            if (MainWindow.M_Configuration.R_UseAD)
            {
                try
                {
                    CurrentDomainName = GetCurrrentDomainName();
                    if (CurrentDomainName.Length > 0)
                    {                                               
                        MyAdEntryObject = GetADEntryObject(CurrentDomainName);

                        if (MyAdEntryObject != null)
                        {
                            MyAppOuObject = GetApplicationOU(MyAdEntryObject,MyAppOUString,DebugLevel);
                            if (MyAppOuObject != null)
                            {                                                                
                                MyAppObjects = GetAppObjects(MyAppOuObject);

                        }
                            else
                            {
                                MainWindow.DumpToEventlog(2,"ERROR: Unable to find the OU.");
                            }
                        }
                        else
                        {
                            MainWindow.DumpToEventlog(2,"ERROR: Unable to communicate with domain server.");
                        }

                    }
                    else
                    {
                        MainWindow.DumpToEventlog(2,"ERROR:  Unable to determine domain name.");
                    }

                }
                catch (Exception exadu)
                {
                    // Exceptions from any stage end up here, logged at level 1, and the fields set
                    // by the stages that finished are kept.
                    MainWindow.DumpToEventlog(1,"AD error: " + exadu.Message);
                }                                                
            }
        }
        public String GetCurrrentDomainName()
        {
            String CurrentDomainNow = "";

            try
            {
                using LdapConnection connection = new LdapConnection("");                
                // An empty server string lets LdapConnection pick the default directory server,
                // and a base-scope search with no base DN reads that server's root entry, which
                // carries its dnsHostName.
                SearchRequest searchRequest =  new SearchRequest();
                searchRequest.Scope = System.DirectoryServices.Protocols.SearchScope.Base;
                SearchResponse PartitionResponse = (SearchResponse)connection.SendRequest(searchRequest);

                String dnsHostNameMe = ((string)PartitionResponse.Entries[0].Attributes["dnsHostName"][0]);
                // Keeps everything after the first dot, e.g. dc1.corp.example.com gives
                // corp.example.com; a name with no dot gives IndexOf -1, so Substring(0) returns
                // the whole name.
                CurrentDomainNow = dnsHostNameMe.Substring(dnsHostNameMe.IndexOf('.') + 1);
            }
            catch (Exception exnd)
            {
                MainWindow.DumpToEventlog(1,"Could not deduce domain name: " + exnd.Message);
            }


            // An empty result signals failure, and the constructor checks its Length to stop the
            // chain.
            return CurrentDomainNow;
        }

        public DirectoryEntry GetADEntryObject(String myDomainName)
        {
            DirectoryEntry MyDirObject = null;

            try
            {
                MyDirObject = new DirectoryEntry("LDAP" + "://" + myDomainName);
                // RefreshCache forces the bind and the attribute load now. An unreachable domain
                // therefore throws here and yields null, rather than failing at first use later.
                MyDirObject.RefreshCache();
            }
            catch (Exception exge)
            {
                MainWindow.DumpToEventlog(2,"GetAdEntryObject: Error unable to talk to Domain. " + exge.Message);
                MyDirObject = null;
            }

            return MyDirObject;
        }
        public ComputerPrincipal GetMachineIdentity(string machineName)
        {
           
            try
            {

                // Binds a domain context by CurrentDomainName, so this needs the constructor to
                // have found the domain. FindByIdentity returns null when no computer matches, and
                // any error is logged and also gives null.
                PrincipalContext PC = new PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, CurrentDomainName);
                return ComputerPrincipal.FindByIdentity(PC,machineName);

            }
            catch (Exception exg)
            {
                MainWindow.DumpToEventlog(2,"GetMachineIdentity: Error unable to talk to Domain. " + exg.Message);
            }

            return null;
        }

        public List<Principal> GetMachineGroupsPrincipals(ComputerPrincipal CurrentMachineWindowsIdentity)
        {
            List<Principal> myMachineGroups = new List<Principal>();
            try
            {
                // GetGroups is enumerated and copied into a list. If enumeration throws part way,
                // the groups already read are returned. A null principal throws at once and gives
                // an empty list.
                foreach (Principal WE in CurrentMachineWindowsIdentity.GetGroups())
                {
                    myMachineGroups.Add(WE);
                }
            }
            catch (Exception exgg)
            {
                MainWindow.DumpToEventlog(1,"GetMachineGroupsPrincipals Error: " + exgg.Message);
            }

            return myMachineGroups;
        }


   
        public DirectoryEntry GetApplicationOU(DirectoryEntry myDirEntry, String AppOu,int DebugLevel)
    {
        DirectoryEntry myselectedOu = null; ;           

            try
            {
                DirectorySearcher LocAppOu = new DirectorySearcher(myDirEntry);
                // An argument starting with OU=, in any case, is taken as a full distinguished
                // name and matched on distinguishedName. Anything else is matched against the ou
                // attribute, the OU's own name, which can occur at several places in the tree.
                if (AppOu.ToUpper().StartsWith("OU="))
                {
                  LocAppOu.Filter = "(&(objectClass=organizationalUnit)(distinguishedName=" + AppOu + " ))";
                }
                else
                {
                    LocAppOu.Filter = "(&(objectClass=organizationalUnit)(ou=" + AppOu + "))";
                }

                using SearchResultCollection myResultSet = LocAppOu.FindAll();

                // Exactly one match is required. Zero or several matches are logged, with their
                // names listed only above DebugLevel 1, and null is returned, which stops the
                // constructor chain.
                if (myResultSet.Count == 1)
                {
                   myselectedOu = myResultSet[0].GetDirectoryEntry();
                }
                else
                {
                    MainWindow.DumpToEventlog(3,"GetApplicationOU Error: Too many matching OU\r\nMatching Count=" + myResultSet.Count.ToString() + ", matches:");
                    if (DebugLevel > 1)
                    {
                        for (int i = 0; i < myResultSet.Count; i++)
                        {
                            MainWindow.DumpToEventlog(3, "  " + myResultSet[i].GetDirectoryEntry().Name ) ;
                        }
                    }
                    MainWindow.DumpToEventlog(3, "  Set ApplicationOU in registry using \"ou=OuName,ou=ParentOu,dc=...\" syntax.");
                }

            }
            catch (Exception exgao)
            {
                MainWindow.DumpToEventlog(1,"GetApplicationOU Error\r\n" + exgao.Message);                
            }
            return myselectedOu;
        }

        public SearchResultCollection GetAppObjects(DirectoryEntry MyOuEntry)
        {
            SearchResultCollection myResults = null;
            try
            {
                DirectorySearcher LocObjectSearcher = new DirectorySearcher(MyOuEntry);
                // A DirectorySearcher searches the whole subtree under its root by default, so
                // groups in child OUs are included.
                LocObjectSearcher.Filter = "(objectClass=group)";
                myResults = LocObjectSearcher.FindAll();
                
                // An empty result is logged but still returned, so callers see a Count of 0; null
                // comes back only when the search throws.
                if (myResults.Count < 1)
                {
                    MainWindow.DumpToEventlog(3,"GetAppObjects Error\r\nMatching Count=" + myResults.Count.ToString());
                }
            }
            catch (Exception exgao)
            {
                MainWindow.DumpToEventlog(1,"GetAppObjects Error\r\n" + exgao.Message);
            }
            return myResults;
        }

        // New Walking Code
        public bool IsUserAMemberWalk(DirectoryEntry MyDomainDE, WindowsIdentity CurrentUserIdentity,DirectoryEntry AppPkgOuDe, int DebugLevel,int offSet)
        {          
                       
            // Decides whether the user belongs to the group AppPkgOuDe, directly or through nested
            // groups. Each call first compares the group's SID with every group SID in the user's
            // token. It then scans the group's member list: a member DN naming the user by account
            // and domain is a match, and any other member found in the domain with an objectsid is
            // walked recursively. The result stays false unless a match returns true early.
            bool ismember = false;

            String pad = "         ";//(Padding needed to keep status at least in line with the "Applications Assigned..." 9 blanks to switch to 1
            // The padding grows by one space per unit of offSet, which rises by 4 per level, so
            // the log lines show the nesting depth.
            for (int i = 0; i < offSet; i++) { pad += " "; } // Add the to indent the depth of the group sub-member test.

            // Reporting Current Peek in the walk.
            if (DebugLevel > 5)
            {
                try
                {
                    // The cn is read only for the trace line; a failure here is logged and does
                    // not stop the walk.
                    Object Labelname = AppPkgOuDe.InvokeGet("cn");
                    if (Labelname != null)
                    {
                        MainWindow.DumpToEventlog(DebugLevel, pad + "Enter IsUserAMemberWalk " + Labelname.ToString());
                    }
                    else
                    {
                        MainWindow.DumpToEventlog(DebugLevel, pad + "Enter IsUserAMemberWalk.");
                    }
                }
                catch (Exception exlabel)
                {
                    MainWindow.DumpToEventlog(DebugLevel, pad + "Enter IsUserAMemberWalk :" + exlabel.Message);
                }
            }

            // Real work of the recursive walk
            try
            {                
                
                {
                    // InvokeGet returns the objectsid as raw bytes. AsSidString turns them into
                    // the same S-1-... text that the token groups give through ToString, so plain
                    // string equality can compare them.
                    byte[] sidBytes = (byte[])AppPkgOuDe.InvokeGet("objectsid");

                    String compareId = AsSidString(sidBytes);

                    // The token's group SIDs are compared in order, and the first equal one
                    // returns true without looking at the members.
                    for (int i = 0; i < CurrentUserIdentity.Groups.Count; i++)
                    {
                        if (compareId.Equals(CurrentUserIdentity.Groups[i].ToString()))
                        {
                            if (DebugLevel >= 5)
                            {
                                 MainWindow.DumpToEventlog(DebugLevel, pad + "Match FOUND.");
                            }
                            return true;
                        }
                        if (DebugLevel >= 11)
                        {
                            MainWindow.DumpToEventlog(DebugLevel,pad + "  Direct group " + compareId + " versus " + CurrentUserIdentity.Groups[i].ToString() + "no match") ;
                        }
                    }

                    // A group with no member values gives a Count of 0, so the loop below is
                    // skipped and the call returns false.
                    PropertyValueCollection ndc = AppPkgOuDe.Properties["member"];
                    int numberofmembers = ndc.Count;
                    if (DebugLevel > 5)
                    {
                        MainWindow.DumpToEventlog(DebugLevel,pad + "  Number of Members:" +  numberofmembers.ToString() );
                    }
                    String myDomainName = CurrentUserIdentity.Name.Substring(0,CurrentUserIdentity.Name.IndexOf('\\'));
                    String myUserName = CurrentUserIdentity.Name.Substring(CurrentUserIdentity.Name.IndexOf('\\') + 1);

                    for (int i = 0; i < ndc.Count; i++)
                    {
  
                        String submemberof = (String)ndc[i];
                        if (DebugLevel > 5)
                        {
                            MainWindow.DumpToEventlog(DebugLevel,pad + "Submember is " + submemberof.ToString());
                        }
                        if (submemberof.ToUpper().StartsWith("CN=" + myUserName.ToUpper() + ",") && submemberof.ToUpper().Contains("DC=" + myDomainName.ToUpper() + ",") )
                        {
                            if (DebugLevel > 5)
                                {
                               MainWindow.DumpToEventlog( DebugLevel, pad + "Match FOUND by domain\\user name.");
                         }
                            return true;
                        }

                        DirectorySearcher searcher;
 
                        searcher = new DirectorySearcher(MyDomainDE);
                        // Member DNs can hold characters such as the backslash in CN=Last\, First,
                        // or parentheses, which would change the filter's meaning;
                        // EscapeLdapFilterValue encodes them before they go into the search.
                        searcher.Filter = "(distinguishedName=" + EscapeLdapFilterValue(submemberof.ToString()) + ")";


                        using SearchResultCollection coll = searcher.FindAll();
                        // Only the first hit is used, and a member not found under the domain
                        // entry (Count 0) is skipped.
                        if (coll.Count > 0)
                        {
                            DirectoryEntry nde;
                            nde = coll[0].GetDirectoryEntry();

                            PropertyCollection pc = nde.Properties;
                           
                            // The recursive call begins by reading objectsid, so only entries that
                            // carry one are walked.
                            if (pc["objectsid"].Count > 0)
                            {
                                // offSet starts at 0 in a top call and rises by 4 per level. A
                                // call at offSet 16 still checks its own SID and members but does
                                // not recurse, which gives five levels from a top call at 0. This
                                // also bounds the walk when groups contain each other in a cycle.
                                if (offSet < 16)
                                {
                                    if (IsUserAMemberWalk(MyDomainDE, CurrentUserIdentity, nde, DebugLevel, offSet + 4))
                                    {
                                        return true;
                                    }

                                }
                                else
                                {
                                    MainWindow.DumpToEventlog(5," Package Group membership depth exceeded an artificial limit (user).");
                                }
                            }
                        }
                    }
                    if (DebugLevel > 5)
                    {
                        MainWindow.DumpToEventlog(DebugLevel,pad + "No match");
                    }
                 }
            }
            catch (Exception exw)
            {
                // An exception ends only the call that raised it. A deeper call catches its own
                // exception and returns false, so its parent goes on with the next member.
                if (DebugLevel > 0)
                {
                    MainWindow.DumpToEventlog(DebugLevel,"IsUserAMemberWalk: " + exw.Message);
                }
            }

            return ismember;
        }

        public bool IsMachineAMemberWalk(DirectoryEntry MyDomainDE, ComputerPrincipal CurrentMachineWindowsIdentity,PrincipalSearchResult<Principal> MachineGroups, DirectoryEntry AppPkgOuDe, int DebugLevel, int offSet)
        {
              
            // Runs the same walk as IsUserAMemberWalk, for a computer. The group's SID is compared
            // with the machine's own SID and then with each SID in MachineGroups. The member list
            // is then scanned for the machine's DN before recursing under the same depth limit.
            bool ismember = false;

            String pad = "         ";//(Padding needed to keep status at least in line with the "Applications Assigned..." 9 blanks to switch to 1
            for (int i = 0; i < offSet; i++) { pad += " "; } // Add the to indent the depth of the group sub-member test.

            // Reporting Current Peek in the walk.
            if (DebugLevel > 5)
            {
                try
                {
                    Object Labelname = AppPkgOuDe.InvokeGet("cn");
                    if (Labelname != null)
                    {
                        MainWindow.DumpToEventlog(DebugLevel, pad + "Enter IsMachineAMemberWalk " + Labelname.ToString());
                    }
                    else
                    {
                        MainWindow.DumpToEventlog(DebugLevel, pad + "Enter IsMachineAMemberWalk.");
                    }
                }
                catch (Exception exlabel)
                {
                    MainWindow.DumpToEventlog(DebugLevel, pad + "Enter IsMachineAMemberWalk :" + exlabel.Message);
                }
            }

            // Real work of the recursive walk
            try
            {

                byte[] sidBytes = (byte[])AppPkgOuDe.InvokeGet("objectsid");

                String compareId = AsSidString(sidBytes);

  
                String machinecompare = CurrentMachineWindowsIdentity.Sid.ToString();
                if (compareId.Equals(machinecompare))
                {
                    if (DebugLevel >= 5)
                    {
                        MainWindow.DumpToEventlog(DebugLevel,pad +  "Match FOUND (Direct).");
                    }
                    return true;
                }
                
                if (DebugLevel >= 11)
                {
                    MainWindow.DumpToEventlog(DebugLevel,pad + "  Direct group " + compareId + " versus " + machinecompare + " no match");
                }


                // The same MachineGroups object is passed down, so it is enumerated again at every
                // level of the walk.
                foreach (Principal WE in MachineGroups)
                {
                    String compare1 = WE.Sid.ToString();

                    if (compareId.Equals(compare1))
                    {
                        if (DebugLevel >= 5)
                        {
                            MainWindow.DumpToEventlog(DebugLevel,pad + "Match FOUND (Indirect).");
                        }
                        return true;
                    }
                    if (DebugLevel >= 11)
                    {
                        MainWindow.DumpToEventlog(DebugLevel,pad + "  InDirect group " + compareId + " versus " + compare1 + " no match");
                    }
                }



                 
                PropertyValueCollection ndc = AppPkgOuDe.Properties["member"];
                    int numberofmembers = ndc.Count;
                    if (DebugLevel > 5)
                    {
                        MainWindow.DumpToEventlog(DebugLevel,pad + "  Number of Members:" + numberofmembers.ToString());
                    }
  
                    for (int i = 0; i < ndc.Count; i++)
                    {                        
                        String submemberof = (String)ndc[i];
                        if (DebugLevel > 5)
                        {
                            MainWindow.DumpToEventlog(DebugLevel,pad + " Submember is " + submemberof.ToString());
                        }

                       
                        // The DN suffix is built from CurrentDomainName, e.g. corp.example.com
                        // becomes ,DC=CORP,DC=EXAMPLE,DC=COM. The machine matches only when its DN
                        // starts with CN= plus the machine name and a comma, and ends with exactly
                        // that domain path.
                        if (submemberof.ToUpper().StartsWith("CN=" + MainWindow.M_CurrentMachineName.ToUpper() + ",") && submemberof.ToUpper().EndsWith(",DC=" + CurrentDomainName.ToUpper().Replace(".", ",DC=")) )
                        {
                            if (DebugLevel > 5)
                            {
                                MainWindow.DumpToEventlog(DebugLevel,pad + "Match FOUND by domain\\machine name.");
                            }
                            return true;
                        }


                        DirectorySearcher searcher;
 
                        searcher = new DirectorySearcher(MyDomainDE);
                        searcher.Filter = "(distinguishedName=" + EscapeLdapFilterValue(submemberof.ToString()) + ")";

                        using SearchResultCollection coll = searcher.FindAll();
                        if (coll.Count > 0)
                        {
                            DirectoryEntry nde;
                            nde = coll[0].GetDirectoryEntry();

                            PropertyCollection pc = nde.Properties;
                           
                            if (pc["objectsid"].Count > 0)
                            {
                                if (offSet < 16)
                                {
                                    // Recursion passes MachineGroups down unchanged and raises
                                    // offSet by 4, giving the same five-level limit as the user
                                    // walk.
                                    if (IsMachineAMemberWalk(MyDomainDE, CurrentMachineWindowsIdentity, MachineGroups ,nde, DebugLevel, offSet + 4))
                                    {
                                        return true;
                                    }

                                }
                                else
                                {
                                    MainWindow.DumpToEventlog(5," Package Group membership depth exceeded an artificial limit (machine).");
                                }
                            }
                        }
                    }
                    if (DebugLevel > 5)
                    {
                        MainWindow.DumpToEventlog(DebugLevel,pad + "No match found for machine");
                    }
            }
                
            catch (Exception exw)
            {
                if (DebugLevel > 0)
                {
                    MainWindow.DumpToEventlog(DebugLevel,"IsMachineAMemberWalk: " + exw.Message);
                }
            }

            return ismember;
        }

        private static String EscapeLdapFilterValue(String value)
        {
            // Escapes the five characters with special meaning in an LDAP filter value as a
            // backslash and two hex digits, e.g. a(b)* becomes a\28b\29\2a; other characters pass
            // unchanged, and null is returned as null.
            if (value == null) { return value; }

            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    // The backslash is escaped too, so CN=A\, B becomes CN=A\5c, B, which the
                    // directory reads back as the original backslash when it compares the DN.
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        public String AsSidString(byte[] ByteArray)
        {

            // Builds the dashed text form of a binary SID. Byte 0 is the revision and byte 1 the
            // sub-authority count. Bytes 2-7 hold the big-endian identifier authority, followed by
            // four little-endian bytes per sub-authority.
            StringBuilder strSidString = new StringBuilder();

            strSidString.Append("S-");
            try
            {
                strSidString.Append(ByteArray[0].ToString());

                // When the top two authority bytes are zero, bytes 4-7 give the authority as a
                // decimal, e.g. 00 00 00 00 00 05 gives 5; otherwise the six bytes are appended
                // each as a backslash and two hex digits.
                if ((ByteArray[2] != 0) || (ByteArray[3] != 0))
                {
                    strSidString.Append("-");

                    for (int i = 2; i <= 7; i++)
                    {
                        strSidString.AppendFormat(@"\{0}", ByteArray[i].ToString("X2"));
                    }
                }
                else
                {
                    // The cast on byte 4 keeps the shift in 64-bit arithmetic, so a byte of 0x80
                    // or more does not come out negative.
                    Int64 iVal = (ByteArray[7] + (ByteArray[6] << 8) + (ByteArray[5] << 16) + ((Int64)ByteArray[4] << 24));
                    strSidString.Append("-");
                    strSidString.Append(iVal.ToString());
                }

                int iSubAuthorityCount = Convert.ToInt32(ByteArray[1]);
                int iSubAuthorityOffset = 0;

                for (int i = 0; i < iSubAuthorityCount; i++)
                {
                    iSubAuthorityOffset = 8 + (i * 4);
                    // BitConverter reads in the machine's byte order, which matches the SID layout
                    // on little-endian machines; e.g. 01 02 00 00 00 00 00 05 20 00 00 00 20 02 00
                    // 00 gives S-1-5-32-544.
                    UInt32 iSubAuthority = BitConverter.ToUInt32(ByteArray, iSubAuthorityOffset);
                    strSidString.Append("-");
                    strSidString.Append(iSubAuthority.ToString());
                }
            }
            catch
            {
            }
            // A short or null array throws part way and is caught, so the text built so far is
            // returned, e.g. just S- for a null array.
            return strSidString.ToString();

        }
    }
}
