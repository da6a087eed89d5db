/*
 * Evaluates a coordinate made of section, row and column, plus up to three specifics taken from
 * any further parse children. The section is evaluated first and its value reused; before
 * evaluating a value list or all-values child, the node pushes the section number and that child's
 * CoordSelector onto the data stack.
 */
using System;
using System.Linq;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;
using Types = Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
  // обязан задавать координаты (раздел, строка, графа, конкретика*)
  internal class CoordinateNode : AstNode
  {
    internal AstNode Section;
    internal AstNode Row;
    internal AstNode Col;
    /// <summary>
    /// Three fixed slots filled in parse order; slots without a matching child stay null and are
    /// skipped during evaluation.
    /// </summary>
    internal AstNode[] Specifics = new AstNode[3];

    public override void Init(ParsingContext context, ParseTreeNode treeNode)
    {
      base.Init(context, treeNode);
      // Reports the error and stops, since the indexing below needs three children.
      if (treeNode.ChildNodes.Count < 3)
      {
        context.AddParserError("Координаты должны задаваться тройкой (раздел, строка, графа)");
        return;
      }

      Section = AddChild("section", treeNode.ChildNodes[0]);
      Row = AddChild("row", treeNode.ChildNodes[1]);
      Col = AddChild("col", treeNode.ChildNodes[2]);

      // Children after the third become specifics, e.g. five children fill Specifics[0] and
      // Specifics[1] and leave Specifics[2] null.
      for (int i = 3; i < treeNode.ChildNodes.Count; i++)
        Specifics[i - 3] = AddChild("specific", treeNode.ChildNodes[i]);

      AsString = "Coordinates";
    }

    public override void EvaluateNode(EvaluationContext context, AstMode mode)
    {
      Section.Evaluate(context, AstMode.Read);

      // Top leaves the section value on the stack; the cast needs the section child to have pushed
      // an int.
      int section = (int) context.Data.Top;
      if (Row is ValueListNode || Row is AllValuesNode)
      {
        context.Data.Push(section);
        context.Data.Push(Types.CoordSelector.Row);
      }
      Row.Evaluate(context, AstMode.Read);

      if (Col is ValueListNode || Col is AllValuesNode)
      {
        context.Data.Push(section);
        context.Data.Push(Types.CoordSelector.Column);
      }
      Col.Evaluate(context, AstMode.Read);

      for (int i = 0; i < Specifics.Length; i++)
      {
        if (Specifics[i] != null)
        {
          if (Specifics[i] is ValueListNode || Specifics[i] is AllValuesNode)
          {
            context.Data.Push(section);
            // Specific i maps to selector Specific0 + i, e.g. index 1 gives Specific1; this relies
            // on the enum order of CoordSelector.
            context.Data.Push(Types.CoordSelector.Specific0 + i);
          }
          Specifics[i].Evaluate(context, AstMode.Read);
        }
      }
    }
  }
}
