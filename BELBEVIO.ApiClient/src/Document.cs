/*
 * One credential document held by an institution, with its award year, status text and a sequence
 * number.
 */
namespace BELBEVIO.ApiClient
{
    public class Document
    {
        public string Name { get; set; }

        public string CredentialName { get; set; }

        public int YearAwarded { get; set; }

        public string Status { get; set; }

        public int Sequence { get; set; }
    }
}
