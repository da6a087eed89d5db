/*
 * Names the kinds of template load, each with a caption given through EnumCaption; All is first
 * with value 0. The later names are aliases that reuse the values of the four main load kinds. For
 * example, Replace and NewVersionTemplate both equal UpdateTemplate (2), so no comparison or
 * switch can tell them apart.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace OfflineApplication.Business.Business
{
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
        // Подписи повторены: имя значения с несколькими именами может прийти любым из них.
        [EnumCaption("Загрузка новой формы в систему")]
        New = NewFormTemplate,
        [EnumCaption("Загрузка новой формы в систему")]
        NewTemplate = NewFormTemplate,
        [EnumCaption("Обновление шаблона формы")]
        NewVersionTemplate = UpdateTemplate,
        [EnumCaption("Обновление шаблона формы")]
        Replace = UpdateTemplate,
        [EnumCaption("Перезапись шаблона формы")]
        Update = OverwriteTemplate,
        [EnumCaption("Перезапись шаблона формы")]
        Replacement = OverwriteTemplate,
        [EnumCaption("Добавление ранее пропущенной версии")]
        Archive = OldVersionTemplate
    }
}
