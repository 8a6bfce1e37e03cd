/*
 * QR code settings from the first APP_QRCODE_PARAM row; SaveParamQRCODE writes back only the two
 * text values.
 */
namespace QRCODE_DAL
{
    public class ParamAppQrcode
    {
        public int OFFUSCATION_APHA { get; set; }
        public int OFFUSCATION_BETA { get; set; }
        public int OFFUSCATION_GAMMA { get; set; }
        public int OFFUSCATION_DELTA { get; set; }
        public string LETTRE_TYPE { get; set; }
        public string OBJET_MAIL { get; set; }
    }
}
