/*
 * Counters of forms created and of templates created or updated, which the + operator adds field
 * by field.
 */
namespace OfflineApplication.Business.Business
{
    public class LoadTemplatesResult
    {
        public int FormsCreated { get; set; }
        public int TemplatesCreated { get; set; }
        public int TemplatesUpdated { get; set; }

        /// <summary>
        /// Builds a new result from the sums and leaves both operands unchanged; both operands must
        /// be non-null.
        /// </summary>
        public static LoadTemplatesResult operator+(LoadTemplatesResult r1, LoadTemplatesResult r2)
        {
            return new LoadTemplatesResult
                       {
                           FormsCreated = r1.FormsCreated + r2.FormsCreated,
                           TemplatesCreated = r1.TemplatesCreated + r2.TemplatesCreated,
                           TemplatesUpdated = r1.TemplatesUpdated + r2.TemplatesUpdated
                       };
        }
    }
}
