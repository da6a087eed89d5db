/*
 * Each ExtraKey belongs to a Template, and an ExtraKeyValue ties one string value to one ExtraKey
 * and one ReportDocument; two ExtraKey objects count as equal when their TitledFieldKey strings
 * are equal, whatever their Template or Id.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    public class ExtraKeyValue : Model.DocumentObjectBase
    {
        public virtual string Value { get; set; }
        public virtual ExtraKey ExtraKey { get; set; }
        public virtual ReportDocument Report { get; set; }

    }

    public class ExtraKey : Model.DocumentObjectBase
    {
        #region Public members

        public virtual int? OrderIndex { get; set; }

        public virtual string TitledFieldKey { get; set; }
        public virtual string TitledFieldCaption { get; set; }

        #endregion

        public Template Template { get; set; }

        /// <summary>
        /// Reads 0 when no Template is set, so callers get a number without a null check.
        /// </summary>
        public int TemplateId
        {
            get
            {
                if (this.Template != null)
                    return this.Template.Id;
                return 0;
            }
        }

        public override string ToString()
        {
            return string.Format("<{0}>", TitledFieldCaption);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ExtraKey))
                return false;

            // Only TitledFieldKey is compared, so keys of different templates that share a key
            // string are equal in sets and dictionaries.
            return TitledFieldKey == ((ExtraKey) obj).TitledFieldKey;
        }

        public override int GetHashCode()
        {
            // A null TitledFieldKey hashes to zero, consistent with Equals.
            return TitledFieldKey == null ? 0 : TitledFieldKey.GetHashCode();
        }

    }
}
