/*
 * Loads the tool's settings. Each field starts at a built-in default, and the constructor
 * immediately calls ReadCfgFromRegistry, which opens a read-only key under HKLM and overwrites
 * fields from named values. Each value is read in its own try block, so one malformed entry falls
 * back without stopping the rest. When the key is absent, every default stays. An exception
 * outside the per-value blocks is written to the event log at level 1, and the values read so far
 * remain.
 */
using System;
using Microsoft.Win32;

namespace AppV_SelfServe.Classes
{
    public class ToolConfig
    {
        private string sBase = @"SOFTWARE\LorroTia\AppV_SelfService\Configuration";
        private string sBaseOn64 = @"SOFTWARE\Wow6432Node\LorroTia\AppV_SelfService\Configuration";
        // configurations.. these are read in from an alternate location
        public string R_OU = "Applications And Packages";
        public string R_URI = @"\\contentserver.example\ContentNext";
        public int R_EventLogLevel = 1;
        public bool R_AutoApply = true;
        public UInt32 R_TimerValue = 300;
        public bool R_UseAD = true;
        public bool R_Do_Unpublish = false;
        public bool R_Do_RemoveUser = false;
        public bool R_Do_RemoveMachine = false; // not common, assumes availabe means blatting cache ok
        public bool R_ShowUnavailable = false; // new for 2.5
        /// <summary>
        /// ReadCfgFromRegistry does not read this field, so it keeps this value.
        /// </summary>
        public string R_ConnGroupExt = "AppG";  // and submenu exists, new 2.5

        public ToolConfig()
        {
            ReadCfgFromRegistry();  // possibly overrides as initially set
        }
        public void ReadCfgFromRegistry()
        {
            try
            {
                RegistryKey o;
                // Opened read-only; the result is null if the key does not exist.
                o = Registry.LocalMachine.OpenSubKey(sBase, false);  // not 64-bit locked
                // If PROCESSOR_ARCHITECTURE is unset, GetEnvironmentVariable returns null and
                // Contains throws, and the empty catch keeps the key from the first open. When the
                // value does contain 64, only the Wow6432Node path is used, and o is null if the
                // key is missing there.
                try
                {
                    // this 'if' is to interpret whether to open 32bitLockedSubKey to do the task, or the basic, standard reg location
                    if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
                    {
                        o?.Close();
                        o = Registry.LocalMachine.OpenSubKey(sBaseOn64, false);
                    }
                }
                catch
                { }  // probably broke because there's no ??64bit?? indicator

                if (o != null)  // or broken or something
                {
                    try
                    {
                        // GetValue returns R_OU when the value is missing, so an absent entry
                        // keeps the default, while a failed read sets the field to empty.
                        this.R_OU = Convert.ToString(o.GetValue("ApplicationsOU", R_OU));
                    }
                    catch
                    {
                        this.R_OU = "";
                    }
                    try
                    {
                        this.R_URI = Convert.ToString(o.GetValue("ContentURI", R_URI));
                    }
                    catch
                    {
                        this.R_URI = "";
                    }
                    try
                    {
                        this.R_EventLogLevel = Convert.ToInt32(o.GetValue("EventLogLevel", R_EventLogLevel));
                    }
                    catch
                    {
                    }
                    try
                    {
                        // A missing value falls back to the current bool, whose string "True"
                        // upper-cases to "TRUE" and keeps true. Any other text, such as "yes" or
                        // "1", gives false.
                        if (Convert.ToString(o.GetValue("AutoApply", R_AutoApply)).ToUpper().Equals("TRUE"))
                        {
                            R_AutoApply = true;
                        }
                        else
                        {
                            R_AutoApply = false;
                        }
                    }
                    catch
                    {
                        R_AutoApply = false;
                    }
                    try
                    {
                        // A negative number overflows UInt32 and throws here too.
                        UInt32 t = Convert.ToUInt32(o.GetValue("TimerValue", R_TimerValue));
                        R_TimerValue = t;
                    }
                    catch
                    {
                        // not a number: the timer keeps its default
                    }
                    try
                    {
                        // Uses the same test as AutoApply, but a failed read leaves R_UseAD
                        // unchanged rather than forcing false.
                        if (Convert.ToString(o.GetValue("UseAD", R_UseAD)).ToUpper().Equals("TRUE"))
                        {
                            R_UseAD = true;
                        }
                        else
                        {
                            R_UseAD = false;
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        // No default is passed, so a missing value gives null, which ToBoolean
                        // turns into false. A DWORD 1 reads as true, and the string "True" or
                        // "true" reads as true. The string "1" throws and lands on false.
                        R_Do_Unpublish = Convert.ToBoolean(o.GetValue("UnpublishWhenNotAuthorized"));
                    }
                    catch
                    {
                        R_Do_Unpublish = false;
                    }
                    try
                    {
                        R_Do_RemoveUser = Convert.ToBoolean(o.GetValue("RemoveWhenNotAuthorizedUser"));
                    }
                    catch
                    {
                        R_Do_RemoveUser = false;
                    }
                    try
                    {
                        R_Do_RemoveMachine = Convert.ToBoolean(o.GetValue("RemoveWhenNotAuthorizedMachine"));
                    }
                    catch
                    {
                        R_Do_RemoveMachine = false;
                    }
                    try
                    {
                        R_ShowUnavailable = Convert.ToBoolean(o.GetValue("ShowUnavailable"));
                    }
                    catch
                    {
                        R_ShowUnavailable = false;
                    }
                    // The key is released before returning on the success path.
                    o.Close();
                    return;
                }
                return;
            }
            catch
            {
                // Reached only for failures outside the per-value try blocks, such as opening the
                // key; fields keep whatever they held at that point.
                MainWindow.DumpToEventlog(1, "exception reg read");
                return;
            }
        }
    }
}
