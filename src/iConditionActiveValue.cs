namespace QuaraNo.Orm
{
    //-----------------------------------------------------------------------------
    /// <summary>
    /// Value types that are worked out when the query runs.
    /// </summary>
    public enum eActiveValueType
    {
        /// <summary>
        /// The current date and time.
        /// </summary>
        DateTimeNow,
        /// <summary>
        /// The current date.
        /// </summary>
        DateToday,
        /// <summary>
        /// The date of the next day.
        /// </summary>
        DateTomorrow,
        /// <summary>
        /// A null value.
        /// </summary>
        Null,
    }
    // -----------------------------------------------------------------------------

    public interface iConditionActiveValue
    {

        /// <summary>
        /// Current value, worked out at the moment it is read.
        /// </summary>
        public Object Value { get; }


        /// <summary>
        /// Gives back a separate copy of this active value.
        /// </summary>
        public iConditionActiveValue Clone();
    }
}
