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
                Runtime.ApplicationTitle = "MelmeVex test";

                var context = new ApplicationContext();
                context.Initialize();
                Form mainForm = context.MainForm;
                try
                {
                    Assert.True(mainForm.Visible);
                    Assert.Equal("MelmeVex test", mainForm.Text);
                    ListView patients = Descendants(mainForm).OfType<ListView>().First(l => l.Columns[0].Text == "Name");
                    Assert.Equal(new[] { "Doe John", "P001" }, patients.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                    Assert.True(File.Exists("i3DxData/AD_0001/scan.dat"));
                    Assert.False(Directory.Exists("Patients/P001/20140312_2D/AD_0001"));
                    Assert.Equal("Doe John", DataContext.Load().Patients.Single().Name);
                }
                finally
                {
                    mainForm.Dispose();
                }
            }
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }
    }
}
