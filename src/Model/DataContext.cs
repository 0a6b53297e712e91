/*
 * Keeps the list of patients and their image sessions, persisted as XML in
 * AppSettings.PatientsXmlFile and reconciled with the folder tree under
 * AppSettings.PatientsFolder. Load restores the saved list, Refresh rescans the folders, matching
 * each patient folder and each dated image folder to a saved entry by relative path or adding a
 * new one, and Save writes the result back. Delete methods remove folders from disk before
 * dropping the matching entries. HandleAdFolders moves or copies every "AD_" subfolder of the
 * image folders into AppSettings.i3DxDataFolder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace MelmeVex.Model
{
    [Serializable]
    public class DataContext
    {
        public DataContext()
        {
            Patients = new List<Patient>();
        }

        public static DataContext Load()
        {
            string filePath = AppSettings.PatientsXmlFile;

            // A missing catalogue is not an error; the first run starts with an empty list that
            // Refresh fills.
            if (!File.Exists(filePath))
            {
                return new DataContext();
            }

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    XmlSerializer xml = new XmlSerializer(typeof (DataContext));
                    return (DataContext) xml.Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
              
              // Any read or parse failure is logged at Info level only and an empty context is
              // returned, so a following Save replaces the unreadable file with whatever Refresh
              // rebuilds.
              Log.InfoException("Failed to load data context.",ex);

                return new DataContext();
            }
        }

        public void Save()
        {
            string filePath = AppSettings.PatientsXmlFile;

            // FileMode.Create truncates an existing file; serialization errors are not caught here
            // and reach the caller.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                XmlSerializer xml = new XmlSerializer(typeof(DataContext));
                xml.Serialize(fs, this);
            }
        }

        public void Refresh()
        {
            string customDataFolder = AppSettings.PatientsFolder;
            if (!Directory.Exists(customDataFolder))
            {
              return;
            }

            // Only direct subfolders are treated as patients; each scan also prunes incomplete
            // patients, so with no subfolders nothing is pruned.
            foreach (DirectoryInfo patientDirectory in new DirectoryInfo(customDataFolder).GetDirectories())
            {
                ScanPatientDirectory(patientDirectory);
            }
        }

        public void DeletePatient(Patient patient)
        {
            if (patient == null)
            {
                return;
            }

            int retries = 0;
            while (true)
            {
                try
                {
                    // Deletes the patient's whole folder tree recursively;
                    // DirectoryNotFoundException derives from IOException, so an already missing
                    // folder is also retried.
                    Directory.Delete(patient.AbsolutePath, true);
                }
                catch (IOException)
                {
                    // Try again after 1 second, several times
                    // Maybe another program is accessing the files ...
                    Thread.Sleep(1000);
                    // Gives three attempts in all: failures with retries at 0 and 1 continue, the
                    // third rethrows, after three one-second waits. Patients is left unchanged
                    // when this throws.
                    if (retries++ >= 2) throw;
                    continue;
                }
                break;
            }

            Patients.Remove(patient);
        }

        public void DeletePatientImage(Patient patient, PatientImage patientImage)
        {
            if (patient == null || patientImage == null)
            {
                return;
            }

            int retries = 0;
            while (true)
            {
                try
                {
                    // AbsolutePath can point at the i3D subfolder chosen during scanning rather
                    // than the dated folder, so only that subtree is deleted then.
                    Directory.Delete(patientImage.AbsolutePath, true);
                }
                catch (IOException)
                {
                    // Try again after 1 second, several times
                    // Maybe another program is accessing the files ...
                    Thread.Sleep(1000);
                    if (retries++ >= 2) throw;
                    continue;
                }
                break;
            }

            // The patient stays in Patients even when this removes its last image; such entries
            // are pruned by a later Refresh that scans at least one patient folder.
            patient.Images.Remove(patientImage);
        }

        public void HandleAdFolders()
        {
            DirectoryInfo patientImageDirectoryInfo;
            foreach (Patient patient in Patients)
            {
                foreach (PatientImage patientImage in patient.Images)
                {
                    // A session loaded from the catalogue whose folder is gone has no path.
                    if (Directory.Exists(patientImage.AbsolutePath))
                    {
                        patientImageDirectoryInfo = new DirectoryInfo(patientImage.AbsolutePath);
                        HandleAdFolders(patientImageDirectoryInfo, true);
                    }
                }
            }
        }

        /// <summary>
        /// With deleteOriginal the AD_ folders are moved, otherwise copied; both overwrite files
        /// already in the destination. A failure on one folder is reported through
        /// Runtime.ExceptionHandler and the loop goes on with the next.
        /// </summary>
        public void HandleAdFolders(DirectoryInfo directoryInfo, bool deleteOriginal)
        {
            string i3dxFolder = AppSettings.i3DxDataFolder;
            if (!Directory.Exists(i3dxFolder))
            {
                Directory.CreateDirectory(i3dxFolder);
            }
            Microsoft.VisualBasic.Devices.Computer computer = new Microsoft.VisualBasic.Devices.Computer();
            string destinationDirectoryName;
            foreach (DirectoryInfo adDirectoryInfo in directoryInfo.GetDirectories())
            {
                if (adDirectoryInfo.Name.StartsWith("AD_"))
                {
                    try
                    {
                        // The destination keeps the source folder's name, so same-named AD_
                        // folders from different patients merge into one target folder.
                        destinationDirectoryName = Path.Combine(i3dxFolder, adDirectoryInfo.Name);
                        if (deleteOriginal)
                        {
                            computer.FileSystem.MoveDirectory(adDirectoryInfo.FullName, destinationDirectoryName, true);
                        }
                        else
                        {
                            computer.FileSystem.CopyDirectory(adDirectoryInfo.FullName, destinationDirectoryName, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Runtime.ExceptionHandler.HandleException(new Exception(string.Format("Failed to copy '{0}' to '{1}': {2}", adDirectoryInfo.FullName, i3dxFolder, ex.Message), ex));
                    }
                }
            }
        }

        #region Project serialization

        /// <summary>
        /// XmlSerializer writes public read/write instance members, so this list is the persisted
        /// content of the catalogue.
        /// </summary>
        public List<Patient> Patients { get; set; }

        [NonSerialized]
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region File processing

        private void ScanPatientDirectory(DirectoryInfo patientDirectoryInfo)
        {
            Patient patient = null;
            foreach (Patient patientInList in Patients)
            {
                // Matching uses ordinal, case-sensitive string equality against the folder name.
                if (patientInList.RelativePath == patientDirectoryInfo.Name)
                {
                    patient = patientInList;
                    break;
                }
            }

            if (patient == null)
            {
                patient = new Patient();
                patient.RelativePath = patientDirectoryInfo.Name;
                // A newly found patient takes its folder name as both its relative path and its
                // Id.
                patient.Id = patient.RelativePath;
                Patients.Add(patient);
            }

            // Refreshed on every scan, so a catalogue entry follows the folder's current absolute
            // location.
            patient.AbsolutePath = patientDirectoryInfo.FullName;

            foreach (DirectoryInfo patientImageDirectoryInfo in patientDirectoryInfo.GetDirectories())
            {
                ScanPatientImageDirectory(patient, patientImageDirectoryInfo);
            }

            // The pruning covers every patient in the list, not only this one: entries with a null
            // Name or no images are dropped, while an empty Name is kept.
            foreach (Patient patientInList in Patients.ToArray()) // Work with a copy of the collection because the collection is modified in the foreach loop
            {
                if(patientInList.Name == null || patientInList.Images.Count == 0)
                {
                    Patients.Remove(patientInList);
                }
            }
        }

        private void ScanPatientImageDirectory(Patient patient, DirectoryInfo patientImageDirectoryInfo)
        {
            PatientImage patientImage = null;

            foreach (PatientImage patientImageInList in patient.Images)
            {
                // The folder name itself, or followed by a separator, because a stored RelativePath
                // may include an image subfolder, e.g. "20140312\Sub"; "20140312_2D" does not match
                // the folder "20140312".
                if (patientImageInList.RelativePath == patientImageDirectoryInfo.Name || patientImageInList.RelativePath.StartsWith(patientImageDirectoryInfo.Name + Path.DirectorySeparatorChar))
                {
                    patientImage = patientImageInList;
                    break;
                }
            }

            if (patientImage == null)
            {
                // Folder names decide whether a new session is created, for example "20140312"
                // gives a 3D session dated 12 March 2014, "20140312_2D" one of type 2D, and
                // "Notes" is skipped.
                DateTime photoDate;
                string imageType;
                if (TryParsePhotoDate(patientImageDirectoryInfo.Name, out photoDate))
                {
                    patientImage = new PatientImage();
                    patientImage.PhotoDate = photoDate;
                }
                else if (TryParsePhotoDateImageType(patientImageDirectoryInfo.Name, out photoDate, out imageType))
                {
                    patientImage = new PatientImage();
                    patientImage.PhotoDate = photoDate;
                    patientImage.Type = imageType;
                }
                else
                {
                    return; // Not a valid patient image folder
                }
            }

            if (string.IsNullOrEmpty(patientImage.Type))
            {
                // Also covers a name such as "20140312_", whose split yields an empty type.
                patientImage.Type = "3D"; // Default
            }

            // Search i3D sub folders
            foreach (DirectoryInfo i3DXDirectoryInfo in patientImageDirectoryInfo.GetDirectories())
            {
                // Every subfolder holding the image info file overwrites the paths, so the last
                // one enumerated wins, and RelativePath becomes for example "20140312\Sub".
                if (File.Exists(Path.Combine(i3DXDirectoryInfo.FullName, AppSettings.ImageInfoFileName)))
                {
                    patientImage.RelativePath = Path.Combine(patientImageDirectoryInfo.Name, i3DXDirectoryInfo.Name);
                    patientImage.AbsolutePath = i3DXDirectoryInfo.FullName;
                }
            }

            // If there is no sub folder, take it directly from the main folder
            if (patientImage.AbsolutePath == null)
            {
                patientImage.RelativePath = patientImageDirectoryInfo.Name;
                patientImage.AbsolutePath = patientImageDirectoryInfo.FullName;
            }

            // Guards against adding a session that was found in the list and reused above.
            if (!patient.Images.Contains(patientImage))
            {
                patient.Images.Add(patientImage);
            }

            // The name is read only once per patient; later sessions never overwrite it.
            if (!string.IsNullOrEmpty(patient.Name))
            {
                return;
            }

            // Read patient name from scan info file
            string imageInfoFile = Path.Combine(patientImage.AbsolutePath, AppSettings.ImageInfoFileName);
            if (File.Exists(imageInfoFile))
            {
                string[] lines = File.ReadAllLines(imageInfoFile);
                foreach (string data in lines)
                {
                    // The lazy group stops at the first closing quote, so the line PatientName =
                    // "ABC" yields ABC; only the first matching line counts.
                    Match match = Regex.Match(data, "PatientName = \"(?<PatientName>.*?)\"", RegexOptions.Compiled);
                    if (match.Success)
                    {
                        patient.Name = match.Groups["PatientName"].Value;
                        break;
                    }
                }
            }
            else
            {
                // Maybe there are images for drag and drop
                DirectoryInfo dragAndDropDirectory = new DirectoryInfo(Path.Combine(patientImageDirectoryInfo.FullName, AppSettings.DragAndDropImagesFolder));
                if (dragAndDropDirectory.Exists)
                {
                    foreach (FileInfo dragAndDropImageFile in dragAndDropDirectory.GetFiles())
                    {
                        // Example: "P01_ABC_3D_20140312.jpg" gives ID P01, name ABC, type 3D and
                        // date 20140312; the date needs 8 to 14 digits followed by a dot, and the
                        // first matching file supplies the name.
                        Match match = Regex.Match(dragAndDropImageFile.Name, "(?<PatientID>.*?)_(?<PatientName>.*?)_(?<ImageType>[A-Za-z0-9]*?)_(?<ImageDateTime>[0-9]{8,14}?)\\.");
                        if (match.Success)
                        {
                            patient.Name = match.Groups["PatientName"].Value;
                            break;
                        }
                    }
                }
            }
        }

        private bool TryParsePhotoDate(string text, out DateTime photoDate)
        {
            // Only the two exact lengths are accepted, so "2014031" or "201403121530" are rejected
            // before parsing.
            if (text == null || (text.Length != 8 && text.Length != 14))
            {
                photoDate = DateTime.MinValue;
                return false;
            }

            string format = text.Length == 14 ? "yyyyMMddHHmmss" : "yyyyMMdd";
            // The invariant culture with an exact format rejects impossible dates, so "20141332"
            // fails, and photoDate is then DateTime.MinValue.
            return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out photoDate);
        }

        private bool TryParsePhotoDateImageType(string directoryName, out DateTime photoDate, out string imageType)
        {
            photoDate = DateTime.MinValue;
            imageType = null;
            string[] parts = directoryName.Split('_');
            // Exactly one underscore is required: "20140312_2D_B" gives three parts and is
            // rejected.
            if (parts.Length != 2)
            {
                return false;
            }

            if (!TryParsePhotoDate(parts[0], out photoDate))
            {
                return false;
            }

            imageType = parts[1];
            return true;
        }

        #endregion
    }
}
