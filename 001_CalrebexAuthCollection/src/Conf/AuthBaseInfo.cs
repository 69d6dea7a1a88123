/*
 * Holds two public static settings that any code can read or reassign: the current language and
 * the application data folder.
 */
using Calrebex.AuthCollection.Enums;
using System;

namespace Calrebex.AuthCollection.Conf
{
    public class AuthBaseInfo
    {
        public AuthBaseInfo() { }

        public static LanguageType CurrentLanguage = LanguageType.Chinese;

        /// <summary>
        /// This path is resolved once, during type initialization.
        /// </summary>
        public static string AppDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
    }
}
