namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.PeriodClause
{
    using System;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;

    /// <summary>
    /// Узел дерева разбора, реализующий получение идентификатора текущего периода.
    /// </summary>
    internal class GetCurrentPeriodNode : AstNode
    {
        /// <summary>
        /// Имя идентификатора периода.
        /// </summary>
        public string Name;

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева разбора. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // The first child token is taken as the name and lowercased, so the name is
            // case-insensitive.
            this.Name = treeNode.ChildNodes[0].FindTokenAndGetText().ToLower();
            this.AsString = this.Name;
        }

        /// <summary>
        /// Выполнение узла.
        /// </summary>
        /// <param name="context">Контекст вычисления.</param>
        /// <param name="mode">Режим вычислений.</param>
        public override void Evaluate(EvaluationContext context, AstMode mode)
        {
            // This overrides Evaluate rather than EvaluateNode, so it pushes the current period
            // directly and ignores the mode.
            IRuntimeData exec = context.Runtime as IRuntimeData;
            if (exec != null && exec.ExternalRuntime != null)
            {
                // GetCurrentPeriod is read as a property, and its value is pushed as is with no
                // conversion.
                context.Data.Push(exec.ExternalRuntime.GetCurrentPeriod);
            }
            else
            {
                throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }
        }
    }
}
