/*
 * Holds a set of public boolean flags, all false until set, grouped in one class so they can be
 * handed around together.
 */
namespace Alritec.FTaxBase
{
    /// <summary>
    /// Has no methods or constructor logic, so each of its 21 fields keeps false until a caller
    /// assigns it.
    /// </summary>
    public class SQXXLIST
    {
        public bool ISXT = false;
        public bool ISSNY = false;
        public bool ISZYFP = false;
        public bool ISZYFPDZ = false;
        public bool ISPTFP = false;
        public bool ISPTFPDZ = false;
        public bool ISPTFPJSP = false;
        public bool ISHY = false;
        public bool ISJDC = false;
        public bool ISYBNSR = false;
        public bool ISXGM = false;
        public bool ISTDQY = false;
        public bool ISTLQY = false;
        public bool ISNCPXS = false;
        public bool ISNCPSG = false;
        public bool ISDZFPQY = false;
        public bool ISDXQY = false;
        public bool ISESC = false;
        public bool ISCPYSC = false;
        public bool ISCPYJX = false;
        public bool ISCPYBMD = false;
    }
}
