/*
 * Queries, starts and stops services by display name through a ServiceController, and writes
 * events to the Windows event log. Status checks map the controller state onto the ServiceStatus
 * enum, whose description attributes supply the text shown to the user; one overload also relabels
 * a button for the opposite action. Start and stop calls wait for the target state, by default up
 * to 120 seconds. A failure is shown in a message box, logged through WriteEventToLog and reported
 * as false or Undefined instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using ServiceController = MonoService.ServiceController;
using System.Windows.Forms;

using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Options {

  /// <summary>
  /// Started and Stoped are aliases with the same values as Start and Stop, so they compare equal
  /// to them and carry the same description text.
  /// </summary>
  public enum ServiceStatus {
    [EnumDescription("Працює")]
    Start,
    [EnumDescription("Не працює")]
    Stop,
    [EnumDescription("Невизначено")]
    Undefined,
    [EnumDescription("Працює")]
    Started = Start,
    [EnumDescription("Не працює")]
    Stoped = Stop
  };

  public class ServiceFunctions {
    #region Константы

    public const string MainServiceName = "CYLEZO Server online";
    public const string SocketServiceName = "CYLEZO Server Socket";

    private const int DefaultServiceWaitSeconds = 120;

    /// <summary>
    /// Shared by every call to WriteEventToLog; entries go to the Application log under this
    /// source.
    /// </summary>
    private static readonly EventLog EventLog = new EventLog("Application") {
      Source = "СПЕД"
    };

    #endregion

    #region Логирование событий

    /// <summary>
    /// If writing to the Application log throws, a second attempt records that exception in the
    /// System log under another source. A failure there is swallowed, so logging errors are not
    /// passed to the caller.
    /// </summary>
    public static void WriteEventToLog(string message, EventLogEntryType entryType) {
      try {
        EventLog.WriteEntry(message, entryType);
      } catch (Exception ex) {
        try {
          var eventLog = new EventLog("System");
          eventLog.Source = "СПЕД (важливо)";
          eventLog.WriteEntry("Помилка під час спроби занести інформацію в системний журнал в гілку Applicaton:\n" + ex, EventLogEntryType.Error);
        } catch(Exception){}
      }
    }

    #endregion

    #region Работа с сервисами

    /// <summary>
    /// Определяет статус сервиса
    /// </summary>
    /// <param name="serviceName">Имя сервиса</param>
    /// <returns>Статус сервиса</returns>
    public static ServiceStatus GetServiceStatus(string serviceName) {
      var service = new ServiceController { DisplayName = serviceName };
      // Any state other than Running, such as paused or pending, is reported as Stop; exceptions
      // from the controller are not caught here.
      var status = service.Status == ServiceControllerStatus.Running ? ServiceStatus.Start : ServiceStatus.Stop;
      return status;
    }

    /// <summary>
    /// Определяет статус сервиса
    /// </summary>
    /// <param name="serviceName">Имя сервиса</param>
    /// <param name="button"></param>
    /// <param name="statusService"></param>
    /// <returns>Строка со статусом сервиса</returns>
    public static String GetServiceStatus(string serviceName, out ServiceStatus statusService, Control button) {
      string status;
      statusService = GetServiceStatus(serviceName, out status);
      // Undefined, returned when the query fails, also leaves the button offering to start the
      // service.
      button.Text = statusService == ServiceStatus.Start? "Зупинити": "Запустити";
      return status;
    }



    /// <summary>
    /// Определяет статус сервиса
    /// </summary>
    /// <param name="serviceName">Имя сервиса</param>
    /// <param name="statusDescription">Описание статуса</param>
    /// <returns>Статус сервиса</returns>
    public static ServiceStatus GetServiceStatus(string serviceName, out string statusDescription)
    {
      // On failure the user sees a message box and the exception message is logged. Undefined is
      // then returned with its description, so callers only have to handle the enum value.
      try
      {
          var statusService = GetServiceStatus(serviceName);
          statusDescription = EnumDescriptionAttribute.GetEnumDescription(statusService);
          return statusService;
      }
      catch (Exception ex)
      {
          MessageBox.Show("Помилка під час отримання інформації про статус сервісу " + serviceName, "Налаштування сервіса", MessageBoxButtons.OK, MessageBoxIcon.Error);
          WriteEventToLog("Помилка під час отримання інформації про статус сервісу " + serviceName + ":\n" + ex.Message, EventLogEntryType.Error);
          statusDescription = EnumDescriptionAttribute.GetEnumDescription(ServiceStatus.Undefined);
          return ServiceStatus.Undefined;
      }   
   }

    /// <summary>
    /// Остановка сервиса
    /// </summary>
    /// <param name="serviceName">Имя сервиса</param>
    /// <returns></returns>
    public static bool StopService(string serviceName)
    {
      return StopService(serviceName, new TimeSpan(0, 0, DefaultServiceWaitSeconds));
    }
    
    /// <summary>
    /// Остановка сервиса
    /// </summary>
    /// <param name="serviceName">Имя сервиса</param>
    /// <param name="waitPause">Пауза ожидания для непротиворечивости результата</param>
    /// <returns></returns>
    static bool StopService(string serviceName,TimeSpan waitPause)
    {
        try 
        {
            var service = new ServiceController { DisplayName = serviceName };
            // Stop is requested only if the service is not already stopped, but the wait for
            // Stopped runs in either case.
            if (service.Status != ServiceControllerStatus.Stopped) service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, waitPause);
            service.Close();
            return true;
        } 
        catch (Exception ex) 
        {
            MessageBox.Show("Помилка під час зупинки сервісу " + serviceName, "Налаштування сервісу", MessageBoxButtons.OK, MessageBoxIcon.Error);
            WriteEventToLog("Помилка під час зупинки сервісу "+serviceName + ":\n" + ex.Message, EventLogEntryType.Error);
            return false;
        }
    }

    /// <summary>
    /// Запуск сервиса
    /// </summary>
    /// <param name="serviceName">Имя сервиса</param>
    /// <returns></returns>
      public static bool StartService(string serviceName)
      {
          return StartService(serviceName, new TimeSpan(0, 0, DefaultServiceWaitSeconds));
   
      }

      static bool StartService(string serviceName, TimeSpan pause)
      {
          try
          {
              var service = new ServiceController { DisplayName = serviceName };
              // Start is issued only from the Stopped state. From any other state, such as a
              // pending start, the method just waits up to the given pause for Running.
              if (service.Status == ServiceControllerStatus.Stopped) service.Start();
              service.WaitForStatus(ServiceControllerStatus.Running, pause);
              service.Close();
              return true;
          }
          catch (Exception ex)
          {
              MessageBox.Show("Помилка під час запуску сервісу " + serviceName, "Налаштування сервісу", MessageBoxButtons.OK, MessageBoxIcon.Error);
              WriteEventToLog("Помилка під час запуску сервісу " + serviceName + ":\n" + ex.Message, EventLogEntryType.Error);
              return false;
          }
      }

      #endregion
  }
}
