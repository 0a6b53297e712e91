/*
 * Starts the program through ApplicationContext.Initialize in a WorkingFolder that holds one
 * scanned session with an AD_ folder and a catalogue file naming a patient whose folder does not
 * exist. It then checks the main window's title and patient list, the moved AD_ folder and the
 * catalogue written at start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelmeVex.Model;
using Xunit;

namespace MelmeVex.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void Start_ShowsTheRefreshedCatalogue_MovesAdFoldersAndWritesTheCatalogue()
        {
            using (var folder = new WorkingFolder())
            {
                folder.Write("Patients/P001/20140312_2D/ImageInfo.txt", "PatientName = \"Doe John\"");
                folder.Write("Patients/P001/20140312_2D/AD_0001/scan.dat", "data");
                // A catalogued patient whose folder is gone comes back with no paths.
                var gone = new Patient() { Id = "P009", Name = "Gone", RelativePath = "P009" };
                gone.Images.Add(new PatientImage() { RelativePath = "20100101" });
                // Saved before start, so the start-up load finds P009 in the catalogue file.
                new DataContext() { Patients = { gone } }.Save();
                Runtime.ApplicationTitle = "MelmeVex test";

                var context = new ApplicationContext();
                context.Initialize();
                Form mainForm = context.MainForm;
                try
                {
                    Assert.True(mainForm.Visible);
                    Assert.Equal("MelmeVex test", mainForm.Text);
                    ListView patients = Descendants(mainForm).OfType<ListView>().First(l => l.Columns[0].Text == "Name");
                    // The catalogued patient is expected ahead of the one found by the scan.
                    Assert.Equal(new[] { "Gone", "Doe John" }, patients.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Equal("P001", patients.Items[1].SubItems[1].Text);

                    // The AD_ folder arrives in i3DxData under its own name and with its content.
                    Assert.True(File.Exists("i3DxData/AD_0001/scan.dat"));
                    Assert.False(Directory.Exists("Patients/P001/20140312_2D/AD_0001"));
                    // Both patients are in the file written at start.
                    Assert.Equal(2, DataContext.Load().Patients.Count);
                }
                finally
                {
                    // Disposed in finally so that a failed assertion does not leave the window
                    // open.
                    mainForm.Dispose();
                }
            }
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            // Depth-first walk: each control comes just before its own children.
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }
    }
}
