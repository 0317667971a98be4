/*
 * Declares enums for window sizing, bucket classification, app path source and registry
 * destination. FixedSizes sets explicit values; the others count up from 0.
 */
using System;

namespace AppV_SelfServe
{
    public enum FixedSizes
    {
        HeightFixedPortion = 58,
        WidthFixedPortion = 28,
        MinimalComponentHeight = 25,
        DefaultHeight = 720,
        DefaultWidth = 800,
        MinimizedHeight = 25,
        NumberComponents = 5,
        WidthFixedPortionNames = 28,
        HeightFixedPortionNames = 95
    }
}

namespace AppV_SelfServe.Classes
{
    public enum ConnGroupBuckets
    {
        Obsolete, Available, Upgrade, Current, Unauthorized, Unavailable
    }
    public enum FamilyBuckets
    {
        /// <summary>
        /// Matches ConnGroupBuckets name for name and value for value, and adds NotRequired as 6.
        /// </summary>
        Obsolete, Available, Upgrade, Current, Unauthorized, Unavailable, NotRequired
    }
    public enum AppPathSource
    {
        UNKNOWN, AppVManifest, DeploymentConfig, UserConfig
    }
    public enum RegistryDest
    {
        UNKNOWN, HKLM, HKCU
    }
}
