/*
 * Result contract holding a success flag, error text and an exception. The Set overloads fill
 * these values in one call, and one overload takes another result object.
 */
namespace QuaraNo.Common
{
    public interface iResultBase
    {
        #region properties
        //---------------------------------------------------------------------
        /// <summary>
        /// Definfies the status
        /// </summary>
        bool OK { get; set; }

        string Error { get; set; }

        System.Exception Ex { get; set; }

        #endregion

        #region public functions
        //---------------------------------------------------------------------
        void Set(bool ok);
        void Set(bool ok, string error);
        void Set(bool ok, string error, System.Exception Ex);
        void Set(iResultBase result);
        #endregion
    }
}
