/*
 * Builds the main window from nested split panes: patients on the left, and on the right the
 * chosen patient's sessions above that session's comments, with a toolbar of catalogue commands on
 * top. Choosing drives a chain: a new patient redraws the sessions, which redraws the comments,
 * and each rebuild keeps chosen the objects that were chosen before. Every list item carries its
 * model object in Tag, and the commands read their targets back from there. Commands go through
 * DataContext, so it has to be set before the form is used, and its setter is what first fills the
 * lists. Each command that changes the catalogue calls Save and then redraws from the level it
 * touched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelmeVex.Model;

namespace MelmeVex.UI.Forms
{
    /// <summary>
    /// The main window: lists the catalogue's patients, the sessions of the chosen patient and the
    /// comments of the chosen session, and runs the catalogue's commands.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Backing field of DataContext; null until the property is set.
        /// </summary>
        private DataContext dataContext;
        /// <summary>
        /// The model object shown by a row is kept in its Tag, so a list must hold only objects of
        /// the type that SelectedItems is later asked for.
        /// </summary>
        private readonly ListView patientsListView = CreateListView("Name", "Id");
        private readonly ListView patientImagesListView = CreateListView("Photo date", "Type");
        private readonly ListView commentsListView = CreateListView("Date", "Comment");
        private readonly TextBox commentTextBox = new TextBox() { Dock = DockStyle.Fill };

        public MainForm()
        {
            Text = Runtime.ApplicationTitle;
            Icon = Runtime.ApplicationIcon;
            Size = new Size(900, 600);

            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("Refresh", null, (sender, e) => RefreshCatalogue());
            toolStrip.Items.Add("Open session", null, (sender, e) => OpenPatientImage());
            toolStrip.Items.Add("Delete patient", null, (sender, e) => DeletePatient());
            toolStrip.Items.Add("Delete session", null, (sender, e) => DeletePatientImage());
            // The chosen patients go to the helper as an array, which is empty when none is
            // chosen.
            toolStrip.Items.Add("Export patients", null, (sender, e) => new ExportHelper().ExportPatients(SelectedItems<Patient>(patientsListView)));
            toolStrip.Items.Add("Export sessions", null, (sender, e) => ExportPatientImages());

            // Docking lays out controls from the end of the collection backwards, so the button
            // added last takes the right edge first and the fill-docked text box, added first,
            // gets the width that is left.
            Button addCommentButton = new Button() { Text = "Add comment", Dock = DockStyle.Right, AutoSize = true };
            addCommentButton.Click += (sender, e) => AddComment();
            Panel commentPanel = new Panel() { Dock = DockStyle.Bottom, Height = 26 };
            commentPanel.Controls.Add(commentTextBox);
            commentPanel.Controls.Add(addCommentButton);

            // Horizontal orientation puts Panel1 above Panel2: sessions on top, comments below.
            SplitContainer sessionsSplit = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            sessionsSplit.Panel1.Controls.Add(patientImagesListView);
            sessionsSplit.Panel2.Controls.Add(commentsListView);
            // Added after the comments list, so the panel is docked to the bottom first and the
            // list fills the space above it.
            sessionsSplit.Panel2.Controls.Add(commentPanel);

            SplitContainer patientsSplit = new SplitContainer() { Dock = DockStyle.Fill };
            patientsSplit.Panel1.Controls.Add(patientsListView);
            patientsSplit.Panel2.Controls.Add(sessionsSplit);

            Controls.Add(patientsSplit);
            // Added after the split, so the toolbar is docked first and the split fills the space
            // below it.
            Controls.Add(toolStrip);

            // The chain of redraws: a new patient choice redraws the sessions, and a new session
            // choice redraws the comments.
            patientsListView.SelectedIndexChanged += (sender, e) => ShowPatientImages();
            patientImagesListView.SelectedIndexChanged += (sender, e) => ShowComments();
            patientImagesListView.DoubleClick += (sender, e) => OpenPatientImage();
        }

        /// <summary>
        /// The catalogue comes loaded and refreshed; receiving it moves the AD_ folders and
        /// writes the catalogue once.
        /// </summary>
        public DataContext DataContext
        {
            get
            {
                return dataContext;
            }
            set
            {
                // The value must not be null, as both calls below go through it.
                dataContext = value;
                dataContext.HandleAdFolders();
                dataContext.Save();
                // Runs after HandleAdFolders and Save, so the first lists show the catalogue as
                // just written.
                ShowPatients();
            }
        }

        /// <summary>
        /// First chosen patient, or null when none is chosen; ListView allows several rows to be
        /// chosen, and the commands that need one take the first.
        /// </summary>
        private Patient SelectedPatient
        {
            get { return SelectedItems<Patient>(patientsListView).FirstOrDefault(); }
        }

        private PatientImage SelectedPatientImage
        {
            get { return SelectedItems<PatientImage>(patientImagesListView).FirstOrDefault(); }
        }

        /// <summary>
        /// The setter's sequence with a rescan first: Refresh, move the AD_ folders, write, then
        /// redraw all three lists.
        /// </summary>
        private void RefreshCatalogue()
        {
            DataContext.Refresh();
            DataContext.HandleAdFolders();
            DataContext.Save();
            ShowPatients();
        }

        private void OpenPatientImage()
        {
            if (SelectedPatientImage != null)
            {
                // Show with an owner returns at once, so several session windows can be open
                // beside the main one.
                new SectionImagesForm(SelectedPatientImage).Show(this);
            }
        }

        private void DeletePatient()
        {
            Patient patient = SelectedPatient;
            // Only the first chosen patient is deleted, even when several are chosen.
            if (patient != null && Confirm(string.Format("Delete patient '{0}' and its folder?", patient.Name)))
            {
                // If this throws, Save and the redraw below are skipped.
                DataContext.DeletePatient(patient);
                DataContext.Save();
                ShowPatients();
            }
        }

        private void DeletePatientImage()
        {
            PatientImage patientImage = SelectedPatientImage;
            if (patientImage != null && Confirm(string.Format("Delete the session of {0:d} and its folder?", patientImage.PhotoDate)))
            {
                // The session list only holds the sessions of SelectedPatient, so the patient
                // passed here is the one the session belongs to.
                DataContext.DeletePatientImage(SelectedPatient, patientImage);
                DataContext.Save();
                // The patient list is unchanged, so the redraw starts at the sessions.
                ShowPatientImages();
            }
        }

        private void ExportPatientImages()
        {
            if (SelectedPatient != null)
            {
                new ExportHelper().ExportPatientImages(SelectedPatient, SelectedItems<PatientImage>(patientImagesListView));
            }
        }

        private void AddComment()
        {
            // Empty text adds nothing; any non-empty text, spaces included, becomes a comment.
            if (SelectedPatientImage != null && commentTextBox.Text.Length > 0)
            {
                // The comment is stamped with the local time of the click and saved at once.
                SelectedPatientImage.Comments.Add(new PatientImageComment(DateTime.Now, commentTextBox.Text));
                DataContext.Save();
                commentTextBox.Clear();
                ShowComments();
            }
        }

        private bool Confirm(string question)
        {
            return MessageBox.Show(this, question, Runtime.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private void ShowPatients()
        {
            // Redraws the whole chain, since ShowPatientImages follows and in turn calls
            // ShowComments.
            ShowItems(patientsListView, DataContext.Patients, patient => new[] { patient.Name, patient.Id });
            ShowPatientImages();
        }

        private void ShowPatientImages()
        {
            Patient patient = SelectedPatient;
            // With no patient chosen, an empty list clears the sessions, which then also empties
            // the comments.
            ShowItems(patientImagesListView, patient == null ? new List<PatientImage>() : patient.Images,
                patientImage => new[] { patientImage.PhotoDate.ToString("g"), patientImage.Type });
            ShowComments();
        }

        private void ShowComments()
        {
            PatientImage patientImage = SelectedPatientImage;
            ShowItems(commentsListView, patientImage == null ? new List<PatientImageComment>() : patientImage.Comments,
                comment => new[] { comment.DateTime.ToString("g"), comment.Text });
        }

        /// <summary>
        /// Lists the values again, keeping chosen those that were chosen before.
        /// </summary>
        private static void ShowItems<T>(ListView listView, List<T> values, Func<T, string[]> texts)
        {
            // The chosen objects are read before Clear drops the selection; Contains matches them
            // by the type's equality, which for PatientImage is reference equality, so a session
            // stays chosen only when the same object is listed again.
            T[] selected = SelectedItems<T>(listView);
            // BeginUpdate and EndUpdate hold back repainting while the list is rebuilt row by row.
            listView.BeginUpdate();
            listView.Items.Clear();
            foreach (T value in values)
            {
                ListViewItem item = listView.Items.Add(new ListViewItem(texts(value)) { Tag = value });
                item.Selected = selected.Contains(value);
            }
            listView.EndUpdate();
        }

        private static T[] SelectedItems<T>(ListView listView)
        {
            // The cast throws InvalidCastException if a row's Tag is of another type.
            return listView.SelectedItems.Cast<ListViewItem>().Select(item => (T)item.Tag).ToArray();
        }

        private static ListView CreateListView(params string[] columns)
        {
            // HideSelection off keeps chosen rows marked while another list has the focus, so the
            // chosen patient and session stay visible together.
            ListView listView = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            foreach (string column in columns)
            {
                listView.Columns.Add(column, 150);
            }
            return listView;
        }
    }
}
