using System;
using System.Collections;
using NHibernate.Transform;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel
{
    /// <summary>
    /// Строит строки списка организаций из проекций запроса: Id, основные поля по именам, прочие - доп. поля по коду
    /// </summary>
    public class OrganisationViewModelResultTransformer : IResultTransformer
    {
        public static readonly OrganisationViewModelResultTransformer Instance = new OrganisationViewModelResultTransformer();

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            var result = new OrganizationViewModel((int)tuple[Array.IndexOf(aliases, "Id")]);
            for (int i = 0; i < aliases.Length; i++)
            {
                switch (aliases[i])
                {
                    case "Id":
                        break;
                    case "ShortName":
                        result.ShortName = (string)tuple[i];
                        break;
                    case "Okpo":
                        result.Okpo = (string)tuple[i];
                        break;
                    case "MailAddress":
                        result.MailAddress = (string)tuple[i];
                        break;
                    case "PackageNum":
                        result.PackageNum = (string)tuple[i];
                        break;
                    default:
                        result.SetAdditionalFieldValue(aliases[i], tuple[i]);
                        break;
                }
            }
            return result;
        }

        public IList TransformList(IList collection)
        {
            return collection;
        }
    }
}
