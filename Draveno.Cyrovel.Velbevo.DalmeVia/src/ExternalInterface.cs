using System.Collections.Generic;
namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
  public enum GrammarType { Control, PeriodClause }

  /// <summary>
  /// Стадия проверки
  /// </summary>
  public enum ParserStage
  {
    /// <summary>
    /// Stages in the order a check passes through them.
    /// </summary>
    Attributes, Parsing, Validate, Ok
  }

  /// <summary>
  /// Результат проверки на результат Control-выражения
  /// </summary>
  public enum RunResult
  {
    /// <summary>
    /// Выражение вычислилось в False
    /// </summary>
    False = 0,
    /// <summary>
    /// Выражение вычилилось в True
    /// </summary>
    True = 1,
    /// <summary>
    /// При вычислении выражения возникли деления на ноль и/или переполнения
    /// </summary>
    Error = -1,
    /// <summary>
    /// Некорректное выражение (не выполняется ни одна из стадий грамматических проверок)
    /// </summary>
    Invalid = -2
  }

  /// <summary>
  /// Numeric values are set explicitly; Blocked is -1, below Warning and Error.
  /// </summary>
  public enum Mode
  {
    Warning = 0,
    Error = 1,
    /// <summary>
    /// Режим по умолчанию для контроля без заданного режима.
    /// </summary>
    HighRisk = 2,
    Blocked = -1
  }

  /// <summary>
  /// Results keyed by section number.
  /// </summary>
  public interface IExpressionRunResultRepresentation
  {
    Dictionary<int, List<string>> AffectedRows { get; }
    Dictionary<int, List<string>> ErroneousRows { get; }
    Dictionary<int, Dictionary<string, Dictionary<string, List<ResultDetail>>>> Errors { get; }
  }

  /// <summary>
  /// Часть выражения, которая проверяется.
  /// </summary>
  public enum ExpressionPart
  {
    /// <summary>
    /// Which part of an expression a check result refers to.
    /// </summary>
    Rule, Condition, PeriodClause
  }
}
