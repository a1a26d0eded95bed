using Softone;

namespace RpImageShrink
{
    public class S1Init : TXCode
    {
		//Called after the protected object X's properties are initialized.
		//Useful for custom initialization within the code library.				
		public override void Initialize()
		{
			base.Initialize();
            // ShrinkControl copies Globals.X in its constructor, so this must run first.
            Globals.X = XSupport;
		}
    }
}
