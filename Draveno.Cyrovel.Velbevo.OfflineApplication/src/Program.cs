using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using OfflineApplication.Business.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication
{
    /// <summary>
    /// Точка входа: конфигурация, БД, главное окно; выбранные и открытые документы приложения
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<SelectedObjectLayer, IDocumentObject[]> _selectedObjects =
            new Dictionary<SelectedObjectLayer, IDocumentObject[]>();

        private static readonly WritableDocumentCollectionBase<IDocumentObject> _openDocuments =
            new WritableDocumentCollectionBase<IDocumentObject>();

        /// <summary>
        /// Главное окно
        /// </summary>
        public static IWndMain MainWindow { get; private set; }

        /// <summary>
        /// Документы, открытые в окнах
        /// </summary>
        public static WritableDocumentCollectionBase<IDocumentObject> OpenDocuments
        {
            get { return _openDocuments; }
        }

        /// <summary>
        /// Изменились выбранные объекты
        /// </summary>
        public static event SelectedObjectsChangedHandler SelectedObjectsChanged;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += (sender, e) =>
                UserNotifications.ShowErrorMessage(e.Exception.Message, "Непредвиденная ошибка", e.Exception);
            Form mainForm;
            try
            {
                mainForm = Start();
            }
            catch (Exception ex)
            {
                UserNotifications.ShowErrorMessage("Не удалось запустить приложение: " + ex.Message, "Ошибка запуска", ex);
                return;
            }
            Application.Run(mainForm);
            Database.Instance.Close();
        }

        /// <summary>
        /// Читает конфигурацию, выбирает и открывает БД (локальная создаётся при первом запуске), создаёт главное окно
        /// </summary>
        public static Form Start()
        {
            var dbSettings = OfflineConfiguration.Default.DatabaseSettings;
            switch (dbSettings.DbType)
            {
                case OfflineDbType.NetworkFirebird:
                    Database.SetDbInitializer(new OfflineFbNetworkInitializer(dbSettings));
                    break;
                case OfflineDbType.NetworkMsSQL:
                    Database.SetDbInitializer(new OfflineMsSQLNetworkInitializer(dbSettings));
                    break;
                default:
                    Database.SetDbInitializer(new FbClientInitializer());
                    break;
            }
            // Открытие БД: создание, проверка версии и обновление схемы
            Database.Instance.CreateContext().Dispose();

            var mainForm = new MainForm();
            MainWindow = mainForm;
            return mainForm;
        }

        /// <summary>
        /// Все выбранные объекты (всех слоёв)
        /// </summary>
        public static IDocumentObject[] GetSelectedObjects()
        {
            var result = new List<IDocumentObject>();
            lock (_selectedObjects)
            {
                foreach (var layer in _selectedObjects.Values)
                {
                    result.AddRange(layer);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Выбранные объекты заданного типа
        /// </summary>
        public static IDocumentObject[] GetSelectedObjects(Type objectType)
        {
            return Array.FindAll(GetSelectedObjects(), objectType.IsInstanceOfType);
        }

        /// <summary>
        /// Выбранные объекты слоя
        /// </summary>
        public static IDocumentObject[] GetSelectedObjects(SelectedObjectLayer layer)
        {
            lock (_selectedObjects)
            {
                IDocumentObject[] result;
                return _selectedObjects.TryGetValue(layer, out result) ? result : new IDocumentObject[0];
            }
        }

        /// <summary>
        /// Задать выбранные объекты слоя
        /// </summary>
        public static void SetSelectedObjects(SelectedObjectLayer layer, params IDocumentObject[] objects)
        {
            lock (_selectedObjects)
            {
                _selectedObjects[layer] = objects ?? new IDocumentObject[0];
            }
            var handler = SelectedObjectsChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
