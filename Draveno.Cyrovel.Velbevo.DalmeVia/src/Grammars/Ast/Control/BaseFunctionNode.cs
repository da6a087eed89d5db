namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Узел дерева разбора, представляющий функцию.
    /// </summary>
    public class BaseFunctionNode : AstNode
    {
        /// <summary>
        /// Имя функции.
        /// </summary>
        public string Name;

        /// <summary>
        /// Инициализация узла.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            // The first child holds the function name; subclasses expect further children, such as
            // arguments, at later indices.
            base.Init(context, treeNode);
            // The name is lowercased so it matches the lowercase keys of the built-in function
            // table whatever case the source used.
            this.Name = treeNode.ChildNodes[0].FindTokenAndGetText().ToLower();
            this.AsString = this.Name;
        }
    }
}
