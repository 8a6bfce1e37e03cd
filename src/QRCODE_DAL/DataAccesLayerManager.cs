/*
 * Reads and writes the QR code application's tables through one shared connection: eligible people
 * by badge range, the log of badges already sent, the QR code parameters and the mail server
 * settings. Each public method builds a SQL string and runs it with Select or Exec on Connection.
 * Query results are mapped to IndividuInfo, ParamAppQrcode or MailProvider. Free text values
 * written to the database pass through SqlQuote first. Every failure, including a missing settings
 * row, leaves as a DataAccesLayerException whose message starts with the calling method's name.
 */
using QRCODE_TRANSPORT;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QRCODE_DAL
{
    /// <summary>
    /// Raised for every data access failure; the two message constructors also write the message to
    /// the trace as an error, with the inner exception's message appended after " : ".
    /// </summary>
    [Serializable]
    public class DataAccesLayerException : Exception
    {
        public DataAccesLayerException() : base() { }

        public DataAccesLayerException(string message)
            : base(message) { System.Diagnostics.Trace.TraceError(message ?? ""); }

        public DataAccesLayerException(string message, Exception innerException)
            : base(message, innerException) { System.Diagnostics.Trace.TraceError(message + " : " + innerException.Message); }
    }
    public class DataAccesLayerManager
    {
        /// <summary>
        /// Shared by all methods; created on the first read of Connection and reused afterwards.
        /// </summary>
        private static MIVENIX.DataConnectionMIVENIX _con;

        public static MIVENIX.DataConnectionMIVENIX Connection => _con ?? (_con = new MIVENIX.DataConnectionMIVENIX()); 

        /// <summary>
        /// Doubles each single quote so the text stays inside one SQL literal, e.g. O'Neil becomes
        /// O''Neil; null stays null and then appears as an empty literal.
        /// </summary>
        private static string SqlQuote(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Returns people whose badge lies between fromNumber and toNumber, both ends included; if
        /// fromNumber exceeds toNumber no row matches and the list is empty.
        /// </summary>
        public static ICollection<IndividuInfo> GetIndividuEligible(int fromNumber, int toNumber)
        {
            try
            {
                // Division and regime use inner joins, so a person lacking either is left out; the
                // responsible party is a left join, so its fields come back null when absent.
                string sqlcmd = "SELECT NOM, PRENOM,BADGE AS NUMERO_BADGE, D.DESIGNATION AS DIVISION_NOM, R.DESIGNATION AS REGIME_NOM, RP.RESPONSABLE AS RESPONSABLE_NOM," +
                    "RP.ADRESSE1, RP.ADRESSE2, RP.CODE_POSTAL AS CODEPOSTAL, RP.VILLE, I.SESSION, I.MOT_PASSE AS PWD, RP.MAIL FROM INDIVIDU I INNER JOIN DIVISION D ON I.DIVISION = D.ID " +
                     $"INNER JOIN REGIME R on R.ID = I.REGIME LEFT JOIN RESPONSABLE RP on RP.ID = I.RESPONSABLE where I.BADGE between {fromNumber} and {toNumber};";
                // ToList maps every row at once, so any conversion error surfaces inside the try
                // and is wrapped below.
                return Connection.Select(sqlcmd).Rows.Cast<DataRow>().Select(dr => new IndividuInfo()
                {
                    Nom = dr.Field<string>("NOM"),
                    Prenom = dr.Field<string>("PRENOM"),
                    NumBadge = dr.Field<int>("NUMERO_BADGE"),
                    Division = dr.Field<string>("DIVISION_NOM"),
                    Regime = dr.Field<string>("REGIME_NOM"),
                    Responsable = dr.Field<string>("RESPONSABLE_NOM"),
                    Adress1 = dr.Field<string>("ADRESSE1"),
                    Adress2 = dr.Field<string>("ADRESSE2"),
                    CodePostal = dr.Field<string>("CODEPOSTAL"),
                    Ville = dr.Field<string>("VILLE"),
                    Session = dr.Field<string>("SESSION"),
                    Password = dr.Field<string>("PWD"),
                    ResponsableMail = dr.Field<string>("MAIL")

                }).ToList();
            }
            catch (Exception ex)
            {
                // InfoTrace prefixes the caller's name, e.g. a failure with text X gives
                // "GetIndividuEligible Message X".
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }

        /// <summary>
        /// Lists badges recorded as sent; only name, first name, badge and responsible mail are
        /// filled, the other fields stay null.
        /// </summary>
        public static ICollection<IndividuInfo> GetIndividuQrcodeSended()
        {
            try
            {
                string sqlcmd = "SELECT BADGE_NUM , NOM, PRENOM, MAIL_RESPONSABLE FROM APP_QRCODE_INFO_BADGE_SENT;";
                return Connection.Select(sqlcmd).Rows.Cast<DataRow>().Select(dr => new IndividuInfo()
                {
                    Nom = dr.Field<string>("NOM"),
                    Prenom = dr.Field<string>("PRENOM"),
                    NumBadge = dr.Field<int>("BADGE_NUM"),
                    ResponsableMail = dr.Field<string>("MAIL_RESPONSABLE")

                }).ToList();
            }
            catch (Exception ex)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }

        /// <summary>
        /// Deletes the badge's sent record so GetIndividuQrcodeSended no longer lists it; an
        /// unknown badge deletes nothing.
        /// </summary>
        public static void RestaureIndividuForSendMail(int NumBadge)
        {
            try
            {
                string sqlcmd = $"DELETE FROM APP_QRCODE_INFO_BADGE_SENT WHERE BADGE_NUM = {NumBadge}";
                Connection.Exec(sqlcmd);
            }
            catch (Exception ex)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }

        /// <summary>
        /// Records a badge as sent; the name columns are always stored empty, and the badge number
        /// is written inside quotes.
        /// </summary>
        public static void AddIndividuQrcodeSended(IndividuInfo indiv)
        {
            try
            {
                string sqlcmd = $"INSERT INTO APP_QRCODE_INFO_BADGE_SENT (BADGE_NUM , NOM, PRENOM, MAIL_RESPONSABLE) " +
                    $"VALUES('{indiv.NumBadge}', '{string.Empty}', '{string.Empty}', '{SqlQuote(indiv.ResponsableMail)}') ;";
                Connection.Exec(sqlcmd);
            }
            catch (Exception ex)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }

        /// <summary>
        /// Only the first row of APP_QRCODE_PARAM is used.
        /// </summary>
        public static ParamAppQrcode GetParamQRCODE()
        {
            try
            {
                var dt = Connection.Select("SELECT a.OFFUSCATION_APHA, a.OFFUSCATION_BETA, a.OFFUSCATION_GAMMA, a.OFFUSCATION_DELTA, a.LETTRE_TYPE, a.OBJET_MAIL FROM APP_QRCODE_PARAM a");
                if (dt.Rows.Count > 0)
                {
                    return new ParamAppQrcode
                    {
                        OFFUSCATION_APHA = dt.Rows[0].Field<int>("OFFUSCATION_APHA"),
                        OFFUSCATION_BETA = dt.Rows[0].Field<int>("OFFUSCATION_BETA"),
                        OFFUSCATION_GAMMA = dt.Rows[0].Field<int>("OFFUSCATION_GAMMA"),
                        OFFUSCATION_DELTA = dt.Rows[0].Field<int>("OFFUSCATION_DELTA"),
                        LETTRE_TYPE = dt.Rows[0].Field<string>("LETTRE_TYPE"),
                        OBJET_MAIL = dt.Rows[0].Field<string>("OBJET_MAIL")
                    };
                }
                // This throw is caught just below and wrapped again, so the final message reads
                // "GetParamQRCODE Message GetParamQRCODE PARAMETRES QRCODE NON DEFINI." and the
                // text is traced twice.
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("PARAMETRES QRCODE NON DEFINI."));
            }
            catch (Exception ex)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }
        /// <summary>
        /// Writes only the letter template and mail subject, leaving the four integer values as
        /// they are; with no WHERE clause every row of the table is updated.
        /// </summary>
        public static void SaveParamQRCODE(ParamAppQrcode dataToSave)
        {
            try
            {
                string sqlcmd = "UPDATE APP_QRCODE_PARAM SET LETTRE_TYPE = '" + SqlQuote(dataToSave.LETTRE_TYPE) + "',  OBJET_MAIL = '" + SqlQuote(dataToSave.OBJET_MAIL) + "';";
                Connection.Exec(sqlcmd);
            }
            catch (Exception ex)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }
        /// <summary>
        /// Reads host, port, sender and credentials from the first PARAM_MAIL row, renaming the
        /// quoted columns to the names read below.
        /// </summary>
        public static MailProvider GetMailParam()
        {
            try
            {
                var dt = Connection.Select("SELECT a.\"host\" as HOST_NAME, a.\"PORT\" as PORT_NUMBER, a.\"from\" as FROM_EMAIL, a.\"user\" as USER_NAME, a.\"pass\" as USER_PASSWORD FROM PARAM_MAIL a");
                if (dt.Rows.Count > 0)
                {
                    return new MailProvider
                    {
                        HOST = dt.Rows[0].Field<string>("HOST_NAME"),
                        Port = dt.Rows[0].Field<int>("PORT_NUMBER"),
                        FromEmail = dt.Rows[0].Field<string>("FROM_EMAIL"),
                        CredentialUserName = dt.Rows[0].Field<string>("USER_NAME"),
                        CredentialUserPassword = dt.Rows[0].Field<string>("USER_PASSWORD")
                    };
                }
                // As in GetParamQRCODE, an empty table ends up wrapped a second time by the catch
                // below.
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("PARAMETRES MailParam Non Definit."));
            }
            catch (Exception ex)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace("Message " + ex.Message), ex);
            }
        }

    }
}
