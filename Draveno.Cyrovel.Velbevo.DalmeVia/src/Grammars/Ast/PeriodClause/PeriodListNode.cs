namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.PeriodClause
{
    using System;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;

    /// <summary>
    /// Узел дерева разбора, реализующий список ссылок на периоды.
    /// </summary>
    internal class PeriodListNode : AstNode
    {
        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева разбора. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (ParseTreeNode param in treeNode.ChildNodes)
            {
                this.AddChild("parameter", param);
            }

            // Each child pushes exactly one value, which is popped right after it is evaluated, so
            // the data stack ends up holding only the resulting list.
            this.AsString = "Period list";
        }

        /// <summary>
        /// Выполнить узел дерева разбора.
        /// </summary>
        /// <param name="context"> Контекст вычисления. </param>
        /// <param name="mode"> Признак режима вычисления. </param>
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            IRuntimeData exec = context.Runtime as IRuntimeData;
            // Both the runtime cast and the external interface must be present, otherwise
            // evaluation fails with an exception rather than pushing anything.
            if (exec != null && exec.ExternalRuntime != null)
            {
                PeriodList result = new PeriodList();
                for (int i = 0; i < this.ChildNodes.Count; ++i)
                {
                    this.ChildNodes[i].Evaluate(context, AstMode.Read);
                    // Each child must leave a value convertible to int on the stack; a non-numeric
                    // value makes Convert.ToInt32 throw.
                    result.Add(exec.ExternalRuntime.GetRawPeriod(Convert.ToInt32(context.Data.Pop())));
                }

                context.Data.Push(result);
            }
            else
            {
                throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }
        }
    }
}
