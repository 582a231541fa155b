using System;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    public class MainDriverTests
    {
        [Fact]
        public void AnUnknownDeviceKindIsRefused()
        {
            Services services = new Services { Log = { Print = false } };
            using (MainDriver driver = new MainDriver(services))
            {
                Exception e = Assert.ThrowsAny<Exception>(() => driver.AddChild(new Options("Unknown_Device"), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Несоответствие категорий! Неизвестное kind==Unknown_Device", e.Message);
                Assert.All(driver._DriverUnregged, flag => Assert.Equal(1, flag));
            }
        }
    }
}
