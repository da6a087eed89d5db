/*
 * Defines arithmetic, comparison and rounding operations whose operands and results are nullable,
 * so each implementation decides how a missing value propagates. Every comparison also receives a
 * fault value as its tolerance.
 */
namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine
{
  /// <summary>
  /// Арифметика и сравнения над значениями, допускающими отсутствие
  /// </summary>
  public interface ICalculator<T> where T : struct
  {
    T? Add(T? a, T? b);
    T? Sub(T? a, T? b);
    T? Mul(T? a, T? b);
    T? Div(T? a, T? b);

    bool LT(T? a, T? b, double fault);
    bool GT(T? a, T? b, double fault);
    bool LTE(T? a, T? b, double fault);
    bool GTE(T? a, T? b, double fault);
    bool EQ(T? a, T? b, double fault);
    bool NE(T? a, T? b, double fault);

    T? Abs(T? a);
    T? Floor(T? a);
    T? Round(T? a, int precision, int function);
    T? Nullif(T? a, T? b);
    T? Isnull(T? a, T? b);
  }
}
