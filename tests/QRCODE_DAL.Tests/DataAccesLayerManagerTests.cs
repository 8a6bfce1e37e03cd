/*
 * Checks the data access manager's static methods against the PostgreSQL database named by the
 * data connection's connection string. Each test writes its rows straight into the tables through
 * the private Sql helper, calls the manager, then asserts on the returned objects or exceptions.
 * The helpers insert the division, regime and responsable rows whose ids the individu rows point
 * to, so joins in the manager have something to match.
 */
using MIVENIX;
using Npgsql;
using QRCODE_TRANSPORT;
using System;
using System.Linq;
using Xunit;

namespace QRCODE_DAL.Tests
{
    /// <summary>
    /// Runs on the database that db/setup.sh makes. The tests share its tables, so they stay in
    /// this one class, which xunit runs one test after another; each starts from empty tables.
    /// </summary>
    public class DataAccesLayerManagerTests
    {
        public DataAccesLayerManagerTests()
        {
            // xunit builds a new instance of the class for each test, so this single TRUNCATE of
            // all seven tables runs before every test.
            Sql("TRUNCATE INDIVIDU, DIVISION, REGIME, RESPONSABLE, APP_QRCODE_INFO_BADGE_SENT, APP_QRCODE_PARAM, PARAM_MAIL");
        }

