// Заместитель слоя интерпретатора Irony (Irony.Interpreter): среда выполнения с таблицей операций
// и преобразователями типов, контекст вычисления, интерпретатор и грамматика, строящая AST.
// Написан по вызовам DalmeVia поверх разборщика пакета Irony 1.5.3.
using System;
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;

namespace Irony.Interpreter
{
    /// <summary>
    /// Режим вычисления узла.
    /// </summary>
    public enum AstMode { Read }

    /// <summary>
    /// Реализация бинарной операции над двумя значениями.
    /// </summary>
    public delegate object BinaryOperatorMethod(object arg1, object arg2);

    /// <summary>
    /// Преобразование значения к другому типу.
    /// </summary>
    public delegate object TypeConverter(object value);

    /// <summary>
    /// Ошибка вычисления выражения.
    /// </summary>
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    /// <summary>
    /// Ключ выбора реализации: операция и типы обоих операндов.
    /// </summary>
    public sealed class OperatorDispatchKey : IEquatable<OperatorDispatchKey>
    {
        public readonly string Op;
        public readonly Type Arg1Type;
        public readonly Type Arg2Type;

        private OperatorDispatchKey(string op, Type arg1Type, Type arg2Type)
        {
            Op = op;
            Arg1Type = arg1Type;
            Arg2Type = arg2Type;
        }

        public static OperatorDispatchKey CreateFromTypes(string op, Type arg1Type, Type arg2Type)
        {
            return new OperatorDispatchKey(op, arg1Type, arg2Type);
        }

        public bool Equals(OperatorDispatchKey other)
        {
            return other != null && Op == other.Op && Arg1Type == other.Arg1Type && Arg2Type == other.Arg2Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OperatorDispatchKey);
        }

