namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls
{
  /// <summary>
  /// Результат сохранения настроек
  /// </summary>
  public class SettingsUpdateResult
  {
    /// <summary>
    /// Результат сохранения настроек
    /// </summary>
    /// <param name="valid">Тест соединения успешен</param>
    /// <param name="restartNeeded">Требуется перезапуск для применения изменений</param>
    public SettingsUpdateResult(bool valid, bool restartNeeded = false)
    {
      // Valid tells whether the page accepted its values; for the database page, it means the test
      // connection opened. restartNeeded defaults to false.
      Valid = valid;
      RestartNeeded = restartNeeded;
    }

    /// <summary>
    /// Обновление настроек успешно, перезапуск не требуется
    /// </summary>
    public static SettingsUpdateResult ValidNoRestart
    {
      // Returns a new instance on each read.
      get { return new SettingsUpdateResult(true, false); }
    }

    /// <summary>
    /// Тест соединения успешен
    /// </summary>
    public bool Valid { get; private set; }

    /// <summary>
    /// Требуется перезапуск для применения изменений
    /// </summary>
    public bool RestartNeeded { get; private set; }
  }
}
