namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
    using System;
    using System.Collections.Generic;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;

    /// <summary>
    /// Узел дерева разбора, реализующий список значений координатных множеств.
    /// </summary>
    internal class ValueListNode : AstNode
    {
        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева разбора. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (ParseTreeNode value in treeNode.ChildNodes)
            {
                this.AddChild("value", value);
            }

            this.AsString = "Value list";
        }

        /// <summary>
        /// Выполнить узел дерева разбора.
        /// </summary>
        /// <param name="context"> Контекст вычисления. </param>
        /// <param name="mode"> Признак режима вычисления. </param>
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            // The section and coordinate selector are popped before the values, so the caller must
            // push the section and then the coordinate selector.
            ValueList list = new ValueList();
            CoordSelector coordSelector = (CoordSelector)context.Data.Pop();
            int section = (int)context.Data.Pop();
            for (int i = 0; i < this.ChildNodes.Count; ++i)
            {
                // A range consumes the section and coordinate selector, so they are pushed again
                // before each RangeNode; other values need nothing extra.
                if (this.ChildNodes[i] is RangeNode)
                {
                    context.Data.Push(section);
                    context.Data.Push(coordSelector);
                }

                this.ChildNodes[i].Evaluate(context, AstMode.Read);

                if (this.ChildNodes[i] is RangeNode)
                {
                    List<string> vals;
                    // A range must leave a List<string> on the stack; anything else counts as an
                    // internal error.
                    if (context.Data.Top is List<string>)
                    {
                        vals = (List<string>)context.Data.Pop();
                    }
                    else
                    {
                        throw new InvalidOperationException("Внутренняя ошибка: не удалось получить диапазон значений");
                    }

                    list.AddRange(vals);
                }
                else
                {
                    // A plain value is stored by its ToString form, so numbers and strings both
                    // end up as text in the list.
                    list.Add(context.Data.Pop().ToString());
                }
            }

            context.Data.Push(list);
        }
    }
}
