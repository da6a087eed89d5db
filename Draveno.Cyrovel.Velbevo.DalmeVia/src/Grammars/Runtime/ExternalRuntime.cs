/*
 * Declares the interfaces through which expression evaluation reaches its host: arithmetic
 * settings, reading current and previous values, resolving coordinate ranges and storing gathered
 * matrices. IRuntimeData bundles the external runtime and gather source with conditional rows and
 * a cross-period flag; RangeNode casts the interpreter runtime to it and throws when
 * ExternalRuntime is null.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime
{
  /// <summary>
  /// Настройки арифметики во время выполнения KEY-выражений
  /// </summary>
  public interface IArithmeticSetup
  {
    /// <summary>
    /// Округление (точность) вычислений
    /// </summary>
    int Precision {get;}
    /// <summary>
    /// Погрешность в сравнениях 
    /// </summary>
    double Fault { get; }
  }

  public interface IExternalRuntime
  {
    /// <summary>
    /// Текущий рассматриваемый период
    /// </summary>
    int GetCurrentPeriod {get;}

    /// <summary>
    /// Получение данных
    /// </summary>
    RawMatrix<double> GetCurrentValues(
      int section,
      ValueList rows, 
      ValueList columns, 
      List<ValueList> specifics,
      List<string[]> conditionalRows,
      bool isCrossPeriod);

    RawMatrix<double> GetPreviousValues(
      int section,
      ValueList rows,
      ValueList columns,
      List<ValueList> specifics,
      List<string[]> conditionalRows);

    /// <summary>
    /// RangeNode passes the selector and section it popped from the stack plus both range ends as
    /// strings, then pushes the returned list.
    /// </summary>
    List<string> GetRange(
      CoordSelector coordSelector,
      int section,
      string fromValue,
      string toValue);

    List<string> GetFullRange(CoordSelector coordSelector, int section);

    int GetRawPeriod(int period);
  }
  
  public interface IGatherSource
  {
    void PutValues(int section, RawMatrix<double> matrix, bool current);
  }

  internal interface IRuntimeData
  {
    IExternalRuntime ExternalRuntime { get; }
    IGatherSource GatherSource { get; }
    List<string[]> ConditionalRows { get; }
    bool IsCrossPeriod { get; }
  }
}
