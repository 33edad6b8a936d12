using evdaro.Dongle;
using Xunit;

namespace evdaro.Dongle.Tests
{
    // Runs the real Matrix code against the no-dongle stand-in of the vendor DLL (stubs/Matrix).
    public class NoDongleTests
    {
        [Fact]
        public void MatrixWithNoDongleReportsNoLicence()
        {
            var matrix = new Matrix();
            Assert.Throws<NoDongleAttached>(() => matrix.GetDongleData(out _, out _, out _));
            Assert.Equal(0, matrix.GetLicenses());
            Assert.Equal("Not licensed.", matrix.GetLicenseHolders());
        }

        [Fact]
        public void DongleManagerWithNoDongleReportsNoLicence()
        {
            // throwOnError: a missing stub DLL would fail the test instead of passing as "no dongle".
            var manager = new DongleManager(2, 128 * 1024, true);
            Assert.False(manager.IsValidLicenseAttached);
        }
    }
}
