using System.Configuration;

namespace MelmeVex
{
    /// <summary>
    /// The program's settings, read from appSettings of MelmeVex.exe.config. A missing key takes
    /// its default; relative paths are taken from the working directory.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Culture name such as "de-DE"; empty keeps the system's culture.
        /// </summary>
        public static string Culture
        {
            get { return Get("Culture", ""); }
        }

        public static string PatientsXmlFile
        {
            get { return Get("PatientsXmlFile", "Patients.xml"); }
        }

        public static string PatientsFolder
        {
            get { return Get("PatientsFolder", "Patients"); }
        }

        /// <summary>
        /// Where the sessions' AD_ folders are moved.
        /// </summary>
        public static string i3DxDataFolder
        {
            get { return Get("i3DxDataFolder", "i3DxData"); }
        }

        /// <summary>
        /// The info file of a session folder, with lines such as PatientName = "Doe John".
        /// </summary>
        public static string ImageInfoFileName
        {
            get { return Get("ImageInfoFileName", "ImageInfo.txt"); }
        }

        /// <summary>
        /// The folder of a session that holds images named ID_Name_Type_Date.ext.
        /// </summary>
        public static string DragAndDropImagesFolder
        {
            get { return Get("DragAndDropImagesFolder", "DragAndDrop"); }
        }

        private static string Get(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }
}
