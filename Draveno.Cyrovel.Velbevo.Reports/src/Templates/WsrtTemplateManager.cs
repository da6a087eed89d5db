using System;
using System.Collections.Generic;
using System.Threading;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
	/// <summary>
	/// Стратегия получения шаблонов докуменов (в частности реализация стратегии, описывает задачи и возможные
	/// варианты загрузки и кромного использования шаблонов докуменов).
	/// </summary>
	public abstract class WsrtTemplateManager
	{
		// ReSharper disable InconsistentNaming

		public delegate void TemplateEventHandler(TemplateAction action, WsrtTemplateId templateId);

		/// <summary>
		/// Handlers run inside the Templates lock in several places, so they must not call back
		/// into the manager from another thread.
		/// </summary>
		public event TemplateEventHandler TemplateEvent;

		/// <summary>
		/// Списко хранимых шаблонов в соответствии ключю подписи шаблона.
		/// В качестве ключа использования значения атрибутов 'код шаблона' (<see cref="WsrtTemplate.Code"/>) и
		/// 'версия шаблона' (<see cref="WsrtTemplate.Version"/>).
		/// </summary>
		protected readonly SortedList<WsrtTemplateId, WsrtTemplate> Templates = new SortedList<WsrtTemplateId, WsrtTemplate>();

		#region Initialization

		private static WsrtTemplateManager _instance;

		/// <summary>
		/// Инициализирует пакет средством заданной стратегии, получения и кэширования шаблонов докуменов.
		/// </summary>
		/// <param name="templateManager">Стратегия получения и сохранения шаблонов докуменов</param>
		public static void Initialize(WsrtTemplateManager templateManager)
		{
			// Only the first non-null manager is kept; the compare-exchange makes a concurrent
			// second call lose instead of overwriting it.
			if (_instance == null)
			{
				Interlocked.CompareExchange(ref _instance, templateManager,
				                            null);
			}

			// The event is raised on every call, even when the passed manager was ignored because
			// one was already set.
			OnInitialization();
		}

		public static event WsrtTemplateManagerInitializationEventHandler Initialization;

		private static void OnInitialization()
		{
			WsrtTemplateManagerInitializationEventHandler handler = Initialization;
			if (handler != null) handler(new WsrtTemplateManagerInitializationEventArg());
		}

		/// <summary>
		/// Получает текущий менеджер получения и хэширования шаблонов докуменов.
		/// </summary>
		public static WsrtTemplateManager Instance
		{
			// This is null until Initialize has been called.
			get { return _instance; }
		}

		#endregion

		#region Template

		public bool HasTemplate(WsrtTemplateId templateId)
		{
			lock (Templates) return Templates.ContainsKey(templateId);
		}

		public WsrtTemplate GetTemplate(WsrReport report)
		{
			return GetTemplate(new WsrtTemplateId(report));
		}

		/// <summary>
		/// Получает запрошенный шаблон по его подписям гуид, код и версия
		/// В кэширванном варианте реализации менеджера - в первую очередь проверяет доступность шаблона в памяти.
		/// В противном случае или при отстустввии метода кэширования шаблонов в памяти.
		/// В данном методе вызывается вычисленный метод загрузки шаблона.
		/// </summary>
		/// <param name="templateId">Подпись получаемого шаблона с поиском по гуид, код и версия</param>
		/// <returns>Загруженный шаблон</returns>
		public WsrtTemplate GetTemplate(WsrtTemplateId templateId)
		{
			// The handler is copied once so that the same delegate is used for every event raised
			// during this lookup.
			TemplateEventHandler templateEvent = TemplateEvent;
			WsrtTemplate template;
			lock (Templates)
			{
				int index = Templates.IndexOfKey(templateId);
				if (index >= 0)
				{
					if (templateEvent != null)
					{
						templateEvent(TemplateAction.Found, templateId);
					}
					return Templates.Values[index];
				}
			}

			// Loaded is raised before loading starts and is raised even if LoadTemplate then
			// returns null.
			if (templateEvent != null)
			{
				templateEvent(TemplateAction.Loaded, templateId);
			}

			// Loading runs outside the lock, so two threads may load the same template at the same
			// time.
			template = LoadTemplate(templateId);
			// A null result is not cached, so the next request tries to load again.
			if (template == null) return null;

			lock (Templates)
			{
				// Checked again after loading: if another thread stored the template first, its
				// copy is returned and this one is dropped.
				int index = Templates.IndexOfKey(templateId);
				if (index >= 0)
				{
					if (templateEvent != null)
					{
						templateEvent(TemplateAction.AlreadyExists, templateId);
					}
					return Templates.Values[index];
				}
				Templates.Add(templateId, template);
			}
			return template;
		}

		/// <summary>
		/// Загружает шаблон документа
		/// </summary>
		/// <param name="templateId">Подпись загружаемого шаблона с поиском по гуид, код и версия</param>
		/// <returns>Загруженный шаблон или <c>NULL</c>.</returns>
		protected abstract WsrtTemplate LoadTemplate(WsrtTemplateId templateId);


		/// <summary>
		/// Добавляет шаблон в менеджер.
		/// </summary>
		/// <param name="template">Добавляемый шаблон</param>
		public void AddTemplate(WsrtTemplate template)
		{
			var templateId = new WsrtTemplateId(template);
			TemplateEventHandler handler = TemplateEvent;
			lock (Templates)
			{
				if (Templates.ContainsKey(templateId))
				{
					// A template with an equal key replaces the stored one.
					Templates[templateId] = template;
					if (handler != null)
					{
						handler(TemplateAction.Replaced, templateId);
					}
				}
				else
				{
					Templates.Add(templateId, template);
					if (handler != null)
					{
						handler(TemplateAction.AlreadyExists, templateId);
					}
				}
			}
			// Saving runs outside the lock, after the in-memory list has been updated.
			SaveTemplate(template);
		}

		/// <summary>
		/// Сохраняет шаблон отчётной формы в другом, кэширующем хранилище.
		/// В общем случае, сохраняет шаблон в файл.
		/// </summary>
		/// <param name="template">Сохраняемый шаблон.</param>
		protected internal abstract void SaveTemplate(WsrtTemplate template);

		/// <summary>
		/// Удаляет шаблон из памяти менеджера.
		/// В кэширванном варианте реализации менеджера удаляет шаблон из кэша и из локального хранилища с проврекой 
		/// доступносим источников удаления.
		/// </summary>
		/// <param name="templateId">Подпись удаляемого шаблона с поиском по гуид, код и версия</param>
		public void RemoveTemplate(WsrtTemplateId templateId)
		{
			lock (Templates)
			{
				if (Templates.ContainsKey(templateId))
				{
					Templates.Remove(templateId);

					TemplateEventHandler handler = TemplateEvent;
					if (handler != null)
					{
						handler(TemplateAction.Removed, templateId);
					}
				}
			}
			// The store is asked to delete even when the template was not held in memory.
			DeleteTemplate(templateId);
		}

		/// <summary>
		/// Удаляет шаблон из другого, кэшвоания хранилища.
		/// </summary>
		/// <param name="templateId">Подпись удаляемого шаблона с поиском по гуид, код и версия</param>
		protected internal virtual void DeleteTemplate(WsrtTemplateId templateId)
		{
			// базового удаления не требуется
		}

		#endregion
	}

	public class WsrtTemplateManagerInitializationEventArg
	{
		#region Constructors

		public WsrtTemplateManagerInitializationEventArg()
		{
		}

		#endregion
	}
}
