// Stands in for SoftOne's Softone.dll: the base of a code library that S1 loads.
namespace Softone
{
    public class TXCode
    {
        //Set by the host before it calls Initialize.
        public XSupport XSupport { get; set; }

        public virtual void Initialize()
        {
        }
    }
}
