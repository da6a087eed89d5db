namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Интерфейс для реализации загрузчиков данных справочников,
    /// больших по объёму или заполняемых в динамике (частично или полностью).
    /// </summary>
    public interface IDictionaryLoader
    {
        /// <summary>
        /// Определяет, нужен ли данный подгружаемый справочник для работы.
        /// </summary>
        bool MustBeLoaded(string id);

        /// <summary>
        /// Сжимает исходный массив данных для хранения в шаблоне.
        /// </summary>
        /// <returns>Сжатый массив данных.</returns>
        byte[] Pack(byte[] sourceData);

        /// <summary>
        /// Распаковывает массив данных справочника при обращении к нему.
        /// </summary>
        /// <returns>Распакованный массив данных.</returns>
        byte[] Unpack(byte[] compressedData);
    }
}
