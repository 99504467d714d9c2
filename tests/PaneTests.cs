using System.Linq;
using Xunit;

namespace Torrimex.Navsuite.Applications.AXISCamera.Tests
{
    public class PaneTests
    {
        [Fact]
        public void PaneOpenedOnFirstCameraPlaysIt()
        {
            using (Camera camera = new Camera())
            using (Host host = new Host())
            {
                Host.PumpUntil(() => host.MediaControl.Visible);
                Assert.Equal("http://127.0.0.1:18080/axis-cgi/jpg/image.cgi?camera=1", host.MediaControl.MediaURL);
                Assert.Contains("/pwdroot/pwdRoot.shtml", camera.Requests);
                Assert.Contains("/axis-cgi/jpg/image.cgi?camera=1", camera.Requests);
            }
        }
    }
}
