namespace AppV_SelfServe
{
    /// <summary>
    /// View Modes for the Visual Display of packages  by Status, by Name, or ConnGroup membership view
    /// </summary>
    enum ViewModes
    {
        /// <summary>
        /// ByStatus is the zero value, so an unassigned ViewModes field reads as ByStatus.
        /// </summary>
        ByStatus,  // use family to determine available or pending upgrade; remove any found unavailable packages (but not expired)
        ByName,    // go purely by package_name in the xml
        byConnGroup // package_name will be display but not all packages appear and some packages will appear multiple times, when in multiple connection groups.
    }
}
