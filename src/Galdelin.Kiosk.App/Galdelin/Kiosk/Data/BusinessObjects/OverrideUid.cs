/*
 * Pairs an integer uid with an optional default string; the constructors chain, so each sets its
 * own argument after the shorter one runs.
 */
namespace Galdelin.Kiosk.Data.BusinessObjects
{
    public class OverrideUid
    {
        public int Uid { get; set; }
        public string Default { get; set; }

        public OverrideUid()
        {
        }

        public OverrideUid(int uid): this()
        {
            Uid = uid;
        }

        public OverrideUid(int uid, string defValue): this(uid)
        {
            Default = defValue;
        }
    }
}
