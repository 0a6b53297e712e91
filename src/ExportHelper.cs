/*
 * Asks the user for a target folder and copies patient data into it, mirroring each item's
 * relative path beneath it. Copying uses the Visual Basic file system API with its dialogs shown;
 * a user cancel ends the whole export, other failures are reported through the shared exception
 * handler and the loop moves on, and items with no source folder are skipped.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MelmeVex.Model;
using Computer = Microsoft.VisualBasic.Devices.Computer;
using UIOption = Microsoft.VisualBasic.FileIO.UIOption;

namespace MelmeVex
{
	public class ExportHelper
	{
		public void ExportPatients(Patient[] patients)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				Computer computer = new Computer();

				foreach (Patient patient in patients)
				{
					try
					{
						string sourcePath = patient.AbsolutePath;
						if (!Directory.Exists(sourcePath))
							continue;

						string destinationPath = Path.Combine(folderBrowserDialog.SelectedPath, patient.RelativePath);
						if (!Directory.Exists(destinationPath))
							Directory.CreateDirectory(destinationPath);

						// AllDialogs shows progress and overwrite prompts; cancelling raises
						// OperationCanceledException, caught below.
						computer.FileSystem.CopyDirectory(sourcePath, destinationPath, UIOption.AllDialogs);
					}
					catch (OperationCanceledException)
					{
						// Stops the remaining patients too, not just the current one.
						break;
					}
					catch (Exception ex)
					{
						Runtime.ExceptionHandler.HandleException(new Exception(string.Format("Failed to copy patient data from '{0}' to '{1}': {2}", patient.AbsolutePath, folderBrowserDialog.SelectedPath, ex.Message), ex));
					}
				}
			}
		}

		public void ExportPatientImages(Patient patient, PatientImage[] patientImages)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				Computer computer = new Computer();

				foreach (PatientImage patientImage in patientImages)
				{
					try
					{
						// The whole folder containing the image is copied, not only the image file
						// itself.
						string sourcePath = new DirectoryInfo(patientImage.AbsolutePath).Parent.FullName;
						if (!Directory.Exists(sourcePath))
							continue;

						string destinationRootPath = Path.Combine(folderBrowserDialog.SelectedPath, patient.RelativePath);
						// For example, image path scans\a.jpg under patient path P01 resolves to
						// <selected>\P01\scans, the folder that receives the copy.
						string destinationPath = new DirectoryInfo(Path.Combine(destinationRootPath, patientImage.RelativePath)).Parent.FullName;
						if (!Directory.Exists(destinationPath))
							Directory.CreateDirectory(destinationPath);

						computer.FileSystem.CopyDirectory(sourcePath, destinationPath, UIOption.AllDialogs);
					}
					catch (OperationCanceledException)
					{
						break;
					}
					catch (Exception ex)
					{
						Runtime.ExceptionHandler.HandleException(new Exception(string.Format("Failed to copy patient image from '{0}' to '{1}': {2}", patientImage.AbsolutePath, folderBrowserDialog.SelectedPath, ex.Message), ex));
					}
				}
			}
		}
	}
}
