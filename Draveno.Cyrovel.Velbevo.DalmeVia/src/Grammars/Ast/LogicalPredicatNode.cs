namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast
{
    using Irony.Parsing;
    using Runtime;
    using Runtime.CalculationEngine;
    using Irony.Ast;

    /// <summary>
    /// Узел дерева разбора, представляющий логическую операцию.
    /// </summary>
    public class LogicalPredicatNode : BinaryOperationNode
    {
        /// <summary>
        /// Инициализация узла.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Lowercasing makes operator matching case-insensitive, so later comparisons against
            // the operator text must use lowercase forms.
            this.Op = this.Op.ToLower();
            this.AsString = this.Op + "(operator)";
        }
    }
}
