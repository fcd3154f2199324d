/*
 * Plain record of ErrNo, InvCode, InvNo and Count as public fields.
 */
namespace Alritec.FTaxBase
{
    public class NoReadInvStock
    {
        public ushort ErrNo;
        public string InvCode;
        public uint InvNo;
        public ushort Count;      
    }
}
