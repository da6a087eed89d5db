/*
 * Turns NHibernate's entity-not-found callback into a DatabaseDataException, whatever the entity
 * name or id.
 */
using NHibernate.Proxy;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    public class OfflineEntityNotFoundDelegate : IEntityNotFoundDelegate
    {
        public void HandleEntityNotFound(string entityName, object id)
        {
            throw new DatabaseDataException("Изменяемый объект был удален.");
        }
    }
}
