using System;
using System.Globalization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using OfflineApplication.Business.Business;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Общая инфа
    /// </summary>
    public class TemplateBase : DocumentObjectBase
    {
        /// <summary>
        /// Формат для версий.
        /// </summary>
        public const string VersionDtFormat = "dd-MM-yyyy";

        /// <summary>
        /// Для nhibernate
        /// </summary>
        protected TemplateBase()
        {
        }

        /// <summary>
        /// Создание из параметров.
        /// </summary>
        /// <param name="code">Код.</param>
        /// <param name="shifr">Шифр.</param>
        /// <param name="version">Версия.</param>
        /// <param name="okud">ОКУД.</param>
        /// <param name="period">Тип периода.</param>
        /// <param name="name">Название.</param>
        public TemplateBase(long code, string shifr, string version, string okud, int period, string name)
        {
            Code = code;
            Shifr = shifr;
            // Throws FormatException unless the version is exactly in dd-MM-yyyy form, e.g.
            // "05-03-2020".
            VersionDt = DateTime.ParseExact(version, VersionDtFormat, CultureInfo.InvariantCulture);
            if(!int.TryParse(okud, out _okud))
                throw new FormatException("Значение ОКУД не является числом");
            // The number is padded to seven digits, so leading zeros in the input are restored:
            // "601009" becomes "0601009".
            Okud = GetFullLengthOkud(_okud);
            // Zero or less leaves the period type unset.
            if (period > 0)
                PeriodType = (WsrtPeriodType)period;
            Name = name;
        }

        protected int _okud; //не final, nhibernate не сможет работать

        /// <summary>
        /// Шифр.
        /// </summary>
        public string Shifr { get; protected set; }

        /// <summary>
        /// Версия.
        /// </summary>
        public DateTime VersionDt { get; protected set; }

        /// <summary>
        /// Код.
        /// </summary>
        public long Code { get; protected set; }

        /// <summary>
        /// Версия.
        /// </summary>
        public string Version
        {
            get { return VersionDt.ToString(VersionDtFormat); }
        }
        /// <summary>
        /// ОКУД.
        /// </summary>
        public string Okud { get; protected set; }


        /// <summary>
        /// Получает полное значение ОКУД - семь цифр с лидирующими нулями.
        /// </summary>
        public static string GetFullLengthOkud(int okud)
        {
            // Values longer than seven digits are kept whole, not cut.
            return okud.ToString("0000000");
        }

        /// <summary>
        /// Тип периода.
        /// </summary>
        public WsrtPeriodType? PeriodType { get; protected set; }
        /// <summary>
        /// Название.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Актуальная версия шаблона формы. Используется для обновления шаблонов формы.
        /// </summary>
        public virtual string ActualVersion { get; set; }

        /// <summary>
        /// Для хранения идентификатора формы в онлайне
        /// </summary>
        public Guid SsoIdentifier { get; set; }

        /// <summary>
        /// Был ли загружен отчет в кэш или записан в базу
        /// </summary>
        public LoadType LoadType { get; set; }

        /// <summary>
        /// Признак того, что форма была снята с учёта
        /// </summary>
        public bool IsArchive { get; set; }
    }

    public class Version : DocumentObjectBase
    {
        /// <summary>
        /// Увеличивается при перезалитии данных с полной очисткой программой предыдущих данных
        /// </summary>
        public int Major { get; set; }

        /// <summary>
        /// Увеличивается при добавлении форм
        /// </summary>
        public int Minor { get; set; }

        /// <summary>
        /// При существенных изменениях в форме
        /// </summary>
        public int Update { get; set; }

        /// <summary>
        /// Версия схемы данных
        /// </summary>
        public int DbVersion { get; set; }

        /// <summary>
        /// Время публикации версии на сервере
        /// </summary>
        public DateTime UpdateDateTime { get; set; }

        /// <summary>
        /// Была ли версия последней релевантной для публикации обновлений при последней проверке.
        /// </summary>
        public bool IsLatest { get; set; }

    }
}
