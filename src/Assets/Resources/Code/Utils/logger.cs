using UnityEngine;

public class mLogger {
  /// <summary>
  /// Ordered from least to most output. default(Level) is Off.
  /// </summary>
  public enum Level {
    Off, // Совсем выключен
    Top,
    Medium,
    Full // Полное логгирование
  }
}
