namespace OfflineApplication.Business.Business
{
    /// <summary>
    /// Тип запроса на загрузку шаблона новой формы.
    /// </summary>
    public enum LoadType
    {
        /// <summary>
        /// Загрузка новой формы в систему.
        /// </summary>
        [Draveno.Cyrovel.Velbevo.OfflineApplication.Misc.EnumCaption("Загрузка новой формы в систему")]
        NewFormTemplate = 0,

        /// <summary>
        /// Обновление шаблона формы.
        /// </summary>
        [Draveno.Cyrovel.Velbevo.OfflineApplication.Misc.EnumCaption("Обновление шаблона формы")]
        UpdateTemplate = 1,

        /// <summary>
        /// Перезапись шаблона формы.
        /// </summary>
        [Draveno.Cyrovel.Velbevo.OfflineApplication.Misc.EnumCaption("Перезапись шаблона формы")]
        OverwriteTemplate = 2,

        /// <summary>
        /// Добавление ранее пропущенной версии.
        /// </summary>
        [Draveno.Cyrovel.Velbevo.OfflineApplication.Misc.EnumCaption("Добавление ранее пропущенной версии")]
        OldVersionTemplate = 3
    }
}
