namespace Privora.IO.Contract
{
    /// <summary>
    /// This class represents coach references. Coach references table exsits i nTPLUS V3.5 Domain. But it can't be use yet.
    /// </summary>
    public class CoachReference
    {
        /// <summary>
        /// Links an ATCO stop code to a national coach code.
        /// </summary>
        public string ATCOCode { get; set; }

        public string NationalCoachCode { get; set; }
    }
}
