/*
 * Serves the server configuration held in a static ServerOptions. Each new instance reloads it
 * with ServerOptions.LoadConfig, reads return the cached object, and saving replaces the cache and
 * writes it through SaveConfig.
 */
using System;
using System.IO;
using CYLEZO.ClientService;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;

namespace CYLEZO.BussinesService
{
    [ErrorHandler(LogMessageType = TypeLogMessage.Critical, WriteErrorToWindowsLog = true)]
    public class ServerOptionsBussinesService : BussinesService, IServerOptionsService
    {
        private static ServerOptions serverOptions;

        private readonly object objLock = new object();

        public ServerOptionsBussinesService()
        {
            objLock = new object();
            serverOptions = ServerOptions.LoadConfig();
        }

        #region IServerOptionsService Members

        bool IServerOptionsService.SaveServerOptions(ServerOptions serverOptions)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(objLock, ref lockTaken);
                // The static cache is replaced before writing, so later reads return the new
                // options even when SaveConfig throws.
                ServerOptionsBussinesService.serverOptions = serverOptions;
                serverOptions.SaveConfig();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while saving is rethrown wrapped in a new exception, with the
                // original kept as the inner exception.
                throw new Exception("Помилка при збереженні налаштувань сервера", ex);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(objLock);
            }
        }

        ServerOptions IServerOptionsService.GetServerOptions()
        {
            return serverOptions;
        }

        /// <summary>
        /// Повертає сертифікат ключ сервера штампування
        /// </summary>
        /// <returns>Сертифікат ключ сервера штампування</returns>
        byte[] IServerOptionsService.GetTimeStampCertificate()
        {
            // Reads the whole file named by PathToCertTSServer on every call and returns its raw
            // bytes. Errors from File.ReadAllBytes propagate to the caller.
            var cert = File.ReadAllBytes(serverOptions.PathToCertTSServer);
            return cert;
        }


        #endregion
    }
}
