/*
 * Checks that S1Init.Initialize puts the very XSupport instance the host set on it into the static
 * Globals.X.
 */
using RpImageShrink;
using Softone;
using Xunit;

namespace RpImageShrink.Tests
{
    public class S1InitTests
    {
        [Fact]
        public void InitializeHandsTheHostsXSupportToGlobals()
        {
            XSupport x = new XSupport("Server=localhost", 1000);
            S1Init init = new S1Init { XSupport = x };

            init.Initialize();

            Assert.Same(x, Globals.X);
        }
    }
}
