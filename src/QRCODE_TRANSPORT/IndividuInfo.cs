/*
 * Carries one person's data; GetIndividuEligible fills every property, while
 * GetIndividuQrcodeSended fills only names, badge and responsible mail.
 */
namespace QRCODE_TRANSPORT {
    public class IndividuInfo {
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public int NumBadge { get; set; }
        public string Division { get; set; }
        public string Regime { get; set; }
        /// <summary>
        /// Null when the person has no responsible record, because of the left join.
        /// </summary>
        public string Responsable { get; set; }
        public string Adress1 { get; set; }
        public string Adress2 { get; set; }
        public string CodePostal { get; set; }
        public string Ville { get; set; }
        public string Session { get; set; }
        public string Password { get; set; }
        public string ResponsableMail { get; set; }
    }
}
