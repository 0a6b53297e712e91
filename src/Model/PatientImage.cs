using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelmeVex.Model
{
    /// <summary>
    /// One imaging session of a patient. AbsolutePath is rebuilt by Refresh rather than stored.
    /// </summary>
    [Serializable]
    public class PatientImage
    {
        public PatientImage()
        {
            Comments = new List<PatientImageComment>();
        }

        public DateTime PhotoDate { get; set; }
        public string Type { get; set; }
        public string RelativePath { get; set; }
        [XmlIgnore]
        public string AbsolutePath { get; set; }
        /// <summary>
        /// Never null after construction, though the setter can replace it.
        /// </summary>
        public List<PatientImageComment> Comments { get; set; }
    }
}
