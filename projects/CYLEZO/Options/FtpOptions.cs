/*
 * Holds FTP connection and proxy settings under "FtpOptions."-prefixed elements of OptionsFtp.xml
 * in the application base directory. LoadConfig creates an instance and calls LoadOptions. With a
 * file present, it reads the file and patches empty values; without one, it fills a fixed set of
 * connection defaults.
 */
using System;
using System.IO;

namespace CYLEZO.Options {
  public class FtpOptions : BaseOptions {
    private const string OptionsPrefix = "FtpOptions";

    public FtpOptions() : base(OptionsPrefix) {
      OptionsFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OptionsFtp.xml");
    }

    #region Свойства

    public string FtpServerType { get; set; }

    public string FtpHost { get; set; }

    public int FtpPort { get; set; }

    public string UserFtp { get; set; }

    public string PasswordFtp { get; set; }

    public int TimerFtp { get; set; }

    /// <summary>
    /// Прокси
    /// </summary>
    public bool UseProxy { get; set; }

    /// <summary>
    /// Протокол прокси
    /// </summary>
    public string ProxyProtocol { get; set; }

    /// <summary>
    /// Хост прокси
    /// </summary>
    public string ProxyHost { get; set; }

    /// <summary>
    /// Порт прокси
    /// </summary>
    public int ProxyPort { get; set; }

    /// <summary>
    /// Имя пользователя прокси
    /// </summary>
    public string UserProxy { get; set; }

    /// <summary>
    /// Пароль пользователя прокси
    /// </summary>
    public string PasswordProxy { get; set; }

    #endregion

    #region Загрузка и сохранение конфигурации

    protected override void LoadOptions() {
      if (File.Exists(OptionsFileName)) {
        base.LoadOptions();
        if (TimerFtp == 0) TimerFtp = 10;
        if (string.IsNullOrEmpty(FtpServerType)) FtpServerType = "FTP";
        if (ProxyHost == null) ProxyHost = string.Empty;
      } else {
        FtpServerType = "FTP";
        FtpHost = "127.0.0.1";
        FtpPort = 21;
        UserFtp = "anonymous";
        PasswordFtp = string.Empty;
        TimerFtp = 10;
      }
    }

    public static FtpOptions LoadConfig() {
      var options = new FtpOptions();
      options.LoadOptions();
      return options;
    }

    #endregion
  }
}
