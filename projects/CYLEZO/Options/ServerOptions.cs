/*
 * Holds server paths, file extensions, ports, time-stamp, encryption, logging and revocation-list
 * settings under "ServerOptions."-prefixed elements of Options.xml in the application base
 * directory. The constructor computes default folders under that directory. LoadConfig creates an
 * instance and runs LoadOptions, which reads the file through the base class and then replaces
 * each empty string or zero among the listed settings with a default. The boolean switches and
 * LogCleanupMode get no default, so they stay false or 0 when absent.
 */
using System;
using System.IO;

namespace CYLEZO.Options {
  public class ServerOptions : BaseOptions {
    private const string OptinsPrefix = "ServerOptions";
    private readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// The default folders are public readonly fields, not properties, so the base class's property
    /// reflection neither saves nor loads them.
    /// </summary>
    public readonly string DefaultPathOwnerCert;

    public readonly string DefaultPathDamagedDocs;

    public readonly string DefaultPathBigFiles;

    public readonly string DefaultPathCrl;

    /// <summary>
    /// Field initializers run before this body, so baseDir is already set when the four default
    /// folders (Data, Bad, BigFiles, Crl) are combined with it.
    /// </summary>
    public ServerOptions() : base(OptinsPrefix) {
      OptionsFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Options.xml");
      DefaultPathOwnerCert = Path.Combine(baseDir, "Data");
      DefaultPathDamagedDocs = Path.Combine(baseDir, "Bad");
      DefaultPathBigFiles = Path.Combine(baseDir, "BigFiles");
      DefaultPathCrl = Path.Combine(baseDir, "Crl");
    }




    #region Свойства

    public string PathOwnerCertificate { get; set; }

    public string PathCACertificate { get; set; }

    public string PathCrl { get; set; }

    public string DirectoryDamagedInputDocument { get; set; }

    public string DirectoryBigDocuments { get; set; }

    public int MaxFileSizeForDbSaving { get; set; }



    public string ExtentionSystemMessage { get; set; }

    public string ExtentionTicket { get; set; }

    public string ExtentionTransportMessage { get; set; }

    public string ExtentionNotification { get; set; }

    
    public int CertExpireDaysWarning { get; set; }

    public int SocketPort { get; set; }



    //TimeStamp
    public bool UseTimeStamp { get; set; }

    public string TimeStampServerAddress { get; set; }

    public int TimeStampServerPort { get; set; }

    public string PolicyOid { get; set; }

    public string PathToCertTSServer { get; set; }


    //Encryption
    public bool UseEncryption { get; set; }

    public string ContainerName { get; set; }

    public string PINEncrypt { get; set; }

    public string EncAlgOID { get; set; }

    public int MaxLogRecords { get; set; }

    public int LogCleanupMode { get;set;}

    public bool UseCrl { get; set; }

    public string CertOidsForChain { get; set; }

    #endregion

    #region Загрузка и сохранение конфигурации

    /// <summary>
    /// These defaults also apply when Options.xml is missing, because the base load simply returns.
    /// The CA certificate path falls back to the owner-certificate folder, and
    /// MaxFileSizeForDbSaving to 1048576, that is 1024 × 1024.
    /// </summary>
    protected override void LoadOptions() {
      base.LoadOptions();
      if (string.IsNullOrEmpty(PathOwnerCertificate)) PathOwnerCertificate = DefaultPathOwnerCert;
      if (string.IsNullOrEmpty(PathCACertificate)) PathCACertificate = DefaultPathOwnerCert;
      if (string.IsNullOrEmpty(PathCrl)) PathCrl = DefaultPathCrl;
      if (string.IsNullOrEmpty(DirectoryDamagedInputDocument))
        DirectoryDamagedInputDocument = DefaultPathDamagedDocs;
      if (string.IsNullOrEmpty(DirectoryBigDocuments)) DirectoryBigDocuments = DefaultPathBigFiles;
      if (string.IsNullOrEmpty(ExtentionSystemMessage)) ExtentionSystemMessage = "dms";
      if (string.IsNullOrEmpty(ExtentionNotification)) ExtentionNotification = "dmn";
      if (string.IsNullOrEmpty(ExtentionTicket)) ExtentionTicket = "dmt";
      if (string.IsNullOrEmpty(ExtentionTransportMessage)) ExtentionTransportMessage = "dmd";
      if (SocketPort == 0) SocketPort = 3000;
      if (MaxFileSizeForDbSaving == 0) MaxFileSizeForDbSaving = 1048576;
      if (CertExpireDaysWarning == 0) CertExpireDaysWarning = 10;
      if (MaxLogRecords == 0) MaxLogRecords = 400000;
    }

    public static ServerOptions LoadConfig() {
      var options = new ServerOptions();
      options.LoadOptions();
      return options;
    }

    #endregion
  }
}
