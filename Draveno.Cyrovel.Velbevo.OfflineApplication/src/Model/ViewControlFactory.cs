using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using OfflineApplication.Business.Model;
using OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Создает соответствующие типу документа элементы управления (даже если не может его загрузить).
    /// </summary>
    internal class ViewControlFactory
    {
        #region Instance Members

        // список модулей, которые будут сканироваться на предмет контролов
        static private readonly String[] _MODULES = new String[] { "OfflineApplication.Controls.dll" };

        //Загрузка объекта фабрики
        static public ViewControlFactory Instance
        {
            // _instance is volatile and is assigned only after all assemblies are scanned, so no
            // thread sees a partly filled factory.
            get
            {
                if (_instance == null)
                {
                    lock (_instanceSync)
                    {
                        if (_instance == null)
                        {
                            ViewControlFactory localInstance = new ViewControlFactory();

                            // Scans this assembly first, then each module from the folder of this
                            // assembly. If loading throws, _instance stays null and the next
                            // access tries again.
                            Assembly currentAssembly = Assembly.GetExecutingAssembly();

                            localInstance.AddAssembly(currentAssembly);

                            foreach (String module in _MODULES)
                            {
                                String modulePath = Path.Combine(Path.GetDirectoryName(currentAssembly.Location), module);
                                localInstance.AddAssembly(Assembly.LoadFile(modulePath));
                            }

                            _instance = localInstance;
                        }
                    }
                }

                return _instance;
            }
        }

        static private volatile ViewControlFactory _instance;
        static private readonly object _instanceSync = new object();


        /// <summary>
        /// Maps a document object type to its control types in registration order. Every access
        /// locks the dictionary itself.
        /// </summary>
        readonly Dictionary<Type, List<Type>> _documentsToViewsMap = new Dictionary<Type, List<Type>>();


        #endregion Instance Members
        #region Add Members

        /// <summary>
        /// Ассоциация контрола с типом объекта документа.
        /// </summary>
        public void AddViewControlType(Type type)
        {
            // Only concrete, non-generic-definition classes can be constructed later, so other
            // types are ignored.
            if (!type.IsClass) return;
            if (type.IsAbstract) return;
            if (type.IsGenericTypeDefinition) return;

            // если реализует IViewControl<TDocumentObject>, регистрируем как контрол и получаем из него информацию о типе объекта документа
            foreach (Type interfaceType in type.GetInterfaces())
            {
                // A class implementing IViewControl<> for several document types is registered
                // under each of them.
                if (interfaceType.IsGenericType && (interfaceType.GetGenericTypeDefinition() == typeof(IViewControl<>)))
                {
                    // пропускаем контролы, чьи имена ЗАКАНЧИВАЮТСЯ на designer_base (т.к. это дизайнерские контролы в бизнес-логике)
                    if (!type.Name.EndsWith("DesignerBase"))
                    {
                        RegisterViewControl(interfaceType.GetGenericArguments()[0], type);  
                    }
                }
            }
        }

        /// <summary>
        /// Ассоциация всех контролов сборки с типами объектов документов.
        /// </summary>      
        public void AddAssembly(Assembly assembly)
        {
            // GetTypes throws if any type in the assembly cannot be loaded.
            foreach (Type type in assembly.GetTypes())
                AddViewControlType(type);
        }

        #endregion Add Members
        #region Create Members

        /// <summary>
        /// Создание контрола на основании типа предоставленного объекта документа и типах конструкторов контрола.
        /// </summary>
        public TViewControlBase CreateViewControl<TViewControlBase>(IDocumentObject documentObject, Type[] constructorTypes = null, Object[] constructorParams = null)
            where TViewControlBase : class, IViewControlAny
        {
            // Returns null, not an exception, when no control matches this document type or any of
            // its base types.
            Type viewControlType = GetViewControlType<TViewControlBase>(documentObject);
            if (viewControlType == null)
                return null;

            // constructorTypes must match a public constructor of the found type, and
            // constructorParams are passed in the same order. With no types given, the
            // parameterless constructor is used.
            TViewControlBase viewControl = viewControlType.GetConstructor(constructorTypes ?? Type.EmptyTypes).Invoke(constructorParams) as TViewControlBase;

            // The as-cast yields null when the created object is not a TViewControlBase.
            if (viewControl == null)
                throw new InvalidOperationException("Не удалось создать элемент управления с типом " + typeof(TViewControlBase));

            viewControl.SetDocumentObject(documentObject);
            return viewControl;
        }

        /// <summary>
        /// Проверка наличия контрола для предоставленного объекта документа.
        /// </summary>
        /// <returns></returns>
        public bool IsViewControlRegistred<TViewControlBase>(IDocumentObject documentObject)
            where TViewControlBase : class, IViewControlAny
        {
            return GetViewControlType<TViewControlBase>(documentObject) != null;
        }

        #endregion Create Members

        public ViewControlFactory()
        {            
        }
        #region Logic Members
        /// <summary>
        /// Получить конкретный тип контрола, если для этого типа объекта нет контрола, то - найти контрол для базового класса.
        /// </summary>
        private Type GetViewControlType<TViewControlBase>(IDocumentObject documentObject)
            where TViewControlBase : class, IViewControlAny
        {
            // Walks up the base classes, so a control registered for a base document type also
            // serves derived types unless a closer match exists.
            Type documentObjectType = documentObject.GetType();

            Type viewControlType = GetViewControlType(typeof(TViewControlBase), documentObjectType);
            while (viewControlType == null)
            {
                documentObjectType = documentObjectType.BaseType;
                if (documentObjectType == null)
                    break;
                viewControlType = GetViewControlType(typeof(TViewControlBase), documentObjectType);
            }
            return viewControlType;
        }

        /// <summary>
        /// Получить тип контрола заданного типа.
        /// </summary>
        private Type GetViewControlType(Type viewControlBaseType, Type documentObjectType)
        {
            List<Type> viewControlTypes;

           

            lock (_documentsToViewsMap)
            {
                _documentsToViewsMap.TryGetValue(documentObjectType, out viewControlTypes);
            }

            if (viewControlTypes == null)
                return null;

            // The first registered type that is the requested type or derives from it wins, so
            // registration order decides between several matches.
            foreach (Type viewControlType in viewControlTypes)
                // если это тот же класс или его наследник
                if (viewControlType == viewControlBaseType || viewControlType.IsSubclassOf(viewControlBaseType))
                    return viewControlType;

            return null;
        }
        
        /// <summary>
        /// Сопоставление контрола с типом объекта документа.
        /// </summary>
        private void RegisterViewControl(Type documentObjectType, Type viewControlType)
        {
            // A pair that is already registered is ignored, so scanning the same assembly twice
            // adds nothing.
            lock (_documentsToViewsMap)
            {
                // создаем пустой список ссылок на контролы
                List<Type> viewControlTypes = null;
                if (!_documentsToViewsMap.TryGetValue(documentObjectType, out viewControlTypes))
                {
                    viewControlTypes = new List<Type>();
                    _documentsToViewsMap.Add(documentObjectType, viewControlTypes);
                }
                else if (viewControlTypes.Contains(viewControlType))
                {
                    // если контрол уже привязан к такому же документу, то выходим
                    return;
                }

                // добавляем ссылку на контрол
                viewControlTypes.Add(viewControlType);
            }
        }

        #endregion Logic Members
    }
}