        /// <summary>
        /// Each value becomes an unnamed parameter bound by position to $1, $2 and so on in the
        /// order given, so no value is pasted into the SQL text.
        /// </summary>
        private static void Sql(string sql, params object[] values)
        {
            using (var con = new NpgsqlConnection(DataConnectionMIVENIX.ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                foreach (var value in values)
                    cmd.Parameters.Add(new NpgsqlParameter { Value = value });
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Values are inserted by position and must follow INDIVIDU's column order. Strings derived
        /// from the badge, such as "Nom10" for badge 10, let a test tell which row each field came
        /// from.
        /// </summary>
        private static void AddIndividu(int badge, int division, int regime, int responsable)
        {
            Sql("INSERT INTO INDIVIDU VALUES ($1, $2, $3, $4, $5, $6, $7, $8)",
                "Nom" + badge, "Prenom" + badge, badge, division, regime, responsable, "S" + badge, "pwd" + badge);
        }

        /// <summary>
        /// Ids 1, 2 and 3 are the division, regime and responsable that tests pass to AddIndividu
        /// to get a fully matched row.
        /// </summary>
        private static void AddDivisionRegimeResponsable()
        {
            Sql("INSERT INTO DIVISION VALUES ($1, $2)", 1, "Nord");
            Sql("INSERT INTO REGIME VALUES ($1, $2)", 2, "Interne");
            Sql("INSERT INTO RESPONSABLE VALUES ($1, $2, $3, $4, $5, $6, $7)", 3, "Martin", "1 rue A", "Bat B", "75001", "Paris", "martin@ecole.fr");
        }

        [Fact]
        public void GetIndividuEligible_ListsTheRangeBoundsIncluded()
        {
            AddDivisionRegimeResponsable();
            foreach (var badge in new[] { 9, 10, 11, 12 })
                AddIndividu(badge, 1, 2, 3);

            // Sorted by badge because the assertion compares sequences in order.
            var found = DataAccesLayerManager.GetIndividuEligible(10, 11).OrderBy(i => i.NumBadge).ToList();

            // Badges 9 and 12 lie just outside 10..11 and are left out, while 10 and 11 show both
            // bounds are included.
            Assert.Equal(new[] { 10, 11 }, found.Select(i => i.NumBadge));
            var first = found[0];
            Assert.Equal(new[] { "Nom10", "Prenom10", "Nord", "Interne", "Martin", "1 rue A", "Bat B", "75001", "Paris", "S10", "pwd10", "martin@ecole.fr" },
                new[] { first.Nom, first.Prenom, first.Division, first.Regime, first.Responsable, first.Adress1, first.Adress2, first.CodePostal, first.Ville, first.Session, first.Password, first.ResponsableMail });
        }

        [Fact]
        public void GetIndividuEligible_KeepsNoResponsable_DropsUnmatchedDivisionOrRegime()
        {
            AddDivisionRegimeResponsable();
            // Badge 20 points at responsable 99, which has no row, yet is still returned with null
            // responsable fields; 21 and 22 have no matching division or regime and are dropped.
            AddIndividu(20, 1, 2, 99);
            AddIndividu(21, 99, 2, 3);
            AddIndividu(22, 1, 99, 3);

            var found = Assert.Single(DataAccesLayerManager.GetIndividuEligible(20, 22));

            Assert.Equal(20, found.NumBadge);
            Assert.Null(found.Responsable);
            Assert.Null(found.ResponsableMail);
            // A reversed range returns nothing rather than being swapped.
            Assert.Empty(DataAccesLayerManager.GetIndividuEligible(22, 20));
        }

        [Fact]
        public void SentList_AddsListsAndRestaures()
        {
            // The apostrophe checks that the mail survives the round trip through the sent list
            // unchanged.
            DataAccesLayerManager.AddIndividuQrcodeSended(new IndividuInfo { NumBadge = 5, ResponsableMail = "o'brien@ecole.fr" });

            var sent = Assert.Single(DataAccesLayerManager.GetIndividuQrcodeSended());
            Assert.Equal(5, sent.NumBadge);
            Assert.Equal("o'brien@ecole.fr", sent.ResponsableMail);

            // Restoring badge 42, never recorded, raises no error; restoring 5 removes its row.
            DataAccesLayerManager.RestaureIndividuForSendMail(42);
            DataAccesLayerManager.RestaureIndividuForSendMail(5);
            Assert.Empty(DataAccesLayerManager.GetIndividuQrcodeSended());
        }

        [Fact]
        public void ParamQRCODE_SaveWritesTextsAndKeepsOffuscation()
        {
            // The four offuscation values 1..4 set here must survive a save that carries only the
            // two texts.
            Sql("INSERT INTO APP_QRCODE_PARAM VALUES ($1, $2, $3, $4, $5, $6)", 1, 2, 3, 4, "old", "old");

            DataAccesLayerManager.SaveParamQRCODE(new ParamAppQrcode { LETTRE_TYPE = "Cher parent, l'accès", OBJET_MAIL = "Votre code d'accès" });

            var param = DataAccesLayerManager.GetParamQRCODE();
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { param.OFFUSCATION_APHA, param.OFFUSCATION_BETA, param.OFFUSCATION_GAMMA, param.OFFUSCATION_DELTA });
            Assert.Equal("Cher parent, l'accès", param.LETTRE_TYPE);
            Assert.Equal("Votre code d'accès", param.OBJET_MAIL);
        }

        [Fact]
        public void GetMailParam_ReadsTheRow()
        {
            // Values follow PARAM_MAIL's column order: host, port, sender address, user name,
            // password.
            Sql("INSERT INTO PARAM_MAIL VALUES ($1, $2, $3, $4, $5)", "smtp.ecole.fr", 587, "qrcode@ecole.fr", "qrcode", "secret");

            var mail = DataAccesLayerManager.GetMailParam();

            Assert.Equal(new object[] { "smtp.ecole.fr", 587, "qrcode@ecole.fr", "qrcode", "secret" },
                new object[] { mail.HOST, mail.Port, mail.FromEmail, mail.CredentialUserName, mail.CredentialUserPassword });
        }

        [Fact]
        public void SettingsWithNoRow_Throw()
        {
            // With empty tables both settings reads throw, and each message starts with the name
            // of the method that failed.
            var qrcode = Assert.Throws<DataAccesLayerException>(() => DataAccesLayerManager.GetParamQRCODE());
            Assert.StartsWith("GetParamQRCODE", qrcode.Message);
            Assert.Contains("PARAMETRES QRCODE NON DEFINI", qrcode.Message);

            var mail = Assert.Throws<DataAccesLayerException>(() => DataAccesLayerManager.GetMailParam());
            Assert.StartsWith("GetMailParam", mail.Message);
        }

        [Fact]
        public void FailureInsideACall_IsWrappedWithTheOriginal()
        {
            // Only the host column is given. Reading this row raises InvalidCastException, which
            // must come back as the inner exception of the wrapper.
            Sql("INSERT INTO PARAM_MAIL (\"host\") VALUES ($1)", "smtp.ecole.fr");

            var ex = Assert.Throws<DataAccesLayerException>(() => DataAccesLayerManager.GetMailParam());

            Assert.StartsWith("GetMailParam", ex.Message);
            Assert.IsType<InvalidCastException>(ex.InnerException);
        }
    }
}
