namespace AppV_SelfServe
{
    /// <summary>
    /// Size state of one list of the view by status (Sz_ fields of MainWindow)
    /// </summary>
    public class DisplayComponentSize
    {
        /// <summary>
        /// Both fields start at false and 0 until set.
        /// </summary>
        public bool is_minimized;
        public double current_height;
    }
}
