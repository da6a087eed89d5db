namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.PeriodClause
{
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Код операции.
    /// </summary>
    public class OperatorNode : BinaryOperationNode
    {
        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева разбора. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Lowercasing keeps operator text consistent with the lowercase operator names used
            // elsewhere, so the grammar's case does not matter.
            this.Op = this.Op.ToLower();
            this.AsString = this.Op + "(operator)";
        }
    }
}
