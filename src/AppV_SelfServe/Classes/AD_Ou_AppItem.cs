/*
 * Pairs an application name with two flags that mark whether it is authorized for the user and for
 * the machine.
 */
namespace AppV_SelfServe.Classes
{
    public class AD_Ou_AppItem
    {
        public string Name;
        public bool IsUserAuthorized;
        public bool IsMachineAuthorized;

        public AD_Ou_AppItem(string theName, bool theUserAuthorization, bool theMachineAuthorization)
        {
            Name = theName;
            IsUserAuthorized = theUserAuthorization;
            IsMachineAuthorized = theMachineAuthorization;
        }
    }
}
