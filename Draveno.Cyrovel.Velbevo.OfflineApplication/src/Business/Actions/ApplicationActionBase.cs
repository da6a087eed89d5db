/*
 * Base for actions whose availability follows the program's current selection. The constructor
 * reads the concrete class's ActionAttribute, subscribes to Program.SelectedObjectsChanged and
 * runs CheckCanDo once, so CanDo and SelectedObjects are recomputed on every selection change.
 * CheckCanDo narrows the selection using the attribute's ObjectType, AllowIndirect and
 * AllowMultiple and the parent-type map. It stores the result for Do overrides to read and raises
 * CanDoChanged only when CanDo flips.
 */
using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using System.Reflection;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using NHibernate;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions
{
	/// <summary>
	/// Действие над бизнес-объектами
	/// </summary>
	public abstract class ApplicationActionBase : IApplicationAction
	{
		/// <summary> Словарь соответствия типов документов и документов, из формы которых они создаются (нотификации - отчет) </summary>
		protected static readonly Dictionary<Type, Type> _DOCUMENT_TYPE_PARENT = CreateDocumentTypeRelations();

		/// <summary>
		/// Built once by the static field initializer. It links a document type to the type it is
		/// created from, here ReportNotification to ReportDocument, and IsParent follows these
		/// links as a chain.
		/// </summary>
		static Dictionary<Type, Type> CreateDocumentTypeRelations()
		{
			Dictionary<Type, Type> retval = new Dictionary<Type, Type>();
			retval[typeof(ReportNotification)] = typeof(ReportDocument);
			return retval;
		}

		/// <summary>
		/// Может ли быть выполнено действие при данном выборе
		/// </summary>
		private bool _canDo = false;

		private IDocumentObject[] _selectedObjects = null;
		private ActionAttribute _actionAttribute = null;

		/// <summary>
		/// Может ли быть выполнено действие при данном выборе
		/// </summary>
		public bool CanDo
		{
			get { return _canDo; }
		}

		/// <summary>
		/// Атрибут действия
		/// </summary>
		public ActionAttribute ActionAttribute
		{
			get { return _actionAttribute; }
		}

		/// <summary>
		/// Событие изменения свойства CanDo
		/// </summary>
		public event EventHandler CanDoChanged;

		/// <summary>
		/// Выбранные объекты
		/// </summary>
		protected IDocumentObject[] SelectedObjects
		{
			get { return _selectedObjects; }
		}

		/// <summary>
		/// Выполнить действие
		/// </summary>
		public virtual void Do()
		{
		}

        /// <summary>
        /// Фильтрация объекта для косвенных документов
        /// </summary>
        protected virtual IEnumerable<IDocumentObject> FilterDocumentObjects(IEnumerable<IDocumentObject> source)
        {
            return source;
        }

        /// <summary>
        /// Переоценить CanDo
        /// </summary>
        protected void CheckCanDo()
        {
            // An action with no ObjectType is always available; it returns before touching
            // SelectedObjects and without raising CanDoChanged.
            if( ActionAttribute.ObjectType == null )
            {
                _canDo = true;
                return;
            }

            // Indirect actions ask Program for objects of ObjectType and pass them through
            // FilterDocumentObjects; direct actions start from the whole selection and are
            // filtered below.
            IDocumentObject[] selectedObjects = new List<IDocumentObject>(
                (ActionAttribute.AllowIndirect)
                ? FilterDocumentObjects(
                    Program.GetSelectedObjects( ActionAttribute.ObjectType )
                )
                : Program.GetSelectedObjects()
            ).ToArray();

            if( !ActionAttribute.AllowIndirect )
            {
                List<IDocumentObject> directSelection = new List<IDocumentObject>();

                foreach( IDocumentObject item in selectedObjects )
                {
                    // Any selected document of a parent type rejects the whole selection: with
                    // ObjectType ReportNotification, a selected ReportDocument makes CanDo false
                    // even if notifications are selected too.
                    if( IsParent(item.GetType()) )
                    {
                        selectedObjects = null;
                        break;
                    }

                    // Exact type match, so objects of subclasses of ObjectType are not taken.
                    if( item.GetType() == ActionAttribute.ObjectType )
                    {
                        directSelection.Add( item );
                    }
                }

                if( selectedObjects != null )
                {
                    directSelection = new List<IDocumentObject>( FilterDocumentObjects( directSelection ) );
                    // An empty result after filtering is stored as null, which the rest of the
                    // method treats as not available.
                    selectedObjects = (directSelection.Count > 0)
                        ? directSelection.ToArray()
                        : null;
                }
            }
            else
            {
                // Example: with AllowMultiple false, two selected objects give null and CanDo
                // becomes false; one object gives an array of length one.
                if( selectedObjects.Length == 0 ||
                    (!ActionAttribute.AllowMultiple && selectedObjects.Length > 1) )
                {
                    selectedObjects = null;
                }
            }

            _selectedObjects = selectedObjects;

            // CanDoChanged fires only when CanDo actually changes, so selection changes that keep
            // the action available raise nothing.
            if( selectedObjects == null && _canDo == true )
            {
                _canDo = false;
                if( CanDoChanged != null ) { CanDoChanged( this, EventArgs.Empty ); }
            }
            else if( selectedObjects != null && _canDo == false )
            {
                _canDo = true;
                if( CanDoChanged != null ) { CanDoChanged( this, EventArgs.Empty ); }
            }


        }

		private void Program_SelectedObjectsChanged()
		{
			CheckCanDo();
		}

		/// <summary>
		/// Является ли заданный тип родительским для типа элемента выдачи.
		/// Если ActionAttribute.ObjectType равен null, возвращает всегда false.
		/// </summary>
		/// <param name="objectType"></param>
		/// <returns></returns>
		protected bool IsParent( Type objectType )
		{
			if( _actionAttribute == null || _actionAttribute.ObjectType == null )
			{
				return false;
			}

			Type current = _actionAttribute.ObjectType;
			Type parent;
			// Walks upward from ObjectType through the map until a type has no entry; the map must
			// stay free of cycles or this loop never ends.
			while( _DOCUMENT_TYPE_PARENT.TryGetValue(current, out parent) )
			{
				if( parent == objectType )
				{
					return true;
				}
				current = parent;
			}
			
			return false;
		}


		/// <summary>
		/// Конструктор
		/// </summary>
		public ApplicationActionBase()
		{
			Program.SelectedObjectsChanged += Program_SelectedObjectsChanged;
			// Takes the first ActionAttribute declared on the concrete class itself, not an
			// inherited one; a subclass without one makes this index throw. It must be set before
			// CheckCanDo, which dereferences ActionAttribute.
			_actionAttribute = (ActionAttribute)(GetType().GetCustomAttributes(typeof(ActionAttribute), false)[0]);
			CheckCanDo();
		}
	}
}
