/*
 * Holds one certificate's fields as strings. ctlListCert fills only CN, Expira and id, so the OU,
 * O and C fields stay empty strings there.
 */
namespace zalbenix
{
    public class ovpnCertificate
    {

       public string id { get; set; }
       public string Expira { get; set; }
       public string CN { get; set; }
        public string OU1 { get; set; }
        public string OU2 { get; set; }
        public string OU3 { get; set; }
       public string O { get; set; }
       public string C { get; set; }

        /// <summary>
        /// Every parameter defaults to an empty string, so new ovpnCertificate() leaves no property
        /// null.
        /// </summary>
        public ovpnCertificate(
            string id = "",
            string Expira = "",
            string CN = "",
            string OU1 = "",
            string OU2 = "",
            string OU3 = "",
            string O = "",
            string C = "")
        {
           this.id = id;
            this.Expira = Expira;
            this.CN = CN;
            this.OU1 = OU1;
            this.OU2 = OU2;
            this.OU3 = OU3;
            this.O = O;
            this.C = C;
        }
    }
}