        public override int GetHashCode()
        {
            return Op.GetHashCode() ^ (Arg1Type.GetHashCode() * 7) ^ (Arg2Type.GetHashCode() * 13);
        }
    }

    /// <summary>
    /// Реализация операции: преобразует операнды, вызывает метод, преобразует результат.
    /// </summary>
    public class OperatorImplementation
    {
        public readonly OperatorDispatchKey Key;
        public readonly Type CommonType;
        public readonly BinaryOperatorMethod BaseBinaryMethod;
        public readonly TypeConverter Arg1Converter;
        public readonly TypeConverter Arg2Converter;
        public readonly TypeConverter ResultConverter;

        public OperatorImplementation(OperatorDispatchKey key, Type commonType, BinaryOperatorMethod baseBinaryMethod,
            TypeConverter arg1Converter, TypeConverter arg2Converter, TypeConverter resultConverter)
        {
            Key = key;
            CommonType = commonType;
            BaseBinaryMethod = baseBinaryMethod;
            Arg1Converter = arg1Converter;
            Arg2Converter = arg2Converter;
            ResultConverter = resultConverter;
        }

        public object Evaluate(object arg1, object arg2)
        {
            if (Arg1Converter != null) arg1 = Arg1Converter(arg1);
            if (Arg2Converter != null) arg2 = Arg2Converter(arg2);
            var result = BaseBinaryMethod(arg1, arg2);
            return ResultConverter != null ? ResultConverter(result) : result;
        }
    }

    /// <summary>
    /// Таблица реализаций операций.
    /// </summary>
    public class OperatorImplementationTable : Dictionary<OperatorDispatchKey, OperatorImplementation> { }

    /// <summary>
    /// Таблица преобразователей типов: из типа в тип.
    /// </summary>
    public class TypeConverterTable : Dictionary<(Type From, Type To), TypeConverter>
    {
        public void Add(Type from, Type to, TypeConverter converter)
        {
            this[(from, to)] = converter;
        }
    }

    /// <summary>
    /// Среда выполнения языка: базовые типы, преобразования между ними и реализации операций.
    /// </summary>
    public abstract class LanguageRuntime
    {
        public readonly LanguageData Language;

        /// <summary>
        /// Базовые типы по старшинству: операнды разных типов приводятся к первому из них,
        /// к которому приводятся оба и для которого операция определена.
        /// </summary>
        public readonly List<Type> BaseTypeSequence = new List<Type>();

        public readonly TypeConverterTable TypeConverters = new TypeConverterTable();

        /// <summary>
        /// Реализации, зарегистрированные языком.
        /// </summary>
        protected OperatorImplementationTable _baseOperatorImplementations = new OperatorImplementationTable();

        /// <summary>
        /// Реализации, найденные для встреченных сочетаний типов.
        /// </summary>
        private readonly OperatorImplementationTable _dispatchCache = new OperatorImplementationTable();

        protected LanguageRuntime(LanguageData language)
        {
            Language = language;
            InitBaseTypeList();
            InitTypeConverters();
            InitOperatorImplementations();
        }

        public abstract void InitBaseTypeList();

        public abstract void InitTypeConverters();

        public abstract void InitOperatorImplementations();

        protected void AddImplementation(string op, Type commonType, BinaryOperatorMethod baseMethod)
        {
            AddImplementation(op, commonType, baseMethod, null);
        }

        protected void AddImplementation(string op, Type commonType, BinaryOperatorMethod baseMethod, TypeConverter resultConverter)
        {
            var key = OperatorDispatchKey.CreateFromTypes(op, commonType, commonType);
            _baseOperatorImplementations[key] = new OperatorImplementation(key, commonType, baseMethod, null, null, resultConverter);
        }

        /// <summary>
        /// Результат сравнения остаётся логическим значением языка как есть.
        /// </summary>
        protected static object BoolResultConverter(object value)
        {
            return value;
        }

        public static object ConvertAnyToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Выполняет операцию: точная реализация для типов операндов либо реализация для общего
        /// базового типа с приведением операндов.
        /// </summary>
        public object ExecuteBinaryOperator(string op, object arg1, object arg2)
        {
            var key = OperatorDispatchKey.CreateFromTypes(op, arg1.GetType(), arg2.GetType());
            OperatorImplementation impl;
            if (!_dispatchCache.TryGetValue(key, out impl))
            {
                impl = FindImplementation(key);
                _dispatchCache[key] = impl;
            }
            if (impl == null)
                throw new RuntimeException(string.Format("Операция \"{0}\" не определена для типов {1} и {2}", op, key.Arg1Type.Name, key.Arg2Type.Name));
            return impl.Evaluate(arg1, arg2);
        }

        private OperatorImplementation FindImplementation(OperatorDispatchKey key)
        {
            OperatorImplementation impl;
            if (_baseOperatorImplementations.TryGetValue(key, out impl))
                return impl;
            foreach (var type in BaseTypeSequence)
            {
                TypeConverter conv1 = null, conv2 = null;
                if (key.Arg1Type != type && !TypeConverters.TryGetValue((key.Arg1Type, type), out conv1)) continue;
                if (key.Arg2Type != type && !TypeConverters.TryGetValue((key.Arg2Type, type), out conv2)) continue;
                if (_baseOperatorImplementations.TryGetValue(OperatorDispatchKey.CreateFromTypes(key.Op, type, type), out impl))
                    return new OperatorImplementation(key, type, impl.BaseBinaryMethod, conv1, conv2, impl.ResultConverter);
            }
            return null;
        }
    }

    /// <summary>
    /// Стек данных вычисления.
    /// </summary>
    public class DataStack : Stack<object>
    {
        public object Top
        {
            get { return Peek(); }
        }
    }

    /// <summary>
    /// Контекст вычисления: среда выполнения, стек данных и последний результат.
    /// </summary>
    public class EvaluationContext
    {
        public readonly LanguageRuntime Runtime;
        public readonly DataStack Data = new DataStack();
        public object LastResult;

        public EvaluationContext(LanguageRuntime runtime)
        {
            Runtime = runtime;
        }
    }

    /// <summary>
    /// Интерпретатор: вычисляет AST дерева разбора в среде, созданной грамматикой.
    /// </summary>
    public class ScriptInterpreter
    {
        public readonly EvaluationContext EvaluationContext;

        public ScriptInterpreter(LanguageData language)
        {
            EvaluationContext = new EvaluationContext(((InterpretedLanguageGrammar)language.Grammar).CreateRuntime(language));
        }

        /// <summary>
        /// Вычисляет корень AST; значение на вершине стека становится последним результатом.
        /// </summary>
        public void Evaluate(ParseTree parsedTree)
        {
            var data = EvaluationContext.Data;
            ((AstNode)parsedTree.Root.AstNode).Evaluate(EvaluationContext, AstMode.Read);
            EvaluationContext.LastResult = data.Count > 0 ? data.Pop() : null;
        }
    }

    /// <summary>
    /// Грамматика интерпретируемого языка: создаёт среду выполнения и строит AST из дерева разбора
    /// Irony 1.5.3, передавая узлам контекст разбора.
    /// </summary>
    public class InterpretedLanguageGrammar : Grammar
    {
        /// <summary>
        /// Контекст разбора текущего потока, запомненный при создании сканера.
        /// </summary>
        [ThreadStatic]
        private static ParsingContext _parsingContext;

        public InterpretedLanguageGrammar(bool caseSensitive) : base(caseSensitive) { }

        public virtual LanguageRuntime CreateRuntime(LanguageData language)
        {
            throw new NotImplementedException("Грамматика не создаёт среду выполнения");
        }

        public override void CreateTokenFilters(LanguageData language, TokenFilterList filters)
        {
            filters.Add(new ContextCapture());
        }

        public override void BuildAst(LanguageData language, ParseTree parseTree)
        {
            if (!LanguageFlags.IsSet(LanguageFlags.CreateAst)) return;
            var context = new AstContext(language)
            {
                DefaultNodeType = typeof(AstNode),
                DefaultLiteralNodeType = typeof(LiteralValueNode),
                DefaultIdentifierNodeType = typeof(IdentifierNode)
            };
            context.Values[typeof(ParsingContext)] = _parsingContext;
            new AstBuilder(context).BuildAst(parseTree);
        }

        /// <summary>
        /// Фильтр лексем, только запоминающий контекст разбора.
        /// </summary>
        private sealed class ContextCapture : TokenFilter
        {
            public override IEnumerable<Token> BeginFiltering(ParsingContext context, IEnumerable<Token> tokens)
            {
                _parsingContext = context;
                return tokens;
            }
        }
    }
}
