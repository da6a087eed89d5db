/*
 * Counts forms created and templates created and updated by a load; adding two results sums each
 * counter into a new object.
 */
namespace OfflineApplication.Business.Business
{
	public class LoadTemplatesResult
	{
		public int FormsCreated { get; set; }

		public int TemplatesCreated { get; set; }

		public int TemplatesUpdated { get; set; }

		/// <summary>
		/// Neither operand is changed, and both must be non-null.
		/// </summary>
		public static LoadTemplatesResult operator +(LoadTemplatesResult r1, LoadTemplatesResult r2)
		{
			LoadTemplatesResult result = new LoadTemplatesResult();
			result.FormsCreated = r1.FormsCreated + r2.FormsCreated;
			result.TemplatesCreated = r1.TemplatesCreated + r2.TemplatesCreated;
			result.TemplatesUpdated = r1.TemplatesUpdated + r2.TemplatesUpdated;
			return result;
		}
	}
}
