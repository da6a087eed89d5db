// Заместитель слоя интерпретатора Irony (Irony.Interpreter): узлы AST, которыми пользуется язык правил контроля DalmeVia.
// Написан по вызовам DalmeVia; разбор выполняет пакет Irony 1.5.3, узлы строятся его AstBuilder.
using System.Collections;
using System.Collections.Generic;
using Irony.Interpreter;
using Irony.Parsing;

namespace Irony.Ast
{
    /// <summary>
    /// Узел AST: инициализируется по узлу дерева разбора и вычисляется на стеке данных контекста.
    /// </summary>
    public class AstNode : IAstNodeInit, IBrowsableAstNode
    {
        /// <summary>
        /// Дочерние узлы, добавленные через AddChild.
        /// </summary>
        public readonly AstNodeList ChildNodes = new AstNodeList();

        /// <summary>
        /// Терм грамматики, из которого создан узел.
        /// </summary>
        public BnfTerm Term;

        /// <summary>
        /// Место узла в тексте.
        /// </summary>
        public SourceLocation Location;

        /// <summary>
        /// Текстовое представление узла.
        /// </summary>
        public string AsString;

        /// <summary>
        /// Инициализация по узлу дерева разбора.
        /// </summary>
        public virtual void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            Term = treeNode.Term;
            Location = treeNode.Span.Location;
            AsString = Term.Name;
        }

        void IAstNodeInit.Init(AstContext context, ParseTreeNode parseNode)
        {
            object parsingContext;
            context.Values.TryGetValue(typeof(ParsingContext), out parsingContext);
            Init((ParsingContext)parsingContext, parseNode);
        }

        /// <summary>
        /// Добавляет узел AST, уже построенный для дочернего узла разбора.
        /// </summary>
        protected AstNode AddChild(string role, ParseTreeNode childParseNode)
        {
            var child = (AstNode)childParseNode.AstNode;
            ChildNodes.Add(child);
            return child;
        }

        /// <summary>
        /// Вычисление узла.
        /// </summary>
        public virtual void Evaluate(EvaluationContext context, AstMode mode)
        {
            EvaluateNode(context, mode);
        }

        /// <summary>
        /// Собственно вычисление: по умолчанию вычисляются дочерние узлы по порядку.
        /// </summary>
        public virtual void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            foreach (var child in ChildNodes)
                child.Evaluate(context, mode);
        }

        public IEnumerable GetChildNodes()
        {
            return ChildNodes;
        }

        public int Position
        {
            get { return Location.Position; }
        }

        public override string ToString()
        {
            return AsString;
        }
    }

    /// <summary>
    /// Список узлов AST.
    /// </summary>
    public class AstNodeList : List<AstNode> { }

    /// <summary>
    /// Бинарная операция: левый операнд, знак операции, правый операнд.
    /// </summary>
    public class BinaryOperationNode : AstNode
    {
        public AstNode Left;
        public string Op;
        public AstNode Right;

        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Left = AddChild("Arg", treeNode.ChildNodes[0]);
            Op = treeNode.ChildNodes[1].FindTokenAndGetText();
            Right = AddChild("Arg", treeNode.ChildNodes[2]);
            AsString = Op + "(operator)";
        }

        /// <summary>
        /// Вычисляет оба операнда и применяет к ним операцию среды выполнения.
        /// </summary>
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            Left.Evaluate(context, AstMode.Read);
            Right.Evaluate(context, AstMode.Read);
            var arg2 = context.Data.Pop();
            var arg1 = context.Data.Pop();
            context.Data.Push(context.Runtime.ExecuteBinaryOperator(Op, arg1, arg2));
        }
    }

    /// <summary>
    /// Литерал: значение лексемы.
    /// </summary>
    public class LiteralValueNode : AstNode
    {
        public object Value;

        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Value = treeNode.Token.Value;
            AsString = treeNode.Token.Text;
        }

        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            context.Data.Push(Value);
        }
    }

    /// <summary>
    /// Идентификатор: переменных в языках DalmeVia нет, узел даёт имя как значение.
    /// </summary>
    public class IdentifierNode : LiteralValueNode { }
}
