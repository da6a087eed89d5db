namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
    /// <summary>
    /// Record storing the detail information about the unsuccessful expression run
    /// </summary>
    public class ResultDetail
    {
        /// <summary>
        /// Compared value on the left side
        /// </summary>
        public double? Left;

        /// <summary>
        /// Compared value on the right side
        /// </summary>
        public double? Right;

        /// <summary>
        /// Difference
        /// </summary>
        public double? Delta;
    }
}
