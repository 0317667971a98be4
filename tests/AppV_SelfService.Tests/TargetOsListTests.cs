using AppV_SelfServe.Classes.AppVManifest;
using Xunit;

namespace AppV_SelfService.Tests
{
    // The target operating systems a package's manifest names (AppV_SelfServe's plain data class).
    public class TargetOsListTests
    {
        [Fact]
        public void SetAll_MarksEveryTargetOs()
        {
            TargetOsList oses = new TargetOsList();

            oses.SetAll();

            // Fixes the ToString order as well as the set: x86 systems, then x64, then two without
            // an architecture suffix.
            Assert.Equal("Vistax86, Windows7x86, Windows8x86, Server2003x86, Server2008x86, Vistax64, Windows7x64, Windows8x64, Server2003x64, Server2008x64, Server2008R2, Server2012", oses.ToString());
        }
    }
}
