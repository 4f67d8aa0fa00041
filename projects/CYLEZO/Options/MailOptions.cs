/*
 * Holds mailbox and SMTP settings under "MailOptions."-prefixed elements of OptionsMail.xml beside
 * the application. LoadConfig creates an instance, runs the base load and then applies the one
 * default that LoadOptions supplies.
 */
using System;

namespace CYLEZO.Options {
  public class MailOptions : BaseOptions {
    private const string OptionsPrefix = "MailOptions";

    public MailOptions() : base(OptionsPrefix) {
      OptionsFileName = AppDomain.CurrentDomain.BaseDirectory + "\\OptionsMail.xml";
    }

    #region Свойства

    public string EMail { get; set; }

    public bool IsIMAP4 { get; set; }

    public string InputHost { get; set; }

    public int InputPort { get; set; }

    public string InputLogin { get; set; }

    public string InputPassword { get; set; }

    public bool IsInputSSL { get; set; }

    public bool UseSmtpAuth { get; set; }

    public string SmtpHost { get; set; }

    public int SmtpPort { get; set; }

    public string SmtpLogin { get; set; }

    public string SmtpPassword { get; set; }

    public bool IsSmtpSSL { get; set; }

    public int ScanInterval { get; set; }

    #endregion

    #region Загрузка и сохранение конфигурации

    /// <summary>
    /// The base parser turns a missing element or unparsable text into 0, so all of these, and a
    /// stored 0, end up as a ScanInterval of 5.
    /// </summary>
    protected override void LoadOptions() {
      base.LoadOptions();

      if (ScanInterval == 0) ScanInterval = 5;
    }

    public static MailOptions LoadConfig() {
      var options = new MailOptions();
      options.LoadOptions();
      return options;
    }

    #endregion
  }
}
