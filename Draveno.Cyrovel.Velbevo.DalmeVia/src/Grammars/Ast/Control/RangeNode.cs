using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
  // создает из двух ИЗВЕСТНЫХ grammar-у строк #
  // массив граф, разделов или строк (выбирается в соответствии с кодом координаты)
  // у собственной конкретики массив не формируется,
  // специфика формируется целиком и None-ы заменяются списком всех возможных значений на runtime
  internal class RangeNode : BinaryOperationNode
  {
    public override void Init(ParsingContext context, ParseTreeNode treeNode)
    {
      base.Init(context, treeNode);
      Op = "#";
      AsString = "-";
    }

    /// <summary>
    /// Expects the stack, from the bottom, to hold the section, the selector, then the two bounds
    /// that Left and Right push.
    /// </summary>
    public override void EvaluateNode(EvaluationContext context, AstMode mode)
    {
      var data = context.Runtime as IRuntimeData;

      Left.Evaluate(context, AstMode.Read);
      Right.Evaluate(context, AstMode.Read);

      var list = new List<string>();
      // Right was evaluated last, so its value is on top and is popped first as the upper bound.
      var toValue = context.Data.Pop().ToString();
      var fromValue = context.Data.Pop().ToString();
      var coord = (CoordSelector) context.Data.Pop();
      var section = (int) context.Data.Pop();

      // Ranges are resolved only for the control grammar and only when an external runtime is set;
      // otherwise evaluation throws.
      if (context.Runtime.Language.Grammar is Grammars.Control && data.ExternalRuntime != null)
        list = data.ExternalRuntime.GetRange(coord, section, fromValue, toValue);
      else
        throw new System.InvalidOperationException("Не установлен внешний интерфейс для получения значений");

      // Pushes the list of values returned by the external source, one string per coordinate.
      context.Data.Push(list);
    }
  }
}
