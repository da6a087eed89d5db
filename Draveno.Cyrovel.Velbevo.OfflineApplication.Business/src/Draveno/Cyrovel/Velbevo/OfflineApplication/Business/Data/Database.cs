using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Context;
using NHibernate.Tool.hbm2ddl;
using OfflineApplication.Business.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    /// <summary>
    /// Класс, обеспечивающий доступ к базе данных.
    /// </summary>
    /// <remarks>
    /// Используется паттерн Singleton
    /// </remarks>
    public class Database : IDisposable
    {
        /// <summary>
        /// Конфигурация доступа к БД
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// Фабрика сессий NHibernate
        /// </summary>
        private ISessionFactory Factory { get; set; }

        /// <summary>
        /// Создает контекст для работы с базой данных.
        /// </summary>
        public OfflineDbSessionContext CreateContext()
        {
            // Automatic flushing is off, so changes reach the database only through an explicit
            // Flush, e.g. SaveChanges.
            var session = Factory.OpenSession();
            session.FlushMode = FlushMode.Never;
            return new OfflineDbSessionContext(session);
        }

        /// <summary>
        /// Создает контекст, сессия которого привязана к текущему контексту сессий NHibernate;
        /// при освобождении контекста сессия отвязывается и закрывается.
        /// </summary>
        public OfflineDbSessionContext CreateSessionContext()
        {
            var context = CreateContext();
            CurrentSessionContext.Bind(context.Session);
            return context;
        }

        /// <summary>
        /// Общая сессия, открываемая при первом обращении.
        /// </summary>
        public ISession Session
        {
            get { return _session ?? (_session = Factory.OpenSession()); }
        }

        private ISession _session;

        /// <summary>
        /// Создает объект доступа к базе данных.
        /// </summary>
        private Database()
        {
            initDatabase();
        }

        /// <summary>
        /// Инициализация базы данных
        /// </summary>
        private void initDatabase()
        {
            Configuration = s_initializer.Configure(null);
            initFactoryAndSession();
        }



        /// <summary>
        /// Инициализация фабрики сессий
        /// </summary>
        private void initFactoryAndSession()
        {
            Factory = Configuration.BuildSessionFactory();
        }

        /// <summary>
        /// Закрывает БД.
        /// </summary>
        public void Close()
        {
            Factory.Close();
        }

        /// <summary>
        /// Drops and then recreates the whole schema from the mapping; all stored data is lost.
        /// </summary>
        public void RecreateDatabase()
        {
            var export = new SchemaExport(Configuration);
            export.Drop(true, true);
            export.Create(true, true);
        }

        /// <summary>
        /// Объект для синхронизации доступа к БД (свойство Instance).
        /// </summary>
        private static readonly Object s_instanceSync = new Object();

        /// <summary>
        /// Affects only instances built later; call ReInitDb to rebuild the current one with it.
        /// </summary>
        public static void SetDbInitializer(DataBaseInitializer builder)
        {
            s_initializer = builder;
        }

        private static DataBaseInitializer s_initializer = new FbClientInitializer();

        /// <summary>
        /// Возвращает объект для работы с базой данных.
        /// </summary>
        public static Database Instance
        {
            get
            {
                // Double-checked locking; the field is volatile so a fully built instance is seen
                // by other threads.
                if (s_instance == null)
                {
                    lock (s_instanceSync)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new Database();
                        }
                    }
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Closes the session factory; the next Instance access builds a new one.
        /// </summary>
        public static void ReInitDb()
        {
            lock (s_instanceSync)
            {
                if (s_instance != null)
                {
                    s_instance.Dispose();
                }
                s_instance = null;
            }
        }

        private static volatile Database s_instance = null;

        #region IDisposable

        public void Dispose()
        {
            Close();
        }

        #endregion
    }

}
