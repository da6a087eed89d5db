/*
 * Holds a template body as raw bytes under an Id, and GetValue returns them unchanged.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    public class TemplateBody
    {
        public virtual byte[] Body{ get; set; }
        
        public virtual int Id { get; set; }

        public virtual byte[] GetValue()
        {
            return Body;
        }
    }
}
