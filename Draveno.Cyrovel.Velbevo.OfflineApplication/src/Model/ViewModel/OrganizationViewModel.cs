using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel
{
    /// <summary>
    /// Строка списка организаций: основные поля и значения единичных доп. полей (код поля - значение)
    /// </summary>
    public class OrganizationViewModel : DomainObject
    {
        private readonly Dictionary<string, object> _additionalFieldValues = new Dictionary<string, object>();

        public OrganizationViewModel(int id)
        {
            Id = id;
        }

        public string ShortName { get; set; }

        public string Okpo { get; set; }

        public string MailAddress { get; set; }

        public string PackageNum { get; set; }

        /// <summary>
        /// Значение доп. поля по коду (null - значения нет)
        /// </summary>
        public object GetAdditionalFieldValueOrNull(string fieldCode)
        {
            object value;
            return _additionalFieldValues.TryGetValue(fieldCode, out value) ? value : null;
        }

        /// <summary>
        /// Задать значение доп. поля
        /// </summary>
        public void SetAdditionalFieldValue(string fieldCode, object value)
        {
            _additionalFieldValues[fieldCode] = value;
        }

        /// <summary>
        /// Строка организации с её единичными доп. полями
        /// </summary>
        public static OrganizationViewModel CovertToOrganizationViewModel(Organization organization)
        {
            var result = new OrganizationViewModel(organization.Id)
            {
                ShortName = organization.ShortName,
                Okpo = organization.Okpo,
                MailAddress = organization.MailAddress,
                PackageNum = organization.PackageNum
            };
            foreach (AdditionalInfoField field in Organization.GetAdditionalNotMultipleFields())
            {
                result.SetAdditionalFieldValue(field.Code, organization[field]);
            }
            return result;
        }
    }
}
