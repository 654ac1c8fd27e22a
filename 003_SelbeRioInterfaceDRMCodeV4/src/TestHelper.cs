/*
 * Public class with no members beyond an empty parameterless constructor.
 */
using SelbeRio.Common.Logging;
using Org.BouncyCastle.Security;

namespace SelbeRio.Interface.DRM.Code.V4
{   
    public class TestHelper
    {

        public TestHelper() {

        }

    }

}
