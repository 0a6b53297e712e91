/*
 * Tests DataContext on folders made inside a WorkingFolder: scanning Patients into patients and
 * sessions, writing and reading the catalogue file, and deleting patients and sessions together
 * with their folders. The tests use relative paths, and the expected AbsolutePath of the first
 * test shows that they resolve inside folder.Path. Each folder layout is chosen so that its names
 * hold the case under test.
 */
using System;
using System.IO;
using System.Linq;
using MelmeVex.Model;
using Xunit;

namespace MelmeVex.Tests
{
    public class DataContextTests
    {
        [Fact]
        public void Refresh_ReadsPatientsAndSessions_AndDropsIllFormedOnes()
        {
            using (var folder = new WorkingFolder())
            {
                // Session names tried for P001: a date with a type suffix, a 14-digit date and
                // time, a name that is no date, and a date with month 13; only the first two are
                // expected back.
                folder.Write("Patients/P001/20140312_2D/ImageInfo.txt", "Id = \"1\"\nPatientName = \"Doe John\"\n");
                Directory.CreateDirectory("Patients/P001/20140401093000");
                Directory.CreateDirectory("Patients/P001/notadate");
                Directory.CreateDirectory("Patients/P001/20141301");
                // P002 has no info file; its name is expected from the DragAndDrop file name,
                // whose second underscore-separated part is Smith.
                folder.Write("Patients/P002/20150101/DragAndDrop/42_Smith_3D_20150101.jpg");
                // P003 has a well-formed session folder holding nothing, and P004 has an info file
                // only in a folder whose name is no date; neither is expected among the patients.
                Directory.CreateDirectory("Patients/P003/20160101");
                folder.Write("Patients/P004/other/ImageInfo.txt", "PatientName = \"No Session\"");

                // Called before any catalogue file exists in the folder, so the patients asserted
                // below come from Refresh.
                var dataContext = DataContext.Load();
                dataContext.Refresh();

                Assert.Equal(new[] { "P001", "P002" }, dataContext.Patients.Select(p => p.Id).OrderBy(id => id));
                Patient doe = dataContext.Patients.Single(p => p.Id == "P001");
                Assert.Equal("Doe John", doe.Name);
                Assert.Equal(Path.Combine(folder.Path, "Patients", "P001"), doe.AbsolutePath);
                var sessions = doe.Images.OrderBy(i => i.PhotoDate).ToList();
                // The second expected value shows that the 14-digit name also carries the time of
                // day.
                Assert.Equal(new[] { new DateTime(2014, 3, 12), new DateTime(2014, 4, 1, 9, 30, 0) }, sessions.Select(i => i.PhotoDate));
                // The suffix gives the first session 2D; the second, without a suffix, is expected
                // to get 3D.
                Assert.Equal(new[] { "2D", "3D" }, sessions.Select(i => i.Type));
                Assert.Equal("20140312_2D", sessions[0].RelativePath);
                Assert.Equal("Smith", dataContext.Patients.Single(p => p.Id == "P002").Name);

                // A new session folder whose name is the start of a catalogued one is a session of its own.
                Directory.CreateDirectory("Patients/P001/20140312");
                // The same DataContext is refreshed, and the assertion reads the earlier doe
                // object, so the existing patient is expected to gain the new session beside its
                // two.
                dataContext.Refresh();
                Assert.Equal(new[] { "20140312", "20140312_2D", "20140401093000" }, doe.Images.Select(i => i.RelativePath).OrderBy(p => p));
            }
        }

        [Fact]
        public void SaveAndLoad_KeepTheCatalogueWithComments_AndABrokenFileGivesAnEmptyOne()
        {
            using (var folder = new WorkingFolder())
            {
                folder.Write("Patients/P001/20140312/ImageInfo.txt", "PatientName = \"Doe John\"");
                // A new DataContext rather than Load, so the file written by Save holds only what
                // this scan found.
                var dataContext = new DataContext();
                dataContext.Refresh();
                dataContext.Patients[0].Images[0].Comments.Add(new PatientImageComment(new DateTime(2020, 5, 6, 7, 8, 9), "Check again"));
                dataContext.Save();

                var loaded = DataContext.Load();
                Patient patient = loaded.Patients.Single();
                Assert.Equal("Doe John", patient.Name);
                PatientImageComment comment = patient.Images.Single().Comments.Single();
                Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), comment.DateTime);
                Assert.Equal("Check again", comment.Text);

                // Cut-off XML: Load is expected to give an empty catalogue rather than throw.
                File.WriteAllText(AppSettings.PatientsXmlFile, "<DataContext><Patients>");
                Assert.Empty(DataContext.Load().Patients);
            }
        }

        [Fact]
        public void DeletePatientAndSession_RemoveFoldersAndEntries()
        {
            using (var folder = new WorkingFolder())
            {
                folder.Write("Patients/P001/20140312/ImageInfo.txt", "PatientName = \"Doe John\"");
                folder.Write("Patients/P001/20140401/ImageInfo.txt", "PatientName = \"Doe John\"");
                folder.Write("Patients/P002/20150101/ImageInfo.txt", "PatientName = \"Roe Jane\"");
                var dataContext = new DataContext();
                dataContext.Refresh();
                Patient doe = dataContext.Patients.Single(p => p.Id == "P001");
                PatientImage session = doe.Images.Single(i => i.RelativePath == "20140312");

                // Removing one session deletes only its folder and its entry; the patient's other
                // session stays.
                dataContext.DeletePatientImage(doe, session);
                Assert.False(Directory.Exists("Patients/P001/20140312"));
                Assert.True(Directory.Exists("Patients/P001/20140401"));
                Assert.Equal(new[] { "20140401" }, doe.Images.Select(i => i.RelativePath));

                dataContext.DeletePatient(doe);
                Assert.False(Directory.Exists("Patients/P001"));
                Assert.Equal(new[] { "P002" }, dataContext.Patients.Select(p => p.Id));
            }
        }

        [Fact]
        public void DeletePatient_OfAFolderAlreadyGone_ThrowsAfterRetriesAndKeepsTheEntry()
        {
            using (var folder = new WorkingFolder())
            {
                folder.Write("Patients/P001/20140312/ImageInfo.txt", "PatientName = \"Doe John\"");
                var dataContext = new DataContext();
                dataContext.Refresh();
                Patient doe = dataContext.Patients.Single();
                // The folder is removed outside DataContext, so the catalogue still points at it.
                Directory.Delete("Patients/P001", true);

                // ThrowsAny also accepts subclasses of IOException such as
                // DirectoryNotFoundException.
                Assert.ThrowsAny<IOException>(() => dataContext.DeletePatient(doe));
                // A failed delete leaves the same Patient object as the only entry.
                Assert.Same(doe, dataContext.Patients.Single());
            }
        }
    }
}
