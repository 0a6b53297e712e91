/*
 * Serializable patient record with an id, name, relative path and list of images; AbsolutePath is
 * left out of XML serialization, and Images starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelmeVex.Model
{
    [Serializable]
    public class Patient
    {
        public Patient()
        {
            Images = new List<PatientImage>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string RelativePath { get; set; }
        [XmlIgnore]
        public string AbsolutePath { get; set; }
        public List<PatientImage> Images { get; set; }
    }
}
