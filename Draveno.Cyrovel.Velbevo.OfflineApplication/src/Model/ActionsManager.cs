/*
 * Keeps one shared registry of application actions, found by reflection and keyed by name. The
 * first read of Instance scans the executing assembly. AddAssembly passes each type to
 * AddActionType, which keeps concrete classes that implement IApplicationAction and have a public
 * parameterless constructor. RegisterAction then creates an instance for each ActionAttribute
 * name. The indexer and the query methods all read that one sorted list, and Release drops the
 * shared instance so the next read of Instance scans and builds it again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Хранит и "раздает" команды.
    /// </summary>
    internal class ActionsManager
    {
        #region Хранение и служебные методы
        static private object _instanceLock = new object();
        /// <summary>
        /// Volatile, and assigned only after AddAssembly has filled the local instance, so a reader
        /// that skips the lock never sees a half-filled registry.
        /// </summary>
        static private volatile ActionsManager _instance;

        public ActionsManager()
        {           
        }

        public static ActionsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            ActionsManager instance = new ActionsManager();
                            instance.AddAssembly(Assembly.GetExecutingAssembly());
                            _instance = instance;
                        }
                    }
                }

                return _instance;
            }
        }

        public static void Release()
        {
            if (_instance != null)
            {
                lock (_instanceLock)
                {
                    _instance = null;
                }
            }
        }

        /// <summary>
        /// Keys are trimmed, lower-cased names, and SortedList enumerates the actions in key order.
        /// </summary>
        private SortedList<string, IApplicationAction> _applicationActions = new SortedList<string, IApplicationAction>();

        #endregion Хранение и служебные методы
        #region Доступ к командам по их имени            
        
        public IApplicationAction this[string actionName]
        {
            get
            {
                IApplicationAction result;
                // The name is normalised the same way as at registration, so " Foo " finds the key
                // "foo". An unknown name gives null, and a null name throws
                // NullReferenceException.
                if (!_applicationActions.TryGetValue(actionName.Trim().ToLower(), out result))
                    return null;
                return result;
            }
        }


        #endregion        
        #region Доступ к командам по условию

        public IEnumerable<IApplicationAction> GetAvailableActions()
        {
            // Lazy: CanDo is read for each action when the caller enumerates, not when this method
            // is called.
            foreach (IApplicationAction action in _applicationActions.Values)
                if (action.CanDo)
                    yield return action;
        }

        public IEnumerable<IApplicationAction> GetAllActions()
        {
            return _applicationActions.Values;
        }

        public IEnumerable<MasterDetailActionBase> GetMasterDetailActions()
        {
            foreach (IApplicationAction action in _applicationActions.Values)
            {
                MasterDetailActionBase mdAction = action as MasterDetailActionBase;

                if (mdAction != null)
                    yield return mdAction;
            }
        }

        /// <summary>
        /// Определяет, является ли проверяемый тип прямым наследником
        /// или наследником любого следующего за ним уровня в цепи наследованиия
        /// типа, указанного в generic параметре
        /// </summary>
        /// <param name="generic">Тип в generic параметре</param>
        /// <param name="toCheck">Проверяемый на принадлежность тип</param>
        /// <returns>true, если проверяемый тип является прямым или косвенным наследником типа, указанного в generic параметре; иначе false</returns>
        private static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            // Walks up the base-type chain and replaces each constructed generic with its
            // definition. For example, with class X : MultiDocumentsActionBase<T>, the first base
            // gives MultiDocumentsActionBase<> and matches. The walk stops at object or null.
            while (toCheck != null && toCheck != typeof(object))
            {
                Type currentType = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == currentType)
                    return true;

                toCheck = toCheck.BaseType;
            }

            return false;
        }

        public IEnumerable<MasterDetailActionBase> GetMasterDetailMultiItemsActions()
        {
            foreach (IApplicationAction action in _applicationActions.Values)
            {
                if (IsSubclassOfRawGeneric(typeof(MultiDocumentsActionBase<>), action.GetType()))
                {
                    yield return (MasterDetailActionBase)action;
                }
            }
        }
        #endregion Доступ к командам по условию

        #region Загрузка

        /// <summary>
        /// Ассоциация всех команд сборки с именами.
        /// </summary>      
        internal void AddAssembly(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
                AddActionType(type);
        }        

        /// <summary>
        /// Ассоциация типа команды с именами.
        /// </summary>
        private void AddActionType(Type type)
        {
            // Only concrete, non-generic classes with a public parameterless constructor qualify,
            // because RegisterAction instantiates through that constructor.
            if (!type.IsClass) return;
            if (type.IsAbstract) return;
            if (type.IsGenericTypeDefinition) return;

            if (type.GetConstructor(Type.EmptyTypes) == null)
                return;

            // GetInterfaces also lists inherited interfaces, and only exact equality with
            // IApplicationAction counts, so RegisterAction runs at most once per type.
            foreach (Type interfaceType in type.GetInterfaces())
                if (interfaceType == typeof(IApplicationAction))
                {
                    RegisterAction(type);
                }
        }

        /// <summary>
        /// Сопоставление действия с именами.
        /// </summary>      
        private void RegisterAction(Type actionType)
        {
            // Only attributes declared on the type itself count. Each new name gets its own new
            // instance, so a type with two names yields two objects. A name already taken is
            // skipped, so the winner depends on the order GetTypes returns types in.
            foreach (ActionAttribute attr in actionType.GetCustomAttributes(typeof(ActionAttribute), false))
                if (!_applicationActions.ContainsKey(attr.Name.Trim().ToLower()))
                {
                    _applicationActions.Add(attr.Name.Trim().ToLower(), actionType.GetConstructor(Type.EmptyTypes).Invoke(null) as IApplicationAction);
                }
        }

        #endregion Загрузка
    }
}
