/*
 * Evaluates an already parsed tree with Irony's ScriptInterpreter and returns the interpreter's
 * last result. Run stores its arguments in protected fields before it creates the interpreter, so
 * a derived grammar's runtime factory can read this call's settings. The LanguageData for the
 * grammar is built once per instance and reused.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars
{
    /// <summary>
    /// Базовый класс для грамматик.
    /// </summary>
    class BaseGrammar : InterpretedLanguageGrammar
    {
        /// <summary>
        /// Кеш грамматики для быстрого запуска.
        /// </summary>
        private LanguageData _languageData;

        protected IExternalRuntime _externalRuntime;
        
        protected IArithmeticSetup _arithmeticSetup;

        protected bool _weak;

        protected IGatherSource _gatherSource;

        protected List<string[]> _conditionalRows;

        protected bool _isCrossPeriod;
        
        /// <summary>
        /// Конструктор.
        /// </summary>
        public BaseGrammar() : base(false) {}

        /// <summary>
        /// Запуск.
        /// </summary>
        /// <param name="parsedTree">Дерево.</param>
        /// <returns>Результат.</returns>
        public object Run(ParseTree parsedTree, IExternalRuntime externalRuntime, IArithmeticSetup arithmeticSetup, bool weak, IGatherSource gatherSource, List<string[]> conditionalRows, bool isCrossPeriod)
        {
            // LanguageData is built lazily on the first Run and kept for every later run of the
            // same grammar instance.
            if (_languageData == null)
            {
                _languageData = new LanguageData(this);
            }

            // The fields are set before the interpreter is created and stay until the next Run
            // overwrites them, so Control.CreateRuntime sees the values of the current call.
            _externalRuntime = externalRuntime;
            _arithmeticSetup = arithmeticSetup;
            _weak = weak;
            _gatherSource = gatherSource;
            _conditionalRows = conditionalRows;
            _isCrossPeriod = isCrossPeriod;

            var runtime = new ScriptInterpreter(_languageData);

            runtime.Evaluate(parsedTree);

            return runtime.EvaluationContext.LastResult;
        }
    }
}
