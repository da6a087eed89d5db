namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types
{
  /// <summary>
  /// Тип данных (скаляр, вектор или матрица)
  /// </summary>
  public enum MatrixKind { Scalar, Vector, Matrix }
  /// <summary>
  /// Specific0..2 must stay consecutive, because CoordinateNode computes them as Specific0 + index.
  /// </summary>
  public enum CoordSelector { Row, Column, Specific0, Specific1, Specific2 }
}
