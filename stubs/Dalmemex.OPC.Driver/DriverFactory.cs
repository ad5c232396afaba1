// Stand-in for the OPC server's protocol driver plug-in (Dalmemex.OPC.Driver), which Build loads by
// name. The real driver talks to the controllers inside the server; this one only gives the server
// the driver description that Build has just written.
using System.IO;
using InSAT.MasterOpc.Common;

namespace Dalmemex.OPC.Driver
{
    public class DriverFactory : IDriverFactory
    {
        public IDriverGenerator CreateGenerator()
        {
            return new DriverGenerator();
        }

        private class DriverGenerator : IDriverGenerator
        {
            public string Description
            {
                get { return File.ReadAllText(Common.Common.DriverDescriptionFilePath); }
            }
        }
    }
}
