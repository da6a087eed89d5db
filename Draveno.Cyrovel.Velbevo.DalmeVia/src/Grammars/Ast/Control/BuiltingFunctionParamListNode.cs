namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;

    /// <summary>
    /// Список параметров встроенной функции.
    /// </summary>
    public class BuiltingFunctionParamListNode : AstNode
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
                // Every parse child becomes an argument, so ChildNodes.Count equals the number of
                // arguments the function gets.
                this.AddChild("parameter", param);
            }

            this.AsString = "Param list";
        }

        /// <summary>
        /// Выполнить узел дерева разбора.
        /// </summary>
        /// <param name="context"> Контекст вычисления. </param>
        /// <param name="mode"> Признак режима вычисления. </param>
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            // The arguments are evaluated left to right and their values are left on the stack, so
            // the function pops the last argument first.
            for (int i = 0; i < this.ChildNodes.Count; ++i)
            {
                this.ChildNodes[i].Evaluate(context, AstMode.Read);
            }
        }
    }
}
