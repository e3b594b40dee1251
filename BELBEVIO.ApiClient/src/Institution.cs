/*
 * An institution with its country and its documents, plus a separate flat document type with the
 * same fields as Document.
 */
namespace BELBEVIO.ApiClient
{
    public class Institution
    {
        public string Name { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Stays null when the payload omits it, because no default array is assigned.
        /// </summary>
        public Document[] Documents { get; set; }
    }

    public class InstitutionDoc
    {
        public string Name { get; set; }

        public string CredentialName { get; set; }

        public string Status { get; set; }

        public int YearAwarded { get; set; }
        
        public int Sequence { get; set; }
    }
}
