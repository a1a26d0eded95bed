using Softone;

namespace RpImageShrink
{
    public static class Globals
    {
        //The host's XSupport, handed on by S1Init.
        public static XSupport X;
    }
}
