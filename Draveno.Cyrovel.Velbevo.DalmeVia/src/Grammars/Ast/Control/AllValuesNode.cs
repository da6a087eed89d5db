namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
    using System;
    using System.Collections.Generic;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
    using Irony.Ast;
    using Irony.Interpreter;

    /// <summary>
    /// Получение всех значений.
    /// </summary>
    internal class AllValuesNode : AstNode
    {
        /// <summary>
        /// Выполнить узел дерева разбора.
        /// </summary>
        /// <param name="context"> Контекст вычисления. </param>
        /// <param name="mode"> Признак режима вычисления. </param>
        public override void Evaluate(EvaluationContext context, AstMode mode)
        {
            // exec is not null-checked before ExternalRuntime is read, so this node relies on the
            // runtime implementing IRuntimeData.
            IRuntimeData exec = context.Runtime as IRuntimeData;
            List<string> result;

            // The caller must push the section first and the coordinate selector second; they are
            // popped in reverse order, coordinate selector then section.
            CoordSelector coordSelector = (CoordSelector)context.Data.Pop();
            int section = (int)context.Data.Pop();

            if (context.Runtime.Language.Grammar is Grammars.Control && exec.ExternalRuntime != null)
            {
                // Only the Control grammar may ask for a full range; any other grammar throws even
                // if the external interface is present.
                result = exec.ExternalRuntime.GetFullRange(coordSelector, section);
            }
            else
            {
                throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }

            context.Data.Push(result);
        }
    }
}
