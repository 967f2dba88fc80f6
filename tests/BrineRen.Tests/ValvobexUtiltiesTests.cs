using Valvobex.Utilites;
using Xunit;

namespace BrineRen.Tests
{
    public class ValvobexUtiltiesTests
    {
        /// <summary>
        /// Where WMI is not there (as on Linux) the port list falls back to the serial port names
        /// </summary>
        [Fact]
        public void GetUsbPortsWMI_WithoutWmi_FallsBackToGetComPorts()
        {
            // The expected list is read live from the test machine, not fixed in code.
            Assert.Equal(ValvobexUtilties.GetComPorts(), ValvobexUtilties.GetUsbPortsWMI());
        }
    }
}
