using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using NHibernate;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Views;
using CYLEZO.Options;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.DataAccess.Repositories;

namespace CYLEZO.DataAccess.DataAccess
{
    /// <summary>
    /// Работа с журналом сообщений
    /// </summary>
    public static class LogMagazineDataAccess
    {
        /// <summary>
        /// Добавляет запись в журнал
        /// </summary>
        /// <param name="idEmployee"> Пользователь, для которого выполняется действие </param>
        /// <param name="message"> Текст сообщения для записи в журнал </param>
        /// <param name="extendedMessage"> Расширенное описание </param>
        /// <param name="typeMessage"> Тип сообщения </param>
        /// <returns> Id записи в журнале </returns>
        public static int AddLogMessage(int idEmployee, string message, string extendedMessage, TypeLogMessage typeMessage)
        {
            // Stays -1 unless the insert completes. Every failure path returns -1.
            int result = -1;

            try
            {
                ServerOptions options = ServerOptions.LoadConfig();

                using (ISession session = NHibernateHelper.OpenSession())
                {
                    // The count is taken before the delete and insert in the same session, so it
                    // does not include the new entry.
                    long messagesCount = session.GetNamedQuery("LogMessagesCount").UniqueResult<long>();

                    // Mode 1 refuses new entries once the limit is reached. The entry that would
                    // have been written is lost.
                    if (options.LogCleanupMode == 1)
                    {
                        if (messagesCount >= options.MaxLogRecords)
                        {
                            throw new ArgumentException("Досягнуто максимальної кількості записів в журналі. Необхідно очистити журнал.");
                        }
                    }

                    // Mode 0 makes room by removing one entry per add. If the count is already
                    // more than one over the limit, it stays over. Any mode other than 0 or 1
                    // enforces no limit.
                    if (options.LogCleanupMode == 0)
                    {
                        if (messagesCount >= options.MaxLogRecords)
                        {
                            // SingleOrDefault yields null on an empty result and throws if the
                            // named query returns more than one row.
                            LogMagazine oldestLogMessage = session.GetNamedQuery("GetLastLog").List<LogMagazine>().SingleOrDefault();
                            ObjectDataAccess.Delete(oldestLogMessage, session);
                        }
                    }

                    LogMagazine newMessage = new LogMagazine()
                                                 {
                                                     DateAndTime = DateTime.Now,
                                                     DetailMessage = extendedMessage,
                                                     IdUser = idEmployee,
                                                     TypeLog = (int)typeMessage,
                                                     Crc = ""
                                                 };

                    // The text is cut to the column size read from the mapping. For example, with
                    // a size of 255, a 300-character message keeps its first 255 characters. The
                    // extended message is not cut.
                    int maxLength = NHibernateHelper.GetFieldSizeInDb(typeof(LogMagazineView), "Text");
                    newMessage.Text = message.Length > maxLength ? message.Substring(0, maxLength) : message;

                    ObjectDataAccess.InsertOrUpdate(newMessage, session);
                    // The Id is read after InsertOrUpdate, once the insert has assigned it.
                    result = newMessage.Id;
                }
            }
            catch (ArgumentException ex)
            {
                CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка під час додавання запису в журнал повідомлень: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                // The code treats native error 25104 as a full database file and logs a fixed hint
                // instead of the exception text.
                SqlCeException sqlException = ex as SqlCeException;
                if (sqlException != null && sqlException.NativeError == 25104)
                {
                    CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка при додаванні запису в журнал повідомлень: {0}", "БД переповнена. Необхідно збільшити розмір файлу БД"));
                }
                else
                {
                    // Failures go to the event log, not back into the journal. The journal write
                    // is what failed, so retrying it here would fail again.
                    CYLEZOEventLog.WriteErrorMessage(string.Format("Виникла помилка при додаванні запису в журнал повідомлень:\n{0}\n\nПовідомлення, що повинно було додатися:{1}\n{2}", ex, message, extendedMessage));
                }
            }

            return result;
        }

        /// <summary>
        /// Метод для получения конкретной записи журнала по id
        /// </summary>
        /// <param name="id"> id Record'а </param>
        /// <returns> Класс LogMagazine </returns>
        public static LogMagazine GetLogMessage(int id, int idEmployee)
        {
            LogMagazine result = null;

            try
            {
                using (ISession session = NHibernateHelper.OpenSession())
                {
                    result = ObjectDataAccess.GetItemById<LogMagazine>(id, session);
                }
            }
            catch (Exception ex)
            {
                // AddLogMessage catches all its own exceptions, so reporting from here cannot
                // throw back into this method. Null is still returned.
                AddLogMessage(idEmployee, "Виникла помилка під час отримання запису із журналу повідомлень", ex.ToString(), TypeLogMessage.Error);
            }

            return result;
        }

