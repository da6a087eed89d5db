using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace OfflineApplication.Business.Business
{
    /// <summary>
    /// All comes first, with value 0, so a default LoadType means no filtering by load type.
    /// </summary>
    public enum LoadType
    {
        [EnumCaption("Все")]
        All,

        [EnumCaption("Загрузка новой формы в систему")]
        NewFormTemplate,
        
        [EnumCaption("Обновление шаблона формы")]
        UpdateTemplate, 

        [EnumCaption("Перезапись шаблона формы")]
        OverwriteTemplate,

        [EnumCaption("Добавление ранее пропущенной версии")]
        OldVersionTemplate,

        // Имена, под которыми типы загрузки известны вызывающему коду.
        New = NewFormTemplate,
        NewTemplate = NewFormTemplate,
        NewVersionTemplate = UpdateTemplate,
        Replace = UpdateTemplate,
        Update = OverwriteTemplate,
        Replacement = OverwriteTemplate,
        Archive = OldVersionTemplate
    }
}
