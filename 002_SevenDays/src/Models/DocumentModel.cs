/*
 * Pairs a numeric DocID with its display text.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{
    // List of document types

    public class DocumentModel
    {
        public int DocID { get; set; }
        public string Document { get; set; }
    }
}