        /// <summary>
        /// Метод для получения конкретной записи журнала по id
        /// </summary>
        /// <param name="id"> id Record'а </param>
        /// <returns> Класс LogMagazineView </returns>
        public static LogMagazineView GetLogMessageView(int id, int idEmployee)
        {
            LogMagazineView result = null;

            try
            {
                using (ISession session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetLogMessageView").SetInt32("Id", id);
                    result = query.List<LogMagazineView>().SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Returns null both when no row matches the Id and when the read fails.
                AddLogMessage(idEmployee, "Виникла помилка під час отримання запису із журналу повідомлень", ex.ToString(), TypeLogMessage.Error);
            }

            return result;
        }

        /// <summary>
        /// Метод для получения списка записей журнала
        /// </summary>
        /// <returns> Список записей в журнале </returns>
        public static List<LogMagazineView> GetLogMessageList()
        {
            try
            {
                using (ISession session = NHibernateHelper.OpenSession())
                {
                    var query = session.GetNamedQuery("GetLogMessageList");

                    return query.List<LogMagazineView>().ToList();
                }
            }
            catch (Exception ex)
            {
                // Unlike the single-entry readers, list and count failures are rethrown to the
                // caller, wrapped with the original as the inner exception.
                throw new Exception("Виникла помилка під час читання журналу логів з БД", ex);
            }
        }

        /// <summary>
        /// Удаляет выбранное сообщение из журнала
        /// </summary>
        /// <param name="logMagazine"> Сообщение из журнала </param>
        /// <param name="idEmployee"> Id текущего пользователя </param>
        /// <returns> Id удаленного сообщения </returns>
        public static int DeleteLogMessage(LogMagazine logMagazine, int idEmployee)
        {
            int result = 0;

            try
            {
                result = logMagazine.Id;
                using (ISession session = NHibernateHelper.OpenSession())
                {
                    ObjectDataAccess.Delete(logMagazine, session);
                }
            }
            catch (Exception ex)
            {
                AddLogMessage(idEmployee, "Виникла помилка під час видаленя повідомлення із журналу в БД", ex.ToString(), TypeLogMessage.Error);
                // Zero signals failure. On success, the Id taken before the delete is returned.
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Удаляет выбранное сообщение из журнала сообщений
        /// </summary>
        /// <param name="id"> Id выбранного сообщения </param>
        /// <param name="idEmployee"> Id текущего пользователя </param>
        /// <returns> Id удаленного сообщения </returns>
        public static int DeleteLogMessage(int id, int idEmployee)
        {
            // Each call opens its own session, so the entry is loaded and deleted in separate
            // sessions.
            LogMagazine logMessage = GetLogMessage(id, idEmployee);
            int result = DeleteLogMessage(logMessage, idEmployee);
            return result;
        }

        /// <summary>
        /// Проверяет существует ли хоть один лог, удовлетворяющий условию
        /// </summary>
        /// <param name="idEmployee"> Id сотрудника </param>
        /// <param name="typeMessage"> Тип сообщения (ошибка / операция / безопасность / и т.д.) </param>
        /// <returns></returns>
        public static bool ExistLogMessages(int idEmployee, TypeLogMessage typeMessage)
        {
            // Ids of zero or below get false without touching the database.
            if (idEmployee > 0)
            {
                try
                {
                    using (ISession session = NHibernateHelper.OpenSession())
                    {
                        var query = session.CreateQuery("select count(lm) from LogMagazine lm where lm.IdUser = :IdEmployee and lm.TypeLog = :TypeLog")
                            .SetInt32("IdEmployee", idEmployee)
                            .SetInt32("TypeLog", (int)typeMessage);
                        return query.UniqueResult<long>() > 0;
                    }
                }
                catch (Exception ex)
                {
                    AddLogMessage(idEmployee, "Виникла помилка під час отримання інформації про наявність логів", ex.ToString(), TypeLogMessage.Error);
                    // A query failure reads the same as "no entries", so callers cannot tell the
                    // two apart.
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Возвращает количество записей в журнале
        /// </summary>
        /// <returns> Количество записей в журнале событий </returns>
        public static int LogMessagesCount()
        {
            try
            {
                using (ISession session = NHibernateHelper.OpenSession())
                {
                    var query = session.CreateQuery("select count(lm) from LogMagazine lm");

                    // NHibernate returns the HQL count as long; it is narrowed to int here.
                    return (int)query.UniqueResult<long>();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час отримання кількості записів в журналі", ex);
            }
        }

        /// <summary>
        /// Очищает БД от записей из журнала
        /// </summary>
        public static void DeleteAllLogMessages()
        {
            try
            {
                using (ISession session = NHibernateHelper.OpenSession())
                {
                    session.Delete("from LogMagazine lm");
                    // The flush pushes the deletes to the database before the session is disposed.
                    session.Flush();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Виникла помилка під час видалення всіх записів із журналу логів", ex);
            }
        }
    }
}
