/*
 * Function node that evaluates its argument and replaces it on the data stack with the total
 * computed by Matrix.Sum.
 */
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
  public class SumNode : BaseFunctionNode
  {
    protected AstNode Argument;

    public override void Init(ParsingContext context, ParseTreeNode treeNode)
    {
      base.Init(context, treeNode);
      Argument = AddChild("Arg", treeNode.ChildNodes[1]);
    }

    public override void Evaluate(EvaluationContext context, AstMode mode)
    {
      Argument.Evaluate(context, AstMode.Read);
      // The popped value must be a double matrix using DoubleCalculator; any other value makes the
      // cast throw.
      context.Data.Push(Matrix<double, DoubleCalculator>.Sum((Matrix<double, DoubleCalculator>) context.Data.Pop()));
    }
  }
}
