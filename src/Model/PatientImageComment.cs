/*
 * Serializable timestamped text comment; the parameterless constructor lets serializers create it
 * before setting properties.
 */
using System;

namespace MelmeVex.Model
{
    [Serializable]
    public class PatientImageComment
    {
        public PatientImageComment()
        {
        }

        public PatientImageComment(DateTime dateTime, string text)
        {
            DateTime = dateTime;
            Text = text;
        }

        public DateTime DateTime { get; set; }
        public string Text { get; set; }
    }
}
