/*
 * Keeps one process-wide session identifier as a GUID string: GenerateSessionId always replaces
 * it, while GetSessionId creates one only when none is stored yet and otherwise returns the same
 * value.
 */
using System;

namespace CYLEZO.BussinesService
{
    public static class SessionId
    {
        private static string guid;
        
        /// <summary>
        /// Генерація ідента
        /// </summary>
        public static string GenerateSessionId()
        {
            guid = Guid.NewGuid().ToString();
            return guid;
        }
        
        public static string GetSessionId()
        {
            if (string.IsNullOrEmpty(guid))
                guid = Guid.NewGuid().ToString();
            return guid;
        }
    }
}
