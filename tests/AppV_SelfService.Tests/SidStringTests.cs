using System.Runtime.CompilerServices;
using AppV_SelfServe.AD;
using Xunit;

namespace AppV_SelfService.Tests
{
    // The SID string that AD_Items matches an app group's objectSid bytes by.
    public class SidStringTests
    {
        [Fact]
        public void ABuiltInGroupSid_ReadsItsCountAndAuthority()
        {
            // ADUtils' constructor talks to the domain through the window's configuration (WPF); AsSidString reads only its input
            ADUtils adu = (ADUtils)RuntimeHelpers.GetUninitializedObject(typeof(ADUtils));
            // S-1-5-32-544: revision 1, 2 sub-authorities, authority 5, then 32 and 544 little-endian
            byte[] sid = { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 0x20, 2, 0, 0 };

            // Sub-authorities follow the 8-byte header as 4-byte little-endian values: 0x20, 0x02
            // gives 0x220, which is 544.
            Assert.Equal("S-1-5-32-544", adu.AsSidString(sid));
        }
    }
}
