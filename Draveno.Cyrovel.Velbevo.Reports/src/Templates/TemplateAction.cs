namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Результаты выполнения операций над шаблонами.
    /// </summary>
    public enum TemplateAction
    {
        /// <summary>Шаблон был найден по имени.</summary>
        Found,
        /// <summary>Шаблон был загружен.</summary>
        Loaded,
        /// <summary>Шаблон уже присутствовал в коллекции.</summary>
        AlreadyExists,
        /// <summary>Шаблон был добавлен.</summary>
        Added,
        /// <summary>Шаблон был заменён.</summary>
        Replaced,
        /// <summary>Шаблон был удалён.</summary>
        Removed,
    }
}
