/*
 * Provides an Irony interpreter runtime for period expressions. Integer operands are period
 * references, and every comparison resolves them through ExternalRuntime.GetRawPeriod before
 * comparing. The injected external runtime and gather source are stored once in the constructor as
 * read-only properties, and the IRuntimeData members report no conditional rows and no
 * cross-period mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Irony.Interpreter;
using Irony.Parsing;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime
{
    internal class Period : LanguageRuntime, IRuntimeData
    {
        public Period(LanguageData language, IExternalRuntime externalRuntime, IGatherSource gatherSource)
            : base(language)
        {
            ExternalRuntime = externalRuntime;
            GatherSource = gatherSource;
        }

        /// <summary>
        /// Replaces the base list, so only int, PeriodList and bool take part in type resolution,
        /// in that order.
        /// </summary>
        public override void InitBaseTypeList()
        {
            BaseTypeSequence.Clear();
            BaseTypeSequence.AddRange(new[] { typeof(int), typeof(PeriodList), typeof(bool) });
        }

        /// <summary>
        /// Registers a to-string converter for each base type; string is not in the list set above,
        /// so all three get one.
        /// </summary>
        public override void InitTypeConverters()
        {
            Type sType = typeof(string);
            foreach (Type type in BaseTypeSequence)
                //convert anything to string
                if (type != sType)
                    TypeConverters.Add(type, sType, ConvertAnyToString);
        }

        public override void InitOperatorImplementations()
        {
            // Starts from an empty table, so only the operators added below can be dispatched.
            _baseOperatorImplementations = new OperatorImplementationTable();
            AddImplementation("and", typeof(bool), (x, y) => (bool)x && (bool)y);
            AddImplementation("or", typeof(bool), (x, y) => (bool)x || (bool)y);
            // Both integers are mapped to raw periods first, so 3 < 5 holds only if
            // GetRawPeriod(3) is less than GetRawPeriod(5); the result is passed through
            // BoolResultConverter.
            AddImplementation("<", typeof(int), (x, y) => ExternalRuntime.GetRawPeriod((int)x) < ExternalRuntime.GetRawPeriod((int)y), BoolResultConverter);
            AddImplementation(">", typeof(int), (x, y) => ExternalRuntime.GetRawPeriod((int)x) > ExternalRuntime.GetRawPeriod((int)y), BoolResultConverter);
            AddImplementation("<=", typeof(int), (x, y) => ExternalRuntime.GetRawPeriod((int)x) <= ExternalRuntime.GetRawPeriod((int)y), BoolResultConverter);
            AddImplementation(">=", typeof(int), (x, y) => ExternalRuntime.GetRawPeriod((int)x) >= ExternalRuntime.GetRawPeriod((int)y), BoolResultConverter);
            AddImplementation("=", typeof(int), (x, y) => ExternalRuntime.GetRawPeriod((int)x) == ExternalRuntime.GetRawPeriod((int)y), BoolResultConverter);
            AddImplementation("<>", typeof(int), (x, y) => ExternalRuntime.GetRawPeriod((int)x) != ExternalRuntime.GetRawPeriod((int)y), BoolResultConverter);
            // The left integer is resolved to a raw period and searched for in the right-hand
            // PeriodList, using the overload below that takes separate argument types.
            AddImplementation("in", typeof(int), typeof(PeriodList), (x, y) => ((PeriodList)y).Contains(ExternalRuntime.GetRawPeriod((int)x)), BoolResultConverter);
        }

        /// <summary>
        /// Registers an operator for one exact pair of argument types with no argument conversions,
        /// so operands must already have those types at dispatch; only the result is converted.
        /// </summary>
        protected void AddImplementation(string op, Type arg1Type, Type arg2Type, 
            BinaryOperatorMethod baseMethod, TypeConverter resultConverter)
        {
            OperatorDispatchKey key = OperatorDispatchKey.CreateFromTypes(op, arg1Type, arg2Type);
            OperatorImplementation impl = new OperatorImplementation(
                key, arg1Type, 
                baseMethod, 
                null, null, //no conversions
                resultConverter);
          _baseOperatorImplementations.Add(key, impl);
        }

        public IExternalRuntime ExternalRuntime { get; private set; }

        public IGatherSource GatherSource { get; private set; }

        public List<string[]> ConditionalRows
        {
            get { return null; }
        }

        public bool IsCrossPeriod
        {
            get { return false; }
        }
    }
}
